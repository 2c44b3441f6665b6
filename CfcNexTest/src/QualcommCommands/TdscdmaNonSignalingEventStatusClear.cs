using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a TD-SCDMA "Event Status Clear" (command 0x1295200) packet.
    /// Note this is a non-signaling command - not compatible with FTM_MODE_COMMON commands.
    /// </summary>
    public class TdscdmaNonSignalingEventStatusClear : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// Initializes a new instance of the TdscdmaNonSignalingEventStatusClear class.
        /// </summary>
        public TdscdmaNonSignalingEventStatusClear()
            : base() // command packet version is 0.
        {
            // No payload fields and no Build override, so the packet carries only the header.
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_BER_EVENT_STATUS_CLEAR_REQ;
        }
    }
}
