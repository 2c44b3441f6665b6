using System;
using testcommandsharp;
using Pritatro.NexTestEquipment.TestSet;

namespace QualcommCommands
{
    /// <summary>
    /// WlanTlv2 RX command
    /// </summary>
    public class WlanTlv2RxCommand_2 : WlanTlv2
    {
        #region Command variables

        /// <summary>
        /// Physical ID
        /// Use PhysicalIdType enumeration.
        /// </summary>
        [TestCommandInput]
        public PhysicalIdType PhysicalID { get; set; }

        /// <summary>
        /// Rx mode.
        /// Use RxModeType enumeration.
        /// </summary>
        [TestCommandInput]
        public RxModeType RxMode { get; set; }

        /// <summary>
        /// Frequency in MHz
        /// </summary>
        [TestCommandInput]
        public Nullable<UInt16> Frequency { get; set; }

        /// <summary>
        /// Rx signal frequency in MHz (for BW 80MHz+80MHz)
        /// </summary> 
        [TestCommandInput]
        public Nullable<UInt16> Frequency2 { get; set; }

        /// <summary>
        /// Receive chain.  This is mask in which bit 0 = chain 0, bit 1 = chain 1, and so on.  One or more chain bits can be enabled.
        /// Use RxChainType enumeration.
        /// </summary>
        [TestCommandInput]
        public Nullable<WlanTlvRxCommand.RxChainType> RxChain { get; set; }

        /// <summary>
        /// WLAN mode.
        /// Use WlanModeType enumeration.
        /// </summary>
        [TestCommandInput]
        public Nullable<WlanModeType> WlanMode { get; set; }

        /// <summary>
        /// Bandwidth
        /// Use BandwidthType enumeration.
        /// </summary>
        [TestCommandInput]
        public Nullable<BandwidthType> Bandwidth { get; set; }

        /// <summary>
        /// Antenna selection
        /// Use AntennaType enumeration.
        /// </summary>
        [TestCommandInput]
        public Nullable<WlanTlv.AntennaType> Antenna { get; set; }

        /// <summary>
        /// BSSID MAC address in 6-byte format
        /// </summary>
        [TestCommandInput]
        public byte[] BSSID { get; set; }


        /// <summary>
        /// MAC address to be used for WLAN in 6-byte format 
        /// </summary>
        [TestCommandInput]
        public uint[] Address { get; set; }

        /// <summary>
        /// Data rate to use.  Use enumeration to determine valid range of data rates to use for a given mode.
        /// </summary>
        [TestCommandInput]
        public Nullable<WlanDataRateType> DataRate { get; set; }

        #region RX Only
        /// <summary>
        /// The number of packets that are expected to be received.  This value is used when collecting RX statistics across radios that are in different RX modes.
        /// 0 indicates this parameter isn't used causing the device to collect RX stats after a fixed amount of time.
        /// </summary>
        [TestCommandInput]
        public uint ExpectedNumberOfPacketsToReceive { get; set; }

        /// <summary>
        /// The total packet count.  Only valid if RxMode is set to RX_REPORT.
        /// </summary>
        [TestCommandOutput]
        public uint TotalPacketsReceived { get; private set; }

        /// <summary>
        /// The total CRC error packet count.  Only valid if RxMode is set to RX_REPORT.
        /// </summary>
        [TestCommandOutput]
        public uint TotalCrcErrorPackets { get; private set; }

        /// <summary>
        /// The total decryption error count.  Only valid if RxMode is set to RX_REPORT.
        /// </summary>
        [TestCommandOutput]
        public uint TotalSecErrorPackets { get; private set; }

        /// <summary>
        /// The total RSSI value (sum of each good RSSI value, where each good RSSI value is sum of rssi0 and rssi1).  Only valid if RxMode is set to RX_REPORT.
        /// </summary>
        [TestCommandOutput]
        public double Rssi { get; private set; }
        #endregion

        /// <summary>
        /// These raw arrays are passed through to the parameter list unchanged and can be null when
        /// the caller does not set them.
        /// </summary>
        [TestCommandInput]
        public UInt32[] REGDMN { get; set; }

        [TestCommandInput]
        public byte[] RATEMASK11AC { get; set; }

        [TestCommandInput]
        public byte[] BTADDR { get; set; }

        [TestCommandInput]
        public byte[] STAADDR { get; set; }

        [TestCommandInput]
        public byte[] RATEMASK { get; set; }

        /// <summary>
        /// This rate is sent as a single byte, separately from the DataRate enum, which Build does
        /// not send.
        /// </summary>
        [TestCommandInput]
        public byte PARM_RATE { get; set; }       
        #endregion

        #region Enumerated Types
        /// <summary>
        /// Rx mode type
        /// </summary>
        public enum RxModeType : uint
        {
            /// <summary>
            /// Promiscuous mode (device receives all packets and collects RSSI values but doesn't send Rx packets to the OS)
            /// </summary>
            RX_PROMIS = 0,
            /// <summary>
            /// Filter mode (device receives packets only that are defined by framework)
            /// </summary>
            RX_FILTER = 1,
            /// <summary>
            /// Report status mode (device receives all packets, doesn't send to OS and collects RSSI values)
            /// </summary>
            RX_REPORT = 2,
            /// <summary>
            /// These two modes have no doc comments, and nothing in this class handles them
            /// differently from the first three.
            /// </summary>
            RX_SETMAC = 3,
            RX_SET_ANT_SWITCH_TABLE = 4,
        };
        #endregion

        /// <summary>
        /// The signature and the command and response codes identify this request to the chip. The
        /// response parser expects the CMD_RXRSP reply.
        /// </summary>
        public WlanTlv2RxCommand_2()
        {
            SendCommandCode = Tlv2CommandCode.CMD_RX;
            SendCommandSignature = 0x511A54E1;
            ResponseCommandCode = Tlv2CommandCode.CMD_RXRSP;
        }

        /// <summary>
        /// Builds command to be sent.
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            // Build can run more than once on the same instance, so earlier parameters are cleared
            // before the list is rebuilt.
            SendParameters.Clear();

            // required parameters
            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, PhysicalID);
            // The RxMode value sent here also decides in ParseResponseData whether the report
            // counters are read back.
            AddParameter(Tlv2Parameter.CodeType.PARM_RXMODE, RxMode);
            AddParameter(Tlv2Parameter.CodeType.PARM_FREQ, Frequency);
            // Whatever the caller set, Frequency2 is forced to 0 before it is sent, and the
            // property keeps that value afterwards.
            Frequency2 = 0;
            AddParameter(Tlv2Parameter.CodeType.PARM_FREQ2, Frequency2);
            AddParameter(Tlv2Parameter.CodeType.PARM_CHAINMASK, RxChain);
            AddParameter(Tlv2Parameter.CodeType.PARM_WLANMODE, WlanMode);
            AddParameter(Tlv2Parameter.CodeType.PARM_BANDWIDTH, Bandwidth);
            AddParameter(Tlv2Parameter.CodeType.PARM_ANTENNA, Antenna);
            // These feature flags are always sent as zero bytes. Only the listed inputs change
            // what the chip receives.
            AddParameter(Tlv2Parameter.CodeType.PARM_ENANI, (byte)0);
            AddParameter(Tlv2Parameter.CodeType.PARM_ACK, (byte)0);
            AddParameter(Tlv2Parameter.CodeType.PARM_BROADCAST, (byte)0);            
            AddParameter(Tlv2Parameter.CodeType.PARM_LPL, (byte)0);
            AddParameter(Tlv2Parameter.CodeType.PARM_ANTSWITCH1, (byte)0);
            AddParameter(Tlv2Parameter.CodeType.PARM_ANTSWITCH2, (byte)0);

            AddParameter(Tlv2Parameter.CodeType.PARM_SPECTRALSCAN, (int)0);
            AddParameter(Tlv2Parameter.CodeType.PARM_NOISEFLOOR, (int)0);     
            AddParameter(Tlv2Parameter.CodeType.PARM_REGDMN, REGDMN);
            // The expected packet count is sent from ExpectedNumberOfPacketsToReceive as a byte.
            AddParameter(Tlv2Parameter.CodeType.PARM_EXPECTEDPKTS, (byte)ExpectedNumberOfPacketsToReceive);
            AddParameter(Tlv2Parameter.CodeType.PARM_OTPWRITEFLAG, (int)0);
            // This is a fixed flags value passed as an int literal, so its encoding follows
            // whatever AddParameter does with an int. Change it only together with the chip-side
            // meaning.
            AddParameter(Tlv2Parameter.CodeType.PARM_FLAGS, 48);
            AddParameter(Tlv2Parameter.CodeType.PARM_RATEMASK, RATEMASK);
            AddParameter(Tlv2Parameter.CodeType.PARM_RATEMASK11AC, RATEMASK11AC);
            AddParameter(Tlv2Parameter.CodeType.PARM_RATEMASKAC160, (int)0);

                // BSSID, STAADDR and BTADDR are byte arrays that can be null when the caller
                // leaves them unset. AddParameter receives them as given.
                AddParameter(Tlv2Parameter.CodeType.PARM_BSSID, BSSID);
                AddParameter(Tlv2Parameter.CodeType.PARM_STAADDR, STAADDR);
                AddParameter(Tlv2Parameter.CodeType.PARM_BTADDR, BTADDR);
                AddParameter(Tlv2Parameter.CodeType.PARM_SYNTH, (int)0);
                // These are fixed values sent as int literals rather than byte-sized values.
                AddParameter(Tlv2Parameter.CodeType.PARM_WIFISTANDARD, 2);
                AddParameter(Tlv2Parameter.CodeType.PARM_RATE, PARM_RATE); 
                AddParameter(Tlv2Parameter.CodeType.PARM_NSS, 1);


            // The base Build must run after every parameter is added. Its post-build step writes
            // the length and checksum over the complete byte list.
            base.Build();

            // This always returns 0. Failures surface as exceptions from AddParameter or the base
            // Build.
            return 0;
        }

        #region Response parsing
        protected override void ParseResponseData()
        {
            // The base parse must run first. It fills ResponseParameterValues and throws on a
            // failed status, so the lookups below see validated data.
            base.ParseResponseData();

            // Counters are read only in report mode. In any other mode they keep their previous
            // values, which are zero on a new instance.
            if (RxMode == RxModeType.RX_REPORT)
            {
                TotalPacketsReceived = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_TOTALPACKETS));
                TotalCrcErrorPackets = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_CRCPACKETS));
                TotalSecErrorPackets = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_SECERRPKT));
                // RSSI is read from the dBm parameter here, while the status command reads a
                // different RSSI parameter.
                Rssi = Convert.ToDouble(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_RSSIINDBM));
            }
        }
        #endregion
    }
}
