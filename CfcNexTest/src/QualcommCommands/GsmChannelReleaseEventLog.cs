/*
 * Reads the channel-release confirmation GSM event log, exposing the one status byte that follows
 * the log ID at index 18.
 */
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class GsmChannelReleaseEventLog : GsmEventLog
    {
        // Outputs...
        public byte Status { get; private set; }
         
        public GsmChannelReleaseEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_CHANNEL_RELEASE_CNF;
        }

        protected override void ParseResponseData()
        {
            // FtmLog's parsing runs first. The log ID check lives in GsmEventLog's header
            // override.
            base.ParseResponseData();

            // Reading index 19 needs at least 20 bytes. A shorter reply throws
            // SubsystemResponseFieldTooShort, with its length in the message.
            if (ReceivedDataBytes.Count >= 20)
            {
                Status = ReceivedDataBytes[19];
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "GSM event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of GsmChannelReleaseEventLog class

} // end of namespace QualcommCommands
