/*
 * Values equal the version numbers 2 and 3; zero has no name.
 */
namespace testapplication
{
    public enum XoCalibrationCommandVersion
    {
        _2 = 2,
        _3 = 3
    }
}
