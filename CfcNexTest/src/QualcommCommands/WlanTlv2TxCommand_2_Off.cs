/*
 * Sends a TX-status command that can stop transmission on one PHY. Build always queues the PHY id.
 * Only when TxMode is Off does it add stop-transmit and need-report, each set to 1; any other mode
 * sends the PHY id alone. It shares its command code, signature and CMD_TXSTATUSRSP reply with the
 * plain status command.
 */
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlv2TxCommand_2_Off : WlanTlv2
    {
        public enum TxModeType : byte
        {
            Off = 0,
            Sine = 1,
            Frame = 2,
            TX99 = 3,
            TX100 = 4,
            CWTONE = 7,
            CLPCPKT = 8
        }

        [TestCommandInput(Position = 0)]
        public PhysicalIdType PhysicalID { get; set; }

        [TestCommandInput(Position = 1)] 
        public TxModeType TxMode { get; set; }


        public WlanTlv2TxCommand_2_Off()
        {
            // This builder sends CMD_TXSTATUS rather than CMD_TX and expects a CMD_TXSTATUSRSP
            // reply.
            this.SendCommandCode = Tlv2CommandCode.CMD_TXSTATUS;

            this.SendCommandSignature = 1786600363u;

            this.ResponseCommandCode = Tlv2CommandCode.CMD_TXSTATUSRSP;

        }

        public override int Build()
        {
            SendParameters.Clear();

            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, this.PhysicalID);

            // For modes other than Off, no stop or report flags are queued.
            if (this.TxMode == WlanTlv2TxCommand_2_Off.TxModeType.Off)
            {
                AddParameter(Tlv2Parameter.CodeType.PARM_STOPTX, 1);
                AddParameter(Tlv2Parameter.CodeType.PARM_NEEDREPORT, 1);
            }
            base.Build();

            return 0;
        }
    }
}
