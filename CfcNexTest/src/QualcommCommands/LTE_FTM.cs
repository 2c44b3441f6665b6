/*
 * Holds four request/reply commands, three of which carry dB values as signed 16-bit tenths. Their
 * Build methods multiply by 10, round and narrow to Int16, and GetRxLevelDbm divides its reply by
 * 10.0. Each Build appends its fields to SendDataBytes in order, and the parsers read replies at
 * fixed offsets from byte 6 on.
 */
using System;

using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SetTxPowerDbm : RfCommand
    {
        #region Data Members
        public enum EnableDisableEnum : byte
        {
            Enable = 1,
            Disable = 0
        }
        public EnableDisableEnum Enable { get; set; }
        public Double Power_Level { get; set; }
        #endregion
        #region methods
        public SetTxPowerDbm()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_POWER_DBM;
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((byte)Enable);
            // Math.Round with no mode rounds halves to even: 23.46 gives 235, while -45.25 gives
            // -452.5, which rounds to -452. Tenths beyond about ±3276.7 dBm do not fit the Int16
            // cast.
            Int16 BinaryPowerLevel = (Int16)Math.Round((10 * Power_Level), 0);
            SendDataBytes.Add(BinaryPowerLevel);

            return 0;
        }
        #endregion API Methods
    }

    public class GetRxLevelDbm : RfCommand
    {
        #region Data Members
        public Int16 rx_agc { get; set; }
        public Double rx_power_dbm { get; set; }
        #endregion
        #region methods
        public GetRxLevelDbm()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GET_RX_LEVEL_DBM;
        }

        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((Int16)0);
            SendDataBytes.Add((Int16)0);

            return 0;
        }

        protected override void ParseResponseData()
        {
            rx_agc = ReceivedDataBytes.ToInt16(6);
            // The second field is in tenths of a dBm, so a raw -853 gives -85.3.
            Int16 x = ReceivedDataBytes.ToInt16(8);
            rx_power_dbm = x / 10.0;
        }
        #endregion API Methods
    }

    public class SetLnaStateDbm : RfCommand
    {
        #region Data Members

        public double expectedRxPowerdBm { get; set; }
        public byte LnaRange { get; set; }

        public enum SuccessFail : ushort
        {
            Success = 0,
            Failure_Occurred = 1
        }
        public SuccessFail ftm_error_code { get; set; }
        #endregion
        #region methods
        public SetLnaStateDbm()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_LTE_SET_LNA_STATE_DBM;
        }

        #endregion methods

        #region API Methods
        public override int Build()
        {
            // Uses the same tenths encoding as SetTxPowerDbm, so -60.04 becomes -600.
            Int16 BinaryPower = (Int16)Math.Round((expectedRxPowerdBm * 10), 0);
            SendDataBytes.Add(BinaryPower);

            return 0;
        }

        protected override void ParseResponseData()
        {
            // The reply carries the LNA range at byte 6 and a 16-bit error code at bytes 7 and 8
            // right after it; values other than 0 and 1 stay as unnamed SuccessFail values.
            LnaRange = ReceivedDataBytes[6];
            ftm_error_code = (SuccessFail)ReceivedDataBytes.ToUInt16(7);
        }
        #endregion API Methods
    }

    public class LteSetNetSigValue : RfCommand
    {
        #region Data Members

        public byte NetSigValue { get; set; }

        public enum SuccessFail : byte
        {
            Success = 0,
            Failure_Occurred = 1
        }
        public SuccessFail ftm_error_code { get; set; }
        #endregion
        #region methods
        public LteSetNetSigValue()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_LTE_SET_NET_SIG_VALUE;
        }

        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add(NetSigValue);

            return 0;
        }

        protected override void ParseResponseData()
        {
            // Only one status byte, at offset 6, is read; values other than 0 and 1 stay as
            // unnamed SuccessFail values.
            ftm_error_code = (SuccessFail)ReceivedDataBytes[6];
        }
        #endregion API Methods
    }
}
