/*
 * Reads the select-specific-BCCH confirmation GSM event log: a status byte after the log ID, then
 * a 32-bit sch_data value.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class SelectSpecificBcchEventLog : GsmEventLog
    {
        // Outputs...
        public byte Status { get; private set; }
        public uint sch_data { get; private set; }
        public ushort ScramblingCode { get; private set; }

        public SelectSpecificBcchEventLog()
        {
            GsmEventLogId = log_FTM2_GSM_BER_log_id_enum.LOG_FTM2_SELECT_SPECIFIC_BCCH_CNF;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // sch_data ends at index 23, so 24 bytes are required. Shorter replies throw
            // SubsystemResponseFieldTooShort.
            if (ReceivedDataBytes.Count >= 24)
            {
                // Status sits at 19, right after the log ID.
                Status = ReceivedDataBytes[19];
                // 24 - 4 = 20, so sch_data is read from bytes 20 to 23, the last four of a 24-byte
                // reply.
                sch_data = ReceivedDataBytes.ToUInt32(24 - 4);
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "GSM event log '" + GsmEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    TraceEventType.Error);

                throw testCommandException;
            }
        }

    } // end of SelectSpecificBcchEventLog class

} // end of namespace QualcommCommands
