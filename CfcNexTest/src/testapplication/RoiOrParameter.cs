/*
 * Take a value from a Roi (0) or from a Parameter (1).
 */
namespace testapplication
{
    public enum RoiOrParameter
    {
        Roi,
        Parameter
    }
}
