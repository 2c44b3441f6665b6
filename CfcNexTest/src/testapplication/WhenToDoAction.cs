/*
 * Five trigger conditions valued 0 to 4; Never is the default zero.
 */
namespace testapplication
{
    public enum WhenToDoAction
    {
        Never,
        Always,
        OnPass,
        OnFail,
        OnAbort
    }
}
