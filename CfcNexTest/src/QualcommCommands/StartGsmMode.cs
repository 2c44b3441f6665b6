/*
 * Sends the GSM start-mode request. The header, reply checks and zero-status rule are all
 * inherited.
 */
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment;
using testcommandsharp;

namespace QualcommCommands
{
    public class StartGsmMode : GsmNonSignalingCommand
    {
        public StartGsmMode()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_START_MODE_REQ;
        }
    }
}
