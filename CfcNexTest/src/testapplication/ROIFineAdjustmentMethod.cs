/*
 * Fine adjustment: NONE (0), XY_OFFSETS or FIND_EXTENSION_FEATURE.
 */
namespace testapplication
{
    public enum ROIFineAdjustmentMethod
    {
        NONE,
        XY_OFFSETS,
        FIND_EXTENSION_FEATURE
    }
}
