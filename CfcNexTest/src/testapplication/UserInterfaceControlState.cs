/*
 * Three control actions: Off is 0, On is 1, Toggle is 2.
 */
namespace testapplication
{
    public enum UserInterfaceControlState
    {
        Off,
        On,
        Toggle
    }
}
