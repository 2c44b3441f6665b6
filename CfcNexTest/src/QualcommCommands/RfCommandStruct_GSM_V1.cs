/*
 * Builds and decodes diagnostic RF test commands for GSM and RF-common modes, each a subclass of
 * RfCommand. A constructor picks the sub-command id, and sometimes the mode. RfModeId is either
 * assigned there or overridden by a getter that chooses a mode from CurrentRxPath. Build appends
 * the request payload to SendDataBytes, most often after a leading zero ushort, and returns 0;
 * many Build methods first throw TestCommandException unless the mode is GSM or GSM_C2. Commands
 * with results decode them in ParseResponseData from ReceivedDataBytes, at offsets counted from
 * ResponseHeaderLength or from a fixed byte position.
 */
namespace QualcommCommands
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Pritatro.DraleBex.Conversions;
    using testcommandsharp;

    /// <summary>
    /// Sends one power-level byte; Build does not check the mode, so the mode chosen at
    /// construction is the one used.
    /// </summary>
    public class SetTxPowerLevel : RfCommand
    {
        [TestCommandInput]
        [TestCommandOutput]
        public byte PowerLevel { get; set; }

        /// <summary>
        /// The mode is taken from CurrentRxPath only once, here; for any other path RfModeId keeps
        /// whatever value the base class gives it.
        /// </summary>
        public SetTxPowerLevel()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_POWER_LEVEL;
            if (CurrentRxPath == RxPath.Primary)
            {
                RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_GSM;
            }
            else if (CurrentRxPath == RxPath.SimultaneousVoice)
            {
                RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
            }
        }

        public override int Build()
        {
            // Payload is a zero ushort followed by the single PowerLevel byte.
            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add(PowerLevel);

            return 0;
        }
    }

    /// <summary>
    /// Reads the enhanced thermistor in RF-common mode and reports a status code plus a 32-bit
    /// reading.
    /// </summary>
    public class GetEnhTherm : RfCommand
    {
        /// <summary>
        /// The getter always answers RF_COMMON, whatever is assigned to RfModeId in the
        /// constructor.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }

        [TestCommandOutput]
        public GetEnhThermErrorValue GetEnhThermError { get; internal set; }

        [TestCommandOutput]
        public uint EnhancedThermistorValue { get; internal set; }

        public GetEnhTherm()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GET_ENH_THERM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
        }

        public override int Build()
        {
            // Request payload is two ushorts, 0 then 16, with no caller inputs.
            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add((ushort)(16));

            return 0;
        }

        protected override void ParseResponseData()
        {
            // Status is a ushort right after the response header, and the 32-bit reading follows
            // it at header+2.
            GetEnhThermError = (GetEnhThermErrorValue)ReceivedDataBytes.ToUInt16(ResponseHeaderLength);
            EnhancedThermistorValue = ReceivedDataBytes.ToUInt32(ResponseHeaderLength + 2);
        }

        public enum GetEnhThermErrorValue : ushort
        {
            NO_ERROR = 0,
            ERROR = 1
        }
    }

    /// <summary>
    /// Like GetEnhTherm, but the caller also chooses the RF device and RF mode, each sent as one
    /// byte.
    /// </summary>
    public class GetUnifiedEnhTherm : RfCommand
    {
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }

        /// <summary>
        /// Cast to a byte in Build, so only the low eight bits of the enum value reach the device.
        /// </summary>
        public rf_device_enum rf_device { get; set; }

        public FTM_RF_Mode_Enum rf_mode { get; set; }

        [TestCommandOutput]
        public GetUnifiedEnhThermErrorValue GetUnifiedEnhThermError { get; internal set; }

        [TestCommandOutput]
        public uint UnifiedEnhancedThermistorValue { get; internal set; }

        public GetUnifiedEnhTherm()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GET_UNIFIED_ENH_THERM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
        }

        public override int Build()
        {
            // Layout is ushort 0, ushort 16, device byte, mode byte, six bytes in all.
            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add((ushort)(16));
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((byte)rf_mode);

            return 0;
        }

        protected override void ParseResponseData()
        {
            // The layout here is the reverse of GetEnhTherm: the 32-bit reading sits at header+0
            // and a one-byte status at header+4.
            GetUnifiedEnhThermError = (GetUnifiedEnhThermErrorValue)ReceivedDataBytes[ResponseHeaderLength + 4];
            UnifiedEnhancedThermistorValue = ReceivedDataBytes.ToUInt32(ResponseHeaderLength + 0);
        }

        /// <summary>
        /// Values are inverted compared with GetEnhThermErrorValue: a status byte of 1 means no
        /// error and 0 means error.
        /// </summary>
        public enum GetUnifiedEnhThermErrorValue : ushort
        {
            NO_ERROR = 1,
            ERROR = 0
        }
    }

    /// <summary>
    /// Runs a Kv calibration on a low and a high channel in GSM or GSM_C2 mode and returns one
    /// result for each.
    /// </summary>
    public class TxKvCal : RfCommand
    {
        /// <summary>
        /// The SimultaneousVoice path selects GSM_C2; every other path falls back to plain GSM, so
        /// the mode check in Build passes for any path.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (CurrentRxPath == RxPath.SimultaneousVoice)
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM;
                }
            }
        }

        public ushort TxKvCalLowChannelValue { get; set; }

        public ushort TxKvCalHiChannelValue { get; set; }

        [TestCommandOutput]
        public uint TxKvCalLowValue { get; internal set; } // this is 4-bytes of data

        [TestCommandOutput]
        public uint TxKvCalHiValue { get; internal set; } // this is 4-bytes of data

        public TxKvCal()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_TX_KV_CAL;
        }

        /// <summary>
        /// Build will not send unless RfModeId is GSM or GSM_C2; any other mode raises
        /// GsmRfCommandInvalidMode.
        /// </summary>
        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            SendDataBytes.Add((ushort)(0)); // reserved
            SendDataBytes.Add(TxKvCalLowChannelValue);
            SendDataBytes.Add(TxKvCalHiChannelValue);

            return 0;
        }

        /// <summary>
        /// Both results are read at fixed byte offsets 8 and 10, not relative to
        /// ResponseHeaderLength, and each is a 16-bit value widened into the uint property.
        /// </summary>
        protected override void ParseResponseData()
        {
            TxKvCalLowValue = ReceivedDataBytes.ToUInt16(8);
            TxKvCalHiValue = ReceivedDataBytes.ToUInt16(10);
        }
    }

    /// <summary>
    /// Second Kv calibration form, which carries four bands with a low and high channel each and
    /// returns a low and high result per band.
    /// </summary>
    public class TxKvCalV2 : RfCommand
    {
        /// <summary>
        /// Sets the length of every list in this class, and the loop bounds in Build and
        /// ParseResponseData depend on that length.
        /// </summary>
        private const uint numberOfKvChannelsForEachRange = 4;

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (CurrentRxPath == RxPath.SimultaneousVoice)
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM;
                }
            }
        }

        public ushort KvNumberBandsCalValue { get; set; }

        public ushort KvNumberTxOnValue { get; set; }

        public ushort KvNumberKvReadingsValue { get; set; }

        /// <summary>
        /// The list must keep at least four entries; Build indexes 0 to 3, so a shorter list put in
        /// through the public setter throws ArgumentOutOfRangeException.
        /// </summary>
        public List<ushort> KvBandValue { get; set; }

        public List<ushort> KvChannelLowValue { get; set; }

        public List<ushort> KvChannelHighValue { get; set; }

        [TestCommandOutput]
        public List<ushort> TxKvCalLowValue { get; internal set; }

        [TestCommandOutput]
        public List<ushort> TxKvCalHiValue { get; internal set; }

        /// <summary>
        /// All five lists are filled with four zeros here, so that callers can assign by index and
        /// ParseResponseData can overwrite by index instead of appending.
        /// </summary>
        public TxKvCalV2()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_TX_KV_CAL_V2;

            KvBandValue = new List<ushort>();
            KvChannelLowValue = new List<ushort>();
            KvChannelHighValue = new List<ushort>();
            TxKvCalLowValue = new List<ushort>();
            TxKvCalHiValue = new List<ushort>();

            for (int bandIndex = 0; bandIndex < numberOfKvChannelsForEachRange; bandIndex++)
            {
                KvBandValue.Add(0);
                KvChannelLowValue.Add(0);
                KvChannelHighValue.Add(0);
                TxKvCalLowValue.Add(0);
                TxKvCalHiValue.Add(0);
            }
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            // Layout is a reserved ushort, then three counts, then four band ushorts, then four
            // low/high channel pairs interleaved, 4 + 3 + 4 + 8 = 19 ushorts.
            SendDataBytes.Add((ushort)(0)); // reserved
            SendDataBytes.Add(KvNumberBandsCalValue);
            SendDataBytes.Add(KvNumberTxOnValue);
            SendDataBytes.Add(KvNumberKvReadingsValue);

            for (uint bandIndex = 0; bandIndex < numberOfKvChannelsForEachRange; bandIndex++)
            {
                SendDataBytes.Add(KvBandValue[(int)bandIndex]);
            }

            for (uint bandIndex = 0; bandIndex < numberOfKvChannelsForEachRange; bandIndex++)
            {
                SendDataBytes.Add(KvChannelLowValue[(int)bandIndex]);
                SendDataBytes.Add(KvChannelHighValue[(int)bandIndex]);
            }

            return 0;
        }

        /// <summary>
        /// Results begin at byte 22, and each band takes 4 bytes, low first and then high. For band
        /// 2 the low value is at 22 + 8 = 30 and the high value at 32.
        /// </summary>
        protected override void ParseResponseData()
        {
            const int indexToStartReadingResponse = 22;
            for (uint bandIndex = 0; bandIndex < numberOfKvChannelsForEachRange; bandIndex++)
            {
                TxKvCalLowValue[(int)bandIndex] = ReceivedDataBytes.ToUInt16((indexToStartReadingResponse + 0) + ((int)bandIndex * 4));
                TxKvCalHiValue[(int)bandIndex] = ReceivedDataBytes.ToUInt16((indexToStartReadingResponse + 2) + ((int)bandIndex * 4));
            }
        }
    }

    /// <summary>
    /// Starts an RX burst on one slot, either to measure RSSI or to stop continuous reception.
    /// </summary>
    public class SetRxBurst : RfCommand
    {
        [TestCommandInput]
        [TestCommandOutput]
        public byte SlotNumber { get; set; }

        [TestCommandInput]
        [TestCommandOutput]
        public SetRxBurstFunctionType FunctionType { get; set; }

        public SetRxBurst()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_RX_BURST;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            SendDataBytes.Add((ushort)(0));
            // SlotNumber is sent as one byte in the slot position.
            SendDataBytes.Add(SlotNumber);
            // FunctionType goes out as a full ushort, unlike SlotNumber, so the payload is 2 + 1 +
            // 2 = 5 bytes.
            SendDataBytes.Add((ushort)(FunctionType));

            return 0;
        }

        /// <summary>
        /// Only values 0 and 2 are named; any other ushort cast into this type is still sent
        /// unchanged.
        /// </summary>
        public enum SetRxBurstFunctionType : ushort
        {
            GET_RSSI = 0,
            STOP_CONTINUOUS_RX = 2
        }
    }

    /// <summary>
    /// Sets the TX frame matrix entry for one slot: on or off, power level and modulation scheme.
    /// </summary>
    public class SetTxFrameMatrix : RfCommand
    {
        [TestCommandInput]
        [TestCommandOutput]
        public byte SlotNumber { get; set; }

        [TestCommandInput]
        [TestCommandOutput]
        public TxFrameMatrixSlotStatus ActiveSlot { get; set; }

        [TestCommandInput]
        [TestCommandOutput]
        public ushort PowerLevel { get; set; }

        [TestCommandInput]
        [TestCommandOutput]
        public TxFrameMatrixModulationCodeScheme MCS { get; set; }

        public SetTxFrameMatrix()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_FRAME_MATRIX;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            // Field widths differ: zero ushort, slot byte, on/off byte, power ushort, MCS byte,
            // seven bytes in all.
            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add(SlotNumber);
            SendDataBytes.Add((byte)ActiveSlot);
            SendDataBytes.Add(PowerLevel);
            SendDataBytes.Add((byte)MCS);

            return 0;
        }

        public enum TxFrameMatrixSlotStatus : byte
        {
            OFF = 0,
            ON = 1
        }

        /// <summary>
        /// Each member's value is one less than its number, so MCS5 is sent as 4.
        /// </summary>
        public enum TxFrameMatrixModulationCodeScheme : byte
        {
            MCS1 = 0,
            MCS2 = 1,
            MCS3 = 2,
            MCS4 = 3,
            MCS5 = 4,
            MCS6 = 5,
            MCS7 = 6,
            MCS8 = 7,
            MCS9 = 8
        }
    }

    /// <summary>
    /// Sends one raw PA DAC value after a zero ushort, in GSM or GSM_C2 mode only.
    /// </summary>
    public class SetPaDacInput : RfCommand
    {
        [TestCommandInput]
        [TestCommandOutput]
        public ushort PaDacValue { get; set; }

        public SetPaDacInput()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_PA_DAC_INPUT;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add(PaDacValue);

            return 0;
        }
    }

    /// <summary>
    /// Sends one path delay value after a zero ushort, in GSM or GSM_C2 mode only.
    /// </summary>
    public class SetPathDelay : RfCommand
    {
        [TestCommandInput]
        [TestCommandOutput]
        public ushort DelayValue { get; set; }

        public SetPathDelay()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_PATH_DELAY;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add(DelayValue);

            return 0;
        }
    }

    /// <summary>
    /// Configures an AM/AM sweep from two step durations and an RF gain setting, then reads back
    /// the maximum PA ramp and a status code.
    /// </summary>
    public class TxCfg2AmamSweep : RfCommand
    {
        [TestCommandInput]
        public ushort StepDuration0 { get; set; }

        [TestCommandInput]
        public ushort StepDuration1 { get; set; }

        [TestCommandInput]
        public ushort RfGainSetting { get; set; }

        /// <summary>
        /// This command uses the extended GSM mode id on non-SimultaneousVoice paths, and Build has
        /// no mode check, so either result is sent as it is.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (CurrentRxPath == RxPath.SimultaneousVoice)
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
                }
            }
        }

        [TestCommandOutput]
        public ushort MaxPaRampValue { get; internal set; }

        [TestCommandOutput]
        public TxCfg2AmamSweepErrorCode ErrorCode { get; internal set; }

        public TxCfg2AmamSweep()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_TX_CFG2_AMAM_SWEEP;
        }

        public override int Build()
        {
            // The length word 6 counts the bytes that follow the action word: three ushort inputs
            // of 2 bytes each.
            SendDataBytes.Add((ushort)(6)); // length
            SendDataBytes.Add((ushort)(0)); // action

            SendDataBytes.Add(StepDuration0);
            SendDataBytes.Add(StepDuration1);
            SendDataBytes.Add(RfGainSetting);

            return 0;
        }

        protected override void ParseResponseData()
        {
            this.MaxPaRampValue = this.ReceivedDataBytes.ToUInt16(ResponseHeaderLength + 0);
            // The status is read as a ushort and cast to a byte-based enum, so only 0 and 1 match
            // named members.
            this.ErrorCode = (TxCfg2AmamSweepErrorCode)this.ReceivedDataBytes.ToUInt16(ResponseHeaderLength + 2);
        }

        public enum TxCfg2AmamSweepErrorCode : byte
        {
            SUCCESS = 0,
            FAILURE = 1
        }
    }

    /// <summary>
    /// Same payload and response as TxCfg2AmamSweep, but under its own sub-command and with the
    /// extended C2 mode for SimultaneousVoice.
    /// </summary>
    public class TxCfg2AmamSweepV2 : RfCommand
    {
        [TestCommandInput]
        public ushort StepDuration0 { get; set; }

        [TestCommandInput]
        public ushort StepDuration1 { get; set; }

        [TestCommandInput]
        public ushort RfGainSetting { get; set; }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (CurrentRxPath == RxPath.SimultaneousVoice)
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
                }
            }
        }

        [TestCommandOutput]
        public ushort MaxPaRampValue { get; internal set; }

        [TestCommandOutput]
        public TxCfg2AmamSweepV2ErrorCode ErrorCode { get; internal set; }

        public TxCfg2AmamSweepV2()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_TX_CFG2_AMAM_SWEEP_V2;
        }

        public override int Build()
        {
            // 6 again counts the three ushort inputs that follow the action word.
            SendDataBytes.Add((ushort)(6)); // length
            SendDataBytes.Add((ushort)(0)); // action

            SendDataBytes.Add(StepDuration0);
            SendDataBytes.Add(StepDuration1);
            SendDataBytes.Add(RfGainSetting);

            return 0;
        }

        protected override void ParseResponseData()
        {
            this.MaxPaRampValue = this.ReceivedDataBytes.ToUInt16(ResponseHeaderLength + 0);
            this.ErrorCode = (TxCfg2AmamSweepV2ErrorCode)this.ReceivedDataBytes.ToUInt16(ResponseHeaderLength + 2);
        }

        public enum TxCfg2AmamSweepV2ErrorCode : byte
        {
            SUCCESS = 0,
            FAILURE = 1
        }
    }

    /// <summary>
    /// Calibrates RX gain ranges selected by a bitmask, averaging over a number of bursts, and
    /// returns an RSSI value for each of eight gain ranges.
    /// </summary>
    public class RxGainRangeCal : RfCommand
    {
        public enum RxGainRangeCalToggleRxOnOff : byte
        {
            FALSE = 0,
            TRUE = 1
        }

        [TestCommandInput]
        public byte GainRangeBitmask { get; set; }

        [TestCommandInput]
        public byte NumberOfBurstToAverage { get; set; }

        [TestCommandInput]
        public RxGainRangeCalToggleRxOnOff ToggleRxOnOff { get; set; }

        [TestCommandOutput]
        public uint[] RssiResult { get; internal set; }

        public RxGainRangeCal()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_RX_GAIN_RANGE_CAL;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            // Payload is a reserved ushort, three single bytes, then eight zero uints that fill
            // the space for the eight results.
            SendDataBytes.Add((ushort)(0)); // reserved
            SendDataBytes.Add(GainRangeBitmask);
            SendDataBytes.Add(NumberOfBurstToAverage);
            SendDataBytes.Add((byte)ToggleRxOnOff);
            for (int i = 0; i < 8; i++)
            {
                SendDataBytes.Add((uint)0);
            }

            return 0;
        }

        /// <summary>
        /// Results start three bytes after the header and are packed 4 bytes apart. Gain range 5,
        /// for example, is read at ResponseHeaderLength + 3 + 20.
        /// </summary>
        protected override void ParseResponseData()
        {
            const int indexToStartReadingRssiResult = ResponseHeaderLength + 3;

            // A new array is made on every parse, so results from an earlier run are replaced, not
            // merged.
            RssiResult = new uint[8];

            for (int gainRange = 0; gainRange < 8; gainRange++)
            {
                RssiResult[gainRange] = ReceivedDataBytes.ToUInt32(indexToStartReadingRssiResult + (gainRange * 4));
            }
        }
    }

    /// <summary>
    /// Same as RxGainRangeCal, but returns eight RSSI values for the primary and eight for the
    /// diversity receiver.
    /// </summary>
    public class RxGainRangeCalPrxDrx : RfCommand
    {
        public enum RxGainRangeCalToggleRxOnOff : byte
        {
            FALSE = 0,
            TRUE = 1
        }

        [TestCommandInput]
        public byte GainRangeBitmask { get; set; }

        [TestCommandInput]
        public byte NumberOfBurstToAverage { get; set; }

        [TestCommandInput]
        public RxGainRangeCalToggleRxOnOff ToggleRxOnOff { get; set; }

        [TestCommandOutput]
        public uint[] RssiResultPrx { get; internal set; }

        [TestCommandOutput]
        public uint[] RssiResultDrx { get; internal set; }

        public RxGainRangeCalPrxDrx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_RX_GAIN_RANGE_PRX_DRX_CAL;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            SendDataBytes.Add((ushort)(0)); // reserved
            SendDataBytes.Add(GainRangeBitmask);
            SendDataBytes.Add(NumberOfBurstToAverage);
            SendDataBytes.Add((byte)ToggleRxOnOff);
            // Sixteen zero uints, eight for each receiver, follow the three input bytes.
            for (int i = 0; i < 16; i++)
            {
                SendDataBytes.Add((uint)0);
            }

            return 0;
        }

        protected override void ParseResponseData()
        {
            const int indexToStartReadingRssiPrxResults = ResponseHeaderLength + 3;

            RssiResultPrx = new uint[8];
            RssiResultDrx = new uint[8];

            for (int gainRange = 0; gainRange < 8; gainRange++)
            {
                RssiResultPrx[gainRange] = ReceivedDataBytes.ToUInt32(indexToStartReadingRssiPrxResults + (gainRange * 4));
            }

            // The diversity block begins right after the eight 4-byte primary values, at header +
            // 3 + 32 = header + 35, so DRX range 7 is read at header + 63.
            const int indexToStartReadingRssiDrxResults = ResponseHeaderLength + 3 + (8 * 4);

            for (int gainRange = 0; gainRange < 8; gainRange++)
            {
                RssiResultDrx[gainRange] = ReceivedDataBytes.ToUInt32(indexToStartReadingRssiDrxResults + (gainRange * 4));
            }
        }
    }

    /// <summary>
    /// Overrides LNA linearity for a given RF mode and channel in GSM or GSM_C2 mode.
    /// </summary>
    public class GsmSawlessLinearityOverride : RfCommand
    {
        [TestCommandInput]
        public byte Linearity { get; set; }

        /// <summary>
        /// This byte is a payload field, separate from the RfModeId that selects the command mode.
        /// </summary>
        [TestCommandInput]
        public byte RfMode { get; set; }

        [TestCommandInput]
        public ushort Channel { get; set; }

        public GsmSawlessLinearityOverride()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_LNA_LINEARITY;
        }

        public override int Build()
        {
            if ((RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM) && (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2))
            {
                throw new TestCommandException(TestCommandResponseCode.GsmRfCommandInvalidMode, this, string.Empty, TraceEventType.Critical);
            }

            // Layout is zero ushort, linearity byte, mode byte, channel ushort.
            SendDataBytes.Add((ushort)(0));
            SendDataBytes.Add(Linearity);
            SendDataBytes.Add(RfMode);
            SendDataBytes.Add(Channel);

            return 0;
        }
    }

    /// <summary>
    /// Runs a TX gain sweep made of segments, each with a duration, gain, modulation and PA range,
    /// and reads back one status code.
    /// </summary>
    public class GsmTxGainSweep : RfCommand
    {
        public enum GsmTxGainSweepModulationType : byte
        {
            _8PSK = 0,
            GMSK = 1
        }

        public enum GsmTxGainSweepErrorCodeErrorCode : byte
        {
            SUCCESS = 0,
            FAILURE = 1
        }

        /// <summary>
        /// The four input lists are parallel, so entry i of each describes segment i; outside
        /// callers fill them through AddDataSegment because the setters are internal.
        /// </summary>
        [TestCommandInput]
        public List<ushort> StepDuration { get; internal set; }

        [TestCommandInput]
        public List<byte> TxGainSetting { get; internal set; }

        [TestCommandInput]
        public List<GsmTxGainSweepModulationType> ModulationType { get; internal set; }

        [TestCommandInput]
        public List<byte> PaRangeSetting { get; internal set; }

        [TestCommandOutput]
        public GsmTxGainSweepErrorCodeErrorCode ErrorCode { get; internal set; }

        /// <summary>
        /// Chooses the extended GSM mode ids; Build does not check the mode.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (CurrentRxPath == RxPath.SimultaneousVoice)
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
                }
            }
        }

        public GsmTxGainSweep()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_TX_GAIN_SWEEP;
            StepDuration = new List<ushort>();
            TxGainSetting = new List<byte>();
            ModulationType = new List<GsmTxGainSweepModulationType>();
            PaRangeSetting = new List<byte>();
        }

        public override int Build()
        {
            // Any list set to null inside the assembly stops the build with a setup error before
            // anything is written to SendDataBytes.
            if ((StepDuration == null) || (TxGainSetting == null) || (ModulationType == null) || (PaRangeSetting == null))
            {
                throw new TestCommandException(TestCommandErrorCode.GsmTxGainSweepSetupErrorBecauseOneSendListIsNull, this, string.Empty, TraceEventType.Critical);
            }

            int expectedLength = StepDuration.Count;
            if ((StepDuration.Count != expectedLength) ||
                (TxGainSetting.Count != expectedLength) ||
                (ModulationType.Count != expectedLength) ||
                (PaRangeSetting.Count != expectedLength))
            {
                throw new TestCommandException(TestCommandErrorCode.GsmTxGainSweepSetupErrorBecauseMismatchInNumberOfElementsInSendLists, this, string.Empty, TraceEventType.Critical);
            }

            // Each segment is one ushort plus three bytes, 5 bytes, so the length word counts
            // payload bytes. Three segments give 15.
            SendDataBytes.Add((ushort)(StepDuration.Count * 5)); // length
            SendDataBytes.Add((ushort)(0)); // action
            // Segments go out one after another, with the fields of a segment kept together rather
            // than grouped by list.
            for (int i = 0; i < expectedLength; i++)
            {
                SendDataBytes.Add(StepDuration[i]);
                SendDataBytes.Add(TxGainSetting[i]);
                SendDataBytes.Add((byte)ModulationType[i]);
                SendDataBytes.Add(PaRangeSetting[i]);
            }

            return 0;
        }

        /// <summary>
        /// Method to add a segment of data to send request
        /// </summary>
        /// <param name="duration"> Duration of the segment </param>
        /// <param name="gainSetting"> Gain setting value </param>
        /// <param name="modType"> Modulation type </param>
        /// <param name="paRange"> PA range </param>
        public void AddDataSegment(ushort duration, byte gainSetting, GsmTxGainSweepModulationType modType, byte paRange)
        {
            // Appends to all four lists together, which keeps them the same length for Build.
            StepDuration.Add(duration);
            TxGainSetting.Add(gainSetting);
            ModulationType.Add(modType);
            PaRangeSetting.Add(paRange);
        }

        protected override void ParseResponseData()
        {
            // Only the status is decoded, as a ushort at the start of the payload and cast to the
            // byte-based enum.
            this.ErrorCode = (GsmTxGainSweepErrorCodeErrorCode)this.ReceivedDataBytes.ToUInt16(ResponseHeaderLength + 0);
        }
    }
}
