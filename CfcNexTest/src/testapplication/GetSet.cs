/*
 * Chooses the Get (0) or the Set (1) form of an operation.
 */
namespace testapplication
{
    public enum GetSet
    {
        Get,
        Set
    }
}
