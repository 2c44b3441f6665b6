/*
 * Choice of Start (0) or Stop (1).
 */
namespace testapplication
{
    public enum StartStopParameter
    {
        Start,
        Stop
    }
}
