/*
 * The four spaces of RgbHsvXyzLab with the same numbers, plus xyY at 4.
 */
namespace testapplication
{
    public enum RgbHsvXyzLabxyY
    {
        RGB,
        HSV,
        XYZ,
        LAB,
        xyY
    }
}
