/*
 * When a loop test stops: on a count, on pass or on fail, either alone or combined.
 */
namespace testapplication
{
    public enum LoopTestStopConditionType
    {
        OnDefinedLoopCount,
        OnPass,
        OnPassOrDefinedLoopCount,
        OnFail,
        OnFailOrDefinedLoopCount
    }
}
