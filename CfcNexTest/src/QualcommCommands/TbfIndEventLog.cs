/*
 * Reads the EGPRS TBF indication event log: the TBF type and event type after the log ID. Header
 * validation repeats GsmEventLog's length and log ID checks. It also requires the TBF type at
 * index 19 to be uplink and rejects any other type. ParseResponseData reads both bytes after
 * FtmLog's own parsing.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;


namespace QualcommCommands
{
    public class TbfIndEventLog : GsmEventLog
    {
        // Outputs...
        public FTM_LOG_EGPRS_TBF_Enum tbf_type { get; private set; }
        /// <summary>
        /// Set only when the data is parsed.
        /// </summary>
        public FTM_LOG_EGPRS_TBF_Event_Type_Enum tbf_event { get; private set; }

        public TbfIndEventLog()
        {
            // The same ID drives the index-18 check and the opcode.
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.FTM_LOG_EGPRS_BER_TBF_IND;
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            // GsmEventLog's checks run first, so a wrong log ID already throws there with the same
            // error code.
            base.ParseResponseHeaderAndValidate();

            if (ReceivedDataBytes.Count >= 19)
            {
                // The offset index of the actual FTM log ID is 18 since the FTM log ID is the4 19th byte in that field.
                ResponseGsmEventLogId = (log_FTM2_GSM_BER_log_id_enum)ReceivedDataBytes[18];

                if (ResponseGsmEventLogId != GsmEventLogId)
                {
                    TestCommandException testCommandException = new TestCommandException
                        (TestCommandErrorCode.GsmEventLogIdMismatch, this, "Response GSM event log ID '" + ResponseGsmEventLogId.ToString() + "' does not match expected GSM event log ID of '" + GsmEventLogId.ToString() + "'.", TraceEventType.Error);

                    throw testCommandException;
                }

                // The offset index  for the TBF indicator type is 19 and is not optional. FTM_LOG_EGPRS_BER_TBF_UL = 0. This was observed in the log file.
                tbf_type = (FTM_LOG_EGPRS_TBF_Enum)ReceivedDataBytes[19];

                // Only FTM_LOG_EGPRS_BER_TBF_UL is accepted. Any other type throws
                // EgprsTbfIndicationTypeMismatch.
                if (tbf_type != FTM_LOG_EGPRS_TBF_Enum.FTM_LOG_EGPRS_BER_TBF_UL)
                {
                    TestCommandException testCommandException = new TestCommandException
                        (TestCommandErrorCode.EgprsTbfIndicationTypeMismatch, this, "Response TBF type does match expected value of FTM_LOG_EGPRS_TBF_Enum.FTM_LOG_EGPRS_BER_TBF_UL.", TraceEventType.Error);

                    throw testCommandException;
                }
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "GSM event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", 
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

        protected override void ParseResponseData()
        {
            // FtmLog's data parsing runs first, because GsmEventLog does not override it.
            base.ParseResponseData();

            // 21 bytes are needed to read the type at 19 and the event at 20.
            if (ReceivedDataBytes.Count >= 21)
            {
                tbf_type = (FTM_LOG_EGPRS_TBF_Enum)ReceivedDataBytes[19];
                // The event byte is cast directly, with no check that the enum names it.
                tbf_event = (FTM_LOG_EGPRS_TBF_Event_Type_Enum)ReceivedDataBytes[20];
            }
            else
            {
                // This message labels the log EGPRS, while the header check's message says GSM.
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "EGPRS event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", 
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of TbfIndEventLog class

} // end of namespace QualcommCommands
