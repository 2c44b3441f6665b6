/*
 * Four choices valued 0 to 3; Test is the default zero.
 */
namespace testapplication
{
    public enum TestIdealBoth
    {
        Test,
        Ideal,
        Both,
        None
    }
}
