/*
 * NULL (0), ON, OFF or BOTH; the default value is NULL.
 */
namespace testapplication
{
    public enum ReleaseImageParameter
    {
        NULL,
        ON,
        OFF,
        BOTH
    }
}
