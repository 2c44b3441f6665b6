/*
 * Response kind; NOT_SET is 0, so the default value is unset.
 */
namespace testapplication
{
    public enum MaiTellRespType
    {
        NOT_SET,
        STRING,
        DOUBLE
    }
}
