/*
 * Two ways to find a device: RECTANGULAR (0) or WATCH_FACE (1).
 */
namespace testapplication
{
    public enum FindDeviceMethod
    {
        RECTANGULAR,
        WATCH_FACE
    }
}
