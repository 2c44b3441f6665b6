/*
 * Requests the current Rx status report from the DUT as a generic NART M_RX_DATA_STATUS command
 * with one extra parameter. The reply is parsed by WlanTlvRxStatusReport, and because a report is
 * required, a reply with zero reports throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualcommCommands
{
    public class WlanTlvGetRxStatus : WlanTlvRxStatusReport
    {
        #region Public Properties
        YesNo StopReceiving { get; set; }
        #endregion Public Properties
        #region Constructors
        public WlanTlvGetRxStatus()
        {
            this.TlvOpCode = WlanTlvOpCodeType._OP_GENERIC_NART_CMD;
            CommandId = GenericNartCommandIdType.M_RX_DATA_STATUS;
            // Two parameters: the command ID at index 0 from the inherited header, and
            // StopReceiving at index 1 from Build.
            this.NumberOfParameters = 2;
            this.IsRxStatusReportRequired = true;
            this.RxStatusReportNotAvailableErrorMessage = "WlanTlvGetRxStatus error:  No Rx status report is available from the DUT.  Ensure the DUT WLAN receiver is running in continous mode using command WlanTlvRxCommand before getting a Rx status report.";
            // StopReceiving is private and is set only here, so Build always sends Yes.
            StopReceiving = YesNo.Yes;
        }
        #endregion Constructors
        #region Public Methods
        public override int Build()
        {
            SendDataBytes.AddRange(ParameterToByteArray(StopReceiving, 1, 3, 4));
            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
        }
        #endregion Public Methods
    }
}
