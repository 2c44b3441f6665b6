/*
 * Two comparison sources: ModelFile is 0 and TecFileParameters is 1.
 */
namespace testapplication
{
    public enum UTAGItemFieldValueCompareLocation
    {
        ModelFile,
        TecFileParameters
    }
}
