/*
 * Decodes a TD-SCDMA transmit AGC log into frame timing, transmit power, gain control, power
 * detector and thermistor readings. ParseResponseData reads each field at a fixed byte offset up
 * to byte 112. It turns the signed fixed-point raw values into doubles by dividing by the scale
 * each field uses. ToString(LogOutputSpecifier) then formats one group of the decoded fields per
 * call, so it should be used only after a successful parse.
 */
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    public class TdscdmaAgcFtmLog : FtmLog
    {
        public ushort SubframeNumber { get; private set; }
        public ushort TimeslotNumber { get; private set; }
        public UInt32 Frequency { get; private set; }
        public double PathLoss { get; private set; }
        public double TxOutputPower { get; private set; }
        public double MaximumPowerReduction { get; private set; }
        public double AnalogTxOutputPower { get; private set; }
        public double DacBackoff { get; private set; }
        public double TxFrequencyPowerCompensation { get; private set; }
        public double MaximumTxPowerLimit { get; private set; }
        public ushort RfaGainLutIndex { get; private set; }
        public ushort PaGainState { get; private set; }
        public byte MinPowerLimitedFlag { get; private set; }
        public byte MaxPowerLimitedFlag { get; private set; }
        public byte TxPowerOverrideFlag { get; private set; }
        public double TxPowerOverride { get; private set; }
        public Int32 RotatorValue { get; private set; }
        public Int32 TimingAdvance { get; private set; }
        public ushort HdetAdcValue { get; private set; }
        public double HdetTxPower { get; private set; }
        public ushort ThermistorAdcValue { get; private set; }
        public byte ThermistorScaledValue { get; private set; }
        public byte TemperatureCompensationIndex { get; private set; }
        public byte TemperatureCompensationRemainder { get; private set; }

        public TdscdmaAgcFtmLog()
        {
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_TDSCDMA_TX_AGC;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // 113 bytes are required because the last field read,
            // TemperatureCompensationRemainder, sits at index 112.
            if (ReceivedDataBytes.Count >= 113)
            {
                // Scratch holders for the raw signed integers before they are scaled into doubles.
                Int16 int16Value = 0;
                int int32Value = 0;

                // Decoding starts at byte 19. Fields are packed without alignment, so 2- and
                // 4-byte values can start at odd offsets.
                SubframeNumber = ReceivedDataBytes.ToUInt16(19);
                TimeslotNumber = ReceivedDataBytes.ToUInt16(21);
                Frequency = ReceivedDataBytes.ToUInt32(23);
                int32Value = ReceivedDataBytes.ToInt32(27);
                // Path loss is carried in 1/16 units. A raw value of 1600 becomes 100.0.
                PathLoss = (((double)int32Value) / 16);
                int16Value = ReceivedDataBytes.ToInt16(31);
                // Tenths: a raw value of −235 becomes −23.5.
                TxOutputPower = (((double)int16Value) / 10);
                int16Value = ReceivedDataBytes.ToInt16(33);
                // This field alone uses 1/512 units. A raw value of 1024 becomes 2.0.
                MaximumPowerReduction = (((double)int16Value) / 512);
                int16Value = ReceivedDataBytes.ToInt16(35);
                AnalogTxOutputPower = (((double)int16Value) / 16);
                int16Value = ReceivedDataBytes.ToInt16(37);
                DacBackoff = (((double)int16Value) / 16);
                int16Value = ReceivedDataBytes.ToInt16(39);
                TxFrequencyPowerCompensation = (((double)int16Value) / 16);
                int16Value = ReceivedDataBytes.ToInt16(41);
                MaximumTxPowerLimit = (((double)int16Value) / 10);
                RfaGainLutIndex = ReceivedDataBytes.ToUInt16(43);
                PaGainState = ReceivedDataBytes.ToUInt16(45);
                // Bytes 47–49 are single-byte flags and are stored unconverted.
                MinPowerLimitedFlag = ReceivedDataBytes[47];
                MaxPowerLimitedFlag = ReceivedDataBytes[48];
                TxPowerOverrideFlag = ReceivedDataBytes[49];
                int16Value = ReceivedDataBytes.ToInt16(50);
                TxPowerOverride = (((double)int16Value) / 16);
                RotatorValue = ReceivedDataBytes.ToInt32(52);
                TimingAdvance = ReceivedDataBytes.ToInt32(56);
                // Bytes 60 through 103 are not decoded. Reading resumes at the power detector ADC
                // value at byte 104.
                HdetAdcValue = ReceivedDataBytes.ToUInt16(104);
                int16Value = ReceivedDataBytes.ToInt16(106);
                HdetTxPower = (((double)int16Value) / 10);
                ThermistorAdcValue = ReceivedDataBytes.ToUInt16(108);
                ThermistorScaledValue = ReceivedDataBytes[110];
                TemperatureCompensationIndex = ReceivedDataBytes[111];
                TemperatureCompensationRemainder = ReceivedDataBytes[112];
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseLthInvalid, this, "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Each specifier selects one group of fields. A specifier that matches none of the five
        /// branches returns null. RfaGainLutIndex and RotatorValue appear in no group.
        /// </summary>
        public string ToString(FtmLog.LogOutputSpecifier outputSpecifier)
        {
            string displayString = null;

            if (outputSpecifier == LogOutputSpecifier.General)
            {
                displayString = string.Format("Subframe#={0} | Timeslot={1} | Frequency={2}Hz | TimingAdvance={3}Cx8 clock units", SubframeNumber, TimeslotNumber, Frequency, TimingAdvance);
            } 
            else if (outputSpecifier == LogOutputSpecifier.TxPower)
            {
                displayString = string.Format("TxOutputPower={0}dBm | MaximumPowerReduction={1}dBm | AnalogTxOutputPower={2}dBm | DacBackoff={3}dB | TxFrequencyPowerCompensation={4}dB | MaximumTxPowerLimit={5}dBm", TxOutputPower, MaximumPowerReduction, AnalogTxOutputPower, DacBackoff, TxFrequencyPowerCompensation, MaximumTxPowerLimit);
            }
            else if (outputSpecifier == LogOutputSpecifier.TxControl)
            {
                displayString = string.Format("PaGainState={0} | MinPowerLimitedFlag={1} | MaxPowerLimitedFlag={2} | TxPowerOverrideFlag={3} | TxPowerOverride={4}dBm", PaGainState, MinPowerLimitedFlag, MaxPowerLimitedFlag, TxPowerOverrideFlag, TxPowerOverride);
            } 
            else if (outputSpecifier == LogOutputSpecifier.PowerDetector)
            {
                displayString = string.Format("HdetAdcValue={0} | HdetTxPower={1}dBm", HdetAdcValue, HdetTxPower);
            } 
            else if (outputSpecifier == LogOutputSpecifier.Temperature)
            {
                displayString = string.Format("ThermistorAdcValue={0} | ThermistorScaledValue={1} | TemperatureCompensationIndex={2} | TemperatureCompensationRemainder={3}", ThermistorAdcValue, ThermistorScaledValue, TemperatureCompensationIndex, TemperatureCompensationRemainder);
            }

            return displayString;
        }
    }
}
