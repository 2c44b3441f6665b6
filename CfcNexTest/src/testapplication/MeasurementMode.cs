/*
 * Measurement step: INIT (0), FETCH (1) or READ (2).
 */
namespace testapplication
{
    public enum MeasurementMode
    {
        INIT,
        FETCH,
        READ
    }
}
