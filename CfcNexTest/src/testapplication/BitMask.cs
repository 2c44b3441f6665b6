/*
 * Single-bit byte masks for bits 0 to 7, plus the all-clear Input byte and the all-set Output
 * byte.
 */
namespace testapplication
{
    public enum BitMask : byte
    {
        Bit0 = 0x01,
        Bit1 = 0x02,
        Bit2 = 0x04,
        Bit3 = 0x08,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
        Bit7 = 0x80,
        Input = 0x00,
        Output = 0xFF
    }
}
