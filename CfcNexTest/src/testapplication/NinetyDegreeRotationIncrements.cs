/*
 * Rotation steps whose values equal the angle in degrees, with the same number written as text in
 * each Description attribute.
 */
using System.ComponentModel;

namespace testapplication
{
    public enum NinetyDegreeRotationIncrements
    {
        [Description("0")]
        R_0 = 0,
        [Description("90")]
        R_90 = 90,
        [Description("180")]
        R_180 = 180,
        [Description("270")]
        R_270 = 270
    }
}
