/*
 * Initialize (0) or Free (1), choosing between the setup step and the release step.
 */
namespace testapplication
{
    public enum InitOrFree
    {
        Initialize,
        Free
    }
}
