/*
 * Sends the GSM start-idle-mode request with no payload, relying on the inherited header and reply
 * checks.
 */
using Pritatro.NexTestEquipment;
using testcommandsharp;

namespace QualcommCommands
{
    // P0.8 Start GSM idle mode
    public class StartGsmIdleMode : GsmNonSignalingCommand
    {
        public StartGsmIdleMode()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_START_IDLE_MODE_REQ;
        }
    }
}
