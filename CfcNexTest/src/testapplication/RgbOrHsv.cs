/*
 * RGB (0) or HSV (1) color space.
 */
namespace testapplication
{
    public enum RgbOrHsv
    {
        RGB,
        HSV
    }
}
