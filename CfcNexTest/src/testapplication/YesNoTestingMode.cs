/*
 * Adds DeterminedByTestingMode, value 2, after No at 0 and Yes at 1.
 */
namespace testapplication
{
    public enum YesNoTestingMode
    {
        No,
        Yes,
        DeterminedByTestingMode
    }
}
