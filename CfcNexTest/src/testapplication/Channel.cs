/*
 * Picks channel One or Two; their values are 0 and 1, not 1 and 2.
 */
namespace testapplication
{
    public enum Channel
    {
        One,
        Two
    }
}
