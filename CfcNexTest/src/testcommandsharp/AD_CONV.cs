/*
 * Reads one analog-to-digital channel. The chosen Action value is sent as the command payload, and
 * the reply is parsed into a 16-bit reading. Set AD_CONVAction before Build; ParseResponseData
 * then fills AD_CONVResponse, which starts at 0.
 */
using Pritatro.DraleBex.Conversions;
using System;

namespace testcommandsharp
{
    public class AD_CONV : testcommandclass
    {
        #region Inputs

        [TestCommandInput]
        public Action AD_CONVAction { get; set; }

        /// <summary>
        /// Channel selectors. Build sends these numeric values as they stand, and they have gaps,
        /// so each new entry needs its own explicit value.
        /// </summary>
        public enum Action
        {
            UnphasedBplusVoltage = 0x0A,
            PhasedBplusSENSE = 0x0B,
            UnphasedMAINBATTVoltage = 0x0C,
            PhasedBATSENSE = 0x0D,
            UnphasedRTCBATTVoltage = 0x0E,
            UnphasedMPBSENSE = 0x10,
            PhasedMPBSENSE = 0x11,
            UnphasedBATT_THERM = 0x12,
            PhasedBATT_THERM = 0x13,
            UnphasedChargerCurrent = 0x21,
            PhasedChargerCurrent = 0x25,
            UnphasedAmbientLightSensor = 0x30,
            PhasedBatteryCurrentSense = 0x32,
            UnphasedBatteryCurrentSense = 0x33,
            UnphasedUSBID = 0x38,
            UnphasedSecondaryAmbientLightSensor = 0x42,
            UnphasedPAThermistor1 = 0x43,
            UnphasedPAThermistor2 = 0x44,
            UnphasedXOThermistor = 0x45,
            UnphasedCoinCellVoltage = 0x46,
            SYSTHERM0 = 0x50,
            SYSTHERM1 = 0x51,
            SYSTHERM2 = 0x52,
            RTCStatus = 0x53,
            UnphasedBATT_ID = 0x54,
            UnphasedBPHI = 0x55,
            UnphasedRF_BPHI = 0x56,
            WirelessChargingTherm = 0x57,
            SMBTherm = 0x58,
            QuietTherm = 0x59,
            ApqTherm = 0x60,
            AmbientTherm = 0x61,
            MSM_THERM = 0x62,
            ReadUnphasedFactoryID = 0x63,
            EMMC_THERM = 0x64,
            PCHG_Therm = 0x65,
            PM_Therm = 0x66,
        }
        #endregion

        #region Outputs

        [TestCommandOutput]
        public UInt16 AD_CONVResponse { get; private set; }

        #endregion

        public AD_CONV()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0001";
            AD_CONVResponse = 0;
        }

        public override int Build()
        {
            // The selector is widened to int and written as four uppercase hex digits, so
            // PhasedBATSENSE (0x0D) becomes "000D".
            return Build(((int)AD_CONVAction).ToString("X4"));
        }

        protected override void ParseResponseData(string responseData)
        {
            // The returned hex text is parsed base 16 into a UInt16, and text worth more than FFFF
            // would overflow the conversion.
            AD_CONVResponse = Convert.ToUInt16(GetTestCommandDataStringHex(0, 4), 16);
        }
    }
}
