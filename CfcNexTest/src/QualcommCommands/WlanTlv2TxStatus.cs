/*
 * Sends a TX-status command whose stop-transmit and need-report values come from its two YesNo
 * properties, with no PHY id. Build clears the queue, adds the two values and calls the base
 * Build.
 */
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlv2TxStatus : WlanTlv2
    {
        [TestCommandInput(Position = 0)]
        public YesNo StopTx { get; set; }

        public YesNo NeedReport { get; set; }

        public WlanTlv2TxStatus()
        {
            this.SendCommandCode     = Tlv2CommandCode.CMD_TXSTATUS;
            this.SendCommandSignature = 1786600363u;
            this.ResponseCommandCode = Tlv2CommandCode.CMD_TXSTATUSRSP;
        }

        public override int Build()
        {
            SendParameters.Clear();

            // StopTx is queued before NeedReport, the same order that the Off-mode transmit
            // builders use.
            AddParameter(Tlv2Parameter.CodeType.PARM_STOPTX, this.StopTx);
            AddParameter(Tlv2Parameter.CodeType.PARM_NEEDREPORT, this.NeedReport);

            base.Build();

            return 0;
        }
    }
}
