using System;
using System.Text;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The factory information SEEM record (factory tracking info, SetProductAttributes.FactorySeemLocationInHex):
    /// 128 bytes of fixed fields followed at the end by a 16-bit checksum (big endian) of the bytes before it.
    /// Text fields are NUL padded; the factory byte version and the ten process bytes are single bytes, the two
    /// option flags 8 bytes each at 100 and 108 (the 16-byte flag slot 004's TestCommand reads), all set from
    /// hex. ConvertToString loads the record as read from the phone (one character a byte),
    /// SetData/SetDataHex change fields, BuildSeem lays them into the record, UpdateChecksum stores the checksum,
    /// and GetSeemDataPointerAsCharArray gives the record as hex text for the STELEM write.
    /// </summary>
    public class CFactoryInfo
    {
        /// <summary>
        /// Offset of the record in the Rdelem reply's data, after its status byte.
        /// </summary>
        public const int CEFS_FACT_ID_INDEX = 1;

        public const int SEEM_SIZE = 128;
        public const int CHECKSUM_OFFSET = SEEM_SIZE - 2;

        public readonly int nSerialNumberIndex = 0;
        public readonly int nModelNumberIndex = 1;
        public readonly int nBoardAssemblyIndex = 2;
        public readonly int nBoardVersionIndex = 3;
        public readonly int nAssemblyVersionIndex = 4;
        public readonly int nPCBVersionIndex = 5;
        public readonly int nFactoryByteVersionIndex = 6;
        public readonly int nRadioDescriptionIndex = 7;
        public readonly int nTOptionIndex = 8;
        public readonly int nOption1Index = 9;
        public readonly int nOption2Index = 10;
        /// <summary>
        /// The first of the ten process bytes (nProcessByteIndex + 0 … + 9).
        /// </summary>
        public readonly int nProcessByteIndex = 11;

        // Offset and length of each field, by index; byte fields are set from hex.
        private static readonly int[] fieldOffsets = { 0, 10, 22, 34, 38, 42, 46, 47, 67, 100, 108, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86 };
        private static readonly int[] fieldLengths = { 10, 12, 12, 4, 4, 4, 1, 20, 8, 8, 8, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        private readonly byte[][] fields = new byte[fieldOffsets.Length][];
        private readonly byte[] seem = new byte[SEEM_SIZE];

        public CFactoryInfo()
        {
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = new byte[fieldLengths[i]];
            }
        }

        private static bool IsByteField(int index)
        {
            return fieldLengths[index] == 1;
        }

        /// <summary>
        /// Loads the record from the phone's reply (one character a byte) and splits it into the fields.
        /// </summary>
        public void ConvertToString(string seemData)
        {
            Array.Clear(seem, 0, seem.Length);
            if (seemData != null)
            {
                for (int i = 0; i < seemData.Length && i < SEEM_SIZE; i++)
                {
                    seem[i] = (byte)seemData[i];
                }
            }
            for (int i = 0; i < fields.Length; i++)
            {
                Array.Copy(seem, fieldOffsets[i], fields[i], 0, fieldLengths[i]);
            }
        }

        /// <summary>
        /// Sets a text field (NUL padded, cut to the field's length); a byte field takes its value as hex.
        /// </summary>
        public void SetData(int index, string data)
        {
            if (IsByteField(index))
            {
                SetDataHex(index, data);
                return;
            }
            byte[] field = fields[index];
            Array.Clear(field, 0, field.Length);
            byte[] text = Encoding.ASCII.GetBytes(data ?? String.Empty);
            Array.Copy(text, field, Math.Min(text.Length, field.Length));
        }

        public void SetDataHex(int index, string hexData)
        {
            byte[] field = fields[index];
            Array.Clear(field, 0, field.Length);
            for (int i = 0; i < field.Length && (i * 2 + 1) < (hexData ?? String.Empty).Length; i++)
            {
                field[i] = Convert.ToByte(hexData.Substring(i * 2, 2), 16);
            }
        }

        public byte[] GetData(int index)
        {
            return (byte[])fields[index].Clone();
        }

        public string GetDataAsString(int index)
        {
            if (IsByteField(index))
            {
                return fields[index][0].ToString("X2");
            }
            return Encoding.ASCII.GetString(fields[index]).TrimEnd('\0', ' ', '\xFF');
        }

        /// <summary>
        /// Lays the fields into the record, leaving the checksum as it is. Returns false, with the reason in
        /// errorMessage, when the record's stored checksum does not match its data.
        /// </summary>
        public bool BuildSeem(ref string errorMessage)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                Array.Copy(fields[i], 0, seem, fieldOffsets[i], fieldLengths[i]);
            }
            if (!ValidateChecksum())
            {
                errorMessage = String.Format("factory info checksum {0:X4} does not match {1:X4}", StoredChecksum(), CalculateChecksum());
                return false;
            }
            return true;
        }

        public void UpdateChecksum()
        {
            ushort checksum = CalculateChecksum();
            seem[CHECKSUM_OFFSET] = (byte)(checksum >> 8);
            seem[CHECKSUM_OFFSET + 1] = (byte)checksum;
        }

        public bool ValidateChecksum()
        {
            return StoredChecksum() == CalculateChecksum();
        }

        private ushort StoredChecksum()
        {
            return (ushort)((seem[CHECKSUM_OFFSET] << 8) | seem[CHECKSUM_OFFSET + 1]);
        }

        private ushort CalculateChecksum()
        {
            int sum = 0;
            for (int i = 0; i < CHECKSUM_OFFSET; i++)
            {
                sum += seem[i];
            }
            return (ushort)sum;
        }

        /// <summary>
        /// The record as upper case hex text, two characters a byte.
        /// </summary>
        public char[] GetSeemDataPointerAsCharArray()
        {
            StringBuilder hex = new StringBuilder(SEEM_SIZE * 2);
            foreach (byte b in seem)
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString().ToCharArray();
        }
    }
}
