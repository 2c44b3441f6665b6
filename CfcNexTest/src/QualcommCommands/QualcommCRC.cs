using System.Collections.Generic;

namespace QualcommCommands
{
    /// <summary>
    /// CRC-16 of a Qualcomm diag frame (CRC-16/X.25: reflected polynomial 0x8408, initial value
    /// 0xFFFF, final value inverted). The frame carries it low byte first, ahead of the 0x7E flag.
    /// </summary>
    public static class QualcommCRC
    {
        /// <summary>
        /// Calculates the CRC of the first count bytes of data.
        /// </summary>
        public static ushort CalculateCRC(List<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
                }
            }
            return (ushort)~crc;
        }
    }
}
