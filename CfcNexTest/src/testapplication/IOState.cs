/*
 * Low is 0 and High is 1, so a cast gives the bit level.
 */
namespace testapplication
{
    public enum IOState
    {
        High = 1,
        Low = 0
    }
}
