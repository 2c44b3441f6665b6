/*
 * Asynchronous is 0 and Synchronous is 1, the same numbers EventCoordination uses.
 */
namespace testapplication
{
    public enum ConnectionCoordinationType
    {
        Asynchronous = 0,
        Synchronous = 1
    }
}
