/*
 * Uses the same numbering as RedGreenBlueOrLum: Blue 0, Green 1, Red 2.
 */
namespace testapplication
{
    public enum RedGreenOrBlue
    {
        Red = 2,
        Green = 1,
        Blue = 0
    }
}
