/*
 * Three-way setting: Always (0), Fail (1) or Never (2).
 */
namespace testapplication
{
    public enum AlwaysFailNeverParameter
    {
        Always,
        Fail,
        Never
    }
}
