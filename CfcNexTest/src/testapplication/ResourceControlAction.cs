/*
 * Acquire or Release a resource, or open or close communication with it.
 */
namespace testapplication
{
    public enum ResourceControlAction
    {
        Acquire,
        Release,
        OpenCommunication,
        CloseCommunication
    }
}
