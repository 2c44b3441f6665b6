using System.Diagnostics;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Result codes of the APK command steps (Commands.cs).
    /// </summary>
    public static class TestErrorCodes
    {
        public const int Success = 0;
        public const int Generic = (int)CfcNexTestErrorCodes.Generic;
        public const int APKReturnedFailure = (int)CfcNexTestErrorCodes.APKReturnedFailure;
        public const int BizSystemBLVersionDoesNotMatchPhoneValue = (int)CfcNexTestErrorCodes.BizSystemBLVersionDoesNotMatchPhoneValue;
        public const int BizSystemIMEIDoesNotMatchPhoneValue = (int)CfcNexTestErrorCodes.BizSystemIMEIDoesNotMatchPhoneValue;
        public const int BizSystemMEIDDoesNotMatchPhoneValue = (int)CfcNexTestErrorCodes.BizSystemMEIDDoesNotMatchPhoneValue;
        public const int BizSysytemFlexVersionDoesNotMatchPhoneValue = (int)CfcNexTestErrorCodes.BizSysytemFlexVersionDoesNotMatchPhoneValue;
        public const int PhoneBPAPKVersionIsInvalid = (int)CfcNexTestErrorCodes.PhoneBPAPKVersionIsInvalid;
        public const int TestDLoadStopActivityFailure = (int)CfcNexTestErrorCodes.TestDLoadStopActivityFailure;
        public const int TestGetAirModeIsFailure = (int)CfcNexTestErrorCodes.TestGetAirModeIsFailure;
        public const int TestIMEIIsInvalid = (int)CfcNexTestErrorCodes.TestIMEIIsInvalid;
        public const int TestIdentifierNotSupported = (int)CfcNexTestErrorCodes.TestIdentifierNotSupported;
        public const int TestMEIDIsInvalid = (int)CfcNexTestErrorCodes.TestMEIDIsInvalid;
        public const int TestSwVersionDoesNotMatchBizSystem = (int)CfcNexTestErrorCodes.TestSwVersionDoesNotMatchBizSystem;
    }

    /// <summary>
    /// Result codes of the APK NFC/SIM steps and the public-key checks.
    /// </summary>
    public static class ErrorCodes
    {
        public const int TESTING_PASSED = 0;
        public const int NoError = 0;
        public const int NO_ERROR = 0;
        public const int UnexpectedError = (int)CfcNexTestErrorCodes.UnexpectedError;
        public const int GeneralError = (int)CfcNexTestErrorCodes.GeneralError;
        public const int GENERIC_CATCH_EXCEPTION = (int)CfcNexTestErrorCodes.GENERIC_CATCH_EXCEPTION;
        public const int STOP_ACTIVITY_FAIL = (int)CfcNexTestErrorCodes.STOP_ACTIVITY_FAIL;
        public const int NET_CONFIG_FAIL = (int)CfcNexTestErrorCodes.NET_CONFIG_FAIL;
        public const int CATEGORY_NFC_NETWORK = (int)CfcNexTestErrorCodes.CATEGORY_NFC_NETWORK;
        public const int CATEGORY_SIM_CARD_NUMBER_FAILED = (int)CfcNexTestErrorCodes.CATEGORY_SIM_CARD_NUMBER_FAILED;
        public const int ENABLE_NFC_FAIL = (int)CfcNexTestErrorCodes.ENABLE_NFC_FAIL;
        public const int DISABLE_NFC_FAIL = (int)CfcNexTestErrorCodes.DISABLE_NFC_FAIL;
        public const int GET_STATE_NFC_FAIL = (int)CfcNexTestErrorCodes.GET_STATE_NFC_FAIL;
        public const int GET_SECURE_ELEMENT_ID_NFC_FAIL = (int)CfcNexTestErrorCodes.GET_SECURE_ELEMENT_ID_NFC_FAIL;
        public const int SET_SECURE_ELEMENT_ID_NFC_FAIL = (int)CfcNexTestErrorCodes.SET_SECURE_ELEMENT_ID_NFC_FAIL;
        public const int ENABLE_SECURE_ELEMENT_ID_NFC_FAIL = (int)CfcNexTestErrorCodes.ENABLE_SECURE_ELEMENT_ID_NFC_FAIL;
        public const int DISABLE_SECURE_ELEMENT_ID_NFC_FAIL = (int)CfcNexTestErrorCodes.DISABLE_SECURE_ELEMENT_ID_NFC_FAIL;
    }

    /// <summary>
    /// Result codes of the CSR steps.
    /// </summary>
    public static class TestResultEnum
    {
        public const int TestPassed = 0;
        public const int TestError = (int)CfcNexTestErrorCodes.TestError;
    }

    /// <summary>
    /// Result codes of the FSAC/MSD steps.
    /// </summary>
    public static class NexTestReturnCodes
    {
        public const int RETURN_CODE_SUCCESS = 0;
    }

    /// <summary>
    /// Raw results of the fastboot steps.
    /// </summary>
    public static class PhoneConstants
    {
        public const int TEST_RAW_RESULT_PASSED = 0;
        public const int TEST_RAW_RESULT_CANCELED = 2;
        public const int TEST_RAW_RESULT_SKIPPED = 3;
    }

    /// <summary>
    /// Result codes and separators of the USB-port, driver and personalization steps.
    /// </summary>
    public static class Constants
    {
        public const int SUCCESS = 0;
        public const int FUNCTION_PASS = 0;
        public const int TEST_SKIPPED = 3;
        public const int SYSTEMATIC_ERR = (int)CfcNexTestErrorCodes.SYSTEMATIC_ERR;
        public const int SYSTEMATIC_EXCEPTION = (int)CfcNexTestErrorCodes.SYSTEMATIC_EXCEPTION;
        public const string SEMICOLON = ";";
        public const string COMMA = ",";
    }

    /// <summary>
    /// Results of the battery steps.
    /// </summary>
    public static class TestOutcome
    {
        public const int TEST_PASSED = 0;
        public const int TEST_SKIPPED = 3;
    }

    /// <summary>
    /// Log texts of the 8960Pro subsidy-lock steps.
    /// </summary>
    public static class LogConstants
    {
        public const string EnterMessage = "enter...";
        public const string ExitMessage = "exit...";
        public const string ExceptionRaisedMessage = "exception raised";
    }

    /// <summary>
    /// Test group names.
    /// </summary>
    public static class TCCConstants
    {
        public const string GROUP_UNIT_IDENTIFIERS = "UNIT_IDENTIFIERS";
    }

    /// <summary>
    /// Test CQA group names.
    /// </summary>
    public static class CqaGroups
    {
        public const string IMEI = "IMEI";
    }

    /// <summary>
    /// Test group names.
    /// </summary>
    public static class TESTGROUPS
    {
        public const string RTC = "RTC";
        public const string ROUTE = "ROUTE";
        public const string SECURITY = "SECURITY";
    }

    /// <summary>
    /// Test CQA group names.
    /// </summary>
    public static class TESTCQAGROUP
    {
        public const string PROGRAMMING_ISSUE = "Programming Issue";
        public const string POWERUP = "Power Up";
        public const string SECURITY = "Security";
    }

    /// <summary>
    /// Result codes of the ringtone and Google-drive APK steps.
    /// </summary>
    public static class GeneralErrorCodes
    {
        public const int ERR_NONE = 0;
    }

    /// <summary>
    /// Result codes of the diag steps.
    /// </summary>
    public static class IDiagErrors
    {
        public const int Success = 0;
        public const int ErrorGeneral = (int)CfcNexTestErrorCodes.ErrorGeneral;
    }

    /// <summary>
    /// Results written to ResultReading.
    /// </summary>
    public static class TestResult
    {
        public const int SKIP = 3;
    }

    /// <summary>
    /// Pass and skip results of the APK and TCMD steps.
    /// </summary>
    public static class PreConditionAction
    {
        public const int Pass = 0;
        public const int Skip = 3;
    }

    /// <summary>
    /// Result codes of the interface-arrival steps.
    /// </summary>
    public static class eTestErrorCode
    {
        public const int NO_FAILURE = 0;
    }

    /// <summary>
    /// Status of the 8992 subsidy-lock reads.
    /// </summary>
    public static class PSRstatus
    {
        public const int PSR_STATUS_OKAY = 0;
    }

    /// <summary>
    /// Result codes of the NexTest-generated lock-code steps.
    /// </summary>
    public static class testExceptions
    {
        public const int TEST_PASS = 0;
        public const int TEST_PASS_BUT_WITH_TEST_SPECIFICATION_OUT_OF_LIMITS = (int)CfcNexTestErrorCodes.TEST_PASS_BUT_WITH_TEST_SPECIFICATION_OUT_OF_LIMITS;
        public const int TEST_EXCUTION_PROGRAM_ERROR = (int)CfcNexTestErrorCodes.TEST_EXCUTION_PROGRAM_ERROR;
        public const int TEST_EXCUTION_RANDOM_KEY_GENERATION_FAILED = (int)CfcNexTestErrorCodes.TEST_EXCUTION_RANDOM_KEY_GENERATION_FAILED;
    }

    /// <summary>
    /// Readings of the modem-version steps: the modem build type found.
    /// </summary>
    public static class ModemResults
    {
        public const int Fail = -1;
        public const int Retail = 1;
        public const int Engg = 2;
    }

    /// <summary>
    /// Result codes of the Samsung TCMD steps.
    /// </summary>
    public static class ReturnErrorCode
    {
        public const int NoError = 0;
    }

    /// <summary>
    /// Result codes of the Medfield steps.
    /// </summary>
    public static class DataAccessConstants
    {
        public const int OK = 0;
    }

    /// <summary>
    /// Result codes the APK command steps log to the data system (Commands.cs).
    /// </summary>
    public static class Helper
    {
        public static class DataLoggingErrorCodes
        {
            public const int APKReturnedFailure = (int)CfcNexTestErrorCodes.DataLoggingAPKReturnedFailure;
        }
    }

    /// <summary>
    /// Wait times of the interface-arrival and removal steps, in milliseconds.
    /// </summary>
    public struct WaitDataStruct
    {
        public enum WAIT_TIMEOUT
        {
            TIMEOUT_30SEC = 30000
        }
    }

    /// <summary>
    /// The diag command code of the asynchronous GSDI response: it comes as an event report (0x60).
    /// </summary>
    public enum QcDiagCommandSubsystemIds : byte
    {
        GsdiAsynResponse = 0x60
    }

    /// <summary>
    /// Command status of the FTM UIM commands.
    /// </summary>
    public enum Rsp_FTM_UIM_Status : uint
    {
        RSP_FTM_UIM_CMD_SUCCESS = 0
    }

    /// <summary>
    /// Cached activation status of a UIM application slot (VerifySIMCardNotInserted checks it is 1).
    /// </summary>
    public enum Rsp_FTM_UIM_SLOT_ACTIVATION_STATUS : byte
    {
        RSP_FTM_UIM_SLOT_NOT_ACTIVATED = 1
    }

    /// <summary>
    /// NV item numbers.
    /// </summary>
    public enum NvItems
    {
        NV_FTM_MODE = 453
    }

    /// <summary>
    /// Status of an NV item read: NvItemNotSet is the item that was never written (inactive).
    /// </summary>
    public enum NvItemStatusEnum
    {
        NvItemDone = 0,
        NvItemNotSet = 5
    }
}
