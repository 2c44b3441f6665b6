/*
 * Stops the DUT receiver with the generic NART M_RX_DATA_STOP command and parses any Rx status
 * report that comes back. ReportNeeded is sent as parameter 1. It also sets whether a reply
 * without a report makes parsing throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualcommCommands
{
    public class WlanTlvRxStop : WlanTlvRxStatusReport
    {
        #region Public Properties

        YesNo _reportNeeded;
        public YesNo ReportNeeded
        {
            get
            {
                return _reportNeeded;
            }
            // Only Yes and No change IsRxStatusReportRequired; any other value leaves it as it
            // was, which is true until set.
            set
            {
                _reportNeeded = value;
                if (_reportNeeded == YesNo.Yes)
                {
                    this.IsRxStatusReportRequired = true;
                }
                else if(_reportNeeded == YesNo.No)
                {
                    this.IsRxStatusReportRequired = false;
                }
            }
        }
        #endregion  Public Properties
        #region Constructors
        public WlanTlvRxStop()
        {
            this.TlvOpCode = WlanTlvOpCodeType._OP_GENERIC_NART_CMD;
            this.CommandId = GenericNartCommandIdType.M_RX_DATA_STOP;
            this.NumberOfParameters = 2;
            this.RxStatusReportNotAvailableErrorMessage = "WlanTlvRxStop error:  Send parameter ReportNeeded is set to Yes but no Rx status report is available from the DUT.  Ensure the DUT WLAN receiver is running in continous mode using command WlanTlvRxCommand before getting a Rx status report.";
        }
        #endregion Constructors
        #region Public Methods
        public override int Build()
        {
            // Sent at index 1 after the command ID; the value already given to the setter decides
            // whether parsing the reply demands a report.
            SendDataBytes.AddRange(ParameterToByteArray(ReportNeeded, 1, 3, 4));
            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
        }
        #endregion Public Methods
    }
}
