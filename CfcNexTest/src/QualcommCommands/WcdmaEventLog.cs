using testcommandsharp; // Test Command Library namespace.
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    // FTM_LOG_WCDMA_BER (base FTM log) packet with 4 additional bytes in payload (8 bytes overhead).
    /// <summary>
    /// A base class for all WCDMA event logs.  This sets up the header to enumerate incoming event logs.
    /// </summary>
    public class WcdmaEventLog : FtmLog
    {
        /// <summary>
        /// Sets the expected event log ID.
        /// </summary>
        public log_FTM2_WCDMA_BER_log_id_enum WcdmaEventLogId { get; set; }
        /// <summary>
        /// Gets the event log ID from the parsed response.  Normally, the EventLogId property should be equal to the ResponseCommandId property.
        /// </summary>
        public log_FTM2_WCDMA_BER_log_id_enum ResponseWcdmaEventLogId { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the WcdmaEventLog class.
        /// </summary>
        public WcdmaEventLog()
        {
            // Every WCDMA event log shares this group and FTM log ID; subclasses only set
            // WcdmaEventLogId.
            OpCodeGroup = OpCodeGroupType.QualcommWcdmaEventLogging;
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_WCDMA_BER;
        }

        /// <summary>
        /// Validates the response packet, including the expected log ID and log version.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // The WCDMA log ID is the byte at offset 18, so at least 19 bytes are required.
            if (ReceivedDataBytes.Count >= 19)
            {
                // The byte is cast without checking Enum.IsDefined, so an unknown ID still reaches
                // the comparison and fails it.
                ResponseWcdmaEventLogId = (log_FTM2_WCDMA_BER_log_id_enum)ReceivedDataBytes[18];
                if (ResponseWcdmaEventLogId != WcdmaEventLogId)
                {
                    throw new TestCommandException(TestCommandErrorCode.WcdmaEventLogIdMismatch, this, "Response WCDMA event log ID '" + ResponseWcdmaEventLogId.ToString() + "' does not match expected WCDMA event log ID of '" + this.WcdmaEventLogId.ToString() + "'.", System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "WCDMA event log '" + this.WcdmaEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // The log ID is one byte but is shown as four hex digits, so 0x02 becomes "0002".
                return ((byte)WcdmaEventLogId).ToString("X4");
            }
            protected set { }
        }
    }

    // FTM_LOG_WCDMA_BER_LOG_START_MODE_CNF (0x9002) "start mode" event log packet.  No additional payload bytes.
    /// <summary>
    /// A specific implementation of a "Start WCDMA Mode" (0x9002) event log.
    /// </summary>
    public class StartWcdmaModeEventLog : WcdmaEventLog
    {
        public StartWcdmaModeEventLog() : base()
        {
            // Start mode confirmation carries no payload beyond the log ID, so no data parsing is
            // overridden.
            WcdmaEventLogId = log_FTM2_WCDMA_BER_log_id_enum.LOG_FTM2_WCDMA_START_MODE_CNF;
        }
    }

    // FTM_LOG_WCDMA_BER_LOG_STOP_MODE_CNF (0x9004) "stop mode" event log packet.  No additional payload bytes.
    /// <summary>
    /// A specific implementation of a "Stop WCDMA Mode" (0x9004) event log.
    /// </summary>
    public class StopWcdmaModeEventLog : WcdmaEventLog
    {
        public StopWcdmaModeEventLog() : base()
        {
            WcdmaEventLogId = log_FTM2_WCDMA_BER_log_id_enum.LOG_FTM2_WCDMA_STOP_MODE_CNF;
        }
    }
    
    // FTM_LOG_WCDMA_BER_LOG_ACQ_CNF (0x9000) "acquire" event log packet.
    /// <summary>
    /// A specific implementation of a "Acquire WCDMA Cell" (0x9000) event log.
    /// </summary>
    public class AcquireWcdmaCellEventLog : WcdmaEventLog
    {
        /// <summary>
        /// Gets the operation status.
        /// </summary>
        public byte Status { get; private set; }
        /// <summary>
        /// Gets the acquired channel.
        /// </summary>
        public ushort Channel { get; private set; }
        /// <summary>
        /// Gets the acquired downlink scrambling code.
        /// </summary>
        public ushort ScramblingCode { get; private set; }

        public AcquireWcdmaCellEventLog() : base()
        {
            WcdmaEventLogId = log_FTM2_WCDMA_BER_log_id_enum.LOG_FTM2_WCDMA_ACQUIRE_CNF;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Status is at byte 19, channel at 20-21 and scrambling code at 22-23, so 24 bytes are
            // needed.
            if (ReceivedDataBytes.Count >= 24)
            {
                Status = ReceivedDataBytes[19];
                Channel = ReceivedDataBytes.ToUInt16(20);
                ScramblingCode = ReceivedDataBytes.ToUInt16(22);

        }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "WCDMA event log '" + this.WcdmaEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }
    }

    // FTM_LOG_WCDMA_BER_LOG_PHYCHAN_ESTABLISHED (0x9008) "AG3F RMC handoff" event log packet.
    /// <summary>
    /// A specific implementation of a "AG3F RMC Handoff" (0x9008) event log.
    /// </summary>
    public class WcdmaPhysicalChannelEstablishedEventLog : WcdmaEventLog
    {
        /// <summary>
        /// Gets the operation status.
        /// </summary>
        public byte Status { get; private set; }

        public WcdmaPhysicalChannelEstablishedEventLog() : base()
        {
            WcdmaEventLogId = log_FTM2_WCDMA_BER_log_id_enum.LOG_FTM2_WCDMA_PHYCHAN_ESTABLISHED_IND;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Only the status byte at offset 19 follows the log ID, so 20 bytes are needed.
            if (ReceivedDataBytes.Count >= 20)
            {
                Status = ReceivedDataBytes[19];
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "WCDMA event log '" + this.WcdmaEventLogId.ToString() + "' response length of " + ReceivedDataBytes.Count + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
