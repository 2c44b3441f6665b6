/*
 * Base for GSM BER event logs. It sets the GSM event logging opcode group and the GSM BER FTM log
 * ID, then checks that a reply carries the expected event log ID at index 18. Derived logs set
 * GsmEventLogId in their constructors and read their own fields from index 19 onward. The opcode
 * shown for a log is that ID as four hex digits.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class GsmEventLog : FtmLog
    {
        // Inputs...
        public log_FTM2_GSM_BER_log_id_enum GsmEventLogId { get; set; }

        // Outputs...
        public log_FTM2_GSM_BER_log_id_enum ResponseGsmEventLogId { get; protected set; }

        public GsmEventLog()
        {
            OpCodeGroup = OpCodeGroupType.QualcommGsmEventLogging;
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_GSM_BER;
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            // The inherited header checks run before the event log ID is examined.
            base.ParseResponseHeaderAndValidate();

            // Reading index 18 needs 19 bytes. A shorter reply throws
            // SubsystemResponseFieldTooShort instead of reading past the end.
            if (ReceivedDataBytes.Count >= 19)
            {
                // The offset index of the actual FTM log ID is 18 since the FTM log ID is the4 19th byte in that field.
                ResponseGsmEventLogId = (log_FTM2_GSM_BER_log_id_enum)ReceivedDataBytes[18];

                // A mismatch throws GsmEventLogIdMismatch, naming both IDs.
                if (ResponseGsmEventLogId != GsmEventLogId)
                {
                    TestCommandException testCommandException = new TestCommandException
                        (TestCommandErrorCode.GsmEventLogIdMismatch, this, "Response GSM event log ID '" + ResponseGsmEventLogId.ToString() + "' does not match expected GSM event log ID of '" + GsmEventLogId.ToString() + "'.", TraceEventType.Error);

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

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // Only the low byte of the ID is formatted; for example, 0x05 gives "0005".
                return ((byte)GsmEventLogId).ToString("X4");
            }
            protected set
            {
            }
        }

    }
}
