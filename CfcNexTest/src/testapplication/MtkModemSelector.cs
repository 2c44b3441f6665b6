/*
 * A zero-based modem pick: FIRST_MODEM (0) or SECOND_MODEM (1).
 */
namespace testapplication
{
    public enum MtkModemSelector
    {
        FIRST_MODEM,
        SECOND_MODEM
    }
}
