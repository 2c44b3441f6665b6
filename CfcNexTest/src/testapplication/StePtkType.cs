/*
 * None (0), All (1), or one of three model types.
 */
namespace testapplication
{
    public enum StePtkType
    {
        None,
        All,
        M570,
        M5730,
        M700
    }
}
