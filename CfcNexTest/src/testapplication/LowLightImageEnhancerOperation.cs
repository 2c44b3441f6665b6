/*
 * Combining operation: Add, Maximum, Minimum or Average, numbered 0 to 3.
 */
namespace testapplication
{
    public enum LowLightImageEnhancerOperation
    {
        Add,
        Maximum,
        Minimum,
        Average
    }
}
