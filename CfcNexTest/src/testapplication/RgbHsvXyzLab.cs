/*
 * Color spaces RGB, HSV, XYZ and LAB, numbered 0 to 3.
 */
namespace testapplication
{
    public enum RgbHsvXyzLab
    {
        RGB,
        HSV,
        XYZ,
        LAB
    }
}
