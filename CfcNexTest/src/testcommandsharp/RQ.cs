/*
 * Builds one request command (opcode 0026, P2K group) whose action byte selects what to query, and
 * unpacks that action's reply into typed output properties. Build turns the inputs into a hex
 * string and hands it to the base Build(string). Only RQPI_Phase_Imbalance adds parameters after
 * the action byte. ParseResponseData switches on the same RQAction, so RQAction must still hold
 * the value used for Build when the response is decoded. Each case reads fixed offsets through the
 * base helpers and fills only its own outputs, leaving the others as they were.
 */
namespace testcommandsharp
{
    using System;

    public class RQ : testcommandclass
    {
        /// <summary>
        /// Each number is sent as the first request byte in two hex digits; for example,
        /// RQEP_Estimate_Power (16) goes out as "10". The codes are not contiguous, so every member
        /// keeps an explicit value rather than the next free integer.
        /// </summary>
        public enum Action
        {
            RQCS_Camp_Status = 0,
            RQSB_Smart_Battery_Data = 2,
            RQSI_Request_System_Information = 3,
            RQIQ_I_and_Q_Gain_Imbalance_Phasing = 15,
            RQEP_Estimate_Power = 16,
            RQPI_Phase_Imbalance = 17,
            RQWCS_WCDMA_Camp_Status = 18,
            RQWDAC_WCDMA_AFC_DAC = 19,
            RQIFS_Initial_Factory_State = 24,
            RQWPI_WCDMA_Phasing_Imbalance = 25,
            RQRR_RR_Connection_Status = 26
        }

        /// <summary>
        /// Decoded from response byte 0 by the RQCS, RQIQ, RQEP and RQWCS actions. A byte outside
        /// 0–2 still casts, which yields an unnamed enum value.
        /// </summary>
        public enum CampStatus
        {
            Not_Camped = 0,
            Camped = 1,
            Simple_Camp = 2
        }

        public enum Aux_Engine_Ready_Status
        {
            All_aux_engines_are_ready = 0,
            Aux_engine_not_ready = 1
        }

        /// <summary>
        /// Decoded from response byte 0 of RQIFS_Initial_Factory_State.
        /// </summary>
        public enum InitialFactoryState
        {
            Not_In_Initial_Factory_State = 0,
            In_Initial_Factory_State = 1
        }

        /// <summary>
        /// Decoded from response byte 0 of RQRR_RR_Connection_Status.
        /// </summary>
        public enum RRConectionState
        {
            RRConnectionMaintained = 0,
            RRConnectionNotMaintained = 1
        }

        /// <summary>
        /// Picks both the request payload in Build and the response layout in ParseResponseData. If
        /// it changes between the two calls, the reply is decoded with the wrong layout.
        /// </summary>
        [TestCommandInput]
        public Action RQAction { get; set; }

        /// <summary>
        /// AFC, Channel and the int inputs below are sent only for RQPI_Phase_Imbalance. AFC and
        /// Channel use four hex digits and the others two, so values must fit 0–65535 and 0–255. A
        /// larger or negative int prints more digits and shifts every later field; for example, -1
        /// prints as FFFFFFFF.
        /// </summary>
        [TestCommandInput]
        public int AFC { get; set; }

        [TestCommandInput]
        public int Channel { get; set; }

        [TestCommandInput]
        public int RX_Antenna_Power { get; set; }

        [TestCommandInput]
        public int Spare { get; set; }

        [TestCommandInput]
        public int Number_of_RX_window { get; set; }

        [TestCommandInput]
        public int Imbalanced_Seed_Value { get; set; }

        [TestCommandInput]
        public int Topology { get; set; }

        /// <summary>
        /// The four doubles are used only by RQPI_Phase_Imbalance, where
        /// Conversion.ConvertingDecimalNumberToSevenToEight turns each into a string before it is
        /// appended.
        /// </summary>
        [TestCommandInput]
        public double Phase_I { get; set; }

        [TestCommandInput]
        public double Phase_Q { get; set; }

        [TestCommandInput]
        public double Gain_I { get; set; }

        [TestCommandInput]
        public double Gain_Q { get; set; }

        /// <summary>
        /// Set by RQCS, RQIQ, RQEP and RQWCS. Outputs are never reset, so a property the current
        /// action does not write keeps its value from an earlier response.
        /// </summary>
        [TestCommandOutput]
        public CampStatus CampStatusResponse { get; set; }

        [TestCommandOutput]
        public int RXQUAL { get; set; }

        [TestCommandOutput]
        public int AFCResponse { get; set; }

        [TestCommandOutput]
        public int NumberOfBitErrors { get; set; }

        [TestCommandOutput]
        public int TotalNumberOfBits { get; set; }

        [TestCommandOutput]
        public int BatteryROMDeviceType { get; set; }

        /// <summary>
        /// Most RQSB_Smart_Battery_Data fields are kept as raw hex text rather than numbers. This
        /// one spans 64 hex characters, which is 32 bytes starting at byte 1.
        /// </summary>
        [TestCommandOutput]
        public string DesktopChargerData { get; set; }

        [TestCommandOutput]
        public string EPROMChecksum { get; set; }

        [TestCommandOutput]
        public string FreeByte { get; set; }

        [TestCommandOutput]
        public string BatteryCapacity { get; set; }

        [TestCommandOutput]
        public string MaximumBatteryTemperatureforRapidCharge { get; set; }

        [TestCommandOutput]
        public string MinimumBatteryTemperatureforRapidCharge { get; set; }

        [TestCommandOutput]
        public string TemperatureCompensationOffsetHOT { get; set; }

        [TestCommandOutput]
        public string TemperatureCompensationOffsetCOLD { get; set; }

        [TestCommandOutput]
        public string RapidChargerateforFastCharger { get; set; }

        /// <summary>
        /// The few int fields in the battery block are read as single bytes with
        /// GetTestCommandDataByte, interleaved with the hex-text fields around them.
        /// </summary>
        [TestCommandOutput]
        public int RapidChargeTimeLimitforFastCharger { get; set; }

        [TestCommandOutput]
        public string RapidChargerateforMidCharger { get; set; }

        [TestCommandOutput]
        public int RapidChargeTimeLimitforMidCharger { get; set; }

        [TestCommandOutput]
        public int TopOfChargeIntervalTime { get; set; }

        [TestCommandOutput]
        public int TopOfChargeIntervalCurrent { get; set; }

        [TestCommandOutput]
        public string MaintenanceChargerRate { get; set; }

        [TestCommandOutput]
        public int DeltaVoltagetoRestartFastCharge { get; set; }

        [TestCommandOutput]
        public int MainOrAux { get; set; }

        [TestCommandOutput]
        public string EPROMVersionNumber { get; set; }

        [TestCommandOutput]
        public string BatteryTypeIndication { get; set; }

        [TestCommandOutput]
        public string ReservedCDMA { get; set; }

        [TestCommandOutput]
        public string EPROMChecksum2 { get; set; }

        [TestCommandOutput]
        public string BatteryPeakVoltage { get; set; }

        [TestCommandOutput]
        public string BatteryMinimumVoltageforFastCharge { get; set; }

        [TestCommandOutput]
        public string ChargingGasGaugeThresholdLevelOne { get; set; }

        [TestCommandOutput]
        public string ChargingGasGaugeThresholdLevelTwo { get; set; }

        [TestCommandOutput]
        public string ChargingGasGaugeThresholdLevelThree { get; set; }

        [TestCommandOutput]
        public string DischargeRadioTurnOffVoltageDEKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeLowBattThresholdDEKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeThresholdTwoDEKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeThresholdThreeDEKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeRadioTurnOffVoltageKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeLowBattThresholdKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeThresholdTwoKEYED { get; set; }

        [TestCommandOutput]
        public string DischargeGasGaugeThresholdThreeKEYED { get; set; }

        [TestCommandOutput]
        public string HysteresisVoltageafterLowBatteryisActive { get; set; }

        [TestCommandOutput]
        public string FreeByte2 { get; set; }

        [TestCommandOutput]
        public string ReservedforiDen { get; set; }

        [TestCommandOutput]
        public string PritatroCopyrightMessage { get; set; }

        [TestCommandOutput]
        public int RadioChannel { get; set; }

        [TestCommandOutput]
        public int PublicLandsMobileNetwork { get; set; }

        [TestCommandOutput]
        public int ControlChannel { get; set; }

        [TestCommandOutput]
        public int PagingBlockNumber { get; set; }

        [TestCommandOutput]
        public int ControlChannelGroupNumber { get; set; }

        [TestCommandOutput]
        public int PagingMultiframe { get; set; }

        [TestCommandOutput]
        public int CellID { get; set; }

        [TestCommandOutput]
        public int PriorityAccessThreshold { get; set; }

        [TestCommandOutput]
        public int IGainImbalance { get; set; }

        [TestCommandOutput]
        public int QGainImbalance { get; set; }

        /// <summary>
        /// Holds the four bytes at offsets 4–7 of the RQCS and RQEP replies, read as one integer.
        /// </summary>
        [TestCommandOutput]
        public int RESERVED { get; set; }

        /// <summary>
        /// Signed value from a single response byte; RQEP and RQPI map 128–255 to -128 through -1.
        /// </summary>
        [TestCommandOutput]
        public int RX_Antenna_Power_Response { get; set; }

        [TestCommandOutput]
        public int SpareResponse { get; set; }

        [TestCommandOutput]
        public int AverageOfPowerOfI { get; set; }

        [TestCommandOutput]
        public int AverageOfPowerOfQ { get; set; }

        [TestCommandOutput]
        public int AFCDACCount { get; set; }

        [TestCommandOutput]
        public InitialFactoryState InitialFactoryStateResponse { get; set; }

        [TestCommandOutput]
        public RRConectionState RRConnectionStateResponse { get; set; }

        /// <summary>
        /// Sets the opcode group and opcode that identify this command to the base class; the
        /// action byte then selects the query.
        /// </summary>
        public RQ()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0026";
        }

        /// <summary>
        /// Returns whatever the base Build(string) returns for the assembled hex payload. For most
        /// actions the payload is only the action code; for example,
        /// RQSI_Request_System_Information gives "03".
        /// </summary>
        public override int Build()
        {
            switch(RQAction)
            {
                // Payload order is fixed: action, AFC, Channel, the five one-byte fields, then
                // Phase_I, Phase_Q, Gain_I and Gain_Q. For example, AFC 300 and Channel 62 give
                // "11" + "012C" + "003E" before the byte fields.
                case Action.RQPI_Phase_Imbalance:
                    string Phase_I_in_7_8 = null;
                    string Phase_Q_in_7_8 = null;
                    string Gain_I_in_7_8 = null;
                    string Gain_Q_in_7_8 = null;
                    // Each conversion fills its out string and the results are concatenated as
                    // returned, so the length of each string decides where the next value sits in
                    // the payload.
                    Pritatro.DraleBex.Conversions.Conversion.ConvertingDecimalNumberToSevenToEight(this.Phase_I, out Phase_I_in_7_8);
                    Pritatro.DraleBex.Conversions.Conversion.ConvertingDecimalNumberToSevenToEight(this.Phase_Q, out Phase_Q_in_7_8);
                    Pritatro.DraleBex.Conversions.Conversion.ConvertingDecimalNumberToSevenToEight(this.Gain_I, out Gain_I_in_7_8);
                    Pritatro.DraleBex.Conversions.Conversion.ConvertingDecimalNumberToSevenToEight(this.Gain_Q, out Gain_Q_in_7_8);
                    return Build(
                        ((int)RQAction).ToString("X2") +
                        AFC.ToString("X4") +
                        Channel.ToString("X4") +
                        RX_Antenna_Power.ToString("X2") +
                        Spare.ToString("X2") +
                        Number_of_RX_window.ToString("X2") +
                        Imbalanced_Seed_Value.ToString("X2") +
                        Topology.ToString("X2") +
                        Phase_I_in_7_8 +
                        Phase_Q_in_7_8 +
                        Gain_I_in_7_8 +
                        Gain_Q_in_7_8);
                // Every other action, including those with no case in ParseResponseData, sends
                // only the action byte.
                default:
                    return Build(((int)RQAction).ToString("X2"));
            }
        }

        /// <summary>
        /// Decodes the payload through the base helpers rather than the responseData argument. The
        /// offsets use two units: GetTestCommandDataStringHex takes start and length in hex
        /// characters, and GetTestCommandDataByte takes them in bytes. So StringHex(0, 2) covers
        /// byte 0 and Byte(1, 1) reads the next byte.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            switch(RQAction)
            {
                // Byte layout: 0 camp status, 1 RXQUAL, 2–3 AFC, 4–7 reserved, 8–9 bit errors,
                // 10–11 total bits.
                case Action.RQCS_Camp_Status:
                    // The status byte is read as two hex characters and parsed in base 16; for
                    // example, "01" gives Camped.
                    CampStatusResponse = (CampStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    RXQUAL = GetTestCommandDataByte(1, 1);
                    AFCResponse = GetTestCommandDataByte(2, 2);
                    RESERVED = GetTestCommandDataByte(4, 4);
                    NumberOfBitErrors = GetTestCommandDataByte(8, 2);
                    TotalNumberOfBits = GetTestCommandDataByte(10, 2);
                    break;
                // The battery block runs to hex character 258, which is 129 bytes. String fields
                // use character offsets, so StringHex(80, 2) is byte 40, Byte(41, 1) is byte 41,
                // and StringHex(84, 2) resumes at byte 42.
                case Action.RQSB_Smart_Battery_Data:
                    BatteryROMDeviceType = GetTestCommandDataByte(0, 1);
                    DesktopChargerData = GetTestCommandDataStringHex(2, 64);
                    EPROMChecksum = GetTestCommandDataStringHex(66, 2);
                    FreeByte = GetTestCommandDataStringHex(68, 2);
                    BatteryCapacity = GetTestCommandDataStringHex(70, 2);
                    MaximumBatteryTemperatureforRapidCharge = GetTestCommandDataStringHex(72, 2);
                    MinimumBatteryTemperatureforRapidCharge = GetTestCommandDataStringHex(74, 2);
                    TemperatureCompensationOffsetHOT = GetTestCommandDataStringHex(76, 2);
                    TemperatureCompensationOffsetCOLD = GetTestCommandDataStringHex(78, 2);
                    RapidChargerateforFastCharger = GetTestCommandDataStringHex(80, 2);
                    RapidChargeTimeLimitforFastCharger = GetTestCommandDataByte(41, 1);
                    RapidChargerateforMidCharger = GetTestCommandDataStringHex(84, 2);
                    RapidChargeTimeLimitforMidCharger = GetTestCommandDataByte(43, 1);
                    TopOfChargeIntervalTime = GetTestCommandDataByte(44, 1);
                    TopOfChargeIntervalCurrent = GetTestCommandDataByte(45, 1);
                    MaintenanceChargerRate = GetTestCommandDataStringHex(92, 2);
                    DeltaVoltagetoRestartFastCharge = GetTestCommandDataByte(47, 1);
                    MainOrAux = GetTestCommandDataByte(48, 1);
                    EPROMVersionNumber = GetTestCommandDataStringHex(98, 2);
                    BatteryTypeIndication = GetTestCommandDataStringHex(100, 2);
                    // ReservedCDMA takes 28 characters (14 bytes, bytes 51–64), which is why
                    // EPROMChecksum2 starts at character 130.
                    ReservedCDMA = GetTestCommandDataStringHex(102, 28);
                    EPROMChecksum2 = GetTestCommandDataStringHex(130, 2);
                    BatteryPeakVoltage = GetTestCommandDataStringHex(132, 2);
                    BatteryMinimumVoltageforFastCharge = GetTestCommandDataStringHex(134, 2);
                    ChargingGasGaugeThresholdLevelOne = GetTestCommandDataStringHex(136, 2);
                    ChargingGasGaugeThresholdLevelTwo = GetTestCommandDataStringHex(138, 2);
                    ChargingGasGaugeThresholdLevelThree = GetTestCommandDataStringHex(140, 2);
                    DischargeRadioTurnOffVoltageDEKEYED = GetTestCommandDataStringHex(142, 2);
                    DischargeGasGaugeLowBattThresholdDEKEYED = GetTestCommandDataStringHex(144, 2);
                    DischargeGasGaugeThresholdTwoDEKEYED = GetTestCommandDataStringHex(146, 2);
                    DischargeGasGaugeThresholdThreeDEKEYED = GetTestCommandDataStringHex(148, 2);
                    DischargeRadioTurnOffVoltageKEYED = GetTestCommandDataStringHex(150, 2);
                    DischargeGasGaugeLowBattThresholdKEYED = GetTestCommandDataStringHex(152, 2);
                    DischargeGasGaugeThresholdTwoKEYED = GetTestCommandDataStringHex(154, 2);
                    DischargeGasGaugeThresholdThreeKEYED = GetTestCommandDataStringHex(156, 2);
                    HysteresisVoltageafterLowBatteryisActive = GetTestCommandDataStringHex(158, 2);
                    FreeByte2 = GetTestCommandDataStringHex(160, 2);
                    ReservedforiDen = GetTestCommandDataStringHex(162, 32);
                    // The last field covers characters 194–257, which are bytes 97–128.
                    PritatroCopyrightMessage = GetTestCommandDataStringHex(194, 64);
                    break;
                // Byte layout: 0–1 radio channel, 2 network, 3–5 control channel, 6 paging block,
                // 7 group number, 8 multiframe, 9–10 cell ID, 11 priority threshold.
                case Action.RQSI_Request_System_Information:
                    RadioChannel = GetTestCommandDataByte(0, 2);
                    PublicLandsMobileNetwork = GetTestCommandDataByte(2, 1);
                    ControlChannel = GetTestCommandDataByte(3, 3);
                    PagingBlockNumber = GetTestCommandDataByte(6, 1);
                    ControlChannelGroupNumber = GetTestCommandDataByte(7, 1);
                    PagingMultiframe = GetTestCommandDataByte(8, 1);
                    CellID = GetTestCommandDataByte(9, 2);
                    PriorityAccessThreshold = GetTestCommandDataByte(11, 1);
                    break;
                case Action.RQIQ_I_and_Q_Gain_Imbalance_Phasing:
                    CampStatusResponse = (CampStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    IGainImbalance = GetTestCommandDataByte(1, 4);
                    QGainImbalance = GetTestCommandDataByte(5, 4);
                    break;
                // The first eight bytes match RQCS_Camp_Status; byte 8 is the antenna power and
                // byte 9 is a spare.
                case Action.RQEP_Estimate_Power:
                    CampStatusResponse = (CampStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    RXQUAL = GetTestCommandDataByte(1, 1);
                    AFCResponse = GetTestCommandDataByte(2, 2);
                    RESERVED = GetTestCommandDataByte(4, 4);
                    RX_Antenna_Power_Response = GetTestCommandDataByte(8, 1);

                    // Treats the byte as two's complement. 0xCE (206) exceeds 127 and becomes 206
                    // - 256 = -50, while 0x32 stays 50.
                    if (RX_Antenna_Power_Response > 127)
                        RX_Antenna_Power_Response = RX_Antenna_Power_Response - 256;

                    SpareResponse = GetTestCommandDataByte(9, 1);
                    break;
                case Action.RQPI_Phase_Imbalance:
                    AverageOfPowerOfI = GetTestCommandDataByte(0, 4);
                    AverageOfPowerOfQ = GetTestCommandDataByte(4, 4);
                    RX_Antenna_Power_Response = GetTestCommandDataByte(8, 1);
                    if (RX_Antenna_Power_Response > 127)
                        RX_Antenna_Power_Response = RX_Antenna_Power_Response - 256;
                    SpareResponse = GetTestCommandDataByte(9, 1);
                    break;
                // Only the status byte is decoded for the WCDMA camp query.
                case Action.RQWCS_WCDMA_Camp_Status:
                    CampStatusResponse = (CampStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
                // Here the AFC value is the first two bytes, whereas in RQCS it starts at byte 2.
                case Action.RQWDAC_WCDMA_AFC_DAC:
                    AFCResponse = GetTestCommandDataByte(0, 2);
                    break;
                case Action.RQIFS_Initial_Factory_State:
                    InitialFactoryStateResponse = (InitialFactoryState)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
                // RR connection status is byte 0. Actions with no case, such as
                // RQWPI_WCDMA_Phasing_Imbalance, fall out of the switch and leave every output as
                // it was.
                case Action.RQRR_RR_Connection_Status:
                    RRConnectionStateResponse = (RRConectionState)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
            }
        }
    }
}
