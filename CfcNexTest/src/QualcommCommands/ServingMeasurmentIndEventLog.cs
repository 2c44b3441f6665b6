/*
 * Reads the EGPRS serving measurement indication event log, exposing the average receive level
 * found just after the log ID.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;


namespace QualcommCommands
{
    public class ServingMeasurmentIndEventLog : GsmEventLog
    {
        // Outputs...
        public byte RxLev_average { get; private set; }

        public ServingMeasurmentIndEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.FTM_LOG_EGPRS_BER_SERVING_MEAS_IND;
        }

        protected override void ParseResponseData()
        {
            // FtmLog's data parsing runs before the byte is read.
            base.ParseResponseData();

            // Index 19 must exist, so at least 20 bytes are required. Otherwise the exception's
            // message labels it an EGPRS event log error.
            if (ReceivedDataBytes.Count >= 20)
            {
                RxLev_average = ReceivedDataBytes[19];
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "EGPRS event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of ServingMeasurmentIndEventLog class

} // end of namespace QualcommCommands
