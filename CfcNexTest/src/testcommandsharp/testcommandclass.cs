/*
 * Builds a framed hex request, writes it to a device through the shared PnPDeviceManager, and
 * reads, parses and checks the framed reply. A derived command sets OpCode and calls Build.
 * Execute then adds a 12-byte header (header byte, sequence tag, opcode, two four-digit fields and
 * a 32-bit data length), sends it, and reads until a reply whose sequence tag and opcode match or
 * the receive timeout passes. Replies that belong to other commands are parked per port in
 * CachedResponses for the command whose tag they carry. The manager, default port, tag counter,
 * per-port lock objects and reply cache are static and shared by every instance and thread, and
 * InitializePNPManager or the activation methods must set MyManager before any send. After a read,
 * accessor methods expose Response.Data as hex, text, integers or bit ranges, and
 * LogPropertyValues can dump the derived command's public properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Pritatro.DraleBex.Conversions;
using NexTestEquipmentProxy;
using PnPDeviceManagement;

namespace testcommandsharp
{
    public class testcommandclass : INexTestEquipmentProxy
    {
        public static IntPtr pCDM = IntPtr.Zero;
        /// <summary>
        /// The one device manager that every command writes and reads through. InitializePNPManager
        /// creates it if absent, and PostActivationInit can replace it with equipment from the
        /// bank, so it must be set before any SendData or ReceiveData call.
        /// </summary>
        public static PnPDeviceManager MyManager = null;
        /// <summary>
        /// Send and receive timeouts in milliseconds, used by the Execute overloads that take no
        /// explicit timeout. PreActivationInit overwrites ReceiveTimeOut from the GLOBAL_TIMEOUT
        /// parameter, which is given in seconds.
        /// </summary>
        protected static int SendTimeOut = 5000;
        protected static int ReceiveTimeOut = 20000;
        protected static int WaitForArrivalTimeout = 60000;
        protected static int WaitForRemovalTimeout = 60000;
        /// <summary>
        /// Default device port shared by all commands, set by InitializePNPManager and
        /// PreActivationInit. Execute always keys the receive lock and the reply cache on this
        /// value, and sends on it unless IgnoreStaticPortNumber is true.
        /// </summary>
        protected static int portNumber = 0;
        /// <summary>
        /// Stepped only through GenerateSequenceTag, so tags run 1, 2, ... 255, 0, 1 across every
        /// command instance.
        /// </summary>
        private static int sequenceTag = 0; // global sequence tag used by all test commands

        /// <summary>
        /// One logging proxy shared by every command; Log tags each message with the concrete type
        /// name.
        /// </summary>
        private static readonly LoggingLibrary.LoggingProxy logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Last reply parsed for this command. The data accessors read it, so they reflect only the
        /// most recent Execute and keep old data when SkipRead is set.
        /// </summary>
        protected ResponseP2K Response;
        /// <summary>
        /// Tag that AddHeader wrote into the most recent request; ValidateResponse and the cache
        /// lookup in Execute compare reply tags against it.
        /// </summary>
        protected int CurrentSequenceTag;
        /// <summary>
        /// Raw reply text from the last read (hex on the framed path), or a cached reply that
        /// Execute took over.
        /// </summary>
        protected string ReceiveString;
        protected string ErrorMessage;
        /// <summary>
        /// Filled from the IGNORE_RESP_PASS_FAIL_BIT parameter by PreActivationInit, on the
        /// instance acting as the equipment proxy.
        /// </summary>
        protected int IgnoreResponsePassFailBit;
        protected List<string> ReceivedStringList;
        /// <summary>
        /// Per-instance stopwatch, created on the first Execute and restarted by each later one;
        /// the read loop in Execute uses it to bound retries.
        /// </summary>
        protected Stopwatch Timer;

        /// <summary>
        /// When true, Execute sends and reads on its port argument instead of the static
        /// portNumber; the receive lock and the reply cache still use the static portNumber either
        /// way.
        /// </summary>
        public static bool IgnoreStaticPortNumber = false; // Added to resolve issues with GSI Command Library not using PortToMonitor as the port to execute benefitting commands on. Added 2/16/2018.
        /// <summary>
        /// Lock objects keyed by the port number's decimal string, created on demand by
        /// GetPortSyncRoot so that commands on different ports do not block each other.
        /// </summary>
        private static SynchronizedKeyValueCollection PortSyncRoots = new SynchronizedKeyValueCollection();
        /// <summary>
        /// Raw reply strings that arrived while another command was reading, keyed by the static
        /// portNumber. Execute adds and removes entries only inside the per-port lock, and an entry
        /// is consumed by the command whose sequence tag matches it.
        /// </summary>
        protected static Dictionary<int, List<string>> CachedResponses = new Dictionary<int, List<string>>();

        /// <summary>
        /// The string that is written to the device.
        /// </summary>
        protected string SendString { get; set; }
        /// <summary>
        /// BuildString is set by Build. AddHeader prepends the header to it to form the SendString
        /// </summary>
        private string BuildString { get; set; }

        /// <summary>
        /// Compared as a string against the four characters taken from the reply, so it needs the
        /// same four-digit form and letter case that the device echoes back.
        /// </summary>
        [TestCommandInput]
        public virtual string OpCode { get; protected set; }

        public OpCodeGroupType OpCodeGroup { get; protected set; }

        /// <summary>
        /// Emitted by AddHeader as the first two hex digits of every request.
        /// </summary>
        private int HeaderByte = 00; // this will hold the command and response bit
        /// <summary>
        /// Written by Build as four hex digits right after the opcode.
        /// </summary>
        private int rrByte = 0; // this will hold the diagnostic mode and request/response bits
        /// <summary>
        /// Written by Build as four hex digits after rrByte, completing the 12-byte header together
        /// with the length.
        /// </summary>
        private int unknownByte = 0;
        /// <summary>
        /// Number of data bytes, that is data hex characters divided by two, written by Build as
        /// eight hex digits.
        /// </summary>
        private uint SendDataLength;
        private bool _skipread;

        /// <summary>
        /// Filled only by ValidateResponse, when the fail bit is set, ThrowExceptionOnFailBit is
        /// true and the reply carries data; otherwise it keeps its previous value.
        /// </summary>
        [TestCommandOutput]
        [LogIgnore]
        public string ResponseAsciiError { get; protected set; }

        /// <summary>
        /// Pre-increments the shared counter and wraps past 0xFF to 0, so each read yields a new
        /// tag: after 254 come 255, then 0, then 1. Reading it has a side effect, so AddHeader
        /// reads it exactly once per request.
        /// </summary>
        private int GenerateSequenceTag
        {
            get
            {
                sequenceTag++;
                if (sequenceTag > 0xFF)
                {
                    sequenceTag = 0;
                }
                return sequenceTag;
            }
        }

        /// <summary>
        /// Interface type used by the Execute overloads that take no interface argument and by the
        /// raw-string Execute.
        /// </summary>
        protected PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE cq = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;

        /// <summary>
        /// Set by PreActivationInit and read by PostActivationInit, so the two must run in that
        /// order.
        /// </summary>
        private static NexTestEquipmentProxy.GENDEVPROXY myGenDevProxy;
        private static IntPtr pNexTestDisplay;

        /// <summary>
        /// When false, ValidateResponse ignores the reply's fail bit entirely and leaves
        /// ResponseAsciiError untouched.
        /// </summary>
        public bool ThrowExceptionOnFailBit = true;
        
        /// <summary>
        /// Reset to UNKNOWN by PreActivationInit.
        /// </summary>
        public static InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE ActiveInterface { get; protected set; }

        [LogIgnore]
        public bool SkipRead
        {
            get
            {
                return _skipread;
            }
            set
            {
                _skipread = value;
            }
        }

        /// <summary>
        /// Groups messages as TypeName::logGroup under the TestCommand category, so the concrete
        /// derived command appears in every line.
        /// </summary>
        protected void Log(string logGroup, string message, TraceEventType logLevel)
        {
            logger.LogMessage("TestCommand", String.Format("{0}::{1}", GetType().Name, logGroup), message, logLevel);
        }

        protected void Log(string logGroup, string message)
        {
            Log(logGroup, message, TraceEventType.Information);
        }


        /// <summary>
        /// Takes a fresh sequence tag and puts the header byte and tag in front of the body from
        /// Build, so Build must run first, and each call uses up a new tag. Example: HeaderByte 0,
        /// tag 5 and body '0C2F0000000000000000' give SendString '00050C2F0000000000000000'.
        /// </summary>
        protected virtual void AddHeader()
        {
            CurrentSequenceTag = GenerateSequenceTag;
            SendString = HeaderByte.ToString("X2") + CurrentSequenceTag.ToString("X2") + BuildString;
            Log("SendHeader", String.Format("C/R=0x{0} | SeqTag=0x{1} | OpCode=0x{2} | RR=0x{3} | Length={4}", HeaderByte.ToString("X2"), CurrentSequenceTag.ToString("X2"), OpCode, rrByte.ToString("X2"), SendDataLength.ToString()), TraceEventType.Information);
        }

        /// <summary>
        /// Lays out the body as the opcode left-padded to four digits, rrByte and unknownByte as
        /// four hex digits each, the byte count as eight hex digits, then the data. A null Data
        /// becomes '00', one zero byte, while an empty string sends no data. Odd-length data is
        /// counted by integer division. Example: Build('0C2F', '0102') stores length 2 and body
        /// '0C2F'+'0000'+'0000'+'00000002'+'0102'. Always returns 0.
        /// </summary>
        public int Build(string StringOpcode, string Data)
        {
            if (Data == null)
            {
                Data = "00";
            }
            OpCode = StringOpcode;
            SendDataLength = (uint)(Data.Length / 2);
            BuildString = StringOpcode.PadLeft(4, '0') + rrByte.ToString("X4") + unknownByte.ToString("X4") + SendDataLength.ToString("X8") + Data;
            return 0;
        }
        /// <summary>
        /// Reuses the current OpCode with new data.
        /// </summary>
        public int Build(string Data)
        {
            return Build(OpCode, Data);
        }
        /// <summary>
        /// Builds a request with no data bytes, so the length field is eight zeros.
        /// </summary>
        public virtual int Build()
        {
            return Build(OpCode, string.Empty);
        }
        /// <summary>
        /// Passed to the transport as a callback. It returns -1 until 24 hex characters (the
        /// 12-byte header) have arrived, then the total reply size in bytes, header plus data. It
        /// reads only the last four hex digits of the eight-digit length field, header characters
        /// 20 to 23. Example: a header ending in '00000010' gives 0x0010 = 16 data bytes plus 24/2
        /// = 12, so 28 bytes.
        /// </summary>
        private int TotalDataToReceive(string partialReceiveData)
        {
            string receivedHeader = null;
            string receivedSendDataLength = null;
            string receivedHeaderPlusDataLength = null;
            int expectedTotalBytesToRead = -1;

            // we need at least 2+2+4+4+4+8 = 24 characters
            // if we have 24 or more characters then we have received at least the header
            if (string.IsNullOrEmpty(partialReceiveData) || partialReceiveData.Length < 24)
            {
                expectedTotalBytesToRead = -1;
            }
            else
            {
                // calculate the total number of characters required to be received based on this header
                receivedHeader = partialReceiveData.Substring(0, 24).ToUpper();
                string dataLengthInHex = receivedHeader.Substring(20, 2);
                receivedSendDataLength = receivedHeader.Substring(22, 2);
                receivedHeaderPlusDataLength = dataLengthInHex + receivedSendDataLength;
                expectedTotalBytesToRead = Convert.ToInt16(receivedHeaderPlusDataLength, 16) + (receivedHeader.Length / 2);
            }

            return expectedTotalBytesToRead;
        }

        /// <summary>
        /// Splits a string that holds several back-to-back replies. Each pass parses one frame,
        /// then skips its 24 header characters plus two per data byte. Example: 56 characters made
        /// of a frame declaring 4 data bytes (32 characters) followed by a bare 24-character header
        /// yield two responses. If the last frame declares more data than remains, it takes what is
        /// left and the loop ends.
        /// </summary>
        protected virtual void ParseResponse(string responseHexString, out List<ResponseP2K> responses)
        {
            ResponseP2K response = null;
            string partialresponseHexString = responseHexString;
            bool bNext = true;
            responses = new List<ResponseP2K>(50);
            while (bNext)
            {
                ParseResponse(partialresponseHexString, out response);
                responses.Add(response);

                int lengthForResult = 24 + (int)(response.DataLength * 2);

                if (partialresponseHexString.Length > lengthForResult)
                {
                    bNext = true;
                    partialresponseHexString = partialresponseHexString.Substring(lengthForResult);
                }
                else
                {
                    bNext = false;
                }
            }

        }
        /// <summary>
        /// Decodes one frame from its 24-character header: byte 0 holds flag bits, byte 1 the
        /// sequence tag, bytes 2-3 the opcode, byte 5 the response code and bytes 8-11 the data
        /// length. Input shorter than 24 characters returns a new ResponseP2K with nothing set and
        /// nothing logged.
        /// </summary>
        protected virtual void ParseResponse(string responseHexString, out ResponseP2K response)
        {
            response = new ResponseP2K();

            if (responseHexString.Length < 24)
            {
                // we need at least 2+2+4+4+4+8 = 24 characters
                return;
            }

            // First header byte. Its top bit marks request or reply, and its three low bits carry
            // the fail, data-follows and unsolicited flags.
            byte mixHeader1 = Convert.ToByte(responseHexString.Substring(0, 2), 16);

            // parse the bits
            // first bit
            if ((mixHeader1 & 0x80) == 0x80)
            {
                response.CommandRequestResponseIndicator = TestCommandRequestResponseIndicator.CommandResponse;
            }
            else
            {
                response.CommandRequestResponseIndicator = TestCommandRequestResponseIndicator.CommandRequest;
            }

            // second, third and fourth bit (MSB are first)
            ushort mixHeader1_16 = Convert.ToUInt16(responseHexString.Substring(0, 2), 16);
            response.FormatVersion = (byte)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue((ulong)mixHeader1_16, 3, 4);

            // fifth bit
            if ((mixHeader1 & 0x04) == 0x04)
            {
                response.TestCommandFailureBit = TestCommandResponseFailBit.Fail;
            }
            else
            {
                response.TestCommandFailureBit = TestCommandResponseFailBit.Pass;
            }

            // sixth bit
            if ((mixHeader1 & 0x02) == 0x02)
            {
                response.DataIndicator = TestCommandResponseDataIndicator.DataToFollow;
            }
            else
            {
                response.DataIndicator = TestCommandResponseDataIndicator.noDataToFollow;
            }

            // seventh bit (MSB are eigth)
            if ((mixHeader1 & 0x01) == 0x01)
            {
                response.Type = TestCommandResponseType.unsolicited;
            }
            else
            {
                response.Type = TestCommandResponseType.solicited;
            }

            response.SequenceTag = Convert.ToByte(responseHexString.Substring(2, 2), 16);

            response.OpCode = responseHexString.Substring(4, 4);

            // Only the low byte of the four-digit rr field (characters 10-11) is taken as the
            // response code.
            response.ResponseCode = (TestCommandResponseCode)Convert.ToByte(responseHexString.Substring(10, 2), 16);

            // Full 32-bit length, unlike TotalDataToReceive, which uses only its low 16 bits.
            response.DataLength = Convert.ToUInt32(responseHexString.Substring(16, 8), 16);

            response.Header = responseHexString.Substring(0, 24);

            // now parse the data bytes, if they exist
            if (response.DataIndicator == TestCommandResponseDataIndicator.DataToFollow)
            {
                // Data is taken only when the data-follows flag is set. A reply shorter than its
                // declared length yields whatever data characters arrived rather than throwing.
                if (responseHexString.Length >= (response.DataLength * 2 + 24))
                    response.Data = responseHexString.Substring(24, (int)(response.DataLength * 2));
                else
                    response.Data = responseHexString.Substring(24);
            }
            Log("ResponseHeader", response.ToString(), TraceEventType.Information);
        }

        /// <summary>
        /// Runs every check in order and keeps only the last failure, so the fail bit wins over an
        /// opcode mismatch, which wins over a tag mismatch, which wins over a short header. For
        /// example, a reply with both a wrong tag and a wrong opcode reports
        /// ResponseOpCodeMismatch. Execute relies on getting the exception back without a throw to
        /// decide whether a reply belongs to another command.
        /// </summary>
        protected TestCommandException ValidateResponse(ResponseP2K response, bool throwExceptionOnError)
        {
            TestCommandException testCommandException = null;
            // check the response header
            if (response.Header.Length < 24)
            {
                // we need at least 2+2+4+4+4+8 = 24 characters
                testCommandException = new TestCommandException((TestCommandResponseCode)ExceptionCode.ResponseHeaderLengthLessThan12Bytes, this,
                    "Response length is < 12 bytes.", TraceEventType.Error);
            }

            if (CurrentSequenceTag != response.SequenceTag)
            {
                testCommandException = new TestCommandException((TestCommandResponseCode)ExceptionCode.ResponseSequenceTagMismatch, this,
                    "Response sequence tag does not match the send sequence tag.", TraceEventType.Error);
            }

            if (OpCode != response.OpCode)
            {
                testCommandException = new TestCommandException((TestCommandResponseCode)ExceptionCode.ResponseOpCodeMismatch, this,
                    "Response op code does not match the send op code.", TraceEventType.Error);
            }

            // The device's own response code becomes the exception code here, replacing any
            // mismatch found above.
            if (response.TestCommandFailureBit != TestCommandResponseFailBit.Pass && ThrowExceptionOnFailBit)
            {
                if (response.DataIndicator == TestCommandResponseDataIndicator.DataToFollow)
                {
                    // Unsolicited replies to opcode 0C2F are decoded with the library's Unicode
                    // hex conversion in big-endian order; all others decode one byte per
                    // character.
                    if (OpCode == "0C2F" && response.Type == TestCommandResponseType.unsolicited)
                    {
                        // do the double ascii test to get a meaningful error message if the response fail bit is set
                        ResponseAsciiError = Pritatro.DraleBex.Conversions.Conversion.UnicodeHexStringToAsciiString(response.Data, ByteOrder.BigEndian);
                    }
                    else
                    {
                        // do the single ascii test to get a meaningful error message if the response fail bit is set
                        ResponseAsciiError = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(response.Data);
                    }

                }

                testCommandException = new TestCommandException(response.ResponseCode, this, "Response fail bit is set.", TraceEventType.Error);
            }

            // Returns null when every check passed.
            if (throwExceptionOnError && testCommandException != null)
            {
                throw testCommandException;
            }

            return testCommandException;
        }

        /// <summary>
        /// Hook for derived commands. Execute calls it only after a validated reply whose
        /// data-follows flag is set, passing the data hex characters.
        /// </summary>
        protected virtual void ParseResponseData(string responseData)
        {
        }

        #region Generic Test commnand members

        /// <summary>
        /// This property is used to set the path variable for P5Us test command
        /// </summary>
        [TestCommandOutput]
        [LogIgnore] // we don't want to see this in the log file
        public string TestCommandDataStringAscii
        {
            get
            {
                return GetTestCommandDataStringAscii();
            }
        }

        /// <summary>
        /// Decodes the reply data hex into text, one byte per character; returns null when there is
        /// no reply or no data.
        /// </summary>
        public string GetTestCommandDataStringAscii()
        {
            if ((Response != null) && (!string.IsNullOrEmpty(Response.Data)))
            {
                return Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(Response.Data);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The offset counts decoded characters, not hex digits: data '414243' decodes to 'ABC',
        /// and offset 1 returns 'BC'. An offset at or past the text length returns null.
        /// </summary>
        public string GetTestCommandDataStringAscii(int offset)
        {
            if ((Response != null) && (!string.IsNullOrEmpty(Response.Data)))
            {
                string ReceivedData = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(Response.Data);
                // we need to check data length only if offset is not 0
                if (ReceivedData.Length > offset)
                {
                    return ReceivedData.Substring(offset);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        [TestCommandOutput]
        public virtual string TestCommandDataStringHex
        {
            get
            {
                return GetTestCommandDataStringHex();
            }
        }

        /// <summary>
        /// Returns the raw data hex characters of the last reply, or null when there is no reply or
        /// its data is empty.
        /// </summary>
        public string GetTestCommandDataStringHex()
        {
            if ((Response != null) && (!string.IsNullOrEmpty(Response.Data)))
            {
                return Response.Data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The offset counts hex characters, so 2 skips one byte; returns null unless the data is
        /// longer than the offset.
        /// </summary>
        public string GetTestCommandDataStringHex(int offset)
        {
            if ((Response != null) && (!string.IsNullOrEmpty(Response.Data)) && Response.Data.Length > offset)
            {
                return Response.Data.Substring(offset);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Offset and length count hex characters; returns null unless offset + length fits in the
        /// data. For example, data '0A0B0C' with (2, 4) gives '0B0C'.
        /// </summary>
        public string GetTestCommandDataStringHex(int offset, int length)
        {
            if ((Response != null) && (!string.IsNullOrEmpty(Response.Data)) && Response.Data.Length >= (offset + length))
            {
                return Response.Data.Substring(offset, length);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// startingByte and byteLength count bytes, two hex characters each. The selected bytes are
        /// read as one hex number with the first byte most significant, and the library extracts
        /// bitLength bits starting at startingBit. Returns 0 when the data is missing or shorter
        /// than byteLength bytes.
        /// </summary>
        public ulong GetTestCommandDataBitRange(int startingByte, int byteLength, int startingBit, int bitLength)
        {
            ulong result = 0;
            if ((!string.IsNullOrEmpty(Response.Data)) && Response.Data.Length >= (byteLength * 2))
            {
                result = Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(Convert.ToInt64(Response.Data.Substring(startingByte * 2, byteLength * 2), 16), startingBit, bitLength);
            }
            return result;
        }

        /// <summary>
        /// Reads ByteLength bytes from byte index Byte as one hex number, e.g. data '00FF10' with
        /// (1, 2) gives 0xFF10 = 65296; returns -1 when there is no data.
        /// </summary>
        public int GetTestCommandDataByte(int Byte, int ByteLength)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(Response.Data))
            {
                return Convert.ToInt32(Response.Data.Substring(Byte * 2, ByteLength * 2), 16);
            }
            result = -1;
            return result;
        }

        /// <summary>
        /// Does the same read, then reinterprets the value as a signed two's complement of
        /// ByteLength bytes: range is 2^(8*ByteLength), and values at or above half of it wrap
        /// down. Example: 'FE' with length 1 gives 254, which is at least 128, so the result is 254
        /// - 256 = -2; '8000' with length 2 gives -32768.
        /// </summary>
        public int GetTestCommandDataByteTwosComplement(int Byte, int ByteLength)
        {
            int result = 0;
            long range = (long)Math.Pow(2, ByteLength * 8);
            if (!string.IsNullOrEmpty(Response.Data))
            {
                result = Convert.ToInt32(Response.Data.Substring(Byte * 2, ByteLength * 2), 16);
                if (result >= range / 2)
                {
                    return (int)(result - range);
                }
                return result;
            }
            result = -1;
            return result;
        }

        #endregion Generic test command members

        #region Data Read/Write

        /// <summary>
        /// Writes SendString as it stands while holding the port's lock. After the lock is
        /// released, CheckPnPError turns a non-zero transport code into a TestCommandException.
        /// </summary>
        protected virtual void SendData(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int timeout)
        {
            string pnpErrorMessage = string.Empty;
            int pnpErrorNumber = 0;
            Log("Send", String.Format("'{0}'", SendString), TraceEventType.Information);
            lock (GetPortSyncRoot(portNumber)) // We need to lock with a per port lock so multiple threads using different ports do not cause a lock of all ports while write/read is being performed.
            {
                MyManager.Write(portNumber, type, SendString, timeout, out pnpErrorMessage, out pnpErrorNumber);
            }
            CheckPnPError("SendData", pnpErrorNumber, pnpErrorMessage);
        }

        /// <summary>
        /// Converts dataToSend into the form the interface expects, then sends it. Serial and
        /// unknown interfaces take text: ASCII and ASCII_Hex pass through, and Hex is decoded into
        /// characters. Other interfaces take hex: ASCII is encoded to hex, ASCII_Hex is treated as
        /// Base64 and its bytes written as hex, and Hex passes through. Any other format leaves
        /// SendString as it was.
        /// </summary>
        protected virtual void SendData(DataFormatType dataFormat, string dataToSend, int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout)
        {
            if (interfaceType == PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL ||
                interfaceType == PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.UNKNOWN)
            {
                if (dataFormat == DataFormatType.ASCII)
                {
                    SendString = dataToSend;
                }
                else if (dataFormat == DataFormatType.ASCII_Hex)
                {
                    SendString = dataToSend;
                }
                else if (dataFormat == DataFormatType.Hex)
                {
                    SendString = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(dataToSend);
                }
            }
            else
            {
                if (dataFormat == DataFormatType.ASCII)
                {
                    SendString = Pritatro.DraleBex.Conversions.Conversion.AsciiStringToHexString(dataToSend);
                }
                else if (dataFormat == DataFormatType.ASCII_Hex)
                {
                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // Base64.
                    byte[] data = Convert.FromBase64String(dataToSend);
                    SendString = Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(data, data.Length);
                }
                else if (dataFormat == DataFormatType.Hex)
                {
                    SendString = dataToSend;
                }
            }

            // ready to send!
            SendData(portNumber, interfaceType, timeout);
        }

        /// <summary>
        /// Reads a framed reply into ReceiveString under the port's lock, letting
        /// TotalDataToReceive tell the transport when the whole frame has arrived. A transport
        /// error is thrown by CheckPnPError before the reply is logged.
        /// </summary>
        protected virtual void ReceiveData(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int timeout)
        {
            int pnpErrorCode = 0;
            string pnpErrorMessage = string.Empty;

            // No fixed read size (0): the transport reads in its own chunk size and stops at the
            // total that TotalDataToReceive works out from the reply header.
            int nBytesToRead = 0;
            PnPDeviceTransport.CalculateDataToExpect method = new PnPDeviceTransport.CalculateDataToExpect(TotalDataToReceive);
            ReceiveString = string.Empty;
            lock (GetPortSyncRoot(portNumber)) // We need to lock with a per port lock so multiple threads using different ports do not cause a lock of all ports while write/read is being performed.
            {
                MyManager.Read(portNumber, type, timeout, nBytesToRead, method, out ReceiveString, out pnpErrorMessage, out pnpErrorCode);
            }
            CheckPnPError("ReceiveData", pnpErrorCode, pnpErrorMessage);

            Log("Receive", String.Format("'{0}'", ReceiveString), TraceEventType.Information);
        }

        /// <summary>
        /// Reads raw bytes, ending at expectedTotalBytesToRead or stopByte as the transport applies
        /// them, and gets back a list of byte chunks; one chunk is turned into ReceiveString in the
        /// requested format.
        /// </summary>
        protected virtual void ReceiveData(DataFormatType dataFormat, int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout, int expectedTotalBytesToRead, byte stopByte)
        {
            int pnpErrorCode = 0;
            string pnpErrorMessage = string.Empty;

            List<List<byte>> RX_ResultSet = null;
            int usedIndex = 0;
            ReceiveString = string.Empty;

            lock (GetPortSyncRoot(portNumber)) // We need to lock with a per port lock so multiple threads using different ports do not cause a lock of all ports while write/read is being performed.
            {
                MyManager.Read(portNumber, interfaceType, timeout, expectedTotalBytesToRead, stopByte, out RX_ResultSet, out pnpErrorMessage, out pnpErrorCode);
            }
            CheckPnPError("ReceiveData", pnpErrorCode, pnpErrorMessage);
            // With a line-feed stop byte, a first chunk of exactly CR LF followed by more chunks
            // is skipped, and chunk 1 is used instead; in every other case chunk 0 is used.
            if (stopByte == 0x0A && RX_ResultSet.Count > 1 && RX_ResultSet[0].Count == 2 && RX_ResultSet[0][0] == 0x0D && RX_ResultSet[0][1] == 0x0A)
            {
                // 0x0D 0x0A is the generic response so it should be only in the 0th list
                usedIndex = 1;
            }
            // ASCII decodes the bytes as text, Hex writes them as hex digits, and ASCII_Hex
            // returns them as Base64, matching the Base64 input of SendData; any other format
            // leaves ReceiveString empty.
            if (dataFormat == DataFormatType.ASCII)
            {
                ReceiveString = System.Text.Encoding.ASCII.GetString(RX_ResultSet[usedIndex].ToArray());
            }
            else if (dataFormat == DataFormatType.Hex)
            {
                ReceiveString = Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(RX_ResultSet[usedIndex], RX_ResultSet[usedIndex].Count);
            }
            else if (dataFormat == DataFormatType.ASCII_Hex)
            {
                ReceiveString = Convert.ToBase64String(RX_ResultSet[usedIndex].ToArray());
            }
            Log("Receive", String.Format("'{0}'", ReceiveString), TraceEventType.Information);
        }
        #endregion Data Read/Write

        #region Execute

        /// <summary>
        /// The virtual Execute() method is the main entry point to encapsulate all the operations that need to be done for the derived test command like
        /// AddHeader, ParseResponse, ValidateResponse, CheckPnPError, LogExceptionErrorMessage, etc.
        /// The abstract methods are the derived class specific implementations
        /// </summary>
        public virtual int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // Runs one request/reply round trip: header, send, then a reply that is either taken
            // from the port's cache or read and validated. Failures are logged, property values
            // and timing are logged, and the exception is rethrown at the end. Sending and reading
            // use the static portNumber unless IgnoreStaticPortNumber lets portNumber1 through.
            int portNumber = testcommandclass.portNumber;
            if (IgnoreStaticPortNumber)
            {
                portNumber = portNumber1;
            }
            int returnValue = 0;
            Exception exceptionThrown = null;
            // The stopwatch spans both send and receive, so time already spent sending counts
            // against receiveTimeout when the read loop decides whether to retry.
            if (Timer == null)
            {
                Timer = new Stopwatch();
            }
            Timer.Reset();
            Timer.Start();

            Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            Log("Info", "Port #" + portNumber + " | Send timeout = " + sendTimeout.ToString() + "msec | Receive timeout = " + receiveTimeout.ToString() + "msec", TraceEventType.Information);

            // Fixes CurrentSequenceTag before sending; the reply is matched against it.
            AddHeader();

            try
            {
                SendData(portNumber, type, sendTimeout);

                // The cache lookup and read loop run under the static port's lock. ReceiveData
                // takes a port lock inside it, and because C# locks are re-entrant for the owning
                // thread, taking the same object again does not deadlock.
                if (!SkipRead)
                {
                    // PnPDeviceManagement.PnPDeviceManager is not thread safe; therefore we need to lock.
                    lock (GetPortSyncRoot(testcommandclass.portNumber))
                    {
                        ReceiveString = null;
                        int cacheIndex = -1;
                        List<string> cachedResponsesForPort;
                        // Looks first for a reply already read on this port by another command,
                        // matching on sequence tag only. Each candidate is parsed into Response,
                        // so a failed search leaves Response holding the last cached entry until
                        // the read below replaces it.
                        if (CachedResponses.TryGetValue(testcommandclass.portNumber, out cachedResponsesForPort))
                        {
                            int index = 0;
                            foreach (string cachedResponseString in cachedResponsesForPort)
                            {
                                Log("ReceiveCache", String.Format("Cached response is available; checking if this cached response '{0}' is the response for this command based on this command's sequence tag of '{1}' and opcode of '{2}'.", cachedResponseString, CurrentSequenceTag, OpCode), TraceEventType.Information);
                                ParseResponse(cachedResponseString, out Response);
                                if (CurrentSequenceTag == Response.SequenceTag)
                                {
                                    // this cached response is the response for this command; set ReceiveString to use this cached response as the result for this command and remove this cached response from the cached list
                                    cacheIndex = index;
                                    ReceiveString = cachedResponseString;
                                    break;
                                }
                                index++;
                            }
                        }

                        // No cached match: keep reading until a reply that belongs to this command
                        // arrives or the stopwatch passes receiveTimeout.
                        if (cacheIndex < 0)
                        {
                            TestCommandResponseCode responseCode = TestCommandResponseCode.NoError;
                            TestCommandException validateResponseException = null;
                            // cacheResponse is true when the reply is kept for this command, which
                            // ends the loop, and false when the reply was parked in the cache for
                            // another command and another read follows.
                            bool cacheResponse = true;
                            do
                            {
                                responseCode = TestCommandResponseCode.NoError;
                                // read the response data
                                ReceiveData(portNumber, type, receiveTimeout);
                                ParseResponse(ReceiveString, out Response);
                                // validate the response independent of throwing the exception; we do this since we don't want to lose the response if we need to cache it
                                validateResponseException = ValidateResponse(Response, false);
                                if (validateResponseException != null)
                                {
                                    responseCode = validateResponseException.ResponseCode;
                                }

                                // Only tag or opcode mismatches count as another command's reply.
                                // Because ValidateResponse lets the fail bit win, a reply with a
                                // set fail bit is never parked while ThrowExceptionOnFailBit is
                                // true, even if its tag differs.
                                if (responseCode == TestCommandResponseCode.ResponseSequenceTagMismatch)
                                {
                                    cacheResponse = false;
                                    Log("ReceiveCache", String.Format("Caching read response since this response does not belong to this command since the response sequence tag '{0}' does not match this command's send sequence tag of '{1}'.", Response.SequenceTag, CurrentSequenceTag), TraceEventType.Information);
                                }
                                else if (responseCode == TestCommandResponseCode.ResponseOpCodeMismatch)
                                {
                                    cacheResponse = false;
                                    Log("ReceiveCache", String.Format("Caching read response since this response does not belong to this command since the response op code '{0}' does not match this command's send op code of '{1}'.", Response.OpCode, OpCode), TraceEventType.Information);
                                }
                                else
                                {
                                    cacheResponse = true;
                                }

                                if (!cacheResponse)
                                {
                                    Log("ReceiveCache", String.Format("Cached response: '{0}'", ReceiveString), TraceEventType.Information);
                                    // The cache list for the static port is created the first time
                                    // a reply for another command has to be stored.
                                    if (cachedResponsesForPort == null)
                                    {
                                        cachedResponsesForPort = new List<string>();
                                        CachedResponses.Add(testcommandclass.portNumber, cachedResponsesForPort);
                                    }
                                    cachedResponsesForPort.Add(ReceiveString);
                                }
                            }
                            while (!cacheResponse && Timer.ElapsedMilliseconds < receiveTimeout); // continue reading if a response needs to be cached as long as the command execution timeout is not passed

                            // If the loop ended by timeout on another command's reply, the
                            // mismatch exception is thrown here. A kept reply with a short header
                            // or a set fail bit is also thrown here, after being stored in
                            // Response.
                            if (validateResponseException != null)
                            {
                                throw validateResponseException;
                            }
                        }
                        else
                        {
                            Log("ReceiveCache", String.Format("Response for this command was cached from a previous port read possibly from a different thread."), TraceEventType.Information);
                            Log("ReceiveCache", String.Format("Cached response for this command: '{0}'", ReceiveString), TraceEventType.Information);
                            // Removing the used entry keeps a cached reply from being matched
                            // twice.
                            cachedResponsesForPort.RemoveAt(cacheIndex);
                            // A cached reply is validated with throwing on, so a fail bit or
                            // opcode mismatch in it fails this command directly.
                            ValidateResponse(Response, true);
                        }
                    } // lock

                    // if parsed response has their own set of custom data to parse, do it now
                    if (Response.DataIndicator == TestCommandResponseDataIndicator.DataToFollow)
                    {
                        // Runs outside the lock and only after validation passed, so a derived
                        // parser never sees a rejected reply.
                        ParseResponseData(Response.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including validation, is logged and held so that property logging
                // and timing still happen before it is rethrown.
                LogExceptionErrorMessage(ex);
                exceptionThrown = ex;
            }

            LogPropertyValues();

            Log("Timer", String.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
            Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

            // Rethrows the held exception; on success the method always returns 0.
            if (exceptionThrown != null)
                throw exceptionThrown;

            return returnValue;
        }

        public virtual int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type1)
        {
            // Uses the static default send and receive timeouts.
            return Execute(portNumber1, type1, SendTimeOut, ReceiveTimeOut);
        }
        public virtual int Execute()
        {
            // Uses the static port, this instance's cq interface and the default timeouts.
            return Execute(testcommandclass.portNumber, this.cq, SendTimeOut, ReceiveTimeOut);
        }

        public virtual int Execute(int receivetimeout)
        {
           // Applies a custom receive timeout with the static port, cq and the default send
           // timeout.
           return Execute(testcommandclass.portNumber, this.cq, SendTimeOut, receivetimeout);
        }

        /// <summary>
        /// Overload of Execute to allow for setting the ReceiveTimeout for individual test commands.  
        /// </summary>
        virtual public int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int receiveTimeout)
        {
            // portNumber1 takes effect only when IgnoreStaticPortNumber is true.
            return Execute(portNumber1, type, SendTimeOut, receiveTimeout);
        }

        /// <summary>
        /// Sends caller-supplied text as it stands, with no header, sequence tag, validation or
        /// reply cache, always on the static port and the cq interface. The reply is read with the
        /// framed ReceiveData and parsed into Response but never checked. responseData gets the raw
        /// reply text, or with SkipRead whatever ReceiveString held before. Errors are logged and
        /// rethrown as in the main Execute.
        /// </summary>
        public int Execute(string sendData, int sendTimeout, int receiveTimeout, out string responseData) {
            int portNumber = testcommandclass.portNumber;
            int returnValue = 0;
            Exception exceptionThrown = null;
            responseData = null;

            if (Timer == null) {
                Timer = new Stopwatch();
            }
            Timer.Reset();
            Timer.Start();

            Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            Log("Info", "Port #" + portNumber + " | Send timeout = " + sendTimeout.ToString() + "msec | Receive timeout = " + receiveTimeout.ToString() + "msec", TraceEventType.Information);

            try {
                SendString = sendData;
                SendData(portNumber, this.cq, sendTimeout);

                if (!SkipRead) {
                    ReceiveData(portNumber, this.cq, receiveTimeout);
                    ParseResponse(ReceiveString, out Response);
                }
                
                responseData = ReceiveString;
            } catch (Exception ex) {
                LogExceptionErrorMessage(ex);
                exceptionThrown = ex;
            }

            LogPropertyValues();

            Log("Timer", String.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
            Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

            if (exceptionThrown != null)
                throw exceptionThrown;

            return returnValue;
        }

        public int convertSignMagintudeHexToDecimal(string SMHex)
        {
            //The most significant bit represents the sign: bit=0 means positive sign; bit=1 means negative sign.
            //The remaining 31 bits represent the absolute value.

            uint signMagnitude;
            // More than eight hex digits overflow the 32-bit parse and throw OverflowException.
            signMagnitude = Convert.ToUInt32(SMHex, 16);
            // Example: '80000005' has the top bit set, so the low 31 bits give 5 and the result is
            // -5; '00000005' returns 5, and '80000000' returns 0.
            if ((signMagnitude >> 31) == 1)
            {
                signMagnitude &= 0x7FFFFFFF;
                return (int)signMagnitude * -1;
            }
            else
            {
                return (int)signMagnitude;
            }

        }

        /// <summary>
        /// Use reflection to get the property values of the derived test command instance object
        /// This method is used for logging purposes only
        /// </summary>
        protected string LogPropertyValues()
        {
            // Returns null without logging unless the static LogCommandPropertyValues switch is
            // on.
            if (!LogCommandPropertyValues)
            {
                return null;
            }

            string logString = string.Empty;
            PropertyInfo[] derivedCommandPropertyInfos = null;
            List<PropertyInfo> loggedPropertyInfos = null;
            Type commandType = GetType();
            bool propertiesCached = false;
            bool ignoreProperty = false;

            // The filtered property list is cached per type name. The lock guards only the
            // dictionary; reflection and value reads happen outside it.
            lock (CommandPropertiesDictonary)
            {
                if (CommandPropertiesDictonary.TryGetValue(commandType.Name, out derivedCommandPropertyInfos))
                {
                    propertiesCached = true;
                }
            }
            // First time for this type: read every public property, and log and collect those
            // without LogIgnore.
            if (!propertiesCached)
            {
                derivedCommandPropertyInfos = commandType.GetProperties();
                loggedPropertyInfos = new List<PropertyInfo>();
            }

            try
            {
                foreach (PropertyInfo propertyInfo in derivedCommandPropertyInfos)
                {
                    if (!propertiesCached)
                    {
                        if (propertyInfo.GetCustomAttributes(typeof(LogIgnoreAttribute), true).Length == 0)
                        {
                            ignoreProperty = false;
                            loggedPropertyInfos.Add(propertyInfo);
                        }
                        else
                        {
                            ignoreProperty = true;
                        }
                    }
                    // Cached lists already exclude LogIgnore properties, so every cached entry is
                    // logged.
                    if (propertiesCached || !ignoreProperty)
                    {
                        object value = propertyInfo.GetValue(this, null);
                        // check if this is an array
                        if (value is Array)
                        {
                            // Arrays are logged one element per entry with a two-digit index, e.g.
                            // Values_00=1 | Values_01=2.
                            Array array = value as Array;
                            int index = 0;
                            foreach (object element in array)
                            {
                                if (string.IsNullOrEmpty(logString))
                                {
                                    logString = string.Format("{0}_{1:D2}={2}", propertyInfo.Name, index, element);
                                }
                                else
                                {
                                    logString = string.Format("{0} | {1}_{2:D2}={3}", logString, propertyInfo.Name, index, element);
                                }
                                index++;
                            }
                        }
                        else
                        {
                            // Other values log as Name=value. Entries are joined with ' | ', and
                            // null values print as empty.
                            if (string.IsNullOrEmpty(logString))
                            {
                                logString = string.Format("{0}={1}", propertyInfo.Name, value);
                            }
                            else
                            {
                                logString = string.Format("{0} | {1}={2}", logString, propertyInfo.Name, value);
                            }
                        }
                    }
                }

                // The list is stored only after the loop finishes, so a getter that throws on the
                // first pass leaves the type uncached and the filtering runs again next time.
                // ContainsKey avoids a duplicate Add when two threads computed the list at once.
                if (!propertiesCached)
                {
                    lock (CommandPropertiesDictonary)
                    {
                        if (!CommandPropertiesDictonary.ContainsKey(commandType.Name))
                        {
                            CommandPropertiesDictonary.Add(commandType.Name, loggedPropertyInfos.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A getter failure stops the dump; the part built so far is still logged and
                // returned.
                Log("PropertyValues", string.Format("Error logging property values for command '{0}': {1}", commandType.Name, ex.Message), TraceEventType.Error);
            }
            Log("PropertyValues", logString, TraceEventType.Information);
            return logString;
        }
        #endregion

        #region NexTestEquipmentProxy.INexTestEquipmentProxy Members

        /// <summary>
        /// Create the instance of the correct testcommand
        /// </summary>
        /// <param name="testCommandClassName"></param>
        public static testcommandclass CreateTestCommand(string testCommandClassName)
        {
            testcommandclass tc = null;
            // Tries the class name in this class's namespace first, then in the namespace of
            // QualcommCommands.QualcommCommand; returns null if neither yields an instance.
            tc = CreateTestCommand(typeof(testcommandclass).Namespace, testCommandClassName);
            if (tc == null)
            {
                tc = CreateTestCommand(typeof(QualcommCommands.QualcommCommand).Namespace, testCommandClassName);
            }
            return tc;
        }

        private static testcommandclass CreateTestCommand(string testCommandNamespace, string testCommandClassName)
        {
            testcommandclass tc = null;
            if (!string.IsNullOrEmpty(testCommandClassName))
            {
                string derivedTestCommandName = testCommandClassName;
                // A name that already starts with the namespace is used as given; otherwise the
                // namespace is prefixed, e.g. 'MyCommand' becomes 'testcommandsharp.MyCommand'.
                if (!derivedTestCommandName.StartsWith(testCommandNamespace + "."))
                {
                    derivedTestCommandName = testCommandNamespace + "." + testCommandClassName;
                }
                // Type.GetType with a name that has no assembly qualifier searches only the
                // calling assembly and mscorlib, and returns null when the type is not found.
                Type tcType = Type.GetType(derivedTestCommandName);
                if (tcType != null)
                {
                    try
                    {
                        // Needs a public parameterless constructor. A type without one yields null
                        // through the MissingMethodException handler, while other failures, such
                        // as a type that is not a testcommandclass, propagate.
                        tc = (testcommandclass)Activator.CreateInstance(tcType);
                    }
                    catch (MissingMethodException)
                    {
                    }
                }
            }
            return tc;
        }

        public static void InitializePNPManager(int PortNumber, PnPDeviceManager.PublishPnPEvent evt)
        {
            // Creates the shared manager on the first call only, then points it and the static
            // portNumber at PortNumber; evt, when given, is registered with the manager on each
            // call.
            if (MyManager == null)
            {
                MyManager = new PnPDeviceManager();
            }

            MyManager.PortNumberToMonitor = PortNumber;
            portNumber = PortNumber;

            if (evt != null)
            {
                MyManager.AddPublishEventHandler(evt);
            }
        }

        [DllImport("cadvancedphasingcalculatorim.dll", EntryPoint = "RetrievingHexNumberFromSevenToEight")]
        public static extern double RetrievingHexNumberFromSevenToEight(IntPtr pCDM, string szEquipmentName, string Dec_in);

        public Status PreActivationInit(GENDEVPROXY proxy, IntPtr pDisplay)
        {
            // Stores the proxy and display handle in static fields and reads optional settings
            // from the parameter list. GLOBAL_TIMEOUT is in seconds, e.g. '30' sets ReceiveTimeOut
            // to 30000 ms. int.Parse throws on non-numeric values. Always reports OnLine.
            myGenDevProxy = proxy;
            pNexTestDisplay = pDisplay;
            ActiveInterface = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.UNKNOWN;

            if ((proxy.list != null) && (proxy.list.Count > 0))
            {
                PARAMETERSPROXY pNexTestParameterProxy = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("GLOBAL_TIMEOUT"));
                if (!string.IsNullOrEmpty(pNexTestParameterProxy.value))
                {
                    ReceiveTimeOut = int.Parse(pNexTestParameterProxy.value) * 1000;
                }
                pNexTestParameterProxy = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("IGNORE_RESP_PASS_FAIL_BIT"));
                if (!string.IsNullOrEmpty(pNexTestParameterProxy.value))
                {
                    IgnoreResponsePassFailBit = int.Parse(pNexTestParameterProxy.value);
                }
                // Unlike the two lookups above, First throws InvalidOperationException if no entry
                // carries the USB_PORT_NUMBER token.
                pNexTestParameterProxy = proxy.list.First(paramproxy => paramproxy.token.Equals("USB_PORT_NUMBER"));
                if (!string.IsNullOrEmpty(pNexTestParameterProxy.value))
                {
                    portNumber = int.Parse(pNexTestParameterProxy.value);
                }
            }
            return NexTestEquipmentProxy.Status.OnLine;
        }

        public Status PostActivationInit()
        {
            // Must follow PreActivationInit, which stores the proxy read here.
            // RADIO_SEQUENCER_NAME, looked up with First so it must be present, names equipment in
            // NexTestEquipmentBank that replaces MyManager and is given the static port; without a
            // value the existing manager stays. Reports OffLine only when no manager exists.
            if ((myGenDevProxy.list != null) && (myGenDevProxy.list.Count > 0))
            {
                PARAMETERSPROXY pNexTestParameterProxy = myGenDevProxy.list.First(paramproxy => paramproxy.token.Equals("RADIO_SEQUENCER_NAME"));
                if (!string.IsNullOrEmpty(pNexTestParameterProxy.value))
                {
                    MyManager = (PnPDeviceManager)NexTestEquipmentBank.GetEquipment(pNexTestParameterProxy.value);
                    MyManager.PortNumberToMonitor = portNumber;
                }
            }

            if (MyManager == null)
                return Status.OffLine;
            else
                return Status.OnLine;
        }

        public static string GetIPAddress()
        {
            // Looks up the network interface of the device on the static port and returns its
            // configured IP address.
            PnPDeviceInterface iEvent = null;
            iEvent = MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
            return iEvent.NetworkConfiguration.IPAddress;
        }

        public static int UsbPortNumber
        {
            get
            {
                // Exposes the static portNumber that Execute uses by default.
                return portNumber;
            }
        }

        public static PnPDeviceInterface GetDeviceInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType)
        {
            // Finds the interface of the given type on the static port.
            return MyManager.FindInterfaceForDevice(portNumber, interfaceType);
        }

        public static PnPDeviceInterface GetDeviceInterface(int devicePortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType)
        {
            // Does the same lookup on an explicit port.
            return MyManager.FindInterfaceForDevice(devicePortNumber, interfaceType);
        }

        /// <summary>
        /// Utility function to log and throw a test command exception when we get a PoP error upon calling the PorPDeviceManagement library
        /// </summary>
        /// <param name="pnpTask"></param>
        /// <param name="pnpErrorMessage"></param>
        /// <param name="pnpErrorCode"></param>
        public void CheckPnPError(string pnpTask, int pnpErrorCode, string pnpErrorMessage)
        {
            // Does nothing for code 0; any other code is logged and thrown as a
            // TestCommandException. The code starts as SendDataFailed or ReceiveDataFailed when
            // pnpTask contains 'Send' or 'Receive', otherwise GenericFailure with an empty log
            // group. A same-named TestCommandResponseCode overrides it when the number is a
            // defined PnPErrorCode. For example, SendData passes 'SendData', giving log group
            // 'Send'.
            string logMessage = string.Empty;
            string logGroup = string.Empty;

            // standard PnPDeviceManagement return codes: 0 for success and negative for any errors
            if (pnpErrorCode != 0)
            {
                TestCommandResponseCode testCommandExceptionErrorCode = TestCommandResponseCode.GenericFailure;
                // general
                if (pnpTask.Contains("Send"))
                {
                    logGroup = "Send";
                    testCommandExceptionErrorCode = TestCommandResponseCode.SendDataFailed;
                }
                else if (pnpTask.Contains("Receive"))
                {
                    logGroup = "Receive";
                    testCommandExceptionErrorCode = TestCommandResponseCode.ReceiveDataFailed;
                }

                if (Enum.IsDefined(typeof(PnPErrorCode), pnpErrorCode))
                {
                    PnPErrorCode pnpError = (PnPErrorCode)pnpErrorCode;
                    try
                    {
                    // The PnP error is mapped by matching enum member names ("ADB_" stands as "ADB" in
                    // TestCommandResponseCode). With no same-named TestCommandResponseCode, the
                    // Send/Receive/Generic code chosen above is kept.
                    testCommandExceptionErrorCode = (TestCommandResponseCode)Enum.Parse(typeof(TestCommandResponseCode), pnpError.ToString().Replace("ADB_", "ADB")); // mapped TestCommandResponseCode codes must correspond
                    }
                    catch (ArgumentException)
                    {
                     // ignore
                    }
                    // Defined codes log both the enum name and the number; undefined ones log only
                    // the number.
                    logMessage = String.Format("{0} error = {1}  |  PNP error name = {2}; PNP error code = {3}",
                        pnpTask, pnpErrorMessage, pnpError, pnpErrorCode);
                }
                else
                {
                    logMessage = String.Format("{0} error = {1}  |  PNP error code = {2}",
                        pnpTask, pnpErrorMessage, pnpErrorCode);

                }
                Log(logGroup, logMessage, TraceEventType.Error);
                throw new TestCommandException(testCommandExceptionErrorCode, this, logMessage, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Log any exception errors
        /// </summary>
        protected void LogExceptionErrorMessage(Exception ex)
        {
            string exceptionMessage = ex.Message;
            // Replacing CR LF with '::' keeps a multi-line exception message on one log line.
            exceptionMessage = exceptionMessage.Replace("\r\n", "::");
            Log("Error", String.Format("Command error: {0}", exceptionMessage), TraceEventType.Error);
        }

        /// <summary>
        /// returns the error messages stored in testcommand error messages..
        /// </summary>
        public string GetErrorMessage()
        {
            return ErrorMessage;
        }

        #endregion

        /// <summary>
        /// Utility function to retrieve the port specific lock object to use in locking a port for operations.
        /// </summary>
        /// <param name="port">the port number</param>
        /// <returns>the port specific lock object to use in locking a port for operations.</returns>
        protected object GetPortSyncRoot(int port)
        {
            // Returns the lock object stored for this port's decimal string, creating and storing
            // one on first use, so every later call for the same port yields the same object.
            object returnValue = null;
            if (!PortSyncRoots.TryGetValue(port.ToString(), out returnValue))
            {
                returnValue = new Object();
                PortSyncRoots.Add(port.ToString(), returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Filtered property lists for LogPropertyValues, keyed by the command type's simple name;
        /// the dictionary also serves as its own lock object.
        /// </summary>
        private static Dictionary<string, PropertyInfo[]> CommandPropertiesDictonary = new Dictionary<string, PropertyInfo[]>();

        /// <summary>
        /// Off by default; while false, LogPropertyValues returns null and logs nothing.
        /// </summary>
        public static bool LogCommandPropertyValues = false;
    }
}
