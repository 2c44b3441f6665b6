/*
 * Deregisters a UIM diagnostic client. The request carries the 64-bit client id as two 32-bit
 * halves, and the reply is parsed into the delayed-response fields and an API status.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Windows.Forms;

namespace QualcommCommands
{
	public class UimDeRegisterClientId : UimDiagCommands
	{
		public UInt32 ClientIdLow { get; set; }
        public UInt32 ClientIdHigh { get; set; }
        public uimdiag_api_command_status CmdStatus { get; set; }


		public UimDeRegisterClientId()
        {
            
            OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_UIMDIAG;
            UimSubsystemCommandCode = UIMDIAG_SubCommand_ID_Type.UIMDIAG_MMGSDI_CLIENT_ID_AND_EVT_DEREG_CMD;
        }

		public override int Build()
		{
			// The low half is sent before the high half.
			SendDataBytes.Add(ClientIdLow);
            SendDataBytes.Add(ClientIdHigh);
			return 0;
		}

        protected override void ParseResponseData()
        {
            // The reply layout is: command status at offset 4, delayed response id at 8, delayed
            // count id at 10, API status at 12, then the high half at 16 and the low half at 20.
            // This is the reverse of the order used in the request.
            cmd_status = (uimdiag_command_status)ReceivedDataBytes.ToUInt32(4);
            delayed_response_id = ReceivedDataBytes.ToUInt16(8);
            delayed_count_id = ReceivedDataBytes.ToUInt16(10);
            CmdStatus = (uimdiag_api_command_status)ReceivedDataBytes.ToUInt32(12);
            ClientIdHigh = ReceivedDataBytes.ToUInt32(16);
            ClientIdLow = ReceivedDataBytes.ToUInt32(20);

        }
	}
}
