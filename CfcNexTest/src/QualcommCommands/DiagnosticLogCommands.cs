/*
 * Reads diagnostic log packets that arrive asynchronously and decodes several log types from them.
 * DiagnosticLog rejects Execute and checks the common header in ParseResponseHeaderAndValidate:
 * declared length, log code and timestamp. It also offers helpers that read payload bytes counted
 * from the end of the 16-byte common header. Each subclass sets LogCode in its constructor; that
 * value is both the log expected in the response and the OpCode. Each subclass then overrides
 * ParseResponseData to take its fields from fixed offsets, deriving values such as receiver power
 * or symbol error rate.
 */
namespace QualcommCommands
{
    using System;
    using System.Collections.Generic;
    using global::IMoto;
    using Pritatro.DraleBex.Conversions;
    using Pritatro.NexTestEquipment.TestSet;
    using testcommandsharp;

    public class DiagnosticLog : QualcommCommand
    {
        /// <summary>
        /// Expected log code. A response whose log code differs throws DiagnosticLogCodeMismatch,
        /// and this value also serves as OpCode.
        /// </summary>
        public UInt16 LogCode { get; set; }

        /// <summary>
        /// Taken from response byte 1.
        /// </summary>
        public Byte TotalQueuedMoreLogEntries
        {
            get;
            private set;
        }

        /// <summary>
        /// Declared packet length read from offset 4. A response with fewer bytes than this is
        /// rejected.
        /// </summary>
        public UInt16 Length
        {
            get;
            private set;
        }

        /// <summary>
        /// Log code read from offset 6 and checked against LogCode.
        /// </summary>
        public UInt16 ResponseLogCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Eight bytes from offset 8, ending at byte 15 where the 16-byte common header ends.
        /// </summary>
        public UInt64 Timestamp
        {
            get;
            private set;
        }
        
        public DiagnosticLog()
        {
            this.OpCodeGroup = OpCodeGroupType.QualcommDiagnosticLogging;
            this.CommandCode = 0x10;
        }

        /// <summary>
        /// Always throws, because logs are not requested. The message directs callers to
        /// ExecuteAsynchronousRead to take a log from the buffer.
        /// </summary>
        public override int Execute()
        {
            throw new InvalidOperationException("Execute method not allowed for a diagnostic log since diagnostic logs are async responses.  Use ExecuteAsynchronousRead to get a log from the buffer.");
        }

        /// <summary>
        /// Runs base validation first, then compares the declared length with the bytes received.
        /// Responses of at least 12 bytes have their header fields stored and their log code
        /// compared with LogCode; shorter responses throw.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            //
            // ALL LOGS HAVE A COMMON RESPONSE HEADER
            //
            Length                    = this.ReceivedDataBytes.ToUInt16(4);
            // Only a response shorter than the declared length fails here; extra bytes are
            // accepted.
            if (this.ReceivedDataBytes.Count < Length)
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "Diagnostc log '" + this.LogCode.ToString() + "' response length does not match length field value of " + Length.ToString(),
                    System.Diagnostics.TraceEventType.Error);
            }

            if (this.ReceivedDataBytes.Count >= 12)
            {
                TotalQueuedMoreLogEntries = this.ReceivedDataBytes[1];
                Length                    = this.ReceivedDataBytes.ToUInt16(4);
                ResponseLogCode           = this.ReceivedDataBytes.ToUInt16(6);
                Timestamp                 = this.ReceivedDataBytes.ToUInt64(8);

                if (ResponseLogCode != LogCode)
                {
                    throw new TestCommandException(
                        TestCommandErrorCode.DiagnosticLogCodeMismatch,
                        this,
                        "Response diagnostc log 0x" + ResponseLogCode.ToString("X4") + "' does not match expected log code of 0x" + LogCode.ToString("X4"),
                        System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "Diagnostc log '" + this.LogCode.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// startIndex counts from the payload, so index 0 is response byte 16. The test is strict:
        /// start 0 with count 4 needs at least 21 bytes. GetRange returns a new list, so callers
        /// can append to it without changing ReceivedDataBytes.
        /// </summary>
        private List<Byte> GetResponseSubBytes(int startIndex, int count)
        {
            List<Byte> subBytes = null;
            
            // 16 bytes is the size of the common log header
            if (ReceivedDataBytes.Count > startIndex + 16 + count)
            {
                subBytes = ReceivedDataBytes.GetRange(startIndex + 16, count);
            }
            else
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    string.Format("Diagnostc log '{0}' response length of {1} bytes is invalid for getting response sub-bytes defined by start index {2} and count {3}.",
                                  LogCode, ReceivedDataBytes.Count, startIndex, count),
                    System.Diagnostics.TraceEventType.Critical);
            }

            return subBytes;
        }

        /// <summary>
        /// Pads the taken bytes with trailing zeros up to countToReturn; count 3 with countToReturn
        /// 4 appends one zero. A count above countToReturn throws ArgumentException before anything
        /// is read.
        /// </summary>
        private List<Byte> GetResponseSubBytes(int startIndex, int count, int countToReturn)
        {
            if (count > countToReturn)
            {
                throw new ArgumentException("GetResponseSubBytesToConvertTo64BitValue error in test command driver: count parameter cannot be > " + countToReturn.ToString() + "; its value is '" + count.ToString() + "'.", "count");
            }

            List<Byte> subBytes = GetResponseSubBytes(startIndex, count);

            for (int i = 0; i < (countToReturn - count); i++)
            {
                subBytes.Add(0);
            }

            return subBytes;
        }

        /// <summary>
        /// Reads up to 8 payload bytes, zero-padded to 8 before conversion.
        /// </summary>
        public UInt64 ToUInt64(int startIndex, int count)
        {
            List<Byte> subBytes = GetResponseSubBytes(startIndex, count, 8);
            return subBytes.ToUInt64(0);
        }

        /// <summary>
        /// Picks the width from count: 5 to 8 bytes convert as Int64, 3 to 4 as Int32, 2 as Int16
        /// and 1 as a signed byte, each zero-padded to that width. The sign comes from the chosen
        /// width, so the two bytes 0xFF 0xFF give -1. A count of zero or less reads nothing and
        /// returns Int64.MinValue. A count above 8 throws.
        /// </summary>
        public Int64 ToInt64(int startIndex, int count)
        {
            Int64 returnValue = Int64.MinValue;
            List<Byte> subBytes;
            if (count >= 5)
            {
                subBytes = GetResponseSubBytes(startIndex, count, 8);
                returnValue = subBytes.ToInt64(0);
            }
            else if (count >= 3)
            {
                subBytes = GetResponseSubBytes(startIndex, count, 4);
                returnValue = subBytes.ToInt32(0);
            }
            else if (count == 2)
            { 
                subBytes = GetResponseSubBytes(startIndex, count, 2);
                returnValue = subBytes.ToInt16(0);
            }
            else if (count == 1)
            { 
                subBytes = GetResponseSubBytes(startIndex, count, 1);
                returnValue = (sbyte)subBytes[0];
            }

            return returnValue;
        }

        /// <summary>
        /// LogCode as four hex digits, so 0x119C gives "119C".
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get { return this.LogCode.ToString("X4"); }
            protected set { }
        }
    }

    /// <summary>
    /// Diagnostic log that provides core searcher summary on TNG.
    /// </summary>
    public class CdmaSearcherTngStatusLog : DiagnosticLog
    {
        // Response Properties
        public FTM_CDMA2000_SearcherStates_Enum SearcherState { get; private set; }

        public Byte Rx0BandClass { get; private set; }
        /// <summary>
        /// Converted from the stored band class each time it is read.
        /// </summary>
        public RfBand Rx0Band { get { return convertBandClassToBand(Rx0BandClass); } }

        public Byte Rx1BandClass { get; private set; }
        public RfBand Rx1Band { get { return convertBandClassToBand(Rx1BandClass); } }

        public UInt16 Rx0Channel { get; private set; }
        public UInt16 Rx1Channel { get; private set; }
        /// <summary>
        /// Signed AGC bytes. Rx0Rssi and Rx1Rssi are computed from these on every read.
        /// </summary>
        public SByte Rx0Agc { get; private set; }
        public SByte Rx1Agc { get; private set; }
        public Int16 TxPower { get; private set; }
        public SByte TxGainAdjust { get; private set; }
        public Byte TxPowerLimit { get; private set; }

        /// <summary>
        /// Chooses which offsets ParseResponseData reads the RF fields from.
        /// </summary>
        public Byte RfSubPacketVersion { get; private set; }

        public Double Rx0Rssi { get { return ConvertRxAgcToReceiverPower(this.Rx0Agc); } }
        public Double Rx1Rssi { get { return ConvertRxAgcToReceiverPower(this.Rx1Agc); } }

        public CdmaSearcherTngStatusLog()
        {
            this.LogCode = 0x119C;
            // The same RawInit state is used when a received state byte is not a defined enum
            // value.
            this.SearcherState = FTM_CDMA2000_SearcherStates_Enum.FTM_CDMA2000_Searcher_RawInit;
        }

        /// <summary>
        /// Requires 44 bytes, enough for the version 1 fields that end at offset 43.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Only one state always received, so just store
            if (this.ReceivedDataBytes.Count >= 44)
            {
                // Undefined state bytes fall back to RawInit rather than being cast.
                if (Enum.IsDefined(typeof(FTM_CDMA2000_SearcherStates_Enum), this.ReceivedDataBytes[24]))
                {
                    SearcherState = (FTM_CDMA2000_SearcherStates_Enum)this.ReceivedDataBytes[24];
                }
                else
                {
                    SearcherState = FTM_CDMA2000_SearcherStates_Enum.FTM_CDMA2000_Searcher_RawInit;
                }

                RfSubPacketVersion = this.ReceivedDataBytes[29];

                // Version 1 fills both chains and the transmit fields. Version 2 sets only the Rx0
                // band class and channel, at offsets 41 and 42, leaving the Rx1 and transmit
                // properties as they were. Any other version throws CommandInternalError.
                if (RfSubPacketVersion == 1)
                {
                    Rx0BandClass = this.ReceivedDataBytes[32];
                    Rx1BandClass = this.ReceivedDataBytes[33];
                    Rx0Channel = this.ReceivedDataBytes.ToUInt16(34);
                    Rx1Channel = this.ReceivedDataBytes.ToUInt16(36);
                    Rx0Agc     = (SByte)this.ReceivedDataBytes[38];
                    Rx1Agc     = (SByte)this.ReceivedDataBytes[39];
                    TxPower    = this.ReceivedDataBytes.ToInt16(40);
                    TxGainAdjust = (SByte)this.ReceivedDataBytes[42];
                    TxPowerLimit = this.ReceivedDataBytes[43];
                }
                else if (RfSubPacketVersion == 2)
                {
                    Rx0BandClass = this.ReceivedDataBytes[41];
                    Rx0Channel = this.ReceivedDataBytes.ToUInt16(42);
                }
                else
                {
                    throw new TestCommandException(
                        TestCommandExecutionErrorCode.CommandInternalError,
                        this,
                        string.Format("CdmaSearcherTngStatusLog RF sub-packet version {0} is unrecognized.", RfSubPacketVersion),
                        System.Diagnostics.TraceEventType.Critical);  
                }
            }
            else
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "Diagnostc log '" + this.LogCode.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    System.Diagnostics.TraceEventType.Error);
            }
        }
        
        /// <summary>
        /// Converts the RX AGC reading received from the phone to a power level.
        /// </summary>
        /// <param name="rxAgc">RX AGC reading received from the phone.</param>
        /// <returns>Receiver power level.</returns>
        protected Double ConvertRxAgcToReceiverPower(Int16 rxAgc)
        {
            // Zero is treated as no reading and returns -9999.99. Any other value maps linearly:
            // -20 gives -63.248 - 6.68 = -69.928.
            if (rxAgc == 0)
            {
                return -9999.99;
            }
            else
            {
                return -63.248 + (rxAgc * 334.0 / 1000.0);
            }
        }

        /// <summary>
        /// RSSI values are printed to one decimal place, so -69.928 shows as -69.9.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SearcherState={0} | Rx0Band={1} | Rx0Channel={2} | Rx0Rssi={3:0.0}dbm | Rx1Band={4} | Rx1Channel={5} | Rx1Rssi={6:0.0}dbm",
                 SearcherState.ToString(), Rx0Band, Rx0Channel, Rx0Rssi, Rx1Band, Rx1Channel, Rx1Rssi);
        }
    }

    /// <summary>
    /// Diagnostic log that provides rate determination info.
    /// </summary>
    public class RateDeterminationAlgFrameInfoLog : DiagnosticLog
    {
        /// <summary>
        /// Byte values of the per-frame rate decision. Unknown (0xFF) replaces any value the enum
        /// does not define.
        /// </summary>
        public enum DataRate : byte
        {
            Erasure = 0x00,
            Eighth  = 0x01,
            Quarter = 0x02,
            Half    = 0x03,
            Full    = 0x04,
            Unknown = 0xFF
        }

        /// <summary>
        /// Sets the array sizes and the number of frame records parsed.
        /// </summary>
        public const UInt32 TotalFramesPerLog = 14;

        // Response properties
        private UInt16 RadioConfigStructure { get; set; }
        /// <summary>
        /// Cast directly from the 16-bit value at offset 16.
        /// </summary>
        public CdmaRadioConfiguration RadioConfiguration { get; private set; }

        private Byte AssignChStructure { get; set; }

        /// <summary>
        /// Both arrays are allocated once in the constructor and overwritten in place by each
        /// parse.
        /// </summary>
        public UInt16[] SymbolErrors { get; private set; }
        public DataRate[] DataRateIndicator { get; private set; }
        public UInt32 TotalSymbolErrors { get; private set; }
        /// <summary>
        /// 384 or 768 after a parse, chosen by radio configuration. ToString(frameIndex) divides by
        /// it.
        /// </summary>
        private UInt32 totalSymbolsPerFrame;
        public UInt32 TotalSymbols { get; private set; }
        /// <summary>
        /// Percentage of symbol errors over all frames in the log.
        /// </summary>
        public Double SER { get; private set; }

        public RateDeterminationAlgFrameInfoLog()
        {
            this.LogCode = 0x10D9;

            SymbolErrors = new UInt16[TotalFramesPerLog];
            DataRateIndicator = new DataRate[TotalFramesPerLog];
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Needs at least 0x1B5 (437) bytes.
            if (ReceivedDataBytes.Count >= (0x1B5))
            {
                RadioConfigStructure   = this.ReceivedDataBytes.ToUInt16(16);
                RadioConfiguration     = (CdmaRadioConfiguration)RadioConfigStructure;
                AssignChStructure      = this.ReceivedDataBytes[18];

                // Reset total error counter
                TotalSymbolErrors = 0;

                // Store off the 14 different recorded frames
                for (int i = 0; i < TotalFramesPerLog; i++)
                {
                    // Frame records are 32 bytes apart, starting at offset 24. Frame 1 has its
                    // error count at 56 and its rate decision two bytes later, at 58.
                    SymbolErrors[i] = this.ReceivedDataBytes.ToUInt16(24 + (i * (8 * 4)));
                    TotalSymbolErrors += SymbolErrors[i];

                    // Convert the numerical rate decision into the enum defined
                    Byte rateDecision = this.ReceivedDataBytes[26 + (i * (8 * 4))];
                    if (Enum.IsDefined(typeof(DataRate), rateDecision))
                    {
                        DataRateIndicator[i] = (DataRate)rateDecision;
                    }
                    else
                    {
                        DataRateIndicator[i] = DataRate.Unknown;
                    }
                }

                // Determine the number of symbols per frame
                if ((RadioConfiguration == CdmaRadioConfiguration.RC1) ||
                    (RadioConfiguration == CdmaRadioConfiguration.RC2))
                {
                    // RC1 and RC2 give 19200 / 50 = 384 symbols per frame; every other
                    // configuration gives 38400 / 50 = 768.
                    totalSymbolsPerFrame = (19200 / 50 /* 20 ms */);
                }
                else
                {
                    totalSymbolsPerFrame = (38400 / 50 /* 20 ms */);
                }

                // Calculate the SER
                TotalSymbols = totalSymbolsPerFrame * TotalFramesPerLog;
                // For example, 1344 errors at RC1 gives 1344 / (384 × 14 = 5376) × 100 = 25%.
                SER = ((Double)TotalSymbolErrors / TotalSymbols) * 100;
            }
            else
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "Diagnostc log '" + this.LogCode.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                    System.Diagnostics.TraceEventType.Error);
            }
        }

        public override string ToString()
        {
            return string.Format("RadioConfig = {0} | SER = {1:0.00}% | TotalSymbolErrors = {2} | TotalSymbols = {3}",
                     RadioConfiguration, SER, TotalSymbolErrors, TotalSymbols);
        }

        /// <summary>
        /// One tab-separated row per frame: index, rate, errors, symbols per frame and that frame's
        /// error percentage. For example, 96 errors out of 384 shows 25.00. frameIndex must be
        /// between 0 and 13.
        /// </summary>
        public string ToString(Int32 frameIndex)
        {
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4:0.00}",
                                 frameIndex,
                                 DataRateIndicator[frameIndex],
                                 SymbolErrors[frameIndex],
                                 totalSymbolsPerFrame,
                                 ((SymbolErrors[frameIndex]*100.0)/totalSymbolsPerFrame)
                                 );
        }
    }

    /// <summary>
    /// Diagnostic log that provides forward CRC summary (forward frame error count, forward frame total count).
    /// </summary>
    public class ForwardCrcSummaryLog : DiagnosticLog
    {
        // Response Properties
        public UInt32 TotalFchFrames { get; private set; }
        public UInt32 TotalFchFrameErrors { get; private set; }

        public ForwardCrcSummaryLog()
        {
            this.LogCode = 0x103A;
        }

        /// <summary>
        /// Reads the two counters right after the 16-byte common header, at offsets 16 and 20, with
        /// no length check of its own.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            TotalFchFrames      = this.ReceivedDataBytes.ToUInt32(16);
            TotalFchFrameErrors = this.ReceivedDataBytes.ToUInt32(20);
        }
    }

    /// <summary>
    /// Diagnostic log that provides carrier to noise reading.
    /// </summary>
    public class GpsCarrierToNoiseLog : DiagnosticLog
    {
        // Response properties
        public UInt32 CarrierToNoise { get; private set; }
        public Int32 FrequencyOffset { get; private set; } // Hz

        public GpsCarrierToNoiseLog()
        {
            this.LogCode = 0x1487;
        }

        /// <summary>
        /// Fields start at offset 17, one byte past the common header. CarrierToNoise is unsigned
        /// and FrequencyOffset is signed.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            CarrierToNoise      = this.ReceivedDataBytes.ToUInt32(17);
            FrequencyOffset     = this.ReceivedDataBytes.ToInt32(21);
        }
    }
}
