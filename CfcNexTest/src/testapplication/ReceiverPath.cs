/*
 * Receiver path choices numbered 0 to 4; Main is 0 and is therefore the default.
 */
namespace testapplication
{
    public enum ReceiverPath
    {
        Main,
        Diversity,
        Both,
        SimultaneousVoice,
        MainWithNoDiversity
    }
}
