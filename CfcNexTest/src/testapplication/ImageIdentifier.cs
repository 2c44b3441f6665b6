/*
 * Image slots; Orig_3 is 3 and comes after Marked_up at 2.
 */
namespace testapplication
{
    public enum ImageIdentifier
    {
        Orig = 0,
        Orig_2 = 1,
        Marked_up = 2,
        Orig_3 = 3
    }
}
