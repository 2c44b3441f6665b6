/*
 * Real system time (0) or CPU-relative time (1).
 */
namespace testapplication
{
    public enum RtcClockType
    {
        REAL_SYSTEM_TIME,
        CPU_RELATIVE_TIME
    }
}
