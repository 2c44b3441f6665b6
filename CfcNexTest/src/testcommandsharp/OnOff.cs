/*
 * Byte-backed so each value fits one byte: Off is 0, On is 1.
 */
namespace testcommandsharp
{
    public enum OnOff : byte
    {
        Off,
        On
    }
}
