/*
 * Red is 0 here, unlike RedGreenOrBlue where Red is 2.
 */
namespace testapplication
{
    public enum RgbHsvChannel
    {
        Red, 
        Green, 
        Blue,
        Hue,
        Saturation,
        Value
    }
}
