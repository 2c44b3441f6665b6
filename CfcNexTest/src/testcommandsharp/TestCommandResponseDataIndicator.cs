/*
 * noDataToFollow is 0, the default, and DataToFollow is 1.
 */
namespace testcommandsharp
{
    public enum TestCommandResponseDataIndicator
    {
        noDataToFollow,
        DataToFollow
    }
}
