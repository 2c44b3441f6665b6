/*
 * The version comparison value comes from Specs (0) or from the ModelFile (1).
 */
namespace testapplication
{
    public enum HardWareIDLocationForVersionComparisonValue
    {
        Specs,
        ModelFile
    }
}
