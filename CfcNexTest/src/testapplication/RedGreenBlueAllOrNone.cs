/*
 * None is 0 and All is 1; the single colors follow at 2 to 4.
 */
namespace testapplication
{
    public enum RedGreenBlueAllOrNone
    {
        None = 0,
        All = 1,
        Red = 2,
        Green = 3,
        Blue = 4
    }
}
