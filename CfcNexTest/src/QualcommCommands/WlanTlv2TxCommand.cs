/*
 * Builds a WLAN transmit command. When TxMode is not Off, Build queues the caller's frequency,
 * chain, mode, bandwidth, antenna, packet, pattern, power-control, gain and PA sweep inputs,
 * together with fixed values for guard interval, aggregation, duty cycle and similar fields. When
 * TxMode is Off, it sends only the PHY id and the mode. TxPower is turned into a count of half
 * units held in a private property, and a data rate is sent as the index returned by
 * ConvertDataRateToIndex. The reply is expected as a basic response.
 */
using System;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlv2TxCommand : WlanTlv2
    {
        /// <summary>
        /// Numbering skips 5 and 6, so CWTONE is 7 and CLPCPKT is 8. Off (0) is the only value that
        /// Build tests.
        /// </summary>
        public enum TxModeType : byte
        {
            Off = 0,
            Sine = 1,
            Frame = 2,
            TX99 = 3,
            TX100 = 4,
            CWTONE = 7,
            CLPCPKT = 8
        }

        /// <summary>
        /// The values 1, 2 and 3 act as a two-bit chain mask: bit 0 is chain 0, bit 1 is chain 1,
        /// and 3 sets both. They are sent as PARM_CHAINMASK.
        /// </summary>
        public enum TxChain : ushort
        {
            TxChain0 = 1,
            TxChain1,
            TxChain0AndTxChain1
        }

        public enum TxDataPatternType : ushort
        {
            ZEROES_PATTERN = 0,
            ONES_PATTERN = 1,
            REPEATING_10 = 2,
            PN7_PATTERN = 3,
            PN9_PATTERN = 4,
            PN15_PATTERN = 5,
            USER_DEFINED_PATTERN = 6
        }

        public enum TxPowerControlModeType : byte
        {
            TPC_TX_PWR = 0,
            TPC_FORCED_GAIN = 1,
            TPC_TGT_PWR = 2,
            TPC_TX_FORCED_GAIN = 3,
            TPC_FORCED_GAINIDX = 4,
            TPC_FORCED_TGTPWR = 5
        }

#region Parameter Objects

        [TestCommandInput(Position = 0)]
        public PhysicalIdType PhysicalID { get; set; }
        [TestCommandInput(Position = 1)]
        public TxModeType TxMode { get; set; }
        [TestCommandInput(Position = 2)]
        public ushort? Frequency { get; set; }
        [TestCommandInput(Position = 9)]
        public ushort? Frequency2 { get; set; }
        [TestCommandInput(Position = 27)]
        public TxChain? TxChainPath { get; set; }
        [TestCommandInput(Position = 6)]
        public WlanModeType? WlanMode { get; set; }
        [TestCommandInput(Position = 7)]
        public BandwidthType? Bandwidth { get; set; }
        [TestCommandInput(Position = 16)]
        public WlanTlv.AntennaType? Antenna { get; set; }
        [TestCommandInput(Position = 8)]
        public uint? PacketSize { get; set; }
        [TestCommandInput(Position = 10)]
        public ushort? NumberOfTransmitPackets { get; set; }
        [TestCommandInput(Position = 11)]
        public TxDataPatternType? TxDataPattern { get; set; }
        [TestCommandInput(Position = 12)]
        public TxPowerControlModeType? TxPowerControlMode { get; set; }
        [TestCommandInput(Position = 17)]
        public byte? GainIndex { get; set; }
        [TestCommandInput(Position = 18)]
        public sbyte? DacGain { get; set; }
        [TestCommandInput(Position = 19)]
        public sbyte? DacGainEnd { get; set; }
        [TestCommandInput(Position = 20)]
        public sbyte? DacGainStep { get; set; }
        [TestCommandInput(Position = 21)]
        public byte? PaConfig { get; set; }
        [TestCommandInput(Position = 22)]
        public byte? PaConfigEnd { get; set; }
        [TestCommandInput(Position = 23)]
        public byte? PaConfigStep { get; set; }
        [TestCommandInput(Position = 31)]
        public double? TxPower { get; set; }
        /// <summary>
        /// Not an input. Build sets it from TxPower, and it is not reset when TxPower is null; in
        /// that case no PARM_TXPOWER entry is queued at all.
        /// </summary>
        private ushort? TxPowerX2 { get; set; }
        [TestCommandInput(Position = 26)]
        public byte[] BSSID { get; set; }
        [TestCommandInput(Position = 28)]
        public byte[] TxStationID { get; set; }
        [TestCommandInput(Position = 29)]
        public byte[] RxStationID { get; set; }
        [TestCommandInput(Position = 12)]
        public WlanDataRateType? DataRate { get; set; }
#endregion Parameter Objects

        public WlanTlv2TxCommand()
        {
            this.SendCommandCode     = Tlv2CommandCode.CMD_TX;

            // There is no ParseResponseData override in this class, so the CMD_BASICRSP reply
            // fills no outputs here.
            this.SendCommandSignature = 788880175u;  
            
            this.ResponseCommandCode = Tlv2CommandCode.CMD_BASICRSP;
        }

        public override int Build()
        {
            // Clearing first keeps a repeated Build from resending entries queued by a previous
            // call.
            SendParameters.Clear();

            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, this.PhysicalID);
            // PARM_TXMODE is queued in both branches, so an Off build sends just the PHY id and
            // this mode.
            AddParameter(Tlv2Parameter.CodeType.PARM_TXMODE, this.TxMode);

            if (this.TxMode != WlanTlv2TxCommand.TxModeType.Off)
            {
                AddParameter(Tlv2Parameter.CodeType.PARM_FREQ, this.Frequency);
                // The caller's Frequency2 is overwritten, so PARM_FREQ2 always goes out as 0.
                this.Frequency2 = (ushort)0;
                AddParameter(Tlv2Parameter.CodeType.PARM_FREQ2, this.Frequency2);
                AddParameter(Tlv2Parameter.CodeType.PARM_CHAINMASK, this.TxChainPath);
                AddParameter(Tlv2Parameter.CodeType.PARM_WLANMODE, this.WlanMode);
                AddParameter(Tlv2Parameter.CodeType.PARM_BANDWIDTH, this.Bandwidth);
                AddParameter(Tlv2Parameter.CodeType.PARM_ANTENNA, this.Antenna);
                AddParameter(Tlv2Parameter.CodeType.PARM_PKTSZ, this.PacketSize);
                AddParameter(Tlv2Parameter.CodeType.PARM_TXNUMPACKETS, this.NumberOfTransmitPackets);
                AddParameter(Tlv2Parameter.CodeType.PARM_TXPATTERN, this.TxDataPattern);
                AddParameter(Tlv2Parameter.CodeType.PARM_TPCM, this.TxPowerControlMode);
                // The fixed values from here through the duty cycle are not exposed as inputs. For
                // example, aggregation is 1 and duty cycle is 100. Each is cast so it is queued as
                // a byte rather than an int.
                AddParameter(Tlv2Parameter.CodeType.PARM_GI, (byte)0);
                AddParameter(Tlv2Parameter.CodeType.PARM_ENANI, (byte)0);
                AddParameter(Tlv2Parameter.CodeType.PARM_SCRAMBLEROFF, (byte)0);
                AddParameter(Tlv2Parameter.CodeType.PARM_AIFSN, (byte)1);
                AddParameter(Tlv2Parameter.CodeType.PARM_BROADCAST, (byte)0);
                AddParameter(Tlv2Parameter.CodeType.PARM_AGG, (byte)1);
                AddParameter(Tlv2Parameter.CodeType.PARM_SHORTGUARD, (byte)0);
                AddParameter(Tlv2Parameter.CodeType.PARM_DUTYCYCLE, (byte)100);
                // The gain, DAC gain and PA config inputs, with their End and Step sweep bounds,
                // are passed through as given, including nulls.
                AddParameter(Tlv2Parameter.CodeType.PARM_GAINIDX, this.GainIndex);
                AddParameter(Tlv2Parameter.CodeType.PARM_DACGAIN, this.DacGain);
                AddParameter(Tlv2Parameter.CodeType.PARM_DACGAINEND, this.DacGainEnd);
                AddParameter(Tlv2Parameter.CodeType.PARM_DACGAINSTEP, this.DacGainStep);
                AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIG, this.PaConfig);
                AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIGEND, this.PaConfigEnd);
                AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIGSTEP, this.PaConfigStep);

                if (this.TxPower.HasValue)
                {
                    // The power is doubled and rounded to the nearest whole half unit. For 12.3,
                    // 12.3*2 + 0.5 = 25.1, which floors to 25. For 12.25 the result is exactly
                    // 25.0, which stays 25. The result goes out as an unsigned 16-bit value.
                    this.TxPowerX2 = (ushort)(Math.Floor(TxPower.Value * 2 + 0.5));
                    AddParameter(Tlv2Parameter.CodeType.PARM_TXPOWER, this.TxPowerX2);    
                }
                AddParameter(Tlv2Parameter.CodeType.PARM_BSSID, this.BSSID);
                AddParameter(Tlv2Parameter.CodeType.PARM_TXSTATION, this.TxStationID);
                AddParameter(Tlv2Parameter.CodeType.PARM_RXSTATION, this.RxStationID);

                if (this.DataRate.HasValue)
                {
                    // The rate goes out as a bit index, not as the one-bit mask form that the
                    // receive command builds.
                    AddParameter(Tlv2Parameter.CodeType.PARM_RATEBITINDEX,this.ConvertDataRateToIndex(this.DataRate));
                }
                // A fixed flags value, queued last and only when TxMode is not Off.
                AddParameter(Tlv2Parameter.CodeType.PARM_FLAGS, 24);
            }

            // Reached for both Off and non-Off builds. Its return value is ignored, and Build
            // reports 0.
            base.Build();

            return 0;
        }
    }
}
