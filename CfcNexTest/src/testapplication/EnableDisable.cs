/*
 * ENABLE is 0 and DISABLE is 1, the reverse of false and true.
 */
namespace testapplication
{
    public enum EnableDisable
    {
        ENABLE,
        DISABLE
    }
}
