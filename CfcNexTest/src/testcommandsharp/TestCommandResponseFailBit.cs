/*
 * Pass is 0 and Fail is 1, so each value fits one bit.
 */
namespace testcommandsharp
{
    public enum TestCommandResponseFailBit
    {
        Pass,
        Fail
    }
}
