/*
 * Two reading sources on an explicit int base: VOLTAGE 0, DVM 1.
 */
namespace testapplication
{
    public enum VoltageReadingType : int
    {
        VOLTAGE,
        DVM
    }
}
