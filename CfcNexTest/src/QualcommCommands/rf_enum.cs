/*
 * Byte codes for band class 0 or 1, and a count that starts at One = 1.
 */
namespace QualcommCommands
{
    public enum rf_band_enum : byte
    { Band_Class_0 = 0, Band_Class_1 }

    public enum rf_bandchan_num_enum : byte
    { One = 1, Two, Three }
}
