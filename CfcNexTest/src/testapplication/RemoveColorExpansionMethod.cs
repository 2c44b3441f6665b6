/*
 * BRIGHT and DARK copy the ROIExpansionMethod values, so casts between the two keep their meaning;
 * BOTH is -1.
 */
namespace testapplication
{
    public enum RemoveColorExpansionMethod
    {
        BOTH = -1,
        BRIGHT = ROIExpansionMethod.BRIGHT,
        DARK = ROIExpansionMethod.DARK
    }
}
