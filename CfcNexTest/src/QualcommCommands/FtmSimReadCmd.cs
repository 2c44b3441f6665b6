/*
 * Builds a SIM read request for the UIM diagnostic subsystem and reads back a command status and a
 * transaction id. The constructor fixes the group, the subsystem and a subsystem command code of
 * zero. Build appends the caller-set fields in a fixed order after whatever header the base class
 * writes.
 */
using Pritatro.DraleBex.Conversions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using testcommandsharp;

namespace QualcommCommands
{
    public class FtmSimReadCmd : GsdiDiagCommands
    {
        public byte SimSlotNumber { get; set; }
        public byte SimAppIdLen { get; set; }
        public List<byte> SimAppId { get; set; }
        public uint SimElementaryFile { get; set; }
        public byte SimpleReq { get; set; }
        public byte SimIndexMode { get; set; }
        public ushort SimOffset { get; set; }
        public ushort SimRecNum { get; set; }
        public ushort SimDataLen { get; set; }
        public List<byte> EfsFilename { get; set; }
        public uint CmdStatus { get; set; }

        public FtmSimReadCmd()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_UIMDIAG;
            SubsystemCommandCode = 0x00;
        }

        public override int Build()
        {
            // Fields go out in declaration order. SimAppIdLen is sent exactly as set and is not
            // derived from SimAppId.Count. SimAppId and EfsFilename must be non-null, or ToArray
            // throws.
            SendDataBytes.Add(SimSlotNumber);
            SendDataBytes.Add(SimAppIdLen);
            SendDataBytes.AddRange(SimAppId.ToArray());
            SendDataBytes.Add(SimElementaryFile);
            SendDataBytes.Add(SimpleReq);
            SendDataBytes.Add(SimIndexMode);
            SendDataBytes.Add(SimOffset);
            SendDataBytes.Add(SimRecNum);
            SendDataBytes.Add(SimDataLen);
            SendDataBytes.AddRange(EfsFilename.ToArray());
            return 0;
        }

        protected override void ParseResponseData()
        {
            // The status is read at byte offset 4 and the transaction id at byte offset 8 of the
            // received bytes.
            CmdStatus = ReceivedDataBytes.ToUInt32(4);
            transaction_id = ReceivedDataBytes.ToUInt16(8);
        }
    }

}
