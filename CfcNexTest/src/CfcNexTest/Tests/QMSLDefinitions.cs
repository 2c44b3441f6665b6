namespace CfcNexTest.Tests
{
    /// <summary>
    /// Values of the QMSL steps' connections and results.
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        /// The handle of a port that could not be opened.
        /// </summary>
        public const uint INVALID_OUT_PORT = 0;

        public enum ReturnValue
        {
            EXCEPTION = -7737990,
            FATALERROR = -7737989,
        }
    }

    /// <summary>
    /// The QMSL steps' failure codes.
    /// </summary>
    public static class Common
    {
        public enum Codes
        {
            PLTEST_FAR = -7737980,
            PLSERIALCREATE_DIAGPTR = -7737979,
            PLTEST_SPEC = -7737978,
            PLTEST_LOADFILE = -7737977,
            PLTEST_FTM = -7737976,
            PLTEST_ENCR_OFF = -7737975,
        }
    }

    public enum QMSLErrorCodes
    {
        PhoneNotConnected = -7737970,
        NotInOnlineMode = -7737969,
        SetFFBootModeFail = -7737968,
    }

    /// <summary>
    /// Sizes of the diag requests the QMSL steps send.
    /// </summary>
    public static class testcommands
    {
        /// <summary>
        /// The retrieve-info request: subsystem dispatch, subsystem, command and selector.
        /// </summary>
        public const short QMSL_DIAG_RETRIEVE_INFO_F = 4;
    }

    /// <summary>
    /// The QMSL library's status of a diag exchange.
    /// </summary>
    public enum enQLIB_ErrorTypes
    {
        enQLIB_ERR_NO_ERROR = 1,
    }

    /// <summary>
    /// The QMSL steps' helper results.
    /// </summary>
    public enum Error
    {
        QLIB_ERROR_NO_ERROR = 0,
    }

    public enum MMIStatusCode
    {
        kLogicalOperationError = -7737960,
    }

    public static class CfcNexTestErrorCodesMriMe
    {
        public const int TestPassedCode = 0;
    }

    public static class CfcNexTestErrorCodesCFCPC
    {
        public const int UnitDataSetWLANFormatInvalid = -7737950;
    }

    /// <summary>
    /// The test groups named in [Test] attributes.
    /// </summary>
    public static class TestGroup
    {
        public const string Empty = "";
        public const string UnitIdentifiers = "UNITIDENTIFIERS";
        public const string Wlan = "WLAN";
    }

    public static class CqaGroup
    {
        public const string Empty = "";
        public const string Bluetooth = "Bluetooth";
        public const string CfcVerification = "Cfc Verification";
        public const string Wlan = "Wlan";
    }

    /// <summary>
    /// The enter and exit lines of the step logs.
    /// </summary>
    public static class TraceComment
    {
        public const string ENTERING = "enter...";
        public const string EXITING = "exit...";
    }
}

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// Unit data set field names.
    /// </summary>
    public static class UnitDataSet
    {
        public const string EnumULMA1 = "ULMA1";
        public const string EnumWLAN = "WLAN";
    }
}

namespace Pritatro.CFCommon.CommandPacket
{
    /// <summary>
    /// NV item numbers.
    /// </summary>
    public enum NVItems
    {
        /// <summary>
        /// Factory data: the track id (30 characters) and the GSN (30 characters).
        /// </summary>
        NV_FACTORY_DATA_1_I = 2497,
    }
}
