/*
 * Builds the request for the radio-configure subcommand of an FTM RF test command and splits its
 * response across per-carrier property collections. A caller sets SubscriptionId and Technology
 * and calls AddPropertyCollection for each carrier, then fills in that collection's inputs. Build
 * writes four things in order: the subscription, the technology, the summed property count, and
 * then each collection's flattened bytes. ParseResponseData reads the response count at byte 30
 * and hands the rest to the collections in the order they were added, each one resuming where the
 * previous stopped. Response error bits are named through SubcommandErrorCodeBit, and
 * ToAntennaPath maps an antenna path setting to an integer.
 */
using System.Collections.Generic;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;


namespace QualcommCommands
{
    /// <summary>
    /// Configures the radio for a subscription and technology.  Each property collection
    /// describes one carrier; the Tx/Rx Control commands are sent after this one.
    /// </summary>
    public class RadioConfig : FtmRfTestCommand
    {
        /// <summary>
        /// Build writes the collections in list order and ParseResponseData reads them in the same
        /// order, so the order of AddPropertyCollection calls sets both the request layout and how
        /// the response is divided.
        /// </summary>
        public List<PropertyCollection> Properties;


        /// <summary>
        /// Written as the first word of the request, cast to uint in Build.
        /// </summary>
        [TestCommandInput]
        public SubscriptionIdType SubscriptionId { get; set; }

        /// <summary>
        /// Technology
        /// </summary>
        [TestCommandInput]
        public SignalType Technology { get; set; }


        /// <summary>
        /// Selects the radio-configure subcommand and starts with no collections, so a Build with
        /// no AddPropertyCollection call sends a property count of 0 and no property bytes.
        /// </summary>
        public RadioConfig()
        {
            RfSubCommand = FTM_RF_TEST_Command_Enum_Type._FTM_RF_TEST_CMD_RADIO_CONFIGURE;
            Properties = new List<PropertyCollection>();
        }

        /// <summary>
        /// The properties are flattened into a separate buffer first because the total count must
        /// be written ahead of them but is known only after every collection has been visited. For
        /// example, two collections reporting 3 and 4 properties give a SendNumberOfProperties of
        /// 7, which is written before the bytes of those 7 properties.
        /// </summary>
        public override int Build()
        {

            SendDataBytes.Add((uint)SubscriptionId);
            // The value sent is what ToTechnologyType returns for the SignalType, not the
            // SignalType's own number.
            SendDataBytes.Add((uint)ToTechnologyType(Technology));

            // Reset here so the count covers only the collections visited in this Build.
            SendNumberOfProperties = 0;

            List<byte> payloadBytes = new List<byte>();

            foreach (PropertyCollection property in Properties)
            {
                //add the flattened properties to the payload...
                payloadBytes.AddRange(property.ToSendByteArray());
                // Summed across all collections, so the device receives one flat property list
                // with a single total in front of it.
                SendNumberOfProperties += (uint)property.SendPropertyCount;
            }


            //insert the total number of properties ahead of the payload
            SendDataBytes.Add(SendNumberOfProperties);
            SendDataBytes.AddRange(payloadBytes);

            return 0; //leave this zero
        }

        /// <summary>
        /// Creates a collection bound to this command and appends it. The returned object is the
        /// same one stored in Properties, so inputs set on it afterwards are picked up by Build.
        /// </summary>
        public PropertyCollection AddPropertyCollection()
        {
            PropertyCollection c = new PropertyCollection(this);
            Properties.Add(c);
            return c;
        }

        /// <summary>
        /// The response count is a 32-bit value at byte 30, so the properties begin at 30 + 4 = 34.
        /// Each collection parses from the index it is given and returns the index the next one
        /// starts at. The response must therefore list its groups in the same order as Properties;
        /// an extra or missing group shifts every later collection.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            ResponseNumberOfProperties = ByteListExtension.ToUInt32(ReceivedDataBytes, 30);
            //ok, get the rest of the properties, hopefully in the order they are defined!
            int payloadStartIndex = 34;

            foreach (PropertyCollection itemProperty in Properties)
            {
                //call the children to parse their response data
                payloadStartIndex = itemProperty.ParseResponseData(ReceivedDataBytes, payloadStartIndex);
            }
        }

        /// <summary>
        /// Names error bits using this class's SubcommandErrorCodeBit, whose members cover bit
        /// indexes 22 through 30.
        /// </summary>
        protected override string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            return ConvertErrorCodeBitIndexToName(errorCodeBitIndex, typeof(SubcommandErrorCodeBit));
        }



        /// <summary>
        /// Use_RRA_CommandResponse maps to -1; any other member is returned as its own integer
        /// value.
        /// </summary>
        public static int ToAntennaPath(AntennaPathType antennaPathType)
        {
            int retVal = -1;
            if (antennaPathType == AntennaPathType.Use_RRA_CommandResponse)
            {
                retVal = -1;
            }
            else
            {
                retVal = (int)antennaPathType;
            }
            return retVal;
        }


        /// <summary>
        /// Holds one carrier's nullable inputs and three outputs. Every input and output property
        /// except Band has a PropertyType member with the same name.
        /// </summary>
        public class PropertyCollection : PropertyCollectionBase
        {
            #region inputs
            [TestCommandInput]
            public long? RxCarrierIndex { get; set; }
            [TestCommandInput]
            public long? TxCarrierIndex { get; set; }
            [TestCommandInput]
            public long? PrimaryRfmDevice { get; set; }
            [TestCommandInput]
            public long? SubTechnology { get; set; }
            [TestCommandInput]
            public long? DiversityRfmDevice { get; set; }
            /// <summary>
            /// Band has no PropertyType member of its own; BandNumber below derives its value from
            /// it.
            /// </summary>
            [TestCommandInput]
            [DoNotBuildPropertyIntoPayload]
            public RfBand Band { get; set; }
            /// <summary>
            /// Recomputed from Band on every read, and the empty setter discards writes, so the
            /// band number can only be changed through Band.
            /// </summary>
            [TestCommandInput]
            protected uint BandNumber
            {
                get
                {
                    return Conversion.ConvertRfBandToBandNumber(Band);
                }
                set { }
            }

            [TestCommandInput]
            public uint? Channel { get; set; }
            [TestCommandInput]
            public LteBandwidthType? Bandwidth { get; set; }
            [TestCommandInput]
            public Nr5gBandwidthType? Bandwidth5G { get; set; }
            [TestCommandInput]
            public Nr5gSubCarrierSpace? SubCarrierSpacing { get; set; }
            [TestCommandInput]
            public ContinuousModeType? ContinuousMode { get; set; }
            [TestCommandInput]
            public BurstPatternType? BurstPattern { get; set; }
            [TestCommandInput]
            public long? PrimarySignalPath { get; set; }
            [TestCommandInput]
            public long? DiversitySignalPath { get; set; }
            [TestCommandInput]
            public long? PrimaryAntennaPath { get; set; }
            [TestCommandInput]
            public long? DiversityAntennaPath { get; set; }
            [TestCommandInput]
            public long? UserFrequencyAdjust { get; set; }
            [TestCommandInput]
            public long? CenterFrequencyAdjust { get; set; }
            [TestCommandInput]
            public byte? XoFrequencyAdjust { get; set; }
            [TestCommandInput]
            public long? DRxRFMDev { get; set; }
            [TestCommandInput]
            public long? PLLID { get; set; }
            [TestCommandInput]
            public long? DiversityPLLID { get; set; }
            [TestCommandInput]
            public long? SubframSymbolConfigaration { get; set; }
            [TestCommandInput]
            public long? RxTxOffset { get; set; }
            #endregion

            #region outputs
            /// <summary>
            /// These have private setters, so callers can read them but not set them.
            /// </summary>
            [TestCommandOutput]
            public long? TotalFrequencyAdjust { get; private set; }
            [TestCommandOutput]
            public long? IntermediateFrequency { get; private set; }
            [TestCommandOutput]
            public long? CenterFrequency { get; private set; }
            #endregion

            public PropertyCollection(FtmRfTestCommand testCommand)
                : base(typeof(PropertyType), typeof(PropertyType), testCommand)
            {
                // RxCarrierIndex and TxCarrierIndex are the only ids put in the group-start list.
                PropertyTypesThatIndicateStartOfNewGroup = new List<uint>();
                PropertyTypesThatIndicateStartOfNewGroup.Add((uint)PropertyType.RxCarrierIndex);
                PropertyTypesThatIndicateStartOfNewGroup.Add((uint)PropertyType.TxCarrierIndex);


                // Runs from the carrier indexes and sub-technology, through the primary and
                // diversity device, path and PLL ids, to band, channel, bandwidth and the
                // frequency adjustments. Bandwidth5G is not listed separately because it has the
                // same value, 7, as Bandwidth. The output ids and TechMode do not appear in this
                // list.
                PropertyOrder = new List<uint>();
                PropertyOrder.Add((uint)PropertyType.RxCarrierIndex);
                PropertyOrder.Add((uint)PropertyType.TxCarrierIndex);
                PropertyOrder.Add((uint)PropertyType.SubTechnology);

                PropertyOrder.Add((uint)PropertyType.PrimaryRfmDevice);
                PropertyOrder.Add((uint)PropertyType.PrimarySignalPath);
                PropertyOrder.Add((uint)PropertyType.PrimaryAntennaPath);
                PropertyOrder.Add((uint)PropertyType.PLLID);

                PropertyOrder.Add((uint)PropertyType.DRxRFMDev);
                PropertyOrder.Add((uint)PropertyType.DiversityRfmDevice);
                PropertyOrder.Add((uint)PropertyType.DiversitySignalPath);
                PropertyOrder.Add((uint)PropertyType.DiversityAntennaPath);
                PropertyOrder.Add((uint)PropertyType.DiversityPLLID);

                PropertyOrder.Add((uint)PropertyType.BandNumber);
                PropertyOrder.Add((uint)PropertyType.Channel);
                PropertyOrder.Add((uint)PropertyType.Bandwidth);
                PropertyOrder.Add((uint)PropertyType.SubframSymbolConfigaration);
                PropertyOrder.Add((uint)PropertyType.SubCarrierSpacing);

                PropertyOrder.Add((uint)PropertyType.ContinuousMode);
                PropertyOrder.Add((uint)PropertyType.RxTxOffset);
                PropertyOrder.Add((uint)PropertyType.BurstPattern);
                PropertyOrder.Add((uint)PropertyType.UserFrequencyAdjust);
                PropertyOrder.Add((uint)PropertyType.CenterFrequencyAdjust);
                PropertyOrder.Add((uint)PropertyType.XoFrequencyAdjust);

            }



            /// <summary>
            /// Each diversity member equals 1000 plus its primary counterpart. For example,
            /// PrimaryRfmDevice is 3 and DiversityRfmDevice is 1003, and PLLID is 0x12 = 18 while
            /// DiversityPLLID is 1018.
            /// </summary>
            protected enum PropertyType : uint
            {

                RxCarrierIndex = 1,  //Rx subscription index to select Rx chain for which to perform the Push operation( mandatory, if 2 described).
                TxCarrierIndex = 2,  //Tx subscription index to select Tx chain for which to perform the Push operation
                PrimaryRfmDevice = 3,
                DiversityRfmDevice = 1003,
                DRxRFMDev = 0x00000004,
                BandNumber = 5,
                Channel = 6,
                //               Bandwidth                                     [float]//
                Bandwidth = 0x00000007,
                /// <summary>
                /// An alias of Bandwidth, so the LTE and 5G bandwidth properties both resolve to id
                /// 7.
                /// </summary>
                Bandwidth5G = Bandwidth,
                //			Continuous mode									[unsigned byte, 1 (enable) or 0 (disable)]
                ContinuousMode = 0x00000008,
                //			Burst pattern									[unsigned int, see below] 
                BurstPattern = 0x0000000F,
                //			Primary Signal Path Override					[signed int]
                PrimarySignalPath = 0x00000009,
                //		   Diversity Signal Path Override                   [signed int]
                DiversitySignalPath = 1009,
                //			Primary Antenna Path Override 					[signed int]
                PrimaryAntennaPath = 0x0000000A,
                //			Diversity Antenna Path Override                 [signed int]
                DiversityAntennaPath = 1010,
                //			User Frequency Adjust							[signed int - Hz]
                UserFrequencyAdjust = 0x0000000B,
                //			Center Frequency Adjust							[signed int – Hz]
                CenterFrequencyAdjust = 0x0000000C,
                //			Xo frequency Adjust								[signed int – Hz]
                XoFrequencyAdjust = 0x0000000D,

                /// <summary>
                /// This id and the two output ids after it match the three output properties; none
                /// of the three appears in PropertyOrder.
                /// </summary>
                TotalFrequencyAdjust = 0x0000000E,

                SubframSymbolConfigaration = 0x00000011,
                PLLID = 0x0000012,
                IntermediateFrequency = 0x00000014,
                CenterFrequency = 0x00000015,//This value is computed by the FTM Driver, and may not match the CenterFrequency derived at other places in this database.
                SubTechnology = 0x00000016,
                RxTxOffset = 0x00000017,
                TechMode = 0x00000019,
                SubCarrierSpacing = 0x0000001A,
                DiversityPLLID = 1018
            }
        }
        /// <summary>
        /// ConvertErrorCodeBitIndexToName looks up bit indexes in this enum; any index outside 22
        /// through 30 has no member here.
        /// </summary>
        protected enum SubcommandErrorCodeBit : int
        {
            FTM_RF_TEST_RC_EC_UNLOCKED_TX_PLL = 22,
            FTM_RF_TEST_RC_EC_UNLOCKED_RX_PLL = 23,
            FTM_RF_TEST_RC_EC_MIXED_BURST_CONTINUOUS = 24,
            FTM_RF_TEST_RC_EC_BAD_LM = 25,
            FTM_RF_TEST_RC_EC_DEV_GRANT_INTERIM = 26,
            FTM_RF_TEST_RC_EC_DEV_GRANT_CONFIRM = 27,
            FTM_RF_TEST_RC_EC_DEV_GRANT_RELEASE = 28,
            FTM_RF_TEST_RC_EC_SUB_GRANT_FAILURE = 29,
            FTM_RF_TEST_RC_EC_SUB_RELEASE_FAILURE = 30
        }
    }
}
