/*
 * Byte-backed flag with Stop as 0 and Start as 1.
 */
namespace testcommandsharp
{
    public enum StartStop : byte
    {
        Stop,
        Start
    }
}
