/*
 * Audio calibration impedance given as a Raw (0) or a Calculated (1) value.
 */
namespace testapplication
{
    public enum InternalAudioCalImpedanceType
    {
        Raw,
        Calculated
    }
}
