/*
 * Blue is 0, Green 1 and Red 2, in BGR order, with Lum at 3.
 */
namespace testapplication
{
    public enum RedGreenBlueOrLum
    {
        Red = 2,
        Green = 1,
        Blue = 0,
        Lum = 3
    }
}
