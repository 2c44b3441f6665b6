/*
 * Off is 0 and On is 1, matching false and true.
 */
namespace testapplication
{
    public enum OnOffState
    {
        Off,
        On
    }
}
