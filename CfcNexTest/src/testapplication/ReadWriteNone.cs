/*
 * None is 2, so the default value 0 is Read.
 */
namespace testapplication
{
    public enum ReadWriteNone
    {
        Read,
        Write,
        None
    }
}
