/*
 * SINGLE_MODEM is 0 and DUAL_MODEM is 1, each one less than the modem count.
 */
namespace testapplication
{
    public enum MtkModemNumber
    {
        SINGLE_MODEM = 0,
        DUAL_MODEM = 1
    }
}
