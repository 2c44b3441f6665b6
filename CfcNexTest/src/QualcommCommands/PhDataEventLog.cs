/*
 * Reads the PH data indication GSM event log, taking the channel type and the CRC pass byte from
 * the two bytes after the log ID.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class PhDataEventLog : GsmEventLog
    {
        // Outputs...
        public log_FTM2_GSM_BER_PH_Channel_Type_enum channel_type { get; private set; }
        public byte crc_pass { get; private set; }

        public PhDataEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_PH_DATA_IND;
        }

        protected override void ParseResponseData()
        {
            // FtmLog's data parsing runs first.
            base.ParseResponseData();

            // 21 bytes are needed to reach index 20. Anything shorter throws
            // SubsystemResponseFieldTooShort with the actual length.
            if (ReceivedDataBytes.Count >= 21)
            {
                // The byte is cast straight to the enum, so values the enum does not name still
                // pass through.
                channel_type = (log_FTM2_GSM_BER_PH_Channel_Type_enum)ReceivedDataBytes[19];
                crc_pass = ReceivedDataBytes[20];
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "GSM event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of PhDataEventLog class

} // end of namespace QualcommCommands
