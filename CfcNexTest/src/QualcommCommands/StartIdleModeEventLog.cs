using testcommandsharp;

namespace QualcommCommands
{
    public class StartIdleModeEventLog : GsmEventLog
    {
        public StartIdleModeEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_START_IDLE_MODE_CNF;
        }

    } // end of StartIdleModeEventLog class

} // end of namespace QualcommCommands
