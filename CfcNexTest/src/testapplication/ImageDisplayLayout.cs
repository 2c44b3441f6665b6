/*
 * Image layouts numbered 0 to 8. None is 6, not 0, so the default value is Horizontal.
 */
namespace testapplication
{
    public enum ImageDisplayLayout
    {
        Horizontal = 0,
        HorizonatlAnd75PctVertical = 1,
        Vertical = 2,
        VerticalAnd75PctHorizontal = 3,
        Background = 4,
        Hide = 5,
        None = 6,
        HorizontalNoStretch = 7,
        VerticalNoStretch = 8
    }
}
