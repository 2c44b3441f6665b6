/*
 * Three view modes valued 0 to 2; Production is the default zero.
 */
namespace testapplication
{
    public enum ViewModeType
    {
        Production,
        Diagnostic,
        Design
    }
}
