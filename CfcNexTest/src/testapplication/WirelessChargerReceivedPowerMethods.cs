/*
 * Two lower-level power reading methods: TI_IO_CONTOLLER is 0, TEST_COMMAND_RDWR_REG is 1.
 */
namespace testapplication
{
    public enum WirelessChargerReceivedPowerMethods
    {
        //lower level methods
        TI_IO_CONTOLLER,
        TEST_COMMAND_RDWR_REG
    }
}
