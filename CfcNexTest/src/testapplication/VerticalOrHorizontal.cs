/*
 * Orientation with explicit values: Horizontal is 0 and Vertical is 1.
 */
namespace testapplication
{
    public enum VerticalOrHorizontal
    {
        Horizontal = 0,
        Vertical = 1
    }
}
