/*
 * Wraps a touch-screen test command in which one opcode carries many sub-actions, picked by the
 * TouchAction held in Action. Build writes that action byte and then arguments taken from the
 * input properties for that action. ParseResponseData later reads the reply through the same
 * Action, and in some cases through FirmwareAction or SelfTestAction, so those inputs must still
 * hold their build-time values when the reply is parsed. The static getResponseSizes works out
 * per-report byte counts for ResponseSize before a report collection. ParseSensitivityWords turns
 * one report's bytes from ReportData into a grid of signed 16-bit words.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class TouchScreen : testcommandclass
    {
        public enum SiliconVendor
        {
            Synaptics = 0,
            ATMEL = 1,
            Cypress = 2
        }

        /// <summary>
        /// A single status byte from the device, read for firmware download initiation and for self
        /// tests. 0x01 means failure.
        /// </summary>
        public enum SuccessFail : byte
        {
            Successful = 0x00,
            Failed = 0x01,
        }

        // This is an opcode 0x0019 command that has many actions.  It is defined by Action (0x0C), 
        // but is represented by this class and is not separated into its own separate class
        public enum TouchAction : byte
        {
            /// <summary>
            /// Each value becomes the first byte of the payload, written as two hex digits.
            /// </summary>
            [Description("Read Position")]
            ReadPosition = 0x00,
            [Description("Read Pressure")]
            ReadPressure = 0x01,
            [Description("Simulate Press")]
            SimulatePress = 0x02,
            [Description("Read Sensitivity (Atmel & Cypress)")]
            ReadSensitivity = 0x03,
            [Description("Device Selector")]
            DeviceSelector = 0x04,
            [Description("Download Firmware")]
            DownloadFirmware = 0x05,
            [Description("Self Test")]
            SelfTest = 0x06,
            [Description("Reset Touch IC")]
            ResetTouchIC = 0x07,
            [Description("Read Version Info")]
            ReadVersionInfo = 0x08,
            [Description("Retrieve TS Device Sensor Data (Melfas)")]
            RetrieveTsDeviceSensorData = 0x09,
            [Description("Collect Test Report data (Synaptics)")]
            CollectTestReportData = 0x0A,
            [Description("Verify Physical Connections")]
            VerifyPhysicalConnections = 0x0B,
        }

        /// <summary>
        /// Each value is a report code sent in CollectTestReportData payloads and used as a key of
        /// ReportData. ReportTypes holds raw bytes, so a code with no member here is still sent,
        /// and it keys ReportData by an unnamed enum value.
        /// </summary>
        public enum ReportType : byte
        {
            [Description("Raw Capacitance (3)")]
            RawCapacitance = 3,
            [Description("High Resistance (4)")]
            HighResistance = 4,
            [Description("TX Shorts (5)")]
            TxShorts = 5,
            [Description("RX Shorts part 1 (7)")]
            RxShorts_1 = 7,
            [Description("RX Shorts part 2 (17)")]
            RxShorts_2 = 17,
            [Description("Sensor Speed (22)")]
            SensorSpeed = 22,
            [Description("TRx line to Gnd Shorts (25)")]
            TRxGndShorts = 25,
            [Description("TRx line to TRx line Shorts (26)")]
            TRxTRxShorts = 26,
            [Description("RX Shorts part 3 (33)")]
            RxShorts_3 = 33,
            [Description("RX Shorts part 4 (34)")]
            RxShorts_4 = 34,
            [Description("OpensShorts (0)")]
            OpensShorts = 0,
            [Description("Raw Capacitance2 (1)")]
            RawCapacitance2 = 1,
            [Description("Absolute Mutual Capacitance (38)")]
            AbsoluteMutualCapacitance = 38,
            [Description("Full Raw Capacitance (20)")]
            FullRawCapacitance = 20,
            [Description("External 2D Image (83)")]
            External2DImage = 83,
            [Description("Absolute Sensing Raw Capacitance (92)")]
            AbsoluteSensingRawCapacitance = 92,
            [Description("Electrode-Electrode Short Test (95)")]
            ElectrodeElectrodeShortTest = 95,
            [Description("Read Raw Capacitance (96)")]
            ReadRawCapacitance = 96,
            [Description("Jitter Test(97)")]
            JitterTest = 97,
            [Description("Open Test(98)")]
            OpenTest = 98,
        }

        public enum TestModes : byte
        {
            /// <summary>
            /// Going by the descriptions, the low nibble picks Normal (0) or InCell (1) and the
            /// high nibble picks the test variant. For example, 0x21 is frequency 1 with normal
            /// calibration in InCell mode.
            /// </summary>
            [Description("Test - Default; Mode - Normal")]
            Normal = 0x00,
            [Description("Test - Default; Mode - InCell")]
            In_Cell = 0x01,
            [Description("Test - Freq 0, Normal Cal; Mode - Normal")]
            Normal_Freq0_Normal_Cal = 0x10,
            [Description("Test - Freq 0, Normal Cal; Mode - InCell")]
            In_Cell_Freq0_Normal_Cal = 0x11,
            [Description("Test - Freq 1, Normal Cal; Mode - Normal")]
            Normal_Freq1_Normal_Cal = 0x20,
            [Description("Test - Freq 1, Normal Cal; Mode - InCell")]
            In_Cell_Freq1_Normal_Cal = 0x21,
            [Description("Test - Freq 2, Normal Cal; Mode - Normal")]
            Normal_Freq2_Normal_Cal = 0x30,
            [Description("Test - Freq 2, Normal Cal; Mode - InCell")]
            In_Cell_Freq2_Normal_Cal = 0x31,
            [Description("Test - IS mode cal; Mode - Normal")]
            Normal_IsModeCal = 0x40,
            [Description("Test - IS mode cal; Mode - InCell")]
            In_Cell_IsModeCal = 0x41,
            [Description("Test - Raw Data; Mode - Normal")]
            Normal_RawData = 0x50,
            [Description("Test - Raw Data; Mode - InCell")]
            In_Cell_RawData = 0x51,
            [Description("Test - E-E Short; Mode - Normal")]
            Normal_EE_Short = 0x60,
            [Description("Test - E-E Short; Mode - InCell")]
            In_Cell_EE_Short = 0x61
        }


        public enum FirmwareActions : byte
        {
            /// <summary>
            /// The second byte of a DownloadFirmware payload. Only FirmwareFromFile appends a file
            /// name. Only QueryDownloadStatus makes the reply parse as a FirmwareDownloadResults
            /// value; the other actions parse it as SuccessFail.
            /// </summary>
            DefaultFirmware = 0x00,
            FirmwareFromFile = 0x01,
            QueryDownloadStatus = 0x02
        }

        public enum FirmwareDownloadResults : byte
        {
            /// <summary>
            /// The status byte parsed when FirmwareAction is QueryDownloadStatus.
            /// </summary>
            DownloadSuccess = 0x00,
            DownloadInProcess = 0x01,
            DownloadFailed = 0x02,
            DownloadNotStarted = 0x03
        }

        public enum SelfTestActions : ushort
        {
            /// <summary>
            /// Sent as four hex digits right after the SelfTest action byte. ExecuteSignalLimitTest
            /// and ExecuteAllSelfTests also carry the limit table.
            /// </summary>
            DisableSelfTestMode = 0x0000,
            EnableSelfTestMode = 0x0001,
            ExecuteAvddPowerTestPresent = 0x0002,
            ExecutePinFaultTest = 0x0003,
            ExecuteSignalLimitTest = 0x0004,
            ForcedIdacRecalibration = 0x0005,
            ExecuteSignalLimitRangeTest = 0x0006,
            ExecuteAllSelfTests = 0xFFFF
        }

        public enum PositionType : byte
        {
            /// <summary>
            /// Sent as the second byte of a ReadPosition payload.
            /// </summary>
            A_D_Counts = 0x00,
            Pixels = 0x01
        }

        public enum DeviceSelector : byte
        {
            Main = 0x00,
            Secondary = 0x01,
        }

        public enum DeviceSensorDatas : byte
        {
            /// <summary>
            /// Sent as the second byte of a RetrieveTsDeviceSensorData payload.
            /// </summary>
            AbsoluteMutualCapacitance = 0x00,
            MutualCapacitanceDelta = 0x01,
            MutualCapacitanceJitter = 0x02,
            RetrieveAll = 0xFF
        }

        public enum ConnectionTypes : byte
        {
            /// <summary>
            /// Sent as the second byte of a VerifyPhysicalConnections payload.
            /// </summary>
            Interrupt = 0x00,
            I2C = 0x01
        }

        public enum VersionInfoTypes : byte
        {
            /// <summary>
            /// Sent as the second byte of a ReadVersionInfo payload.
            /// </summary>
            [Description("Read HW & SW Version Control")]
            HwSwVersionControl = 0x00,
            [Description("Read normal mode calibration status")]
            NormalModeCalibrationStatus = 0x01,
            [Description("Read IS mode calibration status")]
            IsModeCalibrationStatus = 0x02
        }
        /// <summary>
        /// Tells ParseSensitivityWords whether consecutive words in a report run along a row or
        /// down a column. It is never sent to the device.
        /// </summary>
        public enum StorageOrder
        {
            RowMajorOrder,
            ColumnMajorOrder
        };
        /// <summary>
        /// Chooses both the payload layout in Build and the parse path in ParseResponseData. The
        /// constructor sets it, but it stays writable.
        /// </summary>
        [TestCommandInput] public TouchAction Action { get; set; }

        [TestCommandInput] public PositionType Position { get; set; }

        /// <summary>
        /// Used only by SimulatePress, which sends X and Y as four hex digits each.
        /// </summary>
        [TestCommandInput] public ushort XInputPosition { get; set; }

        [TestCommandInput] public ushort YInputPosition { get; set; }

        [TestCommandInput] public DeviceSelector Device { get; set; }

        [TestCommandInput] public FirmwareActions FirmwareAction { get; set; }

        /// <summary>
        /// Read only when FirmwareAction is FirmwareFromFile.
        /// </summary>
        [TestCommandInput] public string FirmwareFilename { get; set; }

        [TestCommandInput] public SelfTestActions SelfTestAction { get; set; }

        /// <summary>
        /// Derived from HighSignalLimitForObject and sent as one byte; the setter does nothing. The
        /// byte cast wraps: 256 entries give 0, and then no limit pairs are sent.
        /// </summary>
        [TestCommandInput] public byte NumberOfTouchObjects { get { return (byte)HighSignalLimitForObject.Count; } private set { } }

        /// <summary>
        /// Paired by index with LowSignalLimitForObject, and Build throws if the two counts differ.
        /// Each pair goes out high then low, four hex digits each, with negatives in two's
        /// complement: -20 is sent as "FFEC".
        /// </summary>
        [TestCommandInput] public List<short> HighSignalLimitForObject { get; set; }

        [TestCommandInput] public List<short> LowSignalLimitForObject { get; set; }

        [TestCommandInput] public DeviceSensorDatas DeviceSensorData { get; set; }

        /// <summary>
        /// Derived from ReportTypes and sent as one byte, with the same wrap past 255 as
        /// NumberOfTouchObjects.
        /// </summary>
        [TestCommandInput] public byte NumberOfReportsToCollect { get { return (byte)ReportTypes.Count; } private set { } }

        /// <summary>
        /// ReportTypes, TestMode and ResponseSize are parallel lists: entry i of each describes
        /// report i.
        /// </summary>
        [TestCommandInput] public List<byte> ReportTypes { get; set; }

        [TestCommandInput] public List<TestModes> TestMode { get; set; }

        /// <summary>
        /// Expected byte count per report. ParseResponseData checks the reply length against their
        /// sum and slices the reply by the individual values.
        /// </summary>
        [TestCommandInput] public List<ushort> ResponseSize { get; set; }

        [TestCommandInput] public ConnectionTypes ConnectionType { get; set; }

        [TestCommandInput]  public VersionInfoTypes VersionType { get; set; }

        /// <summary>
        /// Set only by ReadPosition. The value is a signed 16-bit word, so "FFFF" reads as -1.
        /// </summary>
        [TestCommandOutput] public short XTouchPosition { get; set; }

        [TestCommandOutput] public short YTouchPosition { get; set; }

        [TestCommandOutput] public short Pressure { get; set; }

        /// <summary>
        /// The first word of a ReadSensitivity reply. Values 0 and 1 pick the two layouts parsed
        /// below. Any other value leaves SensitivityData and DeltaData as they were.
        /// </summary>
        [TestCommandOutput] public short SensitivityFormat { get; set; }

        [TestCommandOutput] public List<ushort> SensitivityData { get; set; }    // For Atmel & Cypress sensitivity format

        [TestCommandOutput] public List<short> DeltaData { get; set; }     // For Cypress sensitivity format

        [TestCommandOutput] public ushort SensitivityResponseDataSizeBytes { get; set; }

        [TestCommandOutput] public SuccessFail FirmwareDownloadInitiationResult { get; set; }

        [TestCommandOutput] public FirmwareDownloadResults FirmwareDownloadResult { get; set; }

        [TestCommandOutput] public SuccessFail SelfTestResult { get; set; }

        [TestCommandOutput] public List<byte> SelfTestFailureCode { get; set; }


        [TestCommandOutput] public byte VersionInfoResponseLength { get; set; }

        [TestCommandOutput] public string VersionInfoString { get; set; }

        /// <summary>
        /// Rebuilt on each CollectTestReportData parse. It is keyed by report type, and each entry
        /// holds that report's bytes in reply order.
        /// </summary>
        [TestCommandOutput] public Dictionary<ReportType, List<byte>> ReportData { get; set; }

        /// <summary>
        /// Every list input starts empty, so the Count-based properties and Build's length checks
        /// work before the caller fills them.
        /// </summary>
        public TouchScreen(TouchAction action)
        {
            this.OpCode = "0C19";
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.Action = action;
            HighSignalLimitForObject = new List<short>();
            LowSignalLimitForObject = new List<short>();
            ReportTypes = new List<byte>();
            TestMode = new List<TestModes>();
            ResponseSize = new List<ushort>();
        }

        /// <summary>
        /// Always returns 0 and ignores what the inner Build(string) returns. A length mismatch in
        /// the self-test limits or in the report lists throws before anything is built.
        /// </summary>
        public override int Build()
        {
            string sendData = string.Empty;

            // Build command and send to DUT...
            switch (this.Action)
            {
                case TouchAction.ReadPosition: sendData = ((byte)this.Action).ToString("X2") + ((byte)Position).ToString("X2"); break;
                case TouchAction.ReadPressure: sendData = ((byte)this.Action).ToString("X2"); break;
                // Example: X = 100 and Y = 200 give "02" "0064" "00C8".
                case TouchAction.SimulatePress: sendData = ((byte)this.Action).ToString("X2") + this.XInputPosition.ToString("X4") + this.YInputPosition.ToString("X4"); break;
                case TouchAction.ReadSensitivity: sendData = ((byte)this.Action).ToString("X2") + "00"; break; //Temp hack, current master firmware 1.2.1.2 does not properly read response length from command except for one expection for i2c based devices
                case TouchAction.DeviceSelector: sendData = ((byte)this.Action).ToString("X2") + ((byte)Device).ToString("X2"); break;
                case TouchAction.DownloadFirmware:
                    sendData = ((byte)this.Action).ToString("X2") + ((byte)this.FirmwareAction).ToString("X2");
                    if (FirmwareAction == FirmwareActions.FirmwareFromFile)  // For Firmware from file, need to pass file name in send data
                    {
                        // The file name goes as the hex of its ASCII bytes, followed by "0000",
                        // as FSAC sends file names.
                        sendData += Conversion.AsciiStringToHexString(this.FirmwareFilename) + "0000";
                    }
                    break;
                case TouchAction.SelfTest:
                    // Example: ExecuteSignalLimitTest with one object, high limit 500 and low
                    // limit -20, gives "06" "0004" "01" "01F4" "FFEC".
                    sendData = ((byte)this.Action).ToString("X2") + ((ushort)SelfTestAction).ToString("X4");
                    if (SelfTestAction == SelfTestActions.ExecuteAllSelfTests)      // No idea why they have to put this zero down here...
                    {
                        sendData += "00";
                    }
                    if (SelfTestAction == SelfTestActions.ExecuteSignalLimitTest || SelfTestAction == SelfTestActions.ExecuteAllSelfTests)
                    {
                        if (HighSignalLimitForObject.Count != LowSignalLimitForObject.Count)
                        {
                            throw new TestCommandException(TestCommandErrorCode.SelfTestLimitLengthMismatch, this, "Mismatch of self test limits, # of Low limits = " + LowSignalLimitForObject.Count + ", # of High limits = " + HighSignalLimitForObject.Count, System.Diagnostics.TraceEventType.Error);
                        }
                        sendData += this.NumberOfTouchObjects.ToString("X2");
                        for (int i = 0; i < NumberOfTouchObjects; i++)
                        {
                            sendData += HighSignalLimitForObject[i].ToString("X4");
                            sendData += LowSignalLimitForObject[i].ToString("X4");
                        }
                    }
                    break;
                case TouchAction.ResetTouchIC: sendData = ((byte)this.Action).ToString("X2"); break;
                case TouchAction.ReadVersionInfo:
                    sendData = ((byte)this.Action).ToString("X2");
                    sendData += ((byte)VersionType).ToString("X2");
                    break;
                case TouchAction.RetrieveTsDeviceSensorData:
                    sendData = ((byte)this.Action).ToString("X2");
                    sendData += ((byte)this.DeviceSensorData).ToString("X2");
                    break;
                case TouchAction.CollectTestReportData:
                    // Checked before anything is written, so a mismatch throws instead of indexing
                    // past the end of a shorter list.
                    if (ReportTypes.Count != TestMode.Count || TestMode.Count != ResponseSize.Count)
                    {
                        throw new TestCommandException(TestCommandErrorCode.ReportListLengthMismatch, this, "Mismatch of Report lists", System.Diagnostics.TraceEventType.Error);
                    }
                    sendData = ((byte)this.Action).ToString("X2");
                    sendData += NumberOfReportsToCollect.ToString("X2");
                    // Example: one RawCapacitance report in Normal mode expecting 896 bytes gives
                    // the payload "0A" "01" "03" "00" "0380".
                    for (int i = 0; i < NumberOfReportsToCollect; i++)
                    {
                        sendData += ReportTypes[i].ToString("X2");
                        sendData += ((byte)TestMode[i]).ToString("X2");
                        sendData += ResponseSize[i].ToString("X4");
                    }
                    break;
                case TouchAction.VerifyPhysicalConnections:
                    sendData = ((byte)this.Action).ToString("X2");
                    sendData += ((byte) ConnectionType).ToString("X2");
                    break;
            }
            Build(sendData);

            return 0;
        }

        /// <summary>
        /// Offsets and lengths passed to GetTestCommandDataStringHex count hex characters, two per
        /// byte, so (0, 4) is the first 16-bit word and (4, 4) the second. SimulatePress,
        /// DeviceSelector, ResetTouchIC, RetrieveTsDeviceSensorData and VerifyPhysicalConnections
        /// have no case here and set no outputs.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            string holder = string.Empty;
            switch (Action)
            {
                case TouchAction.ReadPosition:
                    XTouchPosition = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);
                    YTouchPosition = Convert.ToInt16(GetTestCommandDataStringHex(4, 4), 16);
                    break;
                case TouchAction.ReadPressure:
                    Pressure = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);
                    break;
                case TouchAction.ReadSensitivity:
                    SensitivityFormat = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);

                    switch (SensitivityFormat)
                    {
                        case 0:
                            // Atmel for V3 hardware.
                            SensitivityResponseDataSizeBytes = Convert.ToUInt16(GetTestCommandDataStringHex(4, 4), 16);
                            SensitivityData = new List<ushort>();
                            holder = string.Empty;
                            // The loop starts at offset 8 and steps four characters at a time, so
                            // the size value is compared in hex characters. A size of 8 reads the
                            // words at offsets 8 and 12, two values in all.
                            for (int i = 8; i < SensitivityResponseDataSizeBytes + 8; i += 4)
                            {
                                // Each word arrives low byte first: "3412" is swapped to "1234",
                                // which is 4660.
                                holder = GetTestCommandDataStringHex(i, 4);  //Atmel format was changed to 16-bit from 8-bit
                                SensitivityData.Add(Convert.ToUInt16(holder.Substring(2, 2) + holder.Substring(0, 2), 16));  // Little endian, swap the residual
                            }
                            break;
                        case 1: // Cypress...  Syntax is slightly different
                            SensitivityResponseDataSizeBytes = Convert.ToUInt16(GetTestCommandDataStringHex(4, 4), 16);
                            SensitivityData = new List<ushort>();
                            DeltaData = new List<short>();
                            holder = string.Empty;
                            for (int i = 8; i < SensitivityResponseDataSizeBytes + 8; i += 4)
                            {
                                holder = GetTestCommandDataStringHex(i, 4);
                                SensitivityData.Add(Convert.ToUInt16(holder.Substring(2, 2) + holder.Substring(0, 2), 16));  // Little endian, swap the residual
                            }

                            // Delta words follow right after the sensitivity words and cover the
                            // same span. With a size of 8, sensitivity reads offsets 8 and 12 and
                            // delta reads 16 and 20. Deltas are signed, so "FEFF" swaps to "FFFE",
                            // which is -2.
                            for (int i = SensitivityResponseDataSizeBytes + 8; i < (SensitivityResponseDataSizeBytes * 2) + 8; i += 4)
                            {
                                holder = GetTestCommandDataStringHex(i, 4);
                                DeltaData.Add(Convert.ToInt16(holder.Substring(2, 2) + holder.Substring(0, 2), 16));  // Little endian, swap the residual
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case TouchAction.DownloadFirmware:
                    // Both firmware paths read only the first byte of the reply.
                    holder = GetTestCommandDataStringHex(0, 2);
                    if (FirmwareAction == FirmwareActions.QueryDownloadStatus)
                    {
                        FirmwareDownloadResult = (FirmwareDownloadResults)Convert.ToByte(holder, 16);
                    }
                    else
                    {
                        FirmwareDownloadInitiationResult = (SuccessFail)Convert.ToByte(holder, 16);
                        // A failed initiation throws after FirmwareDownloadInitiationResult is
                        // set. A QueryDownloadStatus reply of DownloadFailed does not throw; it
                        // only sets FirmwareDownloadResult.
                        if (FirmwareDownloadInitiationResult == SuccessFail.Failed)
                        {
                            throw new TestCommandException(TestCommandErrorCode.TouchscreenFirmwareDownloadFailed, this, "Touch Screen firmware download failed", System.Diagnostics.TraceEventType.Error);
                        }
                    }
                    break;
                case TouchAction.SelfTest:
                    // Enabling or disabling self-test mode (values 1 and 0) is skipped here. Every
                    // other action reads a status byte first.
                    if (SelfTestAction != SelfTestActions.EnableSelfTestMode && (ushort)SelfTestAction != 0)
                    {
                        SelfTestResult = (SuccessFail)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                        if (SelfTestResult == SuccessFail.Failed)
                        {
                            SelfTestFailureCode = new List<byte>();
                            // After a failure, each byte after the status becomes one failure
                            // code: the reply "010307" gives codes 3 and 7. A pass leaves
                            // SelfTestFailureCode as it was.
                            for (int i = 2; i < GetTestCommandDataStringHex().Length; i += 2)
                            {
                                SelfTestFailureCode.Add(Convert.ToByte(GetTestCommandDataStringHex(i, 2), 16));
                            }
                        }
                    }
                    break;
                case TouchAction.ReadVersionInfo:
                    // The first byte is stored as a length but does not limit the rest.
                    // VersionInfoString is everything after that byte, kept as hex text.
                    VersionInfoResponseLength = Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    VersionInfoString = GetTestCommandDataStringHex().Substring(2);
                    break;
                case TouchAction.CollectTestReportData:
                    // Receive report data packets from response...
                    holder = GetTestCommandDataStringHex();
                    int totalSize = 0;
                    ResponseSize.ForEach(x => totalSize += x);
                    // ResponseSize counts bytes and the reply is hex text, hence the halving.
                    // Sizes 2 and 6 need a 16-character reply.
                    if (holder.Length /2 != totalSize)
                    {
                        throw new TestCommandException(TestCommandErrorCode.ReportReturnedIncorrectDataSize, this, "Touch Screen Report test command returned the incorrect length of data", System.Diagnostics.TraceEventType.Error);
                    }
                    
                    // Now iterate through the report types and get data from response string, add to new Data list
                    // Note, this information is only important if the APP is using the report data directly for testing.  This is completely
                    // arbitrary knowledge and should only matter if the test program is going to use the response values from the data,
                    // most of these tests will be checking internally for passes and we can wrap up the data fetching control loop into
                    // an optimized test command.  I will include the ability to keep the report data in local variables in case it needs to be used

                    // Step 1 - Convert Response data size into usable info
                    ReportData = new Dictionary<ReportType,List<byte>>();
                    
                    // dataIndex is a running byte index across all reports, so each report starts
                    // where the previous one ended. With sizes 2 and 6, report 0 gets bytes 0-1
                    // and report 1 gets bytes 2-7.
                    int dataIndex = 0;
                    for (int i = 0; i < ResponseSize.Count; i++)
                    {
                        // Dictionary.Add throws ArgumentException if the same report type appears
                        // twice in ReportTypes.
                        ReportData.Add((ReportType)ReportTypes[i], new List<byte>());
                        for (int j = 0; j < ResponseSize[i]; j++)
                        {
                            // 2 * dataIndex turns the byte index into a hex-character offset.
                            ReportData[(ReportType)ReportTypes[i]].Add(Convert.ToByte(GetTestCommandDataStringHex(2 * dataIndex, 2), 16));
                            dataIndex += 1;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns one byte count per report, in the order of Reports, ready for ResponseSize.
        /// Example with XLines 16 and YLines 28: full-image reports give 16*28*2 = 896,
        /// ElectrodeElectrodeShortTest gives 1792, AbsoluteMutualCapacitance gives (16+28)*4 = 176,
        /// and TxShorts gives a fixed 2. A value with no case adds nothing and shortens the list.
        /// Each result is cast to ushort, so a product above 65535 wraps.
        /// </summary>
        public static List<ushort> getResponseSizes(List<ReportType> Reports, uint XLines, uint YLines)
        {
            List<ushort> responseSizes = new List<ushort>();
            foreach(ReportType report in Reports)
            {
                switch (report)
                {
                    case TouchScreen.ReportType.RawCapacitance:
                    case TouchScreen.ReportType.RawCapacitance2:
                    case TouchScreen.ReportType.RxShorts_1:
                    case TouchScreen.ReportType.RxShorts_3:
                    case TouchScreen.ReportType.RxShorts_4:
                    case TouchScreen.ReportType.RxShorts_2:
                    case TouchScreen.ReportType.FullRawCapacitance:
                    case TouchScreen.ReportType.AbsoluteSensingRawCapacitance:
                    case TouchScreen.ReportType.ReadRawCapacitance:
                    case TouchScreen.ReportType.SensorSpeed:
                    case TouchScreen.ReportType.OpensShorts:
                    case TouchScreen.ReportType.JitterTest:
                    case TouchScreen.ReportType.OpenTest:
                    case TouchScreen.ReportType.External2DImage:
                        responseSizes.Add((ushort)(XLines * YLines * 2));
                        break;
                    case TouchScreen.ReportType.TxShorts:
                        responseSizes.Add((ushort)2);
                        break;
                    case TouchScreen.ReportType.HighResistance:
                        responseSizes.Add((ushort)6);
                        break;
                    case TouchScreen.ReportType.TRxGndShorts:
                    case TouchScreen.ReportType.TRxTRxShorts:
                        responseSizes.Add((ushort)8);
                        break;
                    case TouchScreen.ReportType.ElectrodeElectrodeShortTest:
                        responseSizes.Add((ushort)(XLines * YLines * 2 * 2));
                        break;
                    case TouchScreen.ReportType.AbsoluteMutualCapacitance:
                        responseSizes.Add((ushort)((XLines + YLines) * 4));
                        break;
                }
            }
            return responseSizes;
        }

        /// <summary>
        /// Splits one report's bytes into signed 16-bit words grouped into lists, and throws unless
        /// the data holds exactly 2 * rows * columns bytes. Row-major order gives rows lists of
        /// columns words each; column-major order gives columns lists of rows words each.
        /// </summary>
        public List<List<short>> ParseSensitivityWords(List<byte> reportData, uint rows, uint columns, StorageOrder order, ByteOrder endianNess)
        {
            List<List<short>> result = new List<List<short>>();

            if (reportData.Count != 2 * rows * columns)
            {
                throw new TestCommandException(TestCommandResponseCode.FAILURE, this, "Invalid number of rows (" + rows + ") and columns(" + columns + ") for the data provided (" + reportData.Count + ")", System.Diagnostics.TraceEventType.Information);
            }

            uint m, n;  // M is number of rows we want to parse out, n is number of terms on each row
            if (order == StorageOrder.RowMajorOrder)
            {
                m = rows; n = columns;
            }
            else
            {
                m = columns; n = rows;
            }

            // ByteArrayOrder is a static setting on Conversion. It is switched for the reads below
            // and then restored, so later conversions elsewhere keep their previous order.
            ByteOrder originalOrder = Conversion.ByteArrayOrder;
            Conversion.ByteArrayOrder = endianNess;

            for (int i = 0; i < m; i++)
            {
                result.Add(new List<short>());
                for (int j = 0; j < n; j++)
                {
                    // Word (i, j) starts at byte 2 * (i * n + j). With rows 2 and columns 3 in
                    // row-major order, i = 1 and j = 2 start at byte 10.
                    result[i].Add(reportData.ToInt16((int)(2 * (i * n + j))));
                }
            }
            Conversion.ByteArrayOrder = originalOrder;
            return result;
        }
    }
}
