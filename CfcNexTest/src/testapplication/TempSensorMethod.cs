/*
 * Temperature is read by BATCH (0) or by TEMP_TEST_COMMAND (1).
 */
namespace testapplication
{
    public enum TempSensorMethod
    {
        BATCH,
        TEMP_TEST_COMMAND
    }
}
