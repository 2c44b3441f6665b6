/*
 * Marks a message as a request, value 0, or a response, value 1.
 */
namespace testcommandsharp
{
    public enum TestCommandRequestResponseIndicator
    {
        CommandRequest,
        CommandResponse
    }
}
