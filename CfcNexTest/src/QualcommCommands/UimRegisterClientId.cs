/*
 * Registers a UIM diagnostic client. The request sends a 32-bit client reference, and the reply
 * returns the delayed-response fields, an API status and the assigned 64-bit client id split into
 * two halves.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Windows.Forms;

namespace QualcommCommands
{
	public class UimRegisterClientId : UimDiagCommands
	{
		public UInt32 ClientReference { get; set; }
		public UInt32 ClientIdLow { get; set; }
        public UInt32 ClientIdHigh { get; set; }
        public uimdiag_api_command_status CmdStatus { get; set; }


        public UimRegisterClientId()
        {
            
            OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_UIMDIAG;
            UimSubsystemCommandCode = UIMDIAG_SubCommand_ID_Type.UIMDIAG_MMGSDI_CLIENT_ID_AND_EVT_REG_CMD;
        }

		public override int Build()
		{
			// The payload is only the client reference, appended after the V2 header.
			SendDataBytes.Add( ClientReference);
			return 0;
		}

        protected override void ParseResponseData()
        {
            // Same reply layout as deregistration: status at 4, delayed ids at 8 and 10, API
            // status at 12, high half at 16, low half at 20.
            cmd_status = (uimdiag_command_status)ReceivedDataBytes.ToUInt32(4);
            delayed_response_id = ReceivedDataBytes.ToUInt16(8);
            delayed_count_id = ReceivedDataBytes.ToUInt16(10);
            CmdStatus = (uimdiag_api_command_status)ReceivedDataBytes.ToUInt32(12);
            ClientIdHigh = ReceivedDataBytes.ToUInt32(16);
            ClientIdLow = ReceivedDataBytes.ToUInt32(20);

        }
	}
}
