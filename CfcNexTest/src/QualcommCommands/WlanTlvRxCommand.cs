/*
 * Builds the WLAN TLV receive command for the DUT receiver: frequency, receive mode, WLAN mode,
 * chain set, BSSID and address, expected packet count, flags and one accepted data rate. Build
 * first derives a flags word from the two YesNo options and a one-hot rate mask from DataRate. It
 * rejects any rate outside the eight OFDM rates before appending anything. It then appends nine
 * indexed parameters, the same count as NumberOfParameters.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using Pritatro.NexTestEquipment.TestSet;

namespace QualcommCommands
{
    public class WlanTlvRxCommand : WlanTlv
    {
        public enum ReceiveModeType : uint
        {
            RX_PROMIS = 0x0,
            RX_FILTER = 0x1,
            RX_REPORT = 0x2,
            RX_SETMAC = 0x3,
            RX_SET_ANT_SWITCH_TABLE = 0x4
        }

        /// <summary>
        /// Each bit selects one receive chain, bit n for chain n; for example, RxChain02 = 0x5 sets
        /// bits 0 and 2, and RxChain0123 = 0xF selects all four chains.
        /// </summary>
        public enum RxChainType : uint
        {
            RxChain0 = 0x00000001,
            RxChain1 = 0x00000002,
            RxChain01 = 0x00000003,
            RxChain2 = 0x00000004,
            RxChain02 = 0x00000005,
            RxChain12 = 0x00000006,
            RxChain012 = 0x00000007,
            RxChain3 = 0x00000008,
            RxChain03 = 0x00000009,
            RxChain13 = 0x0000000A,
            RxChain013 = 0x0000000B,
            RxChain23 = 0x0000000C,
            RxChain023 = 0x0000000D,
            RxChain123 = 0x0000000E,
            RxChain0123 = 0x0000000F
        }

        public enum BandwidthType : uint
        {
            FullSpeedMode = 0x0,
            HalfSpeedMode = 0x32,
            QuarterSpeedMode = 0x33
        };

        public enum BeamFormModeType : byte
        {
            None = 0,
            ImplicitWithChannelEstimationData = 0x01,
            ImplicitWithChannelEstimationAck = 0x02,
            ExplicitSU = 0x0B,
            ExplicitMU1 = 0x15,
            ExplicitMU2 = 0x16,
            ExplicitMU3 = 0x17
        };

        public enum BeamFormGroupType : byte
        {
            None = 0,
            Grouping2Subcarriers = 0x01,
            Grouping4Subcarriers = 0x02
        };

        public enum BeamFormCodeBookType : byte
        {
            LESS_BITS_FOR_CV_QUANTIZATION = 0,
            MORE_BITS_FOR_CV_QUANTIZATION = 1
        };

        public enum BeamFormUserIdType : byte
        {
            User1 = 0,
            User2 = 1,
            User3 = 2
        };

        #region Public Properties

        public uint Frequency { get; set; }

        public ReceiveModeType ReceiveMode { get; set; }

        public YesNo EnableAni { get; set; }
                        
        public AntennaType Antenna { get; set; }

        public WlanModeType WlanMode { get; set; }

        public RxChainType RxChain { get; set; }

        public uint ExpectedPackets { get; set; }

        public YesNo EnableBroadcast { get; set; }

        public BandwidthType Bandwidth { get; set; }

        public ulong Address { get; set; }

        public ulong BSSID { get; set; }

        public YesNo EnableProcessRateInOrder { get; set; }

        public YesNo EnableRxStatusPerRate { get; set; }

        uint Flags { get; set; }

        public WlanDataRateType DataRate { get; set; }

        uint RateMask0 { get; set; }

        uint RateMask1 { get; set; }

        uint RateMask2 { get; set; }

        uint RateMask3 { get; set; }

        uint RateMask4 { get; set; }

        uint RateMask5 { get; set; }

        uint RateMask6 { get; set; }

        public BeamFormModeType BeamFormMode { get; set; }

        public BeamFormGroupType BeamFormGroup { get; set; }

        public BeamFormCodeBookType BeamFormCodeBook { get; set; }

        public BeamFormUserIdType BeamFormUserId { get; set; }

        #endregion Public Properties

        #region Constructors
        public WlanTlvRxCommand()
        {
            this.TlvOpCode = WlanTlvOpCodeType._OP_RX;
            // Nine equals the number of parameters that Build appends.
            this.NumberOfParameters = 9;
            // Both options default to Yes, so a command left unchanged sends Flags = 0x10 | 0x20 =
            // 0x30.
            this.EnableRxStatusPerRate = YesNo.Yes;
            this.EnableProcessRateInOrder = YesNo.Yes;
        }
        #endregion Constructors

        #region Public Methods

        public override int Build()
        {
            // Flags and RateMask0 are recomputed from zero on each Build, so building again after
            // changing options or rate carries no old bits over.
            this.Flags = 0;
            if (this.EnableProcessRateInOrder == YesNo.Yes)
            {
                Flags |= 0x10; //WLAN_FTM_RX_RANSPORT_LAYER_PROCCESS_IN_ORDER_MASK;
            }
            if (this.EnableRxStatusPerRate == YesNo.Yes)
            {
                Flags |= 0x20; //WLAN_FTM_RX_RATE_COUNT_MASK;
            }

            // Exactly one bit is set, from bit 8 for 6 Mbps up to bit 15 for 54 Mbps; for example,
            // 24 Mbps gives 2^12 = 0x1000 and 54 Mbps gives 0x8000.
            RateMask0 = 0;
            if (DataRate == WlanDataRateType._6Mbps)
                RateMask0 |= (uint)Math.Pow(2, 8);
            else if (DataRate == WlanDataRateType._9Mbps)
                RateMask0 |= (uint)Math.Pow(2, 9);
            else if (DataRate == WlanDataRateType._12Mbps)
                RateMask0 |= (uint)Math.Pow(2, 10);
            else if (DataRate == WlanDataRateType._18Mbps)
                RateMask0 |= (uint)Math.Pow(2, 11);
            else if (DataRate == WlanDataRateType._24Mbps)
                RateMask0 |= (uint)Math.Pow(2, 12);
            else if (DataRate == WlanDataRateType._36Mbps)
                RateMask0 |= (uint)Math.Pow(2, 13);
            else if (DataRate == WlanDataRateType._48Mbps)
                RateMask0 |= (uint)Math.Pow(2, 14);
            else if (DataRate == WlanDataRateType._54Mbps)
                RateMask0 |= (uint)Math.Pow(2, 15);

            // Any rate not among the eight above, such as the 1 or 11 Mbps rates, leaves the mask
            // at 0 and throws here, before any parameter has been appended to SendDataBytes.
            if (RateMask0 == 0)
            {
                throw new ArgumentException(string.Format("WlanTlvRxCommand error:  DataRate of '{0}' is not supported.", DataRate));
            }

            // Each call passes the value, its parameter index, a third code and a byte width. The
            // width is 4 for the u32 fields and 6 for the MAC arrays named in the trailing
            // comments. Parameters go out in this call order rather than index order, so BSSID
            // (14) is sent before Address (13).
            SendDataBytes.AddRange(ParameterToByteArray(Frequency, 0, 3, 4));//EnableRx0.u32RxFreq
            SendDataBytes.AddRange(ParameterToByteArray(ReceiveMode, 1, 3, 4));//EnableRx0.u32Rx_Mode
            SendDataBytes.AddRange(ParameterToByteArray(WlanMode, 4, 3, 4));//EnableRx0.u32ConnectionMode
            SendDataBytes.AddRange(ParameterToByteArray(RxChain, 5, 3, 4));//EnableRx0.u32RxChain0
            SendDataBytes.AddRange(ParameterToByteArray(BSSID, 14, 1, 6));//EnableRx0.MacBssId[6]
            SendDataBytes.AddRange(ParameterToByteArray(Address, 13, 1, 6));//EnableRx0.MacAddress[6]
            SendDataBytes.AddRange(ParameterToByteArray(ExpectedPackets, 6, 3, 4));//EnableRx0.u32NumPackets
            SendDataBytes.AddRange(ParameterToByteArray(Flags, 20, 3, 4));//EnableRx0.u32Flag
            SendDataBytes.AddRange(ParameterToByteArray(RateMask0, 21, 3, 4));//EnableRx0.u32RateMask0
            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
        }
        #endregion Public Methods
    }
}
