using System.Runtime.InteropServices;

namespace QualcommCommands
{
    /// <summary>
    /// Diag command codes, command parameters and log codes used by the Qualcomm commands.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Diag command codes (the first byte of a request and of its reply).
        /// </summary>
        public enum CommandCodes : byte
        {
            EVENT_REPORT_CONTROL = 0x60,
            EVENT_GET_MASK = 0x81,
            EVENT_SET_MASK = 0x82,
        }

        /// <summary>
        /// Values returned by a command's Build.
        /// </summary>
        public enum CommandCodeParameters
        {
            QC_STATUS_SUCCESS = 0,
        }

        /// <summary>
        /// Diagnostic log codes (see DiagnosticLogCode).
        /// </summary>
        public enum LogCodes : ushort
        {
            QC_LOG_BT_LMP = DiagnosticLogCode.Bluetooth,
            TDSCDMA_FW_UL_REPORT = DiagnosticLogCode.TdscdmaFwUplinkReport,
        }

        /// <summary>
        /// Bluetooth HCI event code and command op code of the Bluetooth test statistics log.
        /// </summary>
        public enum BluetoothHci : byte
        {
            HCI_TEST = 0x04,
            HCI_EVENT = 0xFF,
        }

        /// <summary>
        /// EFS subsystem command codes (see EFS2_CMD_Enum).
        /// </summary>
        public enum EfsSubsystemCommands : byte
        {
            EFS_SYNC_NO_WAIT = EFS2_CMD_Enum._EFS2_DIAG_SYNC_NO_WAIT,
            EFS_SYNC_GET_STATUS = EFS2_CMD_Enum._EFS2_DIAG_GET_SYNC_STATUS,
        }

        /// <summary>
        /// Status of an EFS sync; 0 means the sync is still pending.
        /// </summary>
        public enum EfsSyncStatus : byte
        {
            DONE_OK = 1,
        }

        /// <summary>
        /// Versions of the TD-SCDMA firmware uplink report log.
        /// </summary>
        public enum TdscdmaFwUplinkReportVersions : byte
        {
            FIELDS_FOR_G1_G6_V03 = 3,
        }
    }

    /// <summary>
    /// Diag error reply codes (first byte of a reply whose second byte echoes the command code)
    /// and CDMA band classes.
    /// </summary>
    public static class DIAGNOSTIC_COMMANDS
    {
        public const byte DIAG_BAD_CMD_F = 0x13;
        public const byte DIAG_BAD_PARM_F = 0x14;
        public const byte DIAG_BAD_LEN_F = 0x15;
        public const byte DIAG_BAD_SPC_MODE_F = 0x42;

        public const byte CAI_BAND_CLASS_0 = 0;
        public const byte CAI_BAND_CLASS_1 = 1;
        public const byte CAI_BAND_CLASS_10 = 10;
        public const byte CAI_BAND_CLASS_14 = 14;
        public const byte CAI_BAND_CLASS_15 = 15;
    }

    /// <summary>
    /// Response codes of Qualcomm diag replies that are reported as a TestCommandResponseCode;
    /// the values lie above the test command response codes.
    /// </summary>
    public enum QualcommDiagResponseCode : byte
    {
        AcknowledgeError = 252,
    }

    /// <summary>
    /// Helpers for parsing diag replies.
    /// </summary>
    public static class NexTestLibrary
    {
        /// <summary>
        /// Returns the size in bytes of the value's type, i.e. how far a parse index moves past it.
        /// </summary>
        public static ushort GetSize<T>(T value) where T : struct
        {
            return (ushort)Marshal.SizeOf(typeof(T));
        }
    }
}
