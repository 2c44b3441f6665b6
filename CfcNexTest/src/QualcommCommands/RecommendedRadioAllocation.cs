/*
 * Builds the query-recommended-radio-allocation subcommand and reads back the radio resources it
 * reports. Each PropertyCollection carries its own subscription, technology, band, channel,
 * carrier, Rx/Tx direction, chain and allocation request. Build writes only the summed property
 * count followed by each collection's flattened bytes, with no subscription or technology header
 * in front. ParseResponseData splits the response from byte 34 across the collections in the order
 * they were added; their outputs include device, signal path, antenna path, PLL id and execution
 * time. GetPropertyCollection then finds a collection by subscription, carrier, direction and
 * chain.
 */
using System.Collections.Generic;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;

namespace QualcommCommands
{
    public class RecommendedRadioAllocation : FtmRfTestCommand
    {
        #region Enumerations

        public enum RxTxIndicatorType : int
        {
            Rx = 1,
            Tx = 2
        }

        /// <summary>
        /// The members after PrimaryRxTx take implicit values, so DiversityRx is 1, HORxD1 is 2 and
        /// HORxD2 is 3. Reordering them changes the values that are sent and the ones
        /// GetPropertyCollection compares.
        /// </summary>
        public enum RfChainType : int
        {
            PrimaryRxTx = 0,

            /// <summary>
            /// Rx only
            /// </summary>
            DiversityRx,
 
            /// <summary>
            /// Rx only
            /// </summary>
            HORxD1,

            /// <summary>
            /// Rx only
            /// </summary>
            HORxD2
        }

        public enum ResourceType : int
        {
            AnyAvailableChain = 0,
            ChainWithBestPerformance = 1,
            Diversity = 2
        }

        public enum ReasonType : int
        {
            RegularTraffic = 0,
            BackgroundTraffic = 1,
            Diversity = 2,
            DemodPaging = 3
        }
        /// <summary>
        /// Bandwidth and Bandwidth5G share id 5. The numbering differs from RadioConfig's
        /// PropertyType; Channel, for example, is 4 here and 6 there, so ids cannot be carried from
        /// one command to the other.
        /// </summary>
        protected enum PropertyType : uint
        {
            SubscriptionIndex = 0x00000001,
            Technology = 0x00000002,
            BandNumber = 0x00000003,
            Channel = 0x00000004,
            Bandwidth = 0x00000005,
            Bandwidth5G = 0x00000005,
            RxTxIndicator = 0x00000006,
            ChainIndex = 0x00000007,
            CarrierIndex = 0x00000008,
            ResourceType = 0x00000009,
            ReasonType = 0x0000000A,
            RfmDevice = 0x0000000C,
            SignalPath = 0x0000000D,
            AntennaPath = 0x0000000E,
            AntennaNumber = 0x0000000F,
            PLLID = 0x00000010,
            EXEC_TIME_US = 0x00000011,
            SubCarrierSpacing = 0x00000016
        }

        protected enum SubcommandErrorCodeBit : int
        {
            FTM_TRM_RRA_EC_ERROR = 27,
            FTM_TRM_RRA_EC_DATA_TECH_ERROR = 28,
            FTM_TRM_RRA_EC_TRM_ERROR = 29,
            FTM_TRM_RRA_EC_MSIM_DETECTION_ERROR = 30
        }

        #endregion

        /// <summary>
        /// Both Build and ParseResponseData walk this list in insertion order, so the order of
        /// AddPropertyCollection calls must match the order of groups in the response.
        /// </summary>
        public List<PropertyCollection> Properties;

        public RecommendedRadioAllocation()
        {
            RfSubCommand = FTM_RF_TEST_Command_Enum_Type._FTM_RF_TEST_CMD_QUERY_RECOMMENDED_RADIO_ALLOCATION;
            Properties = new List<PropertyCollection>();
        }

        /// <summary>
        /// Unlike RadioConfig, no subscription or technology words come before the count; those
        /// travel inside each collection. The count is summed first and written ahead of the
        /// buffered payload, so two collections of 5 properties each give a count of 10.
        /// </summary>
        public override int Build()
        {
            SendNumberOfProperties = 0;
            List<byte> payloadBytes = new List<byte>();

            foreach (var property in Properties)
            {
                //add the flattened properties to the payload...
                payloadBytes.AddRange(property.ToSendByteArray());
                SendNumberOfProperties += (uint)property.SendPropertyCount;
            }


            //insert the total number of properties ahead of the payload
            SendDataBytes.Add(SendNumberOfProperties);
            SendDataBytes.AddRange(payloadBytes);

            return 0; //leave this zero
        }

        /// <summary>
        /// The returned collection is the stored one, so inputs set on it afterwards are included
        /// in Build.
        /// </summary>
        public PropertyCollection AddPropertyCollection()
        {
            PropertyCollection c = new PropertyCollection(this);
            Properties.Add(c);
            return c;
        }

        /// <summary>
        /// Uses the same layout as RadioConfig: the 32-bit count at byte 30 and properties from 30
        /// + 4 = 34. Each collection returns the index the next one starts from.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            //Multiple subscriptions can be indicated by a property collection structure repeated number_of_properties times in
            //the response payload. A group of properties also includes a group delimiter property. The
            //subscription ID property ffrt_ProperyType_SubscriptionIndex is the group delimiter.

            ResponseNumberOfProperties = ByteListExtension.ToUInt32(ReceivedDataBytes, 30);
            //ok, get the rest of the properties, hopefully in the order they are defined!
            int payloadStartIndex = 34;

            foreach (PropertyCollection itemProperty in Properties)
            {
                //call the children to parse their response data
                payloadStartIndex = itemProperty.ParseResponseData(ReceivedDataBytes, payloadStartIndex);
            }
        }

        protected override string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            return ConvertErrorCodeBitIndexToName(errorCodeBitIndex, typeof(SubcommandErrorCodeBit));
        }

        /// <summary>
        /// A linear search that returns the first collection whose four keys all match, or null if
        /// none does. A later duplicate is never returned, and band, channel and technology are not
        /// compared.
        /// </summary>
        public PropertyCollection GetPropertyCollection(SubscriptionIdType subscriptionIndex, long carrierIndex, RxTxIndicatorType rxTxIndicator, RfChainType rfChain)
        {
            PropertyCollection propCollection = null;
            foreach (PropertyCollection c in Properties)
            {
                if (c.SubscriptionIndex == subscriptionIndex &&
                    c.CarrierIndex == carrierIndex &&
                    c.RxTxIndicator == rxTxIndicator &&
                    c.ChainIndex == rfChain)
                {
                    propCollection = c;
                    break;
                }
            }
            return propCollection;
        }


        public class PropertyCollection : PropertyCollectionBase
        {
            #region inputs

            [TestCommandInput]
            public SubscriptionIdType SubscriptionIndex { get; set; }

            /// <summary>
            /// Technology
            /// </summary>
            [TestCommandInput]
            [DoNotBuildPropertyIntoPayload]
            public SignalType Signal { get; set; }
            /// <summary>
            /// Derived from Signal through ToTechnologyType on every read; the empty setter
            /// discards writes.
            /// </summary>
            [TestCommandInput]
            protected TechnologyType Technology
            {
                get
                {
                    return FtmRfTestCommand.ToTechnologyType(Signal);
                }
                set { }
            }

            [TestCommandInput]
            public long CarrierIndex { get; set; }
            [TestCommandInput]
            [DoNotBuildPropertyIntoPayload]
            public RfBand Band { get; set; }
            /// <summary>
            /// Recomputed from Band on every read; writes are ignored.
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
            public uint Channel { get; set; }
            [TestCommandInput]
            public LteBandwidthType? Bandwidth { get; set; }
            [TestCommandInput]
            public Nr5gBandwidthType? Bandwidth5G { get; set; }
            [TestCommandInput]
            public Nr5gSubCarrierSpace? SubCarrierSpacing { get; set; }
            /// <summary>
            /// Not nullable and defaults to 0, which is neither Rx nor Tx, if the caller never sets
            /// it.
            /// </summary>
            [TestCommandInput]
            public RxTxIndicatorType RxTxIndicator { get; set; }
            [TestCommandInput]
            public RfChainType ChainIndex { get; set; }
            [TestCommandInput]
            public ResourceType ResourceType { get; set; }
            [TestCommandInput]
            public ReasonType ReasonType { get; set; }
            #endregion

            #region outputs


            /// <summary>
            /// These have private setters, so callers can only read the allocation results.
            /// </summary>
            [TestCommandOutput]
            public long RfmDevice { get; private set; }
            [TestCommandOutput]
            public long SignalPath { get; private set; }
            [TestCommandOutput]
            public long AntennaPath { get; private set; }
            
            [TestCommandOutput]
            public long PLLID { get; private set; }
            [TestCommandOutput]
            public long EXEC_TIME_US { get; private set; }
            #endregion

            public PropertyCollection(FtmRfTestCommand testCommand)
                : base(typeof(PropertyType), typeof(PropertyType), testCommand)
            {
                // SubscriptionIndex is the only group-start id here, and unlike RadioConfig's
                // collection no PropertyOrder list is set.
                PropertyTypesThatIndicateStartOfNewGroup = new List<uint>();
                
                PropertyTypesThatIndicateStartOfNewGroup.Add((uint)PropertyType.SubscriptionIndex);

            }
        }
    }
}
