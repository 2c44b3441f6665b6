/*
 * Sensitivity search is Off (0), Coarse (1) or Fine (2).
 */
namespace testapplication
{
    public enum RxSensitivitySearchModeType
    {
        Off = 0,
        Coarse = 1,
        Fine = 2
    }
}
