using testcommandsharp;

namespace QualcommCommands
{
    public class StopGsmModeEventLog : GsmEventLog
    {
        public StopGsmModeEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_STOP_GSM_MODE_CNF;
            // Responses are cached for this log, as they are for the StopGsmMode command.
            CacheResponsesEnabled = true;
        }

    } // end of StopGsmModeEventLog class

} // end of namespace QualcommCommands
