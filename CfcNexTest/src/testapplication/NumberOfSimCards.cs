/*
 * Each value equals its SIM card count, from 0 to 4.
 */
namespace testapplication
{
    public enum NumberOfSimCards
    {
        ZeroSimCards = 0,
        OneSimCard = 1,
        TwoSimCards = 2,
        ThreeSimCards = 3,
        FourSimCards = 4
    }
}
