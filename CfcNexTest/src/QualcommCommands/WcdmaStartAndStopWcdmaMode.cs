using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a "Start WCDMA Mode" (command 4096) packet.
    /// </summary>
    public class StartWcdmaMode : WcdmaNonSignalingCommand
    {
        public StartWcdmaMode()
            : base()
        {
            // No payload; the start result is reported by the start mode event, not by this
            // response.
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_START_MODE_REQ;
        }
    }

    // FTM_WCDMA_BER_STOP_MODE_REQ (command 0) sub-command packet.  No additional payload bytes.
    /// <summary>
    /// A specific implementation of a "Stop WCDMA Mode" (command 0) packet.
    /// </summary>
    public class StopWcdmaMode : WcdmaNonSignalingCommand
    {
        public StopWcdmaMode()
            : base() // command packet version is 0.
        {
            // Also no payload; only the header and sub-command ID are sent.
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_STOP_MODE_REQ;
        }
    }
}
