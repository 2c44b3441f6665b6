/*
 * Reads the dedicated-report GSM event log, taking the full receive level and quality from the two
 * bytes after the log ID. GsmEventLog's header override checks that log ID at index 18.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class DedicatedMeasurementEventLog : GsmEventLog
    {
        // Outputs...
        public byte RxLev_Full {get; private set;}
		public byte RxQual_Full {get; private set;}

        public DedicatedMeasurementEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_FTM_LOG_GSM_BER_DED_RPT;
        }

        protected override void ParseResponseData()
        {
            // FtmLog's data parsing runs first, because GsmEventLog does not override it.
            base.ParseResponseData();

            // Index 18 holds the log ID, so a reply needs 21 bytes to reach index 20. Shorter
            // replies throw SubsystemResponseFieldTooShort with the received length.
            if (ReceivedDataBytes.Count >= 21)
            {
                RxLev_Full = ReceivedDataBytes[19];
                RxQual_Full = ReceivedDataBytes[20];
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "GSM event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of DedicatedMeasurementEventLog class

} // end of namespace QualcommCommands
