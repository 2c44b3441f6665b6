/*
 * No is 0 and Yes is 1, so No is the default.
 */
namespace testapplication
{
    public enum YesNoParameter
    {
        No,
        Yes
    }
}
