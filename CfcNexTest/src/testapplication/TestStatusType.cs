/*
 * Fourteen run states valued 0 to 13 in declaration order; Passed is zero, so it is the enum's
 * default value.
 */
namespace testapplication
{
    public enum TestStatusType
    {
        Passed,
        Failed,
        Aborted,
        Skipped,
        Testing,
        Idle,
        Paused,
        ScanningForDut,
        ScanningDutBarcode,
        RunningExitHandler,
        TestingAndFinishedTest,
        DidNotTestYet,
        Error,
        SkippedBecauseProductModelDoesNotSupportTest
    }
}
