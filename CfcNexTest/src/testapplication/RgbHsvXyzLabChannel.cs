/*
 * Three channels per space, in RgbHsvXyzLab order, so value / 3 gives that space.
 */
namespace testapplication
{
    public enum RgbHsvXyzLabChannel
    {
        Red,
        Green,
        Blue,
        Hue,
        Saturation,
        Value,
        X,
        Y,
        Z,
        L,
        A,
        B
    }
}
