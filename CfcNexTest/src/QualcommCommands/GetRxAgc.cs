/*
 * Sends the _FTM_GET_RX_AGC sub-command with no payload bytes, then reads RxAgc as an unsigned
 * 16-bit value starting at byte 6 of the reply.
 */
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class GetRxAgc : RfCommand
    {
        public ushort RxAgc { get; set; }

        public GetRxAgc()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GET_RX_AGC;
        }

        public override int Build()
        {
            return (int)TestCommandErrorCode.OK;
        }

        protected override void ParseResponseData()
        {
            RxAgc = ReceivedDataBytes.ToUInt16(6);
        }
    }
}
