/*
 * Hue, Saturation and Value channels, numbered 0, 1 and 2.
 */
namespace testapplication
{
    public enum HsvChannel
    {
        Hue,
        Saturation,
        Value
    }
}
