using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Assigns a traffic channel. The payload is the slot byte followed by the mode byte.
    /// </summary>
    public class GsmChannelAssign : GsmNonSignalingCommand
    {
        // Inputs...
        public FTM_GSM_BER_Slot_Enum Slot { get; set; }
        public FTM_GSM_BER_Channel_Modes_Enum Mode { get;set; }

        public GsmChannelAssign()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_CHANNEL_ASSIGN_REQ;
        }

        public override int Build()
        {
            // The base command header will already be added prior to this procedure call.
            SendDataBytes.Add((byte)Slot);
            SendDataBytes.Add((byte)Mode);

            return (int)TestCommandErrorCode.NoError;
        }

    } // end of GsmChannelAssign class

} // end of namespace QualcommCommands
