/*
 * Sampling reasons with explicit numbers. Off is -1, so the default value 0 is Skipped, and the
 * other reasons run from 1 to 12.
 */
namespace testapplication
{
    public enum SamplingReason
    {
        Off = -1,
        Skipped = 0,
        Unknown = 1,
        SecondRunUnit = 2,
        LineFailLimit = 3,
        LocalFailLimit = 4,
        InitialTestLimit = 5,
        Percent = 6,
        Quality = 7,
        ManuallyDisabled = 8,
        WorstCase = 9,
        WorstCasePercent = 10,
        WorstCaseMargin = 11,
        TotalPercent = 12
    }
}
