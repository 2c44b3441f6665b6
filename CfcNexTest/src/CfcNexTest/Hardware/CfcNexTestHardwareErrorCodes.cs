/*
 * Defines the numeric results the hardware layer reports: zero for success and a block of negative
 * codes for read, serial-port, extender-board and equipment-lookup failures.
 */
using System.IO.Ports;
using System.Management;

using Pritatro.DraleBex.Conversions;



namespace CfcNexTest.Hardware
{
    #region Public Enums

    public enum CfcNexTestHardwareErrorCodes
    {
        NoError = 0,
        /// <summary>
        /// ERROR_NONE shares the value 0 with NoError, so the two names compare equal and
        /// converting 0 back to a name may give either one.
        /// </summary>
        ERROR_NONE = NoError,
        /// <summary>
        /// From here, each code is exactly one less than the code above it.
        /// </summary>
        UnhandledExceptionError = -7339999,
        UnknownError = -7339998,
        NoDataRead = -7339997,
        StopFlagNotFoundInResponseData = -7339996,
        TimeoutReachedBeforeExpectedTotalBytesWereRead = -7339995,
        UnknownReadDataError = -7339994,
        SerialCommunicationReadDataGenericExceptionError = -7339993,
        NoLedControllerSerialPort = -7339992,
        NoExtenderBoardSerialPort = -7339991,
        InvalidExtenderBoardChannelNumber = -7339990,
        InvalidExtenderBoardDrainState = -7339989,
        InvalidExtenderBoardCommandResponse = -7339988,
        InvalidExtenderBoardCurrentDetectionState = -7339987,
        InvalidExtenderBoardAuxOutState = -7339986,
        InvalidExtenderBoardUsbInputPowerState = -7339985,
        InvalidExtenderBoardChargerState = -7339984,
        NoDeviceConnectedToExtenderBoard = -7339983,
        DeviceIsDrawingLowCurrent = -7339982,
        InvalidExtenderBoardVersion = -7339981,
        InvalidExtenderBoardDataLineState = -7339980,
        InvalidExtenderBoardIDPinState = -7339979,
        UnsupportedFeatureOnExtenderBoxVersion = -7339978,
        NoPCEquipmentInfo = -7339977,
        NoUSBHubInfo = -7339976,
        NoPortPathPrefixInfo = -7339975,
        /// <summary>
        /// A reading not taken yet.
        /// </summary>
        ERROR_OUTPUT_UNINITIALIZED = -7339974,
        /// <summary>
        /// This is the lowest value in the block, one below ERROR_OUTPUT_UNINITIALIZED, so the next
        /// new code would go below it.
        /// </summary>
        CfcNexTestHardwareErrorCatchAll_Execute = -7339973
    }

    #endregion Public Enums
}
