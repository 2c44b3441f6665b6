/*
 * Model file columns, numbered 0 to 5 in declared order.
 */
namespace testapplication
{
    public enum ModelFileColumns
    {
        DIR,
        SOFTWARE,
        SOFTWARE_2,
        FLEX,
        FLEX2,
        FLEX_FILE
    }
}
