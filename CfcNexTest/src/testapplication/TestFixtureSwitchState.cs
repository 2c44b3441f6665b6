/*
 * Five switch states valued 0 to 4; Open is the default zero.
 */
namespace testapplication
{
    public enum TestFixtureSwitchState
    {
        Open,
        Closed,
        Undetermined,
        NotYetDefined,
        Unsupported
    }
}
