using System;
using System.Collections.Generic;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;

namespace QualcommCommands
{
    /// <summary>
    /// Enables or disables Tx for a subscription and technology.  Each property collection
    /// describes one Tx carrier, with its power and waveform settings.
    /// </summary>
    public class TxControl : FtmRfTestCommand
    {
        #region enumerations

        //FTM_RF_TEST_03_04_LT_Interface_Control_xxials.pdf  section 3.2.1
        public enum ActionType : short
        {
            /// <summary>
            /// Disable Tx
            /// </summary>
            DisableTx = 0,
            /// <summary>
            /// Enable Tx
            /// </summary>
            EnableTx
        }
       
        //FTM_RF_TEST_01_02_LT_MainIFaceAPI_xxials.pdf 4.5.2.4
        protected enum PropertyType : uint
        {
            /// <summary>
            /// Three waveform names below alias id 8, so LTE, NR and GSM waveforms all use the same
            /// wire property.
            /// </summary>
            TxCarrierIndex = 0x00000001, //ushort 	Tx subscription index, subscription corresponding to Tx chain on which to perform Push operation. 
            RfmDevice = 0x00000002,  //unsigned int Equipment dependent(Looked up from FTM Layer)
            TxAction = 0x00000003,  //unsigned int ffrt_TxAction 
            TxPowerDbmX10 = 0x00000004,   //signed int 	Tx power (in tenths of a dBm). see comments below
            LteStartResourceBlock = 0x00000005, //unsigned int index of start resource block for LTE/LTE TDD (optional, default 0xFFFF); Turbo Set supports up to 1RB; application signaling in cell 

            LteNumberOfResourceBlocks = 0x00000007, //unsigned int number of resource blocks for LTE/LTE TDD (optional, default 0xFFFF); Turbo Set limited to 1RB; cell level signaling required.
            LteTxWaveform = 0x00000008, //ffrt_LteTxWaveform, ffrt_Nr5gTxWaveform, ffrt_GsmTxWaveform  unsigned int 	Optional parameter specifies the LTE operational mode we want to set up modulated burst transmission in. It affects Tx loop parameters for LTE or LTE TDD or 5G NR Tx waveform for 5G NR mode, default FFRT_LTE_TX_WAVEFORM_PUSCH for LTE, FFRT_NR5G_TX_WAVEFORM_A1_3 for 5G NR, note, heater active algorithm is not fully characterized for LTE_TDD mode_
            Nr5gTxWaveform = LteTxWaveform,
            GsmTxWaveform = LteTxWaveform,
            LteNetworkSignalingValue = 0x00000009, //unsigned int Optional parameter represents network signaling value(UL DL configuration for LTE TDD) or (5G NR L1 parameter, TABLE 5.3. */ - Turbo Set supports only LTE_NSV_TDD_UL_DL_CFG0, cell level signaling required)
            TxSlotNumber = 0x0000000A, //unsigned int Tx Slot number (0 based index) of the subframe/slot/Slot on which to press burst.
            TxModulation = 0x0000000B //Uplink Modulation Type (17.11 for 5G NR)
														                     
        }

        /// <summary>
        /// This command names no subcommand error bits. -1 matches no real bit index.
        /// </summary>
        protected enum SubcommandErrorCodeBit : int
        {
            NONE = -1
        }
        #endregion

        

        public List<PropertyCollection> Properties;


        [TestCommandInput]
        public SubscriptionIdType SubscriptionId { get; set; }

        /// <summary>
        /// Technology
        /// </summary>
        [TestCommandInput]
        public SignalType Technology { get; set; }
        

        public TxControl()
        {
            RfSubCommand = FTM_RF_TEST_Command_Enum_Type._FTM_RF_TEST_CMD_TX_CONTROL;
            Properties = new List<PropertyCollection>();
        }

        public PropertyCollection AddPropertyCollection()
        {
            PropertyCollection c = new PropertyCollection(this);
            Properties.Add(c);
            return c;
        }

        /// <summary>
        /// The header is the subscription id, then the technology id, then the summed property
        /// count, then every collection's flattened properties in list order.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add((uint)SubscriptionId);
            SendDataBytes.Add((uint)ToTechnologyType(Technology));


            SendNumberOfProperties = 0;

            List<byte> payloadBytes = new List<byte>();

            foreach (PropertyCollection property in Properties)
            {
                //add the flattened properties to the payload...
                payloadBytes.AddRange(property.ToSendByteArray());
                // This counts only the properties the collection actually emitted.
                SendNumberOfProperties += (uint)property.SendPropertyCount;
            }


            //insert the total number of properties ahead of the payload
            SendDataBytes.Add(SendNumberOfProperties);
            SendDataBytes.AddRange(payloadBytes);

            return 0; //leave this zero
        }

        /// <summary>
        /// The response carries no properties, so the count is forced to zero after the base parse.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();


            //there is nothing about a response here, but good to leave this here in case it changes(like the RRA command).
            ResponseNumberOfProperties = 0;
        }

        protected override string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            return ConvertErrorCodeBitIndexToName(errorCodeBitIndex, typeof(SubcommandErrorCodeBit));
        }




        /// <summary>
        /// One Tx carrier. TxCarrierIndex is the group delimiter.
        /// </summary>
        public class PropertyCollection  : PropertyCollectionBase
        {
            #region inputs
            [TestCommandInput]
            public long TxCarrierIndex { get; set; }
            [TestCommandInput]
            public long? RfmDevice { get; set; }
            [TestCommandInput]
            public ActionType TxAction { get; set; }

            /// <summary>
            /// This is the power in dBm, kept for callers. It is not sent itself; the wire value is
            /// TxPowerDbmX10.
            /// </summary>
            [TestCommandInput]
            [DoNotBuildPropertyIntoPayload]
            public double? TxPower { get; set; }
            /// <summary>
            /// This converts dBm to tenths of a dBm. For example, 23.5 dBm becomes 235, and -12.37
            /// becomes -123, because the cast truncates toward zero. Setting 235 gives a TxPower of
            /// 23.5. A null TxPower yields null.
            /// </summary>
            [TestCommandInput]
            protected long? TxPowerDbmX10 
            {
                get
                {
                    if (TxPower == null) { return null; }
                    else { return (long?)(TxPower * 10.0); }
                }
                set
                {
                    if (value == null) { TxPower = null; }
                    else { TxPower = value.Value / 10.0; }
                }
            }

            [TestCommandInput]
            public long? LteStartResourceBlock { get; set; }
            [TestCommandInput]
            public long? LteNumberOfResourceBlocks { get; set; }
            [TestCommandInput]
            public LteTxWaveformType? LteTxWaveform { get; set; }
            [TestCommandInput]
            public NR5GTxWaveformType? Nr5gTxWaveform { get; set; }
            [TestCommandInput]
            public GsmTxWaveformType? GsmTxWaveform { get; set; }
            [TestCommandInput]
            public long? LteNetworkSignalingValue { get; set; }
            [TestCommandInput]
            public long? TxSlotNumber { get; set; }

            [TestCommandInput]
            public UplinkModulationType? TxModulation { get; set; }

            #endregion

            public PropertyCollection(FtmRfTestCommand testCommand)
                : base(typeof(PropertyType), typeof(PropertyType), testCommand)
            {
                PropertyTypesThatIndicateStartOfNewGroup = new List<uint>();
                PropertyTypesThatIndicateStartOfNewGroup.Add((uint)PropertyType.TxCarrierIndex);
            }
        }
    }
}
