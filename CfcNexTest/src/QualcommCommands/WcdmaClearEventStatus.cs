using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WCDMA "Event Status Clear" (command 15) packet.
    /// </summary>
    public class WcdmaClearEventStatus : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Initializes a new instance of the WcdmaClearEventStatus class.
        /// </summary>
        public WcdmaClearEventStatus() // low level subsystem dispatch command
        {
            // No Build override; the packet is the header with no payload.
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_BER_EVENT_STATUS_CLEAR_REQ;
        }
    }
}
