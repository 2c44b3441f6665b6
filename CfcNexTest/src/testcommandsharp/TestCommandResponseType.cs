/*
 * solicited is 0, the default value, and unsolicited is 1.
 */
namespace testcommandsharp
{
    public enum TestCommandResponseType
    {
        solicited,
        unsolicited
    }
}
