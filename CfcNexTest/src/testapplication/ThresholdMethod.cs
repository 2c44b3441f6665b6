/*
 * Two threshold modes: NORMAL is explicitly 0, the adaptive mode 1.
 */
namespace testapplication
{
    public enum ThresholdMethod
    {
        NORMAL = 0,
        ADAPTIVE_THRESHOLD_LOCAL_MAXIMUMS
    }
}
