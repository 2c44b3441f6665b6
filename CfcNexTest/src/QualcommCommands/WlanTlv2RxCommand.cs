/*
 * Builds a receive command for a WLAN test set and reads packet statistics from its reply. Build
 * clears the outgoing parameter list, queues one PARM_* entry per input along with fixed broadcast
 * and flags values, then calls the base Build. ParseResponseData fills the four outputs only when
 * RxMode is RX_REPORT, so the RxMode set before Build also decides whether a reply updates the
 * outputs.
 */
using System;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlv2RxCommand : WlanTlv2
    {
        /// <summary>
        /// Sent as PARM_RXMODE. RX_REPORT (2) is the only value that makes ParseResponseData assign
        /// the outputs.
        /// </summary>
        public enum RxModeType : uint
        {
            RX_PROMIS = 0x00,
            RX_FILTER = 0x01,
            RX_REPORT = 0x02,
            RX_SETMAC = 0x03,
            RX_SET_ANT_SWITCH_TABLE = 0x04
        }

        [TestCommandInput(Position = 0)]
        public PhysicalIdType PhysicalID { get; set; }
        [TestCommandInput(Position = 1)]
        public RxModeType RxMode { get; set; }
        [TestCommandInput(Position = 2)]
        public ushort? Frequency { get; set; }
        [TestCommandInput(Position = 9)]
        public ushort? Frequency2 { get; set; }
        [TestCommandInput(Position = 27)]
        public WlanTlvRxCommand.RxChainType? RxChain { get; set; }
        [TestCommandInput(Position = 6)]
        public WlanModeType? WlanMode { get; set; }
        [TestCommandInput(Position = 7)]
        public BandwidthType? Bandwidth { get; set; }
        [TestCommandInput(Position = 16)]
        public WlanTlv.AntennaType? Antenna { get; set; }
        [TestCommandInput(Position = 30)]
        public uint[] BSSID { get; set; }
        [TestCommandInput(Position = 65)]
        public uint[] Address { get; set; }
        [TestCommandInput(Position = 16)]
        public WlanDataRateType? DataRate { get; set; }
        [TestCommandInput(Position = 24)]
        public uint ExpectedNumberOfPacketsToReceive { get; set; }
        [TestCommandOutput]
        public uint TotalPacketsReceived { get; private set; }
        [TestCommandOutput]
        public uint TotalCrcErrorPackets { get; private set; }
        [TestCommandOutput]
        public uint TotalSecErrorPackets { get; private set; }
        [TestCommandOutput]
        public Double Rssi { get; private set; }

        /// <summary>
        /// The CMD_RX send code is paired with a CMD_RXRSP response code, which is the reply that
        /// ParseResponseData reads counts from.
        /// </summary>
        public WlanTlv2RxCommand()
        {
            this.SendCommandCode     = Tlv2CommandCode.CMD_RX;

            this.SendCommandSignature = 1360680161u;
            this.ResponseCommandCode = Tlv2CommandCode.CMD_RXRSP;
        }

        public override int Build()
        {
            // Clearing first lets one instance be built again without entries from an earlier
            // Build piling up.
            SendParameters.Clear();

            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, this.PhysicalID);
            AddParameter(Tlv2Parameter.CodeType.PARM_RXMODE, this.RxMode);
            AddParameter(Tlv2Parameter.CodeType.PARM_FREQ, this.Frequency);
            // Any value the caller gave Frequency2 is replaced here, so PARM_FREQ2 always goes out
            // as 0 and the property reads 0 after Build.
            this.Frequency2 =0; 
            AddParameter(Tlv2Parameter.CodeType.PARM_FREQ2, this.Frequency2);
            AddParameter(Tlv2Parameter.CodeType.PARM_CHAINMASK, this.RxChain);

            AddParameter(Tlv2Parameter.CodeType.PARM_WLANMODE, this.WlanMode);
            AddParameter(Tlv2Parameter.CodeType.PARM_BANDWIDTH, this.Bandwidth);
            AddParameter(Tlv2Parameter.CodeType.PARM_ANTENNA, this.Antenna);
            // The cast makes this a one-byte zero rather than an int literal.
            AddParameter(Tlv2Parameter.CodeType.PARM_BROADCAST, (byte)0);

            // No PARM_RATEMASK entry is queued when DataRate is null.
            if (this.DataRate.HasValue)
            {
                int bitNumber = this.GetDataRateBitIndex(this.DataRate.Value);

                UInt32[] idArray = new uint[2];
                // Only one bit is set in the two-word mask. A bit index of 5 gives 2^5 = 32 in the
                // first word, and the second word stays 0.
                idArray[0] = (UInt32)Math.Pow(2, bitNumber);
                idArray[1] = 0;

                AddParameter(Tlv2Parameter.CodeType.PARM_RATEMASK, idArray);
            }
            // A fixed flags value that does not depend on any input.
            AddParameter(Tlv2Parameter.CodeType.PARM_FLAGS, 0x40000030);
            AddParameter(Tlv2Parameter.CodeType.PARM_BSSID, this.BSSID);
            AddParameter(Tlv2Parameter.CodeType.PARM_STAADDR, this.Address);
            AddParameter(Tlv2Parameter.CodeType.PARM_EXPECTEDPKTS, this.ExpectedNumberOfPacketsToReceive);

            // Runs only after every parameter is queued. Its return value is ignored, and Build
            // always reports 0.
            base.Build();

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // In any other mode the outputs are not touched and keep their earlier values, which
            // are 0 on a new instance.
            if (RxMode == RxModeType.RX_REPORT)
            {
                TotalPacketsReceived = Convert.ToUInt32(this.GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_TOTALPACKETS));
                TotalCrcErrorPackets = Convert.ToUInt32(this.GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_CRCPACKETS));
                TotalSecErrorPackets = Convert.ToUInt32(this.GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_SECERRPKT));
                // RSSI is read from the dBm parameter and widened to a double.
                Rssi = Convert.ToDouble(this.GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_RSSIINDBM));
            }
        }
    }
}
