using Pritatro.DraleBex.Conversions;
using System;
using System.Linq;

namespace testcommandsharp
{
    /// <summary>
    /// This class sends the NFC test command with different parameters
    /// </summary>
    public class NFC : testcommandclass
    {
        /// <summary>
        /// Used for Action input type to test command
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Declaration of a field to enable or disable NFC device
            /// </summary>
            EnableDisable = 0x00,
            /// <summary>
            /// Declaration of a field to reset the NFC device
            /// </summary>
            Reset = 0x01,
            /// <summary>
            /// Declaration of a field to execute SelfTest of NFC device
            /// </summary>
            SelfTest = 0x02,
            /// <summary>
            /// Declaration of a field to pass the raw data to the NFC device
            /// </summary>
            SendRawrequest = 0x03,
            /// <summary>
            /// Declaration of a field to read raw data from the NFC device
            /// </summary>
            ReadRawRequest = 0x04,
            /// <summary>
            /// This action sends no argument, and its reply is read as a status byte.
            /// </summary>
            TestFirmwareDownload = 0x05,
        }

        /// <summary>
        /// Used for EnableDisable input type to test command
        /// </summary>
        public enum EnableDisable
        {
            /// <summary>
            /// Declaration of a field to disable NFC device
            /// </summary>
            DisableNFCDevice = 0x00,
            /// <summary>
            /// Declaration of a field to enable NFC device in normal mode
            /// </summary>
            EnableNormalMode = 0x01,
            /// <summary>
            /// Declaration of a field to enable NFC device in test mode
            /// </summary>
            EnableTestMode = 0x02,
        }

        /// <summary>
        /// Used for Status output to test command
        /// </summary>
        public enum SelfTestStatus
        {
            /// <summary>
            ///  Declaration of a field to check the Self Test status as Success
            /// </summary>
            Success = 0x00,
            /// <summary>
            ///  Declaration of a field to check the Self Test status as Fail
            /// </summary>
            Fail = 0x01,
        }

        /// <summary>
        /// Used for SelfTest input type to test command
        /// </summary>
        public enum SelfTest
        {
            /// <summary>
            /// Declaration of a field to check the integrity of the antenna 
            /// </summary>
            AntennaTest = 0x00,
            /// <summary>
            /// Declaration of a field to check the basic SingleWireProtocol functionality of the NFC device
            /// </summary>
            SingleWireProtocol = 0x01,
        }

        /// <summary>
        /// Read firmware download status
        /// </summary>
        public enum NFCReadFirmwareDownloadStatus
        {
            /// <summary>
            /// Successfully read firmware data
            /// </summary>
            Success = 0x00,
            /// <summary>
            /// Failed to read firmware data
            /// </summary>
            Failed = 0x01,
            /// <summary>
            /// While processing read firmware data
            /// </summary>
            InProgress = 0x02,
        }

        /// <summary>
        /// Used for NFC Self Test response
        /// </summary>
        public enum NFCSelfTestResponseType
        {
            /// <summary>
            /// Loop sensitivity
            /// </summary>
            LoopSensitivity = 0x00,
            /// <summary>
            /// Rf power
            /// </summary>
            RfPower = 0x01,
            /// <summary>
            /// NXP 12 Byte Antenna Test response
            /// </summary>
            NXP12ByteAntennaSelfTestResponse = 0x03
        }

        /// <summary>
        /// Controls the state that the NFC device should be in
        /// </summary>
        [TestCommandInput]
        public Action NfcAction { get; set; }

        /// <summary>
        /// This input controls whether the NFC device is to be enabled or disabled
        /// </summary>
        [TestCommandInput]
        public EnableDisable NfcEnableDisable { get; set; }

        /// <summary>
        /// This input controls the type of SelfTest to be performed
        /// </summary>
        [TestCommandInput]
        public SelfTest NfcSelfTest { get; set; }

        /// <summary>
        /// This input specifies the number of raw data bytes that are to be sent to the NFC chip
        /// </summary>
        [TestCommandInput]
        public int NumberOfBytesToSend { get; set; }

        /// <summary>
        /// This input specifies the number of bytes to receive raw from NFC chip
        /// </summary>
        [TestCommandInput]
        public int NumberOfBytesToRead { get; set; }

        /// <summary>
        /// This input specifies the raw data to be sent to the NFC device
        /// </summary>
        [TestCommandInput]
        public string NfcRawData { get; set; }

        /// <summary>
        /// This input indicates the type of response data format received from NFC chip for self-test action.
        /// </summary>
        [TestCommandInput]
        public NFCSelfTestResponseType NfcSelfTestResponseType { get; set; }

        /// <summary>
        /// This output indicates the response header of NFC test command
        /// </summary>
        [TestCommandOutput]
        public string NfcResponseData { get; private set; }

        /// <summary>
        /// This output indicates number of bytes read from NFC device
        /// </summary>
        [TestCommandOutput]
        public int NumberOfBytesRead { get; private set; }

        /// <summary>
        /// This output indicates the status of NFC self test
        /// </summary>
        [TestCommandOutput]
        public SelfTestStatus Status { get; private set; }

        /// <summary>
        /// This output indicates first loop RF sensitivity of NFC device during SelfTest execution
        /// </summary>
        [TestCommandOutput]
        public int Loop1RFSensitivity { get; private set; }

        /// <summary>
        /// This output indicates second loop RF sensitivity value of NFC device during SelfTest execution
        /// </summary>
        [TestCommandOutput]
        public int Loop2RFSensitivity { get; private set; }

        /// <summary>
        /// This output indicates the third loop RF sensitivity value  of NFC device during SelfTest execution
        /// </summary>
        [TestCommandOutput]
        public int Loop3RFSensitivity { get; private set; }

        /// <summary>
        /// This output indicates the failure code returned by the NFC device during Loop4RF test
        /// </summary>
        [TestCommandOutput]
        public int NFCLoopFailureCode { get; private set; }

        /// <summary>
        /// This output indicates the power achieved by the NFC device during RF Poll Test
        /// </summary>
        [TestCommandOutput]
        public uint NFCMeasuredRFPower { get; private set; }

        /// <summary>
        /// This output indicates the response data for firmware download
        /// </summary>
        [TestCommandOutput]
        public NFCReadFirmwareDownloadStatus NFCReadFirmwareDownloadStatusResponse { get; private set; }

        [TestCommandOutput]
        public ushort AntennaTxldoMeasuredValue { get; private set; }

        [TestCommandOutput]
        public ushort AntennaAGCValue { get; private set; }

        [TestCommandOutput]
        public ushort AntennaAGC_NFLD_Value { get; private set; }

        [TestCommandOutput]
        public ushort AntennaAGC_DIFF_ONE_Value { get; private set; }

        [TestCommandOutput]
        public ushort AntennaAGC_DIFF_TWO_Value { get; private set; }

        /// <summary>
        /// Test command specific constructor
        /// </summary>
        public NFC()
        {
            // The sentinel value -9999 marks a loop sensitivity that the reply never set. The
            // status starts as Fail, so it only becomes Success when a reply reports success.
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0106";
            NumberOfBytesToSend = 0;
            NumberOfBytesToRead = 0;
            NfcRawData = string.Empty;
            NfcResponseData = string.Empty;
            NumberOfBytesRead = 0;
            Status = SelfTestStatus.Fail;
            NFCLoopFailureCode = 0;
            Loop1RFSensitivity = -9999;
            Loop2RFSensitivity = -9999;
            Loop3RFSensitivity = -9999;
            NFCMeasuredRFPower = 0;
            NfcSelfTestResponseType = NFCSelfTestResponseType.LoopSensitivity;
            AntennaTxldoMeasuredValue = 0;
            AntennaAGCValue = 0;
            AntennaAGC_NFLD_Value = 0;
            AntennaAGC_DIFF_ONE_Value = 0;
            AntennaAGC_DIFF_TWO_Value = 0;
        }

        /// <summary>
        /// Build function for the NFC test command which sends request to the DUT
        /// </summary>
        /// <returns>The result of the build: 0 if successful. Non-zero if not.</returns>
        public override int Build()
        {
            // Each action only sends the argument fields it uses. Unknown actions return 0 without
            // sending.
            switch (NfcAction)
            {
                case Action.EnableDisable:
                    return Build(((int)NfcAction).ToString("X2") + ((int)NfcEnableDisable).ToString("X2"));

                case Action.Reset:
                    return Build(((int)NfcAction).ToString("X2"));

                case Action.SelfTest:
                    return Build(((int)NfcAction).ToString("X2") + ((int)NfcSelfTest).ToString("X2"));

                case Action.SendRawrequest:
                    // NfcRawData is added as it is. It must already be hex, and
                    // NumberOfBytesToSend is expected to match its length divided by 2, but
                    // nothing checks this.
                    return Build(((int)NfcAction).ToString("X2") + NumberOfBytesToSend.ToString("X2") + NfcRawData);

                case Action.ReadRawRequest:
                    return Build(((int)NfcAction).ToString("X2") + NumberOfBytesToRead.ToString("X2"));
                case Action.TestFirmwareDownload:
                    return Build(((int)NfcAction).ToString("X2"));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Platform-specific parsing of the test command response packet
        /// </summary>
        /// <param name="responseData">Packet data from the phone, if it exists</param>
        protected override void ParseResponseData(string responseData)
        {
            // The byte offsets here count bytes, not hex characters. A status of 0 means success,
            // and any other value is treated as failure.
            if (NfcAction == Action.SelfTest)
            {
                byte status = (byte)GetTestCommandDataByte(0, 1);

                if (status == (byte)SelfTestStatus.Success)
                {
                    Status = SelfTestStatus.Success;

                    if (NfcSelfTest == SelfTest.AntennaTest)
                    {
                        if (NfcSelfTestResponseType == NFCSelfTestResponseType.LoopSensitivity)
                        {
                            Loop1RFSensitivity = GetTestCommandDataByte(2, 1);
                            Loop2RFSensitivity = GetTestCommandDataByte(3, 1);
                            Loop3RFSensitivity = GetTestCommandDataByte(4, 1);
                        }
                        else if (NfcSelfTestResponseType == NFCSelfTestResponseType.RfPower)
                        {
                            // Four bytes from character offsets 6 to 12 are put in reverse order,
                            // so a little-endian value becomes big-endian. For example, bytes 10
                            // 20 30 40 give 0x40302010.
                            string measuredRFStrength = GetTestCommandDataStringHex(12, 2) + GetTestCommandDataStringHex(10, 2) + GetTestCommandDataStringHex(8, 2) + GetTestCommandDataStringHex(6, 2);

                            NFCMeasuredRFPower = Convert.ToUInt32(measuredRFStrength, 16);
                        }
                        //Self Test Response packet for NXP 12 Bytes Antenna Test response
                        else if (NfcSelfTestResponseType == NFCSelfTestResponseType.NXP12ByteAntennaSelfTestResponse)
                        {
                            // Five 16-bit fields follow one another from character offset 4, and
                            // each is taken in the order it appears in the reply.
                            AntennaTxldoMeasuredValue = Convert.ToUInt16(GetTestCommandDataStringHex(4, 4), 16);
                            AntennaAGCValue = Convert.ToUInt16(GetTestCommandDataStringHex(8, 4), 16);
                            AntennaAGC_NFLD_Value = Convert.ToUInt16(GetTestCommandDataStringHex(12, 4), 16);
                            AntennaAGC_DIFF_ONE_Value = Convert.ToUInt16(GetTestCommandDataStringHex(16, 4), 16);
                            AntennaAGC_DIFF_TWO_Value = Convert.ToUInt16(GetTestCommandDataStringHex(20, 4), 16);
                        }
                    }
                }
                else
                {
                    Status = SelfTestStatus.Fail;

                    if (NfcSelfTest == SelfTest.AntennaTest)
                    {
                        // On failure the loop values start one byte later, after the failure code
                        // at byte 2.
                        NFCLoopFailureCode = GetTestCommandDataByte(2, 1);
                        Loop1RFSensitivity = GetTestCommandDataByte(3, 1);
                        Loop2RFSensitivity = GetTestCommandDataByte(4, 1);
                        Loop3RFSensitivity = GetTestCommandDataByte(5, 1);
                    }
                }
            }
            switch (NfcAction)
            {
                case Action.ReadRawRequest:
                    // Two bytes give the count. The data starts at character offset 4, and 2 hex
                    // characters are read for each byte.
                    NumberOfBytesRead = GetTestCommandDataByte(0, 2);
                    NfcResponseData = GetTestCommandDataStringHex(4, NumberOfBytesRead * 2);
                    break;

                case Action.TestFirmwareDownload:
                    // The status byte is cast without range checking, so a value above 2 gives an
                    // enum value that has no name.
                    NFCReadFirmwareDownloadStatusResponse = (NFCReadFirmwareDownloadStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
            }
        }
    }
}
