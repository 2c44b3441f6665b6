using testcommandsharp;

namespace QualcommCommands
{
    public class StartGsmModeEventLog : GsmEventLog
    {
        public StartGsmModeEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_START_GSM_MODE_CNF;
        }

    } // end of StartGsmModeEventLog class

} // end of namespace QualcommCommands
