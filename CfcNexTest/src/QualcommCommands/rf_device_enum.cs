/*
 * Byte codes 0, 1 and 2, selecting one of three RF devices.
 */
namespace QualcommCommands
{
    public enum rf_device_enum : byte
    {
        Device_0 = 0,
        Device_1,
        Device_2,
    }
}
