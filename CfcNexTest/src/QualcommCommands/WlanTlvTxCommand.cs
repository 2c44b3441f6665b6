/*
 * Builds the WLAN TLV transmit command that sets up the DUT transmitter: frequency, addresses,
 * flags, modes, Aifsn, rate, packet length, chain, IR, power and PA setting. Build first folds six
 * YesNo options into a flags word and maps DataRate to a 1-based rate index, throwing for any rate
 * it does not map. It then appends fifteen indexed parameters, the same count as
 * NumberOfParameters. Each parameter index equals the hex field code in its trailing comment, for
 * example 68 for 0x44.
 */
using System;
using System.Collections.Generic;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlvTxCommand : WlanTlv
    {
        #region Public Properties

        public uint Frequency { get; set; }

        public YesNo EnableBroadcast { get; set; }

        public ulong BSSID { get; set; }

        public ulong TxStationID { get; set; }

        public ulong RxStationID { get; set; }

        uint Flags { get; set; }

        public YesNo EnableSTBC { get; set; }

        public YesNo EnableLDPC { get; set; }

        public YesNo EnableDPD { get; set; }

        public YesNo EnableTxStatusPerRate { get; set; }

        public YesNo EnableProcessRateOrder { get; set; }

        public YesNo EnableMPS { get; set; }

        public WlanModeType WlanMode { get; set; }

        public TxModeType TxMode { get; set; }

        public uint Aifsn { get; set; }

        public WlanDataRateType DataRate { get; set; }

        ushort RateBitIndex0 { get; set; }

        public ushort PacketLength { get; set; }

        public TxPathType TxChain0 { get; set; }

        public uint IR { get; set; }

        public ushort TxPower0 { get; set; }

        public ushort PaConfig { get; set; }


        #endregion Public Properties

        #region Types

        public enum TxModeType : uint
        {
            OFF = 0,
            SINE = 1,
            FRAME = 2,
            TX99 = 3,
            TX100 = 4,
            CWTONE = 5,
            CLPCPKT = 6
        }

        public enum TxPathType : uint
        {
            Primary = 1,
            MIMO = 2
        }


        #endregion Types

        #region Constructors

        public WlanTlvTxCommand()
        {
            this.TlvOpCode = WlanTlvOpCodeType._OP_TX;
            this.NumberOfParameters = 15;
        }
        #endregion Constructors

        #region Public Methods

        public override int Build()
        {
            // Flags is rebuilt from zero on each Build, from the bit values 1, 2, 4, 8, 16 and 64;
            // 32 is never set here. For example, STBC, LDPC and MPS together give 1 + 2 + 64 = 67.
            this.Flags = 0;
            if (this.EnableSTBC == YesNo.Yes)
            {
                Flags |= 1; //WLANTL_STA_FTM_TX_TRANSMIT_STBC_MASK;
            }
            if (this.EnableLDPC == YesNo.Yes)
            {
                Flags |= 2; //WLANTL_STA_FTM_TX_TRANSMIT_LDPC_MASK;
            }
            if (this.EnableDPD == YesNo.Yes)
            {
                Flags |= 4; //WLANTL_STA_FTM_TX_ENABLE_DPD_MASK;	
            }
            if (this.EnableTxStatusPerRate == YesNo.Yes)
            {
                Flags |= 8; //WLANTL_STA_FTM_TX_PER_RATE_STATS_MASK;
            }
            if (this.EnableProcessRateOrder == YesNo.Yes)
            {
                Flags |= 16; //WLANTL_STA_FTM_TX_LEGACY_RATE_ORDER_MASK;
            }
            if (this.EnableMPS == YesNo.Yes)
            {
                Flags |= 64;
            }

            // This is an index, not the Rx command's one-hot mask: 1 to 7 cover the 1, 2, 5.5 and
            // 11 Mbps variants in order, and 8 to 15 cover 6 to 54 Mbps. For example, 11 Mbps
            // short gives 7 and 54 Mbps gives 0xF.
            RateBitIndex0 = 0;
            if (DataRate == WlanDataRateType._1Mbps)
            {
                RateBitIndex0 = 0x1;
            }
            else if (DataRate == WlanDataRateType._2Mbps_L)
            {
                RateBitIndex0 = 0x2;
            }
            else if (DataRate == WlanDataRateType._2Mbps_S)
            {
                RateBitIndex0 = 0x3;
            }
            else if (DataRate == WlanDataRateType._5p5Mbps_L)
            {
                RateBitIndex0 = 0x4;
            }
            else if (DataRate == WlanDataRateType._5p5Mbps_S)
            {
                RateBitIndex0 = 0x5;
            }
            else if (DataRate == WlanDataRateType._11Mbps_L)
            {
                RateBitIndex0 = 0x6;
            }
            else if (DataRate == WlanDataRateType._11Mbps_S)
            {
                RateBitIndex0 = 0x7;
            }
            else if (DataRate == WlanDataRateType._6Mbps)
            {
                RateBitIndex0 = 0x8;
            }
            else if (DataRate == WlanDataRateType._9Mbps)
            {
                RateBitIndex0 = 0x9;
            }
            else if (DataRate == WlanDataRateType._12Mbps)
            {
                RateBitIndex0 = 0xA;
            }
            else if (DataRate == WlanDataRateType._18Mbps)
            {
                RateBitIndex0 = 0xB;
            }
            else if (DataRate == WlanDataRateType._24Mbps)
            {
                RateBitIndex0 = 0xC;
            }
            else if (DataRate == WlanDataRateType._36Mbps)
            {
                RateBitIndex0 = 0xD;
            }
            else if (DataRate == WlanDataRateType._48Mbps)
            {
                RateBitIndex0 = 0xE;
            }
            else if (DataRate == WlanDataRateType._54Mbps)
            {
                RateBitIndex0 = 0xF;
            }

            // Zero means DataRate matched none of the fifteen rates above, so Build throws before
            // anything is appended.
            if (RateBitIndex0 == 0)
            {
                throw new ArgumentException(string.Format("WlanTlvTxCommand error:  DataRate of '{0}' is not supported.", DataRate));
            }

            // The last two arguments pair with the field width: 3 with 4 bytes for u32 fields, 1
            // with 6 for MAC arrays, and 2 with 2 for u16 fields. This call order is the send
            // order and differs from index order.
            SendDataBytes.AddRange(ParameterToByteArray(Frequency, 0, 3, 4));//0x0: u32TxFreq
            SendDataBytes.AddRange(ParameterToByteArray(EnableBroadcast, 68, 3, 4));//0x44: u32StopOnActivity
            SendDataBytes.AddRange(ParameterToByteArray(BSSID, 70, 1, 6));//0x46: MacPiconetAddress[6]
            SendDataBytes.AddRange(ParameterToByteArray(TxStationID, 71, 1, 6));//0x47: MacTxAddress[6]
            SendDataBytes.AddRange(ParameterToByteArray(RxStationID, 72, 1, 6));//0x48: MacRxAddress[6]
            SendDataBytes.AddRange(ParameterToByteArray(Flags, 66, 3, 4));//0x42: u32Flag
            SendDataBytes.AddRange(ParameterToByteArray(WlanMode, 60, 3, 4));//0x3C: u32ConnectionMode
            SendDataBytes.AddRange(ParameterToByteArray(TxMode, 1, 3, 4));//0x1: u32Tx_Mode
            SendDataBytes.AddRange(ParameterToByteArray(Aifsn, 55, 3, 4));//0x37: u32Aifsn
            SendDataBytes.AddRange(ParameterToByteArray(RateBitIndex0, 78, 2, 2));//0x4e: u16RateBitIndex
            SendDataBytes.AddRange(ParameterToByteArray(PacketLength, 94, 2, 2));//0x5e: u16PacketLength
            SendDataBytes.AddRange(ParameterToByteArray(TxChain0, 61, 3, 4));//0x3d: u32TxChain0
            SendDataBytes.AddRange(ParameterToByteArray(IR, 110, 3, 4));//0x6e: u32IR
            // TxPower0 is doubled before sending, so 15 goes out as 30. The int product is cast to
            // ushort, so inputs above 32767 wrap; for example, 40000 gives 80000 - 65536 = 14464.
            SendDataBytes.AddRange(ParameterToByteArray((ushort)(TxPower0 * 2), 86, 2, 2));//0x56: u16TxPower0;
            SendDataBytes.AddRange(ParameterToByteArray(PaConfig, 146, 2, 2));//0x92: u16PAConfig_C0
            return 0;
        }
        #endregion Public Methods
    }
}
