/*
 * Sends an RF test receive-measurement request and reads back per-carrier results. The request
 * carries the subscription, the technology and groups of numbered properties, one
 * PropertyCollection per group, made with AddPropertyCollection. Build concatenates each
 * collection's encoded properties after their combined count. Response parsing walks the same
 * collections in the same order, each consuming its part of the reply. Readings sent scaled as
 * integers are exposed as doubles, and NaN stands for a value that was not returned.
 */
using System.Collections.Generic;
using testcommandsharp;
using Pritatro.NexTestEquipment.TestSet;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class RxMeasure :FtmRfTestCommand
    {
        /// <summary>
        /// Order matters: Build encodes and ParseResponseData decodes the collections in list
        /// order, so responses are matched to collections by position.
        /// </summary>
        public List<PropertyCollection> Properties;

        [TestCommandInput]
        public SubscriptionIdType SubscriptionId { get; set; }

        [TestCommandInput]
        public SignalType Technology { get; set; }

        public RxMeasure()
        {
            RfSubCommand = FTM_RF_TEST_Command_Enum_Type._FTM_RF_TEST_CMD_RX_MEASURE;
            Properties = new List<PropertyCollection>();
        }

        /// <summary>
        /// Payload layout: subscription id as uint, technology as uint, total property count as
        /// uint, then every collection's property bytes; the method always returns 0.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add((uint)SubscriptionId);
            SendDataBytes.Add((uint)ToTechnologyType(Technology));
            // Reset before summing so a repeated Build does not add to a previous count.
            SendNumberOfProperties = 0;
            List<byte> propertyBytes = new List<byte>();
            foreach (PropertyCollection property in Properties)
            {
                propertyBytes.AddRange(property.ToSendByteArray());
                SendNumberOfProperties = SendNumberOfProperties + (uint)property.SendPropertyCount;
            }

            // The count has to precede the property bytes, which is why all collections are
            // encoded into a separate list first.
            SendDataBytes.Add(SendNumberOfProperties);
            SendDataBytes.AddRange(propertyBytes);
            return 0;
        }

        public PropertyCollection AddPropertyCollection()
        {
            PropertyCollection newProperty = new PropertyCollection(this);
            Properties.Add(newProperty);
            return newProperty;
        }
        protected override void ParseResponseData()
        {
            base.ParseResponseData();
            // The response property count is a four-byte value at offset 30, and the per-property
            // data begins right after it at offset 34.
            ResponseNumberOfProperties = ReceivedDataBytes.ToUInt32(30);

            int responseDataOffset = 34;
            foreach (PropertyCollection property in Properties)
            {
                // Each collection returns the offset just past what it consumed, so the next
                // collection starts where the previous one stopped.
                responseDataOffset = property.ParseResponseData(ReceivedDataBytes, responseDataOffset);
            }
        }

        protected override string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            // Maps a failed bit index to a name through SubcommandErrorCodeBit, e.g. bit 30 to
            // FTM_RF_TEST_RX_EC_INVALID_GAIN_STATE.
            return ConvertErrorCodeBitIndexToName(errorCodeBitIndex, typeof(SubcommandErrorCodeBit));
        }

        /// <summary>
        /// Unknown is the first member and so the default value of ReceiverGainControlMode when no
        /// reading sets it.
        /// </summary>
        public enum ReceiverGainControlModeType
        {
            Unknown,
            ClosedLoop,
            OpenLoop,
            OpenLoopWithOverridingLnaGainState
        }
        /// <summary>
        /// One group of request properties and the matching response readings; the base class
        /// receives both id enums and the owning command.
        /// </summary>
        public class PropertyCollection : FtmRfTestCommand.PropertyCollectionBase
        {
            protected enum PropertyType : uint
            {
                RxCarrierIndex = 1,
                RfmDevice = 2,
                ExpectedRxAgcX10 = 3,
                MeasureRxAgc = 4,
                ReportLnaGainState = 5,
                SignalPath = 6,
                RxSlot = 8,
                NumberOfBurstsToMeasure = 9,
                MeasureEstimatedSensitivity = 10,
                MeasureCarrierToNoise = 11,
                MeasurePeakFrequency = 12,
                FetchRawIqSamples = 13,
                NumberOfIqSamples = 14,
                FormatOfIqSamples = 15,
                SamplingFrequencyOfIqSamples = 16,
                OverrideLnaGainState = 17,
                MeasureNoToneEstimatedSensitivity = 19
            }

            /// <summary>
            /// Response ids reuse request ids for the readings they ask for, e.g. 4 for RxAgc and
            /// 13 for IQ samples, while ReceiverGainControlMode uses 18, which no request property
            /// uses.
            /// </summary>
            public enum ResponsePropertyType : uint
            {
                RxAgcReading = 4,
                LnaGainState = 5,
                EstimatedSensitivityReading = 10,
                CarrierToNoiseReading = 11,
                PeakFrequency = 12,
                RawIqSamples = 13,
                ReceiverGainControlMode = 18,
                NoToneEstimatedSensitivityReading = 19
            }

            [TestCommandInput]
            public long RxCarrierIndex { get; set; }

            [TestCommandInput]
            public long RfmDevice { get; set; }

            #region "ExpectedRxAgc"
            /// <summary>
            /// Held in dB, excluded from the payload; the device receives the tenths value through
            /// ExpectedRxAgcX10 instead.
            /// </summary>
            [TestCommandInput]
            [DoNotBuildPropertyIntoPayload()]
            public double? ExpectedRxAgc { get; set; }

            /// <summary>
            /// The getter scales by ten and truncates toward zero, e.g. -65.37 becomes -653; the
            /// setter divides back, so -653 gives -65.3, and null clears both.
            /// </summary>
            [TestCommandInput()]
            protected long? ExpectedRxAgcX10 { get { return (long?)(ExpectedRxAgc * 10); } set { if (value == null) { ExpectedRxAgc = null; } else { ExpectedRxAgc = ((double)value / 10); } } }
            #endregion

            [TestCommandInput]
            public MeasurementOnState? MeasureRxAgc { get; set; }

            [TestCommandInput]
            public MeasurementOnState? ReportLnaGainState { get; set; }

            [TestCommandInput]
            public long SignalPath { get; set; }

            [TestCommandInput]
            public long? RxSlot { get; set; }

            [TestCommandInput]
            public long? NumberOfBurstsToMeasure { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureEstimatedSensitivity { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureCarrierToNoise { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasurePeakFrequency { get; set; }

            [TestCommandInput]
            public MeasurementOnState? FetchRawIqSamples { get; set; }

            [TestCommandInput]
            public long? NumberOfIqSamples { get; set; }

            [TestCommandInput]
            public long? FormatOfIqSamples { get; set; }

            [TestCommandInput]
            public long? SamplingFrequencyOfIqSamples { get; set; }

            [TestCommandInput]
            public long? OverrideLnaGainState { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureNoToneEstimatedSensitivity { get; set; }

            #region "Responses"
            [TestCommandOutput]
            private long? RxAgcReading { get; set; }
            [TestCommandOutput]
            public double RxAgc { get { if (RxAgcReading.HasValue) { return (double)RxAgcReading.Value / 10; } else { return double.NaN; } } }
            [TestCommandOutput]
            public long? LnaGainState { get; set; }
            [TestCommandOutput]
            private long? EstimatedSensitivityReading { get; set; }
            /// <summary>
            /// Sensitivity, carrier-to-noise and no-tone sensitivity are reported in hundredths,
            /// e.g. -10250 gives -102.5.
            /// </summary>
            [TestCommandOutput]
            public double EstimatedSensitivity { get { if (EstimatedSensitivityReading.HasValue) { return (double)EstimatedSensitivityReading.Value / 100; } else { return double.NaN; } } }
            [TestCommandOutput]
            private long? CarrierToNoiseReading { get; set; }
            [TestCommandOutput]
            public double CarrierToNoise { get { if (CarrierToNoiseReading.HasValue) { return (double)CarrierToNoiseReading.Value / 100; } else { return double.NaN; } } }
            [TestCommandOutput]
            public long? PeakFrequency { get; set; }
            [TestCommandOutput]
            public System.Collections.Generic.List<long> RawIqSamples { get; set; }

            [TestCommandOutput]
            public ReceiverGainControlModeType ReceiverGainControlMode { get; set; }

            [TestCommandOutput]
            private long? NoToneEstimatedSensitivityReading { get; set; }
            [TestCommandOutput]
            public double NoToneEstimatedSensitivity { get { if (NoToneEstimatedSensitivityReading.HasValue) { return (double)NoToneEstimatedSensitivityReading.Value / 100; } else { return double.NaN; } } }
            #endregion
            public PropertyCollection(FtmRfTestCommand testCommand)
                : base(typeof(PropertyType), typeof(ResponsePropertyType), testCommand)
            {
                // Only RxCarrierIndex marks the start of a new group of properties, so each
                // carrier's settings begin with its index.
                PropertyTypesThatIndicateStartOfNewGroup = new List<uint>();
                PropertyTypesThatIndicateStartOfNewGroup.Add((uint)PropertyType.RxCarrierIndex);
            }
        }

        /// <summary>
        /// Bit positions within the subcommand error code that are specific to receive measurement
        /// and are used only for naming failed bits.
        /// </summary>
        protected enum SubcommandErrorCodeBit : int
        {
            FTM_RF_TEST_RX_EC_GET_RXAGC_ERROR = 26,
            FTM_RF_TEST_RX_EC_COMMIT_IQ_ERROR = 27,
            FTM_RF_TEST_RX_EC_FETCH_IQ_ERROR = 28,
            FTM_RF_TEST_RX_EC_COPY_IQ_SAMPLES_ERROR = 29,
            FTM_RF_TEST_RX_EC_INVALID_GAIN_STATE = 30,
        }
    }
}
