/*
 * BRIGHT (0) or DARK (1); RemoveColorExpansionMethod reuses both values.
 */
namespace testapplication
{
    public enum ROIExpansionMethod
    {
        BRIGHT,
        DARK
    }
}
