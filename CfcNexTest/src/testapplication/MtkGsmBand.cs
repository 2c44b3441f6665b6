/*
 * GSM band selectors; no member takes the value 1 between 0 and 2.
 */
namespace testapplication
{
    public enum MtkGsmBand
    {
        GSM850_EGSM_DCS = 0,
        PCS = 2
    }
}
