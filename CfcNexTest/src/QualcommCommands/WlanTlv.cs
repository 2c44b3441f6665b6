using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Base for WLAN TLV commands. It frames the request inside an FTM subsystem packet, writes
    /// length and checksum after build, and parses the fixed response header and parameter list.
    /// </summary>
    public class WlanTlv : SubsystemDispatchCommand
    {
        /// <summary>
        /// Command version number
        /// </summary>
        public enum CommandVersion
        {
            TLV1 = 1,
            TLV2 = 2
        }

        /// <summary>
        /// Op code being sent to the DUT
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            // The op code string is derived from TlvOpCode, so setting it from outside has no
            // effect.
            get { return ((uint)TlvOpCode).ToString("X4"); }
            protected set { }       // This property cannot be set manually, just let it be set internally.
        }

        protected const int WlanTlvCommandId = 22;
        private ushort DataLength { get; set; }         // Length of the data after Res_Pkt_Size_LSB through the last one of the Parameters
        private ushort ResponsePacketSize { get; set; } // Maximum response packet size that the DUT can return

        private uint WlanDeviceNumber { get; set; }
        
        /// <summary>
        /// Index of checksum bytes in SendDataBytes so that checksum can be computed when exact command is known (after Build)
        /// </summary>
        protected int ChecksumByteIndex;

        /// <summary>
        /// Index of the start of the TLV data stream so that checksum can be computed correctly
        /// </summary>
        private int TlvDataStreamStartByteIndex;

        /// <summary>
        /// Index of length bytes offset so that length can be computed when exact command is known (after Build)
        /// </summary>
        private int LengthByteIndex;

        /// <summary>
        /// Index of TLV Op Code
        /// </summary>
        private int TlvOpCodeByteIndex;

        // TLV Header fields...
        private uint ID { get; set; }
        private uint Version { get; set; }
        private uint HeaderNumber { get; set; }
        private uint Length { get; set; }
        private uint Checksum { get; set; }
        private uint HeaderDepValue { get; set; }
        private uint HeaderExtended { get; set; }

        // TLV Op Code
        protected WlanTlvOpCodeType TlvOpCode { get; set; }

        /// <summary>
        /// The total number of parameters sent in the command
        /// </summary>
        protected uint NumberOfParameters { get; set; }

        /// <summary>
        /// TLV (NART) command error code.  A result of 0 means no error, 1 means IOCTL failure, 2 means socket failure, 3 means failure due to 
        /// DUT not recognizing the given FTM command.
        /// </summary>
        protected uint ResultErrorCode { get; private set; }

        /// <summary>
        /// The response TLV op code
        /// </summary>
        protected WlanTlvOpCodeType ResponseTlvOpCode { get; private set; }

        /// <summary>
        /// The number of parameters in the response
        /// </summary>
        protected uint ResponseNumberOfParameters { get; private set; }

        /// <summary>
        /// TLV status response code for TLV2.  Only valid if TLV2 is the version of the command.
        /// </summary>
        protected uint ResponseStatusErrorCode { get; private set; }

        /// <summary>
        /// Stores the response values, where Key is the parameter code and the value is the response value for that parameter code.  A dictionary is used since the parameter codes aren't sequential.
        /// </summary>
        protected Dictionary<uint, object> ResponseParameterValues;

        /// <summary>
        /// Antenna
        /// </summary>
        public enum AntennaType : byte
        {
            Main = 0,
            Diversity
        }

        /// <summary>
        /// Mode
        /// </summary>
        public enum WlanModeType : uint
        {
            NOHT = 0,
            HT20,
            HT40PLUS,
            HT40MINUS,
            CCK,
            VHT20,
            VHT40PLUS,
            VHT40MINUS,
            VHT80_0,
            VHT80_1,
            VHT80_2,
            VHT80_3,
        }

        /// <summary>
        /// ON/OFF
        /// </summary>
        public enum YesNo : uint
        {
            No = 0,
            Yes,
        }

        /// <summary>
        /// WLAN TLV (NART) command op codes
        /// </summary>
        public enum WlanTlvOpCodeType : uint
        {
            _OP_TX = 0x01,             // 01 Start Tx.  Also set various Tx configurations.
            _OP_RX = 0x02,             // 02 Start Rx and collect measurement.  Also set various Rx configurations.
            _OP_PM = 0x05,             // not supported
            _OP_GENERIC_RSP = 0x06,
            _OP_GENERIC_NART_CMD = 0x08,
            _OP_GENERIC_NART_RSP = 0x09,
            _OP_TX_STATUS = 0x0A,
            _OP_RX_STATUS = 0x0B,
            Undefined = 0xFFFFFFFF
        }

        /// <summary>
        /// Generic NART command IDs specified in the parameter of type generic NART command response
        /// </summary>
        public enum GenericNartCommandIdType : uint
        {
            // reference: NARTCommon.h, NARTCSForTestMode.h, or NARTCustomerCommand.h

            INIT_F2 = 0,
            MEM_WRITE = 2,
            MEM_READ = 3,
            REG_READ = 4,
            REG_WRITE = 5,
            CRF_READ = 6,
            MEM_WRITE_BLOCK = 10,
            MEM_READ_BLOCK = 11,
            M_RESET_DEVICE = 30,
            OTP_WRITE = 174,
            OTP_READ = 175,
            OTP_RESET = 176,
            EFUSE_READ = 177,
            M_RX_DATA_STOP = 183,
            M_RX_DATA_STATUS = 184,
            M_TX_DATA_STOP = 186,
            M_TX_DATA_STATUS = 187,
            EFUSE_WRITE = 188,
            M_EEPROM_WRITE_ITEM = 189,
            M_STICKY_WRITE = 190,
            M_STICKY_CLEAR = 191,
            OTP_LOAD = 192,
            Undefined = 0xFFFFFFFF
        }

        public WlanTlv()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmWlan;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            SubsystemCommandCode = WlanTlvCommandId;

            #region Initialize header fields
            // initialize constant fields...
            ID = 0x05;
            Version = 1;
            HeaderNumber = 0;       // Default for Walk Away WLAN commands
            HeaderDepValue = 0;
            HeaderExtended = 0;
            WlanDeviceNumber = 0;
            #endregion
            ResponseTlvOpCode = WlanTlvOpCodeType.Undefined;
        }

        /// <summary>
        /// Adds the header to the wlan tlv command.  Length and checksum are filled in after all parameters are added by PerformPostBuildTasks().  The command fields are dumped as hex into SendDataBytes.
        /// </summary>
        protected override void AddHeader()
        {
            base.AddHeader();
            #region Add-in data in SendData
            // The order of these fields is the wire layout. PerformPostBuildTasks writes
            // DataLength at fixed offsets 6 and 7, so inserting anything before it moves those
            // offsets.
            SendDataBytes.Add((ushort)0);

            // Data length will be filled in later by PerformPostBuildTasks()
            SendDataBytes.Add(DataLength);

            SendDataBytes.Add(ResponsePacketSize);

            // DEVID.  Device number.
            SendDataBytes.Add((ushort)1);

            // The device number is reset to 0 on every header build, regardless of any earlier
            // value.
            WlanDeviceNumber = 0;
            SendDataBytes.Add(WlanDeviceNumber);

            // Start of the TLV data stream, used for the checksum calculation.
            TlvDataStreamStartByteIndex = SendDataBytes.Count;

            // Checksum and Length are written as placeholders here and overwritten in place once
            // the whole command is known. Their indices are recorded for that.
            Checksum = 0x0000;              // To be filled in later after command is built
            SendDataBytes.Add(ID);
            SendDataBytes.Add(Version);
            SendDataBytes.Add(HeaderNumber);

            LengthByteIndex = SendDataBytes.Count;
            SendDataBytes.Add(Length);

            ChecksumByteIndex = SendDataBytes.Count;
            SendDataBytes.Add(Checksum);

            SendDataBytes.Add(HeaderDepValue);
            SendDataBytes.Add(HeaderExtended);

            #endregion

            #region Add-in the TLV command
            // The op code index marks where the TLV Length count starts, so the length covers the
            // op code, the parameter count and every parameter.
            TlvOpCodeByteIndex = SendDataBytes.Count;
            SendDataBytes.Add((uint)TlvOpCode);
            SendDataBytes.Add(NumberOfParameters);
            #endregion
        }

        /// <summary>
        /// Converts a parameter to required byte array format and returns the result.
        /// </summary>
        /// <param name="parameterValue"></param>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected List<byte> ParameterToByteArray(Object parameterValue, uint code, uint type, uint length)
        {
            List<byte> result = new List<byte>();
            // Each parameter is a 4-byte code, a 4-byte type and an 8-byte value slot, 16 bytes in
            // all. Padding keeps every value in that slot so the parameters stay aligned.
            result.Add(code);

            if (type == 1)
            {
                result.Add(type);
                if (length == 1)
                {
                    // A byte value takes 1 byte, and 4 + 2 + 1 padding bytes fill the remaining 7
                    // of the 8-byte slot.
                    result.Add((byte)parameterValue);                                           // Note: add additional zero's if using AddParameter after mixed types to maintain byte alignment for other data types.
                    result.Add((uint)0x00);
                    result.Add((ushort)0x0000);
                    result.Add(0x00);
                }
                else if (length < 7)
                {
                    // For a byte type with length 2 to 6 the value is cast to UInt64 and fills the
                    // whole slot. A length of 7 or more adds no value and no type field.
                    result.Add((UInt64)parameterValue);
                }
            }
            else if (type == 2)
            {
                result.Add(type);
                result.Add((UInt16)parameterValue);
                result.Add((UInt32)0x00);                 // Padding if UInt16 length type.  Note: add additional zero's if using AddParameter after mixed types to maintain byte alignment for other data types.
                result.Add((UInt16)0x0000);
            }
            else if (type == 3)
            {
                result.Add(type);
                // 32-bit values sit in the upper half of the slot, after 4 padding bytes, matching
                // how the parser reads type 3 at offset +4.
                result.Add((UInt32)0x00);               // Padding if UInt32 length type.  Note: add additional zero's if using AddParameter after mixed types to maintain byte alignment for other data types.
                result.Add((UInt32)parameterValue);
            }
            else if (type == 4)
            {
                result.Add(type);
                result.Add((sbyte)parameterValue);
                result.Add((UInt32)0x00);               // Padding
                result.Add((ushort)0x0000);             // Padding
                result.Add(0x00);                       // Padding
            }
            else if (type == 5)
            {
                result.Add(type);
                result.Add((short)parameterValue);
                result.Add((uint)0x00);                 // Padding
                result.Add((ushort)0x0000);             // Padding
            }
            else if (type == 6)
            {
                result.Add(type);
                result.Add((uint)0x00);                 // Padding
                result.Add((int)parameterValue);
            }
            else if (type == 7)
            {
                // Data of 6 bytes or less goes directly after a type field written as 1. Longer
                // data uses type 7 with a 2-byte length and 6 padding bytes before the data.
                if (length <= 6)        // Don't add in next two include fields since there is room for data in the 8-byte type field.
                {
                    result.Add((uint)1);
                }
                else
                {
                    result.Add(type);
                    result.Add((ushort)length);       // Padding for length > 6
                    result.Add((uint)0x00);             // Padding for length > 6
                    result.Add((ushort)0x0000);         // Padding for length > 6
                }
                // The value must be a List<byte> for type 7, or the cast throws.
                result.AddRange((List<byte>)parameterValue);
            }
            else
            {
                // Any type outside 1 to 7 stops the build, so no partially built parameter is
                // sent.
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandUnsupportedParameterCode,
                    this,
                    string.Format("Parameter code {0} is unsupported for this Qualcomm WLAN TLV command.", code),
                    TraceEventType.Critical);
            }

            return result;
        }

        /// <summary>
        /// Performs post build tasks after all parameters are added to the command to fix the command length and checksum value.
        /// </summary>
        /// <returns></returns>
        protected override void PerformPostBuildTasks()
        {                    
            // DataLength is the total byte count at this point, header included, and it is written
            // back as two bytes into the slot reserved in AddHeader.
            DataLength = (ushort)SendDataBytes.Count;

            // Code to transform uint back to hex byte list.
            List<byte> byteList = new List<byte>();
            byteList.Add(DataLength);

            SendDataBytes[6] = byteList[0];
            SendDataBytes[7] = byteList[1];


            // Length calculated from TlvOpCode up to the last parameter
            Length = (uint)(SendDataBytes.Count - TlvOpCodeByteIndex);


            // Code to transform uint back to hex byte list.
            byteList.Clear();
            // Length is rebuilt into four bytes and copied over the placeholder at
            // LengthByteIndex. Byte order follows the list Add helper.
            byteList.Add(Length);

            SendDataBytes[LengthByteIndex] = byteList[0];
            SendDataBytes[LengthByteIndex + 1] = byteList[1];
            SendDataBytes[LengthByteIndex + 2] = byteList[2];
            SendDataBytes[LengthByteIndex + 3] = byteList[3];

            // The checksum must be computed last, because it covers the length bytes just written.
            CalculateChecksum();
        }

        /// <summary>
        /// Calculates the checksum.
        /// Checksum is calculated by taking a 2-byte hex word at a time from the start of the TLV data stream to 
        /// the last command parameter field.  Each word is XOR added to the accumulator, starting from a zero value.  This continues until
        /// all bytes in the command have been exhausted.  The final value of the accumulator XORed with 0xFFFF is the checksum.
        /// </summary>
        protected void CalculateChecksum()
        {
            ushort accumulator = 0x0000;
            ushort word = 0x0000;
            ushort pointer = 0;

            // Start at 'ID' and go to the end.
            int byteCount = (SendDataBytes.Count - TlvDataStreamStartByteIndex);
            // The checksum covers from the ID field to the end, including the zeroed checksum
            // placeholder itself.
            List<byte> byteList = SendDataBytes.GetRange(TlvDataStreamStartByteIndex, byteCount);

            while (byteCount > 0)
            {
                // Bytes are taken as big-endian 16-bit words and XORed together. For example, 00
                // 05 then 00 01 gives 0x0005 ^ 0x0001 = 0x0004, and the final checksum is 0x0004 ^
                // 0xFFFF = 0xFFFB.
                word = (ushort)(((byteList[pointer + 0]) << 8) | (pointer + 1 < byteList.Count ? byteList[pointer + 1] : 0));
                accumulator ^= word;
                word = (ushort)(word << 16);
                byteCount -= 2;
                pointer += 2;
            }

            // Code to transform uint back to hex byte list.
            List<byte> checksumBytes = Conversion.HexStringToBytes((accumulator ^ 0xFFFF).ToString("X4"));
            // Formatting with "X4" always yields exactly two bytes, high byte first.
            SendDataBytes[ChecksumByteIndex] = checksumBytes[0];
            SendDataBytes[ChecksumByteIndex + 1] = checksumBytes[1];
        }






        /// <summary>
        /// Parse Response Header and validate that no errors occurred.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            // Validate the expected parameters in the message response
            base.ParseResponseHeaderAndValidate();

            // 52 bytes is the fixed response header. The result code sits at offset 12, the op
            // code at 44, the parameter count at 48, and parameters start at 52.
            if (ReceivedDataBytes.Count < 52)
            {
                throw new TestCommandException((TestCommandResponseCode)(byte)Pritatro.NexTestEquipment.TestSet.WiFiStatus.ERROR_INSUFFICIENT_RSP_DATA, this, "", TraceEventType.Error);
            }

            // Read TLV Header
            ResultErrorCode = ReceivedDataBytes.ToUInt32(12);
            // Any nonzero result code aborts before the op code or parameters are read. Codes 1 to
            // 3 have their own error codes, and all others are reported as unknown.
            if (ResultErrorCode == 0x01)
            {
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandExecutionFailedDueToIoctlFailure, this, "WLAN TLV command execution failed due to IOCTL failure.", TraceEventType.Error);
            }
            else if (ResultErrorCode == 0x02)
            {
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandExecutionFailedDueToSocketFailure, this, "WLAN TLV command execution failed due to socket failure.", TraceEventType.Error);
            }
            else if (ResultErrorCode == 0x03)
            {
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandExecutionFailedDueToUnrecognizedFtmCommandFailure, this, "WLAN TLV command execution failed due to unrecognized FTM command failure.", TraceEventType.Error);
            }
            else if (ResultErrorCode != 0x00)
            {
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandExecutionFailedDueToUnknownFailure, this, string.Format("WLAN TLV command execution failed due to unknown failure; response result field = {0}", ResultErrorCode), TraceEventType.Error);
            }

            uint responseTlvOpCode = ReceivedDataBytes.ToUInt32(44);
            // Op codes that are not in the enum become Undefined, so status checking below is
            // skipped for them.
            if (Enum.IsDefined(typeof(WlanTlvOpCodeType), responseTlvOpCode))
            {
                ResponseTlvOpCode = (WlanTlvOpCodeType)responseTlvOpCode;
            }
            else
            {
                ResponseTlvOpCode = WlanTlvOpCodeType.Undefined;
            }

            // Check data in response
            ResponseNumberOfParameters = ReceivedDataBytes.ToUInt32(48);

            // Clear out response status fields that are only valid for TLV2.  
            ResponseStatusErrorCode = 0;
        }

        /// <summary>
        /// Stores the response bytes in ResponseParameterValues as the answer to each response parameter's question.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // The count read from the response sizes the dictionary. A repeated parameter code
            // makes Add throw.
            ResponseParameterValues = new Dictionary<uint, object>((int)ResponseNumberOfParameters);
            int responseParameterIndex = 52;

            // Walk through response parameters (for those responses that contain parameters) and store them based on the parameter code and type.
            for (int parameterIndex = 0; parameterIndex < ResponseNumberOfParameters; parameterIndex++)
            {
                UInt32 parameterCode = ReceivedDataBytes.ToUInt32(responseParameterIndex);
                responseParameterIndex += 4;
                UInt32 parameterType = ReceivedDataBytes.ToUInt32(responseParameterIndex);
                responseParameterIndex += 4;
                if (parameterType == 1)                                                                  // Byte length type
                {
                    // Only the first byte of the value slot is kept. Every fixed type advances 8
                    // bytes past the type field, so each parameter takes 16 bytes. For example,
                    // parameters start at 52, 68 and 84.
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes[responseParameterIndex]);
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += 4 + 4;
                }
                else if (parameterType == 2)                                                             // UInt16 length type
                {
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes.ToUInt16(responseParameterIndex));
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += (4 + 4);
                }
                else if (parameterType == 3)                                                             // UInt32 length type
                {
                    // 32-bit values are read from the upper 4 bytes of the slot, mirroring how
                    // they are built.
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes.ToUInt32(responseParameterIndex + 4));          // Skip the padding and get to the uint32 sized value of data bytes  
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += (4 + 4);
                }
                else if (parameterType == 4)                                                             // Int8 length type
                {
                    ResponseParameterValues.Add(parameterCode, (sbyte)ReceivedDataBytes[responseParameterIndex]);
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += (4 + 4);
                }
                else if (parameterType == 5)                                                             // Int16 length type
                {
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes.ToInt16(responseParameterIndex));
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += (4 + 4);
                }
                else if (parameterType == 6)                                                             // Int32 length type
                {
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes.ToInt32(responseParameterIndex + 4));          // Skip the padding and get to the int32 sized value of data bytes  
                    // Move parameter index to next parameter past the 8-byte value field.
                    responseParameterIndex += 8;
                }
                else if (parameterType == 7)
                {
                    // For type 7 the length is read as a 2-byte field right after the type. The
                    // index then moves 8 bytes, and the data is read from 2 bytes further on, so
                    // the next parameter starts at that point plus the length.
                    UInt16 length = ReceivedDataBytes.ToUInt16(responseParameterIndex);
                    //  Re-adjust the responseParameterIndex to get past the 8-byte parameter type field.
                    responseParameterIndex = responseParameterIndex + 2 + 6;
                    ResponseParameterValues.Add(parameterCode, ReceivedDataBytes.GetRange(responseParameterIndex + 2, length));          // Skip passed field type bytes to get at data
                    // Move parameter index to next parameter
                    responseParameterIndex = responseParameterIndex + 2 + length;
                }
            }

            // Pre-process the response status TLV error code...
            uint responseStatusParameterCode = uint.MaxValue;            // Indicates the response parameter code is undetermined

            // Only these two response op codes carry a status parameter: code 1 for generic NART
            // responses and code 0 for generic responses.
            if (ResponseTlvOpCode == WlanTlvOpCodeType._OP_GENERIC_NART_RSP) // Walk Away TLV1 response to TLV2 GENERIC_NART_CMD
            {
                responseStatusParameterCode = (UInt32)0x00000001;
            }
            else if (ResponseTlvOpCode == WlanTlvOpCodeType._OP_GENERIC_RSP) // TLV2 generic response.  RX status is such a case.
            {
                responseStatusParameterCode = (UInt32)0x00000000;
            }

            // Act on the response status parameter code...
            if (responseStatusParameterCode != uint.MaxValue)
            {
                if (ResponseParameterValues.ContainsKey(responseStatusParameterCode))
                {
                    // The status must have been parsed as a UInt32, which is type 3. Any other
                    // stored type makes this unboxing cast throw.
                    ResponseStatusErrorCode = (UInt32)ResponseParameterValues[responseStatusParameterCode];
                    if (ResponseStatusErrorCode != (uint)0x00000000)
                    {
                        throw new TestCommandException((TestCommandResponseCode)(byte)Pritatro.NexTestEquipment.TestSet.WiFiStatus.ERROR_TLV_CMD_FAILED, this, string.Format("TLV command failed with ResponseStatusErrorCode = '{0}'.", ResponseStatusErrorCode), TraceEventType.Error);
                    }
                }
                else
                {
                    // We didn't find the response parameter code.
                    throw new TestCommandException((TestCommandResponseCode)(byte)Pritatro.NexTestEquipment.TestSet.WiFiStatus.ERROR_TLV_CMD_FAILED, this, string.Format("TLV response op code '{0}' does not contain the response parameter with code of {1} which is the response status parameter.  This response parameter is required for this TLV response op code.", ResponseTlvOpCode, 0), TraceEventType.Error);
                }
            }
            else
            {
                // Responses without a status parameter are treated as successful.
                ResponseStatusErrorCode = (UInt32)0x00000000;     // By default we indicate success here but this could be set otherwise.
            }
        }
    }
}
