/*
 * The product comparison value comes from a Parameter (0) or from the ModelFile (1).
 */
namespace testapplication
{
    public enum HardWareIDLocationForProductComparisonValue
    {
        Parameter,
        ModelFile
    }
}
