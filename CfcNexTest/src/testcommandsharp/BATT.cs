/*
 * Drives a battery and charging test command: the input properties pick an action and its
 * parameters, Build turns them into a hex request of one action byte plus action-specific fields,
 * and ParseResponseData decodes the reply into the output properties. Both methods switch on
 * BattAction, and ReadData and ReadGasGauge also switch on BattDataElement, so the reply is read
 * with the settings the request was built from. StoreDataToNVM and ReadData share a twelve-byte
 * calibration layout of offset/slope pairs, with offsets carried as signed bytes in both
 * directions. Output properties are set only inside ParseResponseData and are never cleared, so
 * any output the current action does not touch keeps whatever an earlier parse left.
 */
using System;
using System.Globalization;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// Test command for opcode group P2K, opcode 0085. One BattAction is sent per Build; the same
    /// BattAction decides how ParseResponseData reads the reply, so it must not change between send
    /// and parse.
    /// </summary>
    public class BATT : testcommandclass
    {
        /// <summary>
        /// Its numeric value is the first request byte for every action, written as two hex digits,
        /// for example ReadGasGauge gives "04".
        /// </summary>
        [TestCommandInput(DefaultValue = Action.ReadData)]
        public Action BattAction { get; set; }

        /// <summary>
        /// Only the ReadData, StoreDataToNVM and ReadGasGauge requests carry this value, each as
        /// two bytes. ParseResponseData uses it again to choose the decoder for those read actions.
        /// </summary>
        [TestCommandInput(DefaultValue = DataElement.PhasingData)]
        public DataElement BattDataElement { get; set; }

        /// <summary>
        /// Sent only by StoreDataToNVM, as one byte between the data element and the offset.
        /// ReadData does not send it but returns its own format byte in DataFormatResponse.
        /// </summary>
        [TestCommandInput()]
        public int DataFormat { get; set; }

        /// <summary>
        /// Serves both as the first payload index the store loop emits and as a two-byte header
        /// field. For example, offset 4 with length 2 sends only the BATSENSE offset and slope.
        /// </summary>
        [TestCommandInput()]
        public int DataOffsetInBytes { get; set; }

        /// <summary>
        /// Bounds the store loop at DataOffsetInBytes + DataLengthInBytes and is sent as a two-byte
        /// header field.
        /// </summary>
        [TestCommandInput()]
        public int DataLengthInBytes { get; set; }

        /// <summary>
        /// Sent as the single parameter byte of Calibrate. No response field is read for that
        /// action.
        /// </summary>
        [TestCommandInput(DefaultValue = CalibrateItem.BatteryCurrent)]
        public CalibrateItem BattCalibrateItem { get; set; }

        /// <summary>
        /// A plain int sent as one byte for TTAChargerDetection. Values above 255 format to more
        /// than two hex digits and lengthen the request.
        /// </summary>
        [TestCommandInput()]
        public int TTAChargerDetectAction { get; set; }

        /// <summary>
        /// Detect is the only member, so the parameter byte is "00" unless another number is cast
        /// into the enum.
        /// </summary>
        [TestCommandInput(DefaultValue = GenericChargerDetectAction.Detect)]
        public GenericChargerDetectAction BattGenericChargerDetectAction { get; set; }

        /// <summary>
        /// Payload index 0. Build accepts negative values and rewrites them, so the range that fits
        /// one byte is -128..255.
        /// </summary>
        [TestCommandInput()]
        public int BatteryCurrentOffset { get; set; }

        /// <summary>
        /// Payload index 1. It is sent unconverted, so it must be 0..255 to fill exactly one byte.
        /// </summary>
        [TestCommandInput()]
        public int BatteryCurrentSlope { get; set; }

        /// <summary>
        /// Payload index 2. It gets the same negative-to-byte rewrite as BatteryCurrentOffset.
        /// </summary>
        [TestCommandInput()]
        public int ChargerCurrentOffset { get; set; }

        /// <summary>
        /// Payload index 3, unsigned.
        /// </summary>
        [TestCommandInput()]
        public int ChargerCurrentSlope { get; set; }

        /// <summary>
        /// Payload index 4, signed like the other offsets.
        /// </summary>
        [TestCommandInput()]
        public int BATSENSEOffset { get; set; }

        /// <summary>
        /// Payload index 5, unsigned.
        /// </summary>
        [TestCommandInput()]
        public int BATSENSESlope { get; set; }

        /// <summary>
        /// Payload index 6, signed.
        /// </summary>
        [TestCommandInput()]
        public int BPlusSENSEOffset { get; set; }

        /// <summary>
        /// Payload index 7, unsigned.
        /// </summary>
        [TestCommandInput()]
        public int BPlusSENSESlope { get; set; }

        /// <summary>
        /// Payload index 8, signed.
        /// </summary>
        [TestCommandInput()]
        public int ThermistorOffset { get; set; }

        /// <summary>
        /// Payload index 9, unsigned.
        /// </summary>
        [TestCommandInput()]
        public int ThermistorSlope { get; set; }

        /// <summary>
        /// Payload index 10, signed.
        /// </summary>
        [TestCommandInput()]
        public int VBUSOffset { get; set; }

        /// <summary>
        /// Payload index 11, the last byte the store loop can emit.
        /// </summary>
        [TestCommandInput()]
        public int VBUSSlope { get; set; }

        /// <summary>
        /// Sent as the single parameter byte of SelectPowerSource. The reply for that action is not
        /// decoded.
        /// </summary>
        [TestCommandInput(DefaultValue = PowerSource.FactoryCable)]
        public PowerSource BattPowerSource { get; set; }

        /// <summary>
        /// Sent as the parameter byte of EnableDisable_BATT_FET. Note that Enable is 0 and Disable
        /// is 1 in this enum.
        /// </summary>
        [TestCommandInput(DefaultValue = BATT_FET_ACTION.Disable)]
        public BATT_FET_ACTION BattFETAction { get; set; }

        /// <summary>
        /// Decides two things: whether Build appends WriteChargingData, and whether
        /// ParseResponseData reads ReadChargingData.
        /// </summary>
        [TestCommandInput(DefaultValue = ReadWriteChargingAction.READ)]
        public ReadWriteChargingAction BattReadWriteChargingAction { get; set; }

        /// <summary>
        /// Sent as one byte after the read/write sub-action.
        /// </summary>
        [TestCommandInput(DefaultValue = ChargingType.ibatt)]
        public ChargingType BattChargingType { get; set; }

        /// <summary>
        /// Written with "X4", so values 0..65535 fill exactly two bytes, for example 1500 gives
        /// "05DC". Larger values add digits.
        /// </summary>
        [TestCommandInput()]
        public int WriteChargingData { get; set; }

        /// <summary>
        /// This and the next four inputs carry no DefaultValue. Unless set, they hold enum value 0,
        /// for example DisableCharging here.
        /// </summary>
        [TestCommandInput()]
        public EnableDisableCharging BATTEnableDisableCharging { get; set; }

        /// <summary>
        /// Defaults to value 0, DisableVBUSOTG, when not set.
        /// </summary>
        [TestCommandInput()]
        public EnableDisableVBUSOTG BATTEnableDisableVBUSOTG { get; set; }

        /// <summary>
        /// Defaults to value 0, Volts1_10, when not set.
        /// </summary>
        [TestCommandInput()]
        public SetSwitcher3Voltage BATTSetSwitcher3Voltage { get; set; }

        /// <summary>
        /// Defaults to value 0, DisableExternalVoltageRegulatorIC, when not set.
        /// </summary>
        [TestCommandInput()]
        public EnableDisableExternalVoltageRegulatorIC BATTEnableDisableExternalVoltageRegulatorIC { get; set; }

        /// <summary>
        /// Defaults to value 0, Low_VSEL_1_05V, when not set.
        /// </summary>
        [TestCommandInput()]
        public SetExternalVoltageRegulatorVoltage BATTSetExternalVoltageRegulatorVoltage { get; set; }

        /// <summary>
        /// Assigned only by the ReadData and StoreDataToNVM parses, from response byte 0. Other
        /// actions leave it as it was.
        /// </summary>
        [TestCommandOutput()]
        public Status BattStatus { get; private set; }

        /// <summary>
        /// Taken from response byte 1 of a successful ReadData.
        /// </summary>
        [TestCommandOutput()]
        public int DataFormatResponse { get; private set; }

        /// <summary>
        /// The PhasingData decoder reads bytes 4..15 whatever value this field holds.
        /// </summary>
        [TestCommandOutput()]
        public int DataLengthInBytesResponse { get; private set; }

        /// <summary>
        /// This and the following offset outputs are mapped back to -128..127. The slope outputs
        /// stay in 0..255.
        /// </summary>
        [TestCommandOutput()]
        public int BatteryCurrentOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int BatteryCurrentSlopeResponse { get; private set; }

        [TestCommandOutput()]
        public int ChargerCurrentOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int ChargerCurrentSlopeResponse { get; private set; }

        [TestCommandOutput()]
        public int BATSENSEOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int BATSENSESlopeResponse { get; private set; }

        [TestCommandOutput()]
        public int BPlusSENSEOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int BPlusSENSESlopeResponse { get; private set; }

        [TestCommandOutput()]
        public int ThermistorOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int ThermistorSlopeResponse { get; private set; }

        [TestCommandOutput()]
        public int VBUSOffsetResponse { get; private set; }

        [TestCommandOutput()]
        public int VBUSSlopeResponse { get; private set; }

        /// <summary>
        /// The raw byte 0 is cast, so a value other than 0 or 1 yields an unnamed enum value rather
        /// than an error.
        /// </summary>
        [TestCommandOutput()]
        public TTAChargerDetectionStatus BattTTAChargerDetectionStatus { get; private set; }

        /// <summary>
        /// Filled only when ReadGasGauge runs with data element 0 (PhasingData/Capacity). It is
        /// read as a four-byte value.
        /// </summary>
        [TestCommandOutput()]
        public int GasGaugeCapacityPercentage { get; private set; }

        /// <summary>
        /// Declared as long so that the unsigned four-byte reading can be shifted into the negative
        /// range without overflow.
        /// </summary>
        [TestCommandOutput()]
        public long GasGaugeCurrentAverageMilliAmps { get; private set; }

        /// <summary>
        /// Filled by ReadGasGauge with data element 2. It uses the same signed conversion as the
        /// average current.
        /// </summary>
        [TestCommandOutput()]
        public long GasGaugeCurrentNowMilliAmps { get; private set; }

        /// <summary>
        /// Filled by ReadGasGauge with data element Aging (3), from four bytes.
        /// </summary>
        [TestCommandOutput()]
        public int GasGaugeAgingPercentage { get; private set; }

        /// <summary>
        /// Filled by ReadGasGauge with data element Temp (4), as the raw value divided by ten.
        /// </summary>
        [TestCommandOutput()]
        public double GasGaugeTempDegreesCelsius { get; private set; }

        /// <summary>
        /// Filled by ReadGasGauge with data element VoltageNow (5), from eight hex digits.
        /// </summary>
        [TestCommandOutput()]
        public int GasGaugeVoltageNowMilliVolts { get; private set; }

        [TestCommandOutput()]
        public int GasGaugeChargeFCCPercentage { get; private set; }

        /// <summary>
        /// Filled by ReadGasGauge with data element BattIDResistance (7), from four bytes.
        /// </summary>
        [TestCommandOutput()]
        public int GasGaugeBattIDResistanceOhms { get; private set; }

        /// <summary>
        /// Set only by a ReadWriteCharging READ, from four response bytes. A WRITE leaves the
        /// previous value.
        /// </summary>
        [TestCommandOutput()]
        public int ReadChargingData { get; private set; }
        /// <summary>
        /// Response byte 0 of ReadSwitcher3Voltage.
        /// </summary>
        [TestCommandOutput()]
        public int ReadSwitcher3voltageASCIIStringLength { get; private set; }
        /// <summary>
        /// Parsed from the ASCII text that follows the length byte.
        /// </summary>
        [TestCommandOutput()]
        public double ReadSwitcher3voltage { get; private set; }

        /// <summary>
        /// Set from response byte 0 by GenericChargerDetect. Like the TTA status, an unknown byte
        /// gives an unnamed enum value.
        /// </summary>
        public GenericChargerDetectionStatus BattGenericChargerDetectionStatus { get; private set; }

        /// <summary>
        /// Each value of this enum and the next four is sent as a single parameter byte after the
        /// action byte.
        /// </summary>
        public enum EnableDisableCharging : int
        {
            DisableCharging = 0x00,
            EnableCharging = 0x01
        }

        public enum EnableDisableVBUSOTG : int
        {
            DisableVBUSOTG = 0x00,
            EnableVBUSOTG = 0x01
        }
        /// <summary>
        /// The member names give the voltages: code 0 selects 1.10 V and codes 1 and 2 step down to
        /// 1.05 V and 0.95 V.
        /// </summary>
        public enum SetSwitcher3Voltage : int
        {
            Volts1_10 = 0x00,
            Volts1_05 = 0x01,
            Volts0_95 = 0x02
        }
        public enum EnableDisableExternalVoltageRegulatorIC : int
        {
            DisableExternalVoltageRegulatorIC = 0x00,
            EnableExternalVoltageRegulatorIC = 0x01
        }

        /// <summary>
        /// Member names pair each code with its voltage: 0 for 1.05 V, 1 for 1.15 V.
        /// </summary>
        public enum SetExternalVoltageRegulatorVoltage : int
        {
            Low_VSEL_1_05V = 0x00,
            HighVSEL_1_15V = 0x01
        }

        /// <summary>
        /// Codes 0..5 are sent as one byte for both READ and WRITE.
        /// </summary>
        public enum ChargingType : int
        {
            ibatt = 0x00,
            iusb = 0x01,
            itrick = 0x02,
            vinmin = 0x03,
            ibattSecondary = 0x04,
            iusbSecondary = 0x05
        }

        /// <summary>
        /// No underlying type is given, so it is int, and Build writes it as one byte.
        /// </summary>
        public enum ReadWriteChargingAction
        {
            READ = 0x00,
            WRITE = 0x01
        }


        /// <summary>
        /// Unlike the other on/off enums in this class, zero here means Enable and one means
        /// Disable.
        /// </summary>
        public enum BATT_FET_ACTION : int
        {
            Enable = 0x00,
            Disable = 0x01,
            EnableSecondaryPath = 0x02,
            DisableSecondaryPath = 0x03
        }

        /// <summary>
        /// Sent as one byte for SelectPowerSource, for example Battery gives "0601".
        /// </summary>
        public enum PowerSource : int
        {
            FactoryCable = 0x00,
            Battery = 0x01,
        }

        /// <summary>
        /// Values 0x00..0x0E are the action byte. Build's default branch covers any other number
        /// cast into this type.
        /// </summary>
        public enum Action : int
        {
            ReadData = 0x00,
            StoreDataToNVM = 0x01,
            Calibrate = 0x02,
            TTAChargerDetection = 0x03,
            ReadGasGauge = 0x04,
            GenericChargerDetect = 0x05,
            SelectPowerSource = 0x06,
            EnableDisable_BATT_FET = 0x07,
            ReadWriteCharging = 0x08,
            DisableOREnableCharging = 0x09,
            EnableOrDisableVBUS_OTG = 0x0a,
            SetSwitcher3Voltage = 0x0b,
            EnableORDisableExternalVoltageRegulatorIC = 0x0c,
            ReadSwitcher3Voltage = 0x0d,
            SetExternalVoltageRegulatorVoltage = 0x0e
        }

        /// <summary>
        /// Members share values, so a switch can hold only one label per value. Printing value 0
        /// may show either PhasingData or Capacity.
        /// </summary>
        public enum DataElement : int
        {
            PhasingData = 0x00,
            TuningData = 0x01,
            OffsetData = 0x02,
            Capacity = 0x00,
            CurrentAverage = 0x01,
            CurrentNow = 0x02,
            Aging = 0x03,
            Temp = 0x04,
            VoltageNow = 0x05,
            ChargeFCC = 0x06,
            BattIDResistance = 0x07
        }

        /// <summary>
        /// Sent as the one parameter byte of Calibrate.
        /// </summary>
        public enum CalibrateItem : int
        {
            BatteryCurrent = 0x00,
            ChargeCurrent = 0x01,
            CCADC = 0x02,
            HKADC = 0x03
        }

        /// <summary>
        /// Any response byte is cast into this enum. A value such as 2 has no name but is still not
        /// Success, so it throws.
        /// </summary>
        public enum Status : int
        {
            Success = 0x00,
            DataElementNotAvailable = 0x01
        }

        /// <summary>
        /// Decoded from response byte 0 of TTAChargerDetection.
        /// </summary>
        public enum TTAChargerDetectionStatus : int
        {
            TTAChargerNotDetected = 0x00,
            TTAChargerDetected = 0x01
        }

        /// <summary>
        /// Detect (0) is the only request value.
        /// </summary>
        public enum GenericChargerDetectAction : int
        {
            Detect = 0x00
        }

        /// <summary>
        /// Decoded from response byte 0 of GenericChargerDetect.
        /// </summary>
        public enum GenericChargerDetectionStatus : int
        {
            GenericChargerNotDetected = 0x00,
            GenericChargerDetected = 0x01
        }

        /// <summary>
        /// Fixes the group and opcode for every instance. Build then supplies only the
        /// action-specific hex through this.Build(string).
        /// </summary>
        public BATT()
            : base()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0085";
        }

        /// <summary>
        /// Every field is written as uppercase hex, two digits per byte, and the result of the
        /// string overload is returned unchanged.
        /// </summary>
        public override int Build()
        {
            // Starts at int.MinValue so an unset length stands out. Every listed action assigns
            // it, and an unknown action falls to the default branch and returns 0.
            var length = int.MinValue;
            // Only StoreDataToNVM fills this; every other branch ignores it.
            var data = string.Empty;
            switch (BattAction)
            {
                case Action.ReadData:
                    // Request is the action byte followed by a two-byte data element, for example
                    // ReadData with TuningData gives "000001".
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattDataElement).ToString("X4"));
                    break;
                case Action.StoreDataToNVM:
                    data = "";
                    // Only the bytes from DataOffsetInBytes up to DataOffsetInBytes +
                    // DataLengthInBytes are sent. Indexes past 11 add nothing to data, yet the
                    // header still declares the full length. A zero or negative length sends an
                    // empty payload.
                    for (int i = DataOffsetInBytes; i < DataOffsetInBytes + DataLengthInBytes; i++)
                        switch (i)
                        {
                            // Byte layout runs 0..11 as offset/slope pairs: battery current,
                            // charger current, BATSENSE, B+SENSE, thermistor, VBUS.
                            // ParseResponseData reads the same order back from response byte 4.
                            case 0:
                                // Offsets are signed and sent as one two's-complement byte, for
                                // example -3 becomes 0x100 - 3 = 253 = "FD". This overwrites the
                                // input property, so a second Build sees the already converted
                                // value. Slopes are formatted as given and get no such conversion.
                                if (0 > BatteryCurrentOffset)
                                    BatteryCurrentOffset = 0x100 + BatteryCurrentOffset;

                                data = data + BatteryCurrentOffset.ToString("X2");
                                break;

                            case 1:
                                // "X2" gives the minimum number of digits, not the maximum, so a
                                // value above 255 gives three or more hex digits and shifts every
                                // later byte.
                                data = data + BatteryCurrentSlope.ToString("X2");
                                break;

                            case 2:
                                if (0 > ChargerCurrentOffset)
                                    ChargerCurrentOffset = 0x100 + ChargerCurrentOffset;

                                data = data + ChargerCurrentOffset.ToString("X2");
                                break;

                            case 3:
                                data = data + ChargerCurrentSlope.ToString("X2");
                                break;

                            case 4:
                                if (0 > BATSENSEOffset)
                                    BATSENSEOffset = 0x100 + BATSENSEOffset;

                                data = data + BATSENSEOffset.ToString("X2");
                                break;

                            case 5:
                                data = data + BATSENSESlope.ToString("X2");
                                break;

                            case 6:
                                if (0 > BPlusSENSEOffset)
                                    BPlusSENSEOffset = 0x100 + BPlusSENSEOffset;

                                data = data + BPlusSENSEOffset.ToString("X2");
                                break;

                            case 7:
                                data = data + BPlusSENSESlope.ToString("X2");
                                break;

                            case 8:
                                if (0 > ThermistorOffset)
                                    ThermistorOffset = 0x100 + ThermistorOffset;

                                data = data + ThermistorOffset.ToString("X2");
                                break;

                            case 9:
                                data = data + ThermistorSlope.ToString("X2");
                                break;

                            case 10:
                                if (0 > VBUSOffset)
                                    VBUSOffset = 0x100 + VBUSOffset;

                                data = data + VBUSOffset.ToString("X2");
                                break;

                            case 11:
                                data = data + VBUSSlope.ToString("X2");
                                break;
                        }

                    // The header is action (1 byte), data element (2 bytes), format (1 byte),
                    // offset (2 bytes) and length (2 bytes), followed by the payload. For example,
                    // offset 0 with length 12 gives "0000" and "000C" before 24 hex digits of
                    // data.
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattDataElement).ToString("X4") + DataFormat.ToString("X2") + DataOffsetInBytes.ToString("X4") + DataLengthInBytes.ToString("X4") + data);
                    break;
                // Two bytes, action then item, for example CCADC gives "0202".
                case Action.Calibrate:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattCalibrateItem).ToString("X2"));
                    break;
                // For example, detect action 1 gives "0301".
                case Action.TTAChargerDetection:
                    length = this.Build(((int)BattAction).ToString("X2") + TTAChargerDetectAction.ToString("X2"));
                    break;
                case Action.ReadGasGauge:
                    // Gas gauge reads use the same layout as ReadData. The DataElement value
                    // selects the gauge quantity, and the Capacity..BattIDResistance members share
                    // their numbers with PhasingData..OffsetData.
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattDataElement).ToString("X4"));
                    break;
                // With Detect the request is "0500".
                case Action.GenericChargerDetect:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattGenericChargerDetectAction).ToString("X2"));
                    break;
                // FactoryCable gives "0600".
                case Action.SelectPowerSource:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattPowerSource).ToString("X2"));
                    break;
                // For example, Disable gives "0701" and EnableSecondaryPath gives "0702".
                case Action.EnableDisable_BATT_FET:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)BattFETAction).ToString("X2"));
                    break;
                // READ is value 0, so a read of iusb gives "080001", and a write of iusb with 1500
                // gives "08010105DC".
                case Action.ReadWriteCharging:
                    // A READ sends action, sub-action and charging type. A WRITE also appends
                    // WriteChargingData as two bytes, for example 1500 becomes "05DC".
                    if (BattReadWriteChargingAction == ReadWriteChargingAction.READ)
                        length = this.Build(((int)BattAction).ToString("X2") + ((int)BattReadWriteChargingAction).ToString("X2") + ((int)BattChargingType).ToString("X2"));
                    else
                        length = this.Build(((int)BattAction).ToString("X2") + ((int)BattReadWriteChargingAction).ToString("X2") + ((int)BattChargingType).ToString("X2") + WriteChargingData.ToString("X4"));
                    break;
                // EnableCharging gives "0901".
                case Action.DisableOREnableCharging:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)this.BATTEnableDisableCharging).ToString("X2"));
                    break;
                // Action 10 formats as "0A", so EnableVBUSOTG gives "0A01".
                case Action.EnableOrDisableVBUS_OTG:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)this.BATTEnableDisableVBUSOTG).ToString("X2"));
                    break;
                // For example, Volts0_95 gives "0B02".
                case Action.SetSwitcher3Voltage:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)this.BATTSetSwitcher3Voltage).ToString("X2"));
                    break;
                // EnableExternalVoltageRegulatorIC gives "0C01".
                case Action.EnableORDisableExternalVoltageRegulatorIC:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)this.BATTEnableDisableExternalVoltageRegulatorIC).ToString("X2"));
                    break;
                case Action.ReadSwitcher3Voltage:
                    // This action has no parameter byte.
                    length = this.Build(((int)BattAction).ToString("X2"));
                    break;
                // HighVSEL_1_15V gives "0E01".
                case Action.SetExternalVoltageRegulatorVoltage:
                    length = this.Build(((int)BattAction).ToString("X2") + ((int)this.BATTSetExternalVoltageRegulatorVoltage).ToString("X2"));
                    break;
                // Reached only for a number cast into Action that matches no member. No request
                // string is built on this path.
                default:
                    length = 0;
                    break;
            }
            return length;
        }

        /// <summary>
        /// Response layout depends on BattAction and BattDataElement as they stand after Build.
        /// Calibrate, SelectPowerSource, EnableDisable_BATT_FET and the on/off actions parse
        /// nothing from the reply.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            // GetTestCommandDataStringHex offsets count hex digits and GetTestCommandDataByte
            // offsets count bytes, so (0, 2) in the first and byte 0 in the second both name the
            // first response byte.
            switch (BattAction)
            {
                case Action.ReadData:
                    // The first response byte is the status. Any value other than Success throws,
                    // so the calibration outputs are only set after a successful read.
                    BattStatus = (Status)Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16);
                    if (BattStatus == Status.Success)
                    {
                        // Byte 1 holds the format reported by the device.
                        DataFormatResponse = this.GetTestCommandDataByte(1, 1);
                        // The length field is two bytes at offsets 2-3, so the calibration bytes
                        // start at offset 4, matching payload index 0.
                        DataLengthInBytesResponse = this.GetTestCommandDataByte(2, 2);
                        // Only PhasingData is decoded. Other data elements leave every calibration
                        // output at its previous value.
                        switch (this.BattDataElement)
                        {
                            case DataElement.PhasingData:
                                BatteryCurrentOffsetResponse = this.GetTestCommandDataByte(4, 1);
                                // Undoes the signed-byte encoding used on store, for example 0xFD
                                // (253) becomes 253 - 256 = -3. Slopes are left unsigned.
                                if (0x7F < BatteryCurrentOffsetResponse)
                                    BatteryCurrentOffsetResponse -= 0x100;

                                BatteryCurrentSlopeResponse = this.GetTestCommandDataByte(5, 1);
                                ChargerCurrentOffsetResponse = this.GetTestCommandDataByte(6, 1);
                                if (0x7F < ChargerCurrentOffsetResponse)
                                    ChargerCurrentOffsetResponse -= 0x100;

                                ChargerCurrentSlopeResponse = this.GetTestCommandDataByte(7, 1);
                                BATSENSEOffsetResponse = this.GetTestCommandDataByte(8, 1);
                                if (0x7F < BATSENSEOffsetResponse)
                                    BATSENSEOffsetResponse -= 0x100;

                                BATSENSESlopeResponse = this.GetTestCommandDataByte(9, 1);
                                BPlusSENSEOffsetResponse = this.GetTestCommandDataByte(10, 1);
                                if (0x7F < BPlusSENSEOffsetResponse)
                                    BPlusSENSEOffsetResponse -= 0x100;

                                BPlusSENSESlopeResponse = this.GetTestCommandDataByte(11, 1);
                                ThermistorOffsetResponse = this.GetTestCommandDataByte(12, 1);
                                if (0x7F < ThermistorOffsetResponse)
                                    ThermistorOffsetResponse -= 0x100;

                                ThermistorSlopeResponse = this.GetTestCommandDataByte(13, 1);
                                VBUSOffsetResponse = this.GetTestCommandDataByte(14, 1);
                                if (0x7F < VBUSOffsetResponse)
                                    VBUSOffsetResponse -= 0x100;

                                VBUSSlopeResponse = this.GetTestCommandDataByte(15, 1);
                                break;
                        }
                    }
                    else
                    {
                        // The same error code is raised for any non-success status byte, whether
                        // or not it has a name in Status.
                        throw new TestCommandException(TestCommandErrorCode.BATTTCMDStatusFailureDataElementNotAvailable, this, "", System.Diagnostics.TraceEventType.Error);
                    }
                    break;
                // Only the status byte is checked here. No stored data is echoed back or compared.
                case Action.StoreDataToNVM:
                    BattStatus = (Status)Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16);
                    if (BattStatus != Status.Success)
                    {
                        throw new TestCommandException(TestCommandErrorCode.BATTTCMDStatusFailureDataElementNotAvailable, this, "", System.Diagnostics.TraceEventType.Error);
                    }
                    break;
                case Action.TTAChargerDetection:
                    // Only the first byte is read, so a longer reply is ignored.
                    BattTTAChargerDetectionStatus = (TTAChargerDetectionStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
                case Action.ReadGasGauge:
                    switch (BattDataElement)
                    {
                        // The case labels use the gas-gauge aliases' values: PhasingData is
                        // Capacity (0), TuningData is CurrentAverage (1) and OffsetData is
                        // CurrentNow (2).
                        case DataElement.PhasingData:
                            // The percentage is read as a four-byte value, not a single byte.
                            GasGaugeCapacityPercentage = GetTestCommandDataByte(0, 4);
                            break;
                        case DataElement.TuningData:
                            GasGaugeCurrentAverageMilliAmps = GetTestCommandDataByte(0, 4);
                            // Current is a signed 32-bit value read as unsigned into a long.
                            // Values above Int32.MaxValue are shifted down by 2^32, for example
                            // 0xFFFFFF9C becomes -100 mA.
                            if (Int32.MaxValue < GasGaugeCurrentAverageMilliAmps)
                            {
                                GasGaugeCurrentAverageMilliAmps -= 0x100000000;
                            }
                            break;
                        case DataElement.OffsetData:
                            // The same signed conversion applies as for the average current, for
                            // example 0xFFFFFF38 becomes -200 mA.
                            GasGaugeCurrentNowMilliAmps = GetTestCommandDataByte(0, 4);
                            if (Int32.MaxValue < GasGaugeCurrentNowMilliAmps)
                            {
                                GasGaugeCurrentNowMilliAmps -= 0x100000000;
                            }
                            break;
                        // Aging, Temp, VoltageNow and BattIDResistance are labelled by their own
                        // names because no earlier member shares their values.
                        case DataElement.Aging:
                            GasGaugeAgingPercentage = GetTestCommandDataByte(0, 4);
                            break;
                        case DataElement.Temp:
                            // The device reports tenths of a degree, for example 253 becomes 25.3
                            // °C.
                            GasGaugeTempDegreesCelsius = GetTestCommandDataByte(0, 4) / 10.0;
                            break;
                        case DataElement.VoltageNow:
                            // The hex text is parsed as UInt32 and cast to int, so values above
                            // Int32.MaxValue come out negative.
                            GasGaugeVoltageNowMilliVolts = (int)Convert.ToUInt32(GetTestCommandDataStringHex(0, 8), 16);
                            break;
                        case DataElement.ChargeFCC:
                            break;
                        case DataElement.BattIDResistance:
                            // Read as four bytes, like the other gas-gauge fields.
                            GasGaugeBattIDResistanceOhms = GetTestCommandDataByte(0, 4);
                            break;
                    }
                    break;

                case Action.GenericChargerDetect:
                    // Only the first byte is read, as for TTA detection.
                    BattGenericChargerDetectionStatus = (GenericChargerDetectionStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
                case Action.ReadWriteCharging:
                    // A WRITE reply is not decoded.
                    if (BattReadWriteChargingAction == ReadWriteChargingAction.READ)
                    {
                        ReadChargingData = GetTestCommandDataByte(0, 4);
                    }
                    break;
                case Action.ReadSwitcher3Voltage:
                    ReadSwitcher3voltageASCIIStringLength = GetTestCommandDataByte(0, 1);
                    // The length byte is stored, but the voltage is parsed from all ASCII text
                    // after byte 0. InvariantCulture keeps "1.05" parsing the same on every
                    // machine locale.
                    ReadSwitcher3voltage = Convert.ToDouble(GetTestCommandDataStringAscii(1), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case Action.Calibrate:
                    break;
                case Action.SelectPowerSource:
                    break;
                case Action.EnableDisable_BATT_FET:
                    break;
            }
        }
    }
}
