/*
 * Defines test commands run against a device on a numbered port. One group is port-level: waiting
 * for a device to arrive or be removed, connecting, disconnecting and moving raw data, through
 * MyManager or the base send and receive overloads. The other group is P2K opcode commands: each
 * sets OpCodeGroup and OpCode, turns its input properties into a zero-padded upper-case hex
 * payload in Build, and reads results from Response. The arrival, connect and disconnect commands
 * pick the port the same way, and connect and disconnect hold the per-port lock from
 * GetPortSyncRoot while they empty that port's CachedResponses list. GetInterfaceHandle chains
 * WaitForDeviceArrival and ConnectToDevice, and DataTransport's ADB path needs SendData before
 * ReceiveData because the response is read from the ADB object that SendData creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PnPDeviceManagement;

namespace testcommandsharp
{
    /// <summary>
    /// Blocks until MyManager reports a device on the resolved port or the timeout runs out, and
    /// turns the result into a status code.
    /// </summary>
    public class WaitForDeviceArrival : testcommandclass
    {
        /// <summary>
        /// Returns 0 when the device arrives; otherwise returns DeviceNotFound as an int and logs
        /// an error naming the interface and port.
        /// </summary>
        public override int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout)
        {

            int status = 0;
            // Port resolution: the class-wide portNumber is used unless IgnoreStaticPortNumber is
            // set or the caller passes a positive port. With portNumber 3, passing 0 waits on port
            // 3 and passing 5 waits on port 5.
            int lPort = portNumber;
            if (IgnoreStaticPortNumber || inPortNumber > 0)
                lPort = inPortNumber;
            // A positive sendTimeout replaces the default WaitForArrivalTimeout; zero or a
            // negative value keeps the default.
            int timeout = WaitForArrivalTimeout;
            if (sendTimeout > 0)
                timeout = sendTimeout;

            if (false == MyManager.WaitForArrival(lPort, interfaceType, timeout))
            {
                status = (int)TestCommandErrorCode.DeviceNotFound;
                Log("Connect", string.Format("Wait for device '{0}' arrival on port {1} failed.  No device found", interfaceType.ToString(), lPort), TraceEventType.Error);
            }
            return (status);
        }
        /// <summary>
        /// Variant without an interface type: it uses the same port and timeout rules, calls the
        /// two-argument WaitForArrival, and does not log on failure.
        /// </summary>
        public int Execute(int inPortNumber, int waitTimeout)
        {
            int status = 0;
            int lPort = portNumber;
            if (IgnoreStaticPortNumber || inPortNumber > 0)
                lPort = inPortNumber;
            int timeout = WaitForArrivalTimeout;
            if (waitTimeout > 0)
                timeout = waitTimeout;

            if (false == MyManager.WaitForArrival(lPort, timeout))
            {
                status = (int)TestCommandErrorCode.DeviceNotFound;
            }
            return (status);
        }
    }
    /// <summary>
    /// Sends and receives raw data on PhysicalPort in the chosen DataFormat, with an optional stop
    /// byte on each side; ADB traffic goes through an ADB command object instead of the base send
    /// and receive overloads.
    /// </summary>
    public class DataTransport : testcommandclass
    {
        public InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; }
        public int PhysicalPort { get; set; }
        public DataFormatType DataFormat { get; set; }
        public byte SendStopByte { get; set; }
        public byte ReceiveStopByte { get; set; }
        /// <summary>
        /// Created by each ADB SendData call and read by the next ADB ReceiveData, so for ADB a
        /// SendData must come first.
        /// </summary>
        private ADB adbTransport;
        public DataTransport()
        {
            // PhysicalPort starts as UsbPortNumber and can be reassigned before sending.
            PhysicalPort = UsbPortNumber;
        }
        /// <summary>
        /// Logs the port and timeout, then either runs the text as an ADB command or hands it to
        /// the base SendData overload, with the stop byte appended when one is set.
        /// </summary>
        public void SendData(string dataToSend, int timeout)
        {
            string dataToSendCustom = String.Empty;

            Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            Log("Info", "Port #" + PhysicalPort + " | Send timeout = " + timeout.ToString() + "msec", TraceEventType.Information);

            if (InterfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
            {
                // A fresh ADB object replaces any earlier one, so ReceiveData only ever sees the
                // response to the latest ADB command.
                adbTransport = new ADB();
                adbTransport.Command = dataToSend;
                adbTransport.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB, timeout, timeout);
            }
            else
            {
                // A SendStopByte of 0 means no stop byte. Otherwise it is rendered in the same
                // encoding as the data and appended: 0x0D becomes "0D" for Hex and "DQ==" for
                // Base64, and for ASCII the hex string "0D" goes through HexStringToAsciiString.
                // For any other DataFormat the suffix stays empty and the text is sent unchanged.
                if (SendStopByte > 0)
                {
                    if (DataFormat == DataFormatType.ASCII)
                        dataToSendCustom = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(SendStopByte.ToString("X2"));
                    else if (DataFormat == DataFormatType.Hex)
                        dataToSendCustom = SendStopByte.ToString("X2");
                    else if (DataFormat == DataFormatType.Base64)
                        dataToSendCustom = Convert.ToBase64String(new byte[] { SendStopByte });

                    SendData(DataFormat, dataToSend + dataToSendCustom, PhysicalPort, InterfaceType, timeout);
                }
                else
                {
                    SendData(DataFormat, dataToSend, PhysicalPort, InterfaceType, timeout);
                }
            }
        }
        /// <summary>
        /// For ADB this returns the CommandResponse saved by the preceding SendData. For other
        /// interfaces it calls the base ReceiveData overload with the expected byte count and
        /// ReceiveStopByte, then returns ReceiveString as that call left it.
        /// </summary>
        public string ReceiveData(int expectedTotalBytesToRead, int timeout)
        {
            if (InterfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
                ReceiveString = adbTransport.CommandResponse;
            else
                ReceiveData(DataFormat, PhysicalPort, InterfaceType, timeout, expectedTotalBytesToRead, ReceiveStopByte);

            return ReceiveString;
        }
    }
    /// <summary>
    /// Opens a connection on the resolved port and, on success, records the interface type as
    /// ActiveInterface.
    /// </summary>
    public class ConnectToDevice : testcommandclass
    {
        /// <summary>
        /// The generic entry point ignores both timeouts and connects with no connection
        /// properties.
        /// </summary>
        public override int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout)
        {
            return Execute(inPortNumber, interfaceType, null);
        }

        /// <summary>
        /// Returns NoError on success or ConnectionToDeviceFailed on failure. ActiveInterface is
        /// set only after a successful connect and outside the port lock; a failed connect leaves
        /// it unchanged.
        /// </summary>
        public int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, Dictionary<string, string> connectionProperties)
        {
            bool commandStatus = false;
            int status = (int)TestCommandErrorCode.NoError;
            int lPort = portNumber;

            // Same rule as WaitForDeviceArrival: the caller's port wins when
            // IgnoreStaticPortNumber is set or it is positive.
            if (IgnoreStaticPortNumber || inPortNumber > 0)
                lPort = inPortNumber;

            // The lock is taken on the resolved lPort. Cached responses
            // for that port are cleared before connecting, so replies from an earlier session are
            // not read as replies to this one.
            lock (GetPortSyncRoot(lPort))
            {
                // If the port has no cache entry yet, nothing is cleared and the connect goes
                // ahead.
                List<String> cachedStringResponses = null;
                if (CachedResponses.TryGetValue(lPort, out cachedStringResponses))
                    cachedStringResponses.Clear();

                commandStatus = MyManager.Connect(lPort, interfaceType, connectionProperties);
            }

            if (commandStatus)
                ActiveInterface = interfaceType;
            else
            {
                status = (int)TestCommandErrorCode.ConnectionToDeviceFailed;
                Log("Connect", string.Format("Connect to device '{0}' on port {1} failed.", interfaceType.ToString(), lPort), TraceEventType.Error);
            }

            return (status);
        }

        
    }
    /// <summary>
    /// Closes the connection on the resolved port, clearing that port's cached responses under the
    /// port lock first.
    /// </summary>
    public class DisconnectFromDevice : testcommandclass
    {
        public override int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout)
        {
            // The timeouts are not passed on; disconnecting takes only the port and interface
            // type.
            return Execute(inPortNumber, interfaceType);
        }
        /// <summary>
        /// Returns NoError or DisconnectionFromDeviceFailed. Unlike ConnectToDevice, it does not
        /// change ActiveInterface in either case.
        /// </summary>
        public int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType)
        {
            bool commandStatus = false;
            int status = (int)TestCommandErrorCode.NoError;
            int lPort = portNumber;

            if (IgnoreStaticPortNumber || inPortNumber > 0)
                lPort = inPortNumber;
            // The attempt is logged before the lock is taken, so the log shows the try even if the
            // lock wait is long.
            Log("Disconnect", string.Format("Try to Disconnect from device '{0}' on port {1}.", interfaceType.ToString(), lPort), TraceEventType.Information);
            lock (GetPortSyncRoot(lPort))
            {
                List<String> cachedStringResponses = null;
                if (CachedResponses.TryGetValue(lPort, out cachedStringResponses))
                    cachedStringResponses.Clear();

                commandStatus = MyManager.Disconnect(lPort, interfaceType);
            }

            if (false == commandStatus)
            {
                status = (int)TestCommandErrorCode.DisconnectionFromDeviceFailed;
                Log("Disconnect", string.Format("Disconnect from device '{0}' on port {1} failed.", interfaceType.ToString(), lPort), TraceEventType.Error);
            }

            return (status);
        }
    }
    /// <summary>
    /// Combines waiting for arrival and connecting into one call that returns the first failing
    /// status.
    /// </summary>
    public class GetInterfaceHandle : testcommandclass
    {
        public override int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout)
        {

            return Execute(inPortNumber, interfaceType, sendTimeout, receiveTimeout, null);
        }
        /// <summary>
        /// sendTimeout becomes the arrival wait timeout through WaitForDeviceArrival's own rule.
        /// Connect runs only when the wait returns NoError; otherwise the wait's status, such as
        /// DeviceNotFound, is returned and no connection is attempted.
        /// </summary>
        public int Execute(int inPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout, Dictionary<string, string> connectionProperties)
        {

            // New command objects are created for each step, so the port, timeout defaults and
            // manager come from each object's own base-class state.
            int status = new WaitForDeviceArrival().Execute(inPortNumber, interfaceType, sendTimeout, receiveTimeout);
            if (status == (int)TestCommandErrorCode.NoError)
            {
                ConnectToDevice connectTool = new ConnectToDevice();
                status = connectTool.Execute(inPortNumber, interfaceType, connectionProperties);
            }

            return (status);
        }

        
    }
    /// <summary>
    /// P2K command that sends Mode as its entire payload and reports the mode echoed back in the
    /// response.
    /// </summary>
    public class SUSPEND : testcommandclass
    {
        /// <summary>
        /// Mode goes into the payload as given, so it must already be hex text; the default is
        /// "00".
        /// </summary>
        [TestCommandInput(DefaultValue = "00")]
        public string Mode { get; set; }
        public SUSPEND()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0036";
        }

        public override int Build()
        {
            return this.Build(this.Mode);
        }

        [TestCommandOutput]
        public string ModeResponse
        {
            get
            {
                return this.GetMode();
            }
        }

        /// <summary>
        /// Returns the first two characters of Response.Data only when a response exists and its
        /// DataIndicator is DataToFollow; in every other case it returns null.
        /// </summary>
        public string GetMode()
        {
            if (this.Response != null && this.Response.DataIndicator == TestCommandResponseDataIndicator.DataToFollow)
            {
                return this.Response.Data.Substring(0, 2);
            }
            else
            {
                return null;
            }
        }
    }
    /// <summary>
    /// P2K command whose payload is the Command string, "FFFF" by default.
    /// </summary>
    public class Version : testcommandclass
    {
        public Version()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0039";
        }

        [TestCommandInput(DefaultValue = "FFFF")]
        public string Command { get; set; }

        public override int Build()
        {
            return this.Build(this.Command);
        }
    }
    /// <summary>
    /// P2K command that reads part of a record from an element and checks the status byte the
    /// device returns in front of the data.
    /// </summary>
    public class Rdelem : testcommandclass
    {

        public Rdelem()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0020";
        }

        [TestCommandInput(DefaultValue = "0")]
        public Int32 ElementID { get; set; }

        [TestCommandInput(DefaultValue = "1")]
        public Int32 RecordNumber { get; set; }

        [TestCommandInput(DefaultValue = "0")]
        public Int32 RecordOffset { get; set; }

        [TestCommandInput(DefaultValue = "0")]
        public Int32 Length { get; set; }

        [TestCommandInput(DefaultValue = "")]
        public String Data { get; set; }

        /// <summary>
        /// The payload is four 4-digit hex fields followed by Data. ElementID 0x12, RecordNumber 1,
        /// RecordOffset 0, Length 16 and empty Data give "0012000100000010". A value above 0xFFFF
        /// produces more than four digits and moves every later field.
        /// </summary>
        public override int Build()
        {
            return this.Build(
                ElementID.ToString("X4") +
                RecordNumber.ToString("X4") +
                RecordOffset.ToString("X4") +
                Length.ToString("X4") +
                Data);
        }

        /// <summary>
        /// Returns the two-character status from the front of Response.Data, or null when the data
        /// is missing, empty or shorter than two characters.
        /// </summary>
        public String getStatus()
        {
            if (!String.IsNullOrEmpty(Response.Data))
            {
               if (Response.Data.Length >= 2)
                {
                    return Response.Data.Substring(0, 2);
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

        /// <summary>
        /// Returns everything after the two-character status. Data of exactly two characters, which
        /// is status only, gives null, as does missing or empty data.
        /// </summary>
        public String GetElementData()
        {
            if (!String.IsNullOrEmpty(Response.Data))
            {
                if (Response.Data.Length > 2)
                {
                    return Response.Data.Substring(2);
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
        /// <summary>
        /// This method validates if the response received from tablet is success or a failure
        /// along with the description of the status.  
        /// When a non-empty string is passed in, it is stored in "Response.Data" before being processed.
        /// </summary>
        /// <param name="PassedInString">The response that will be validated</param>
        public int ValidateRDELEMResponse(String PassedInString)
        {
            // A null or empty argument leaves Response untouched, so the data from the last
            // execution is validated instead.
            if (!String.IsNullOrEmpty(PassedInString))
            {
                if (Response == null)
                    Response = new ResponseP2K();

                Response.Data = PassedInString;
            }

            return ValidateRDELEMResponse();
        }

        /// <summary>
        /// This method validates if the response received from tablet is success or a failure
        /// along with the description of the status.  
        /// This function doesn't expect input string.  It processes the data found in "Response.Data".  This will be set
        /// when a test command is sent to executed.
        /// </summary>
        public int ValidateRDELEMResponse()
        {
            // Reads the first two characters as the status. Success ("00") returns 0. Codes "01"
            // through "09" each throw a TestCommandException with its own RDELEM error code, any
            // other value throws the unknown-status code, and empty data throws DataNotPresent.
            if (!String.IsNullOrEmpty(Response.Data))
            {
                // Only the first two characters are compared, so element data after the status
                // does not affect the result.
                if("00" == Response.Data.Substring(0,2))
                {
                    // On success the status byte is returned; the element data stays for
                    // GetElementData.
                    return Convert.ToInt32(Response.Data.Substring(0, 2), 16);
                }
                else if ("01" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureNotAllowed, this);
                }
                else if ("02" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureBadRecordNumber, this);
                }
                else if ("03" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureBadPin, this);
                }
                else if ("04" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureOtherTechnicalProblem, this);
                }
                else if ("05" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureDataElementUnavailable, this);
                }
                else if ("06" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureBadLength, this);
                }
                else if ("07" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureSpecialProcessingUnsupportedForElelement, this);
                }
                else if ("08" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureGenericSpecialProcessingFailure, this);
                }
                else if ("09" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureReadAccessOutOfBound, this);
                }

                else
                {
                    // Unknown condition
                    throw new TestCommandException(TestCommandErrorCode.RDELEMStatusFailureUnknown, this);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.DataNotPresent, this);
            }
        }
    }
    /// <summary>
    /// P2K carrier command whose build method turns channel, power and radio settings into hex
    /// fields and a byte count, kept in private fields.
    /// </summary>
    public class W_Carrier : testcommandclass
    {
        #region Properties & Enum

        /// <summary>
        /// Values step by 0x08, so they use only bits 3 and 4. That lets them be added to
        /// Channelization (bit 2) and Scrambling (bits 0 and 1) to form one byte without overlap.
        /// </summary>
        public enum DataPattern : int
        {
            All0s = 0x00,
            All1s = 0x08,
            PN9 = 0x10,
            PN15 = 0x18
        }

        public enum Channelization : int
        {
            DisableSpreading = 0x00,
            EnableSpreading = 0x04
        }

        public enum Scrambling : int
        {
            DisableScrambling = 0x00,
            EnableLongScrambling = 0x01,
            EnableShortScrambling = 0x02
        }
        /// <summary>
        /// DPCCH values use bits 3 to 5 and DPDCH values use bits 0 to 2, so the two are summed
        /// into one byte in build.
        /// </summary>
        public enum DPCCHSpreadFactor : int
        {
            SF256SlotFormat0 = 0x00,
            SF256SlotFormat1 = 0x08,
            SF256SlotFormat2 = 0x10,
            SF256SlotFormat3 = 0x18,
            SF256SlotFormat4 = 0x20,
            SF256SlotFormat5 = 0x28
        }
        public enum DPDCHSpreadFactor : int
        {
            SF256SlotFormat0 = 0x00,
            SF256SlotFormat1 = 0x01,
            SF256SlotFormat2 = 0x02,
            SF256SlotFormat3 = 0x03,
            SF256SlotFormat4 = 0x04,
            SF256SlotFormat5 = 0x05
        }
        public enum Action : int
        {
            EnableCarrier = 0x00,
            DisableCarrier = 0x01
        }

        [TestCommandInput(DefaultValue = W_Carrier.Action.EnableCarrier, ValueType = "Enum")]
        public W_Carrier.Action action { get; set; }

        [TestCommandInput(DefaultValue = W_Carrier.DataPattern.All0s)]
        public W_Carrier.DataPattern datapattern { get; set; }

        [TestCommandInput(DefaultValue = W_Carrier.Channelization.DisableSpreading)]
        public W_Carrier.Channelization channelization { get; set; }

        [TestCommandInput(DefaultValue = W_Carrier.Scrambling.DisableScrambling)]
        public W_Carrier.Scrambling scrambling { get; set; }

        [TestCommandInput(DefaultValue = W_Carrier.DPCCHSpreadFactor.SF256SlotFormat0)]
        public W_Carrier.DPCCHSpreadFactor dpcchspreadfactor { get; set; }

        [TestCommandInput(DefaultValue = W_Carrier.DPDCHSpreadFactor.SF256SlotFormat0)]
        public W_Carrier.DPDCHSpreadFactor dpdchspreadfactor { get; set; }

        #endregion

        #region Variables

        private Int16 HeaderByte;
        private Int16 sequenceTag = 0x00;
        private Int16 rrByte = 0x00;
        private Int16 unknownByte = 0x00;
        private Int16 LengthOfMsbByte = 0x00;
        private Int32 LengthOfLsbByte = 0x00;


        private Int32 actionHex;
        private String actionString;

        private Int32 byte6;
        private String byte6string;

        private Int32 byte7;
        private String byte7string;

        private String ScramblingCodeStringHex;
        private String ChannelizationCodeStringHex;
        private String ChannelIdStringHex;
        private String TransmitPowerStringHex;
        private String MaximumPowerStringHex;
        private String MinimumPowerStringHex;

        #endregion
        public W_Carrier()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C0E";
        }
        /// <summary>
        /// 256 is the wrap-around base for turning a negative power into its one-byte
        /// two's-complement value.
        /// </summary>
        private Int32 maxInt = 256;
        public Int32 build(Int32 ChannelIdDecimal, Action action, Double TransmitPowerDec, Double MaximumPowerDec, Double MinimumPowerDec, DataPattern dataPattern, Channelization channelization, Scrambling scrambling, DPCCHSpreadFactor dpcchspreadfactor, DPDCHSpreadFactor dpdchspreadfactor, Int32 ChannelizationCodeHex, Int32 ScramblingCodeHex)
        {
            // X4 pads the channel to at least four hex digits, for example channel 10 gives
            // "000A".
            ChannelIdStringHex = ChannelIdDecimal.ToString("X4");

            actionHex = (int)action;
            actionString = actionHex.ToString("X2");

            //If power is negative, then calculate maximum minus negative power (-92 becomes 256-92 = 164=0xA4)
            if (TransmitPowerDec >= 0)
                TransmitPowerStringHex = ((int)TransmitPowerDec).ToString("X2");
            else
                TransmitPowerStringHex = ((int)(maxInt + TransmitPowerDec)).ToString("X2");

            // Fractional powers are truncated toward zero by the int cast: 23.7 becomes 23 ("17"),
            // and -20.5 becomes 256 - 20.5 = 235.5, which truncates to 235 ("EB").
            if (MaximumPowerDec >= 0)
                MaximumPowerStringHex = ((int)MaximumPowerDec).ToString("X2");
            else
                MaximumPowerStringHex = ((int)(maxInt + MaximumPowerDec)).ToString("X2");

            if (MinimumPowerDec >= 0)
                MinimumPowerStringHex = ((int)MinimumPowerDec).ToString("X2");
            else
                MinimumPowerStringHex = ((int)(maxInt + MinimumPowerDec)).ToString("X2");

            // Because the bit ranges do not overlap, the sum equals a bitwise OR. PN9 (0x10) +
            // EnableSpreading (0x04) + EnableShortScrambling (0x02) = 0x16, written "16".
            byte6 = (int)dataPattern + (int)channelization + (int)scrambling;
            byte6string = byte6.ToString("X2");

            // SF256SlotFormat2 for DPCCH (0x10) plus SF256SlotFormat3 for DPDCH (0x03) gives 0x13,
            // written "13".
            byte7 = (int)dpcchspreadfactor + (int)dpdchspreadfactor;
            byte7string = byte7.ToString("X2");

            ChannelizationCodeStringHex = ChannelizationCodeHex.ToString("X2");

            // The scrambling code takes six hex digits, three bytes, the widest field here.
            ScramblingCodeStringHex = ScramblingCodeHex.ToString("X6");

            // The field count in bytes is the total hex-character length divided by two. With
            // every field at its minimum width that is 4+2+2+2+2+2+2+2+6 = 24 characters, which
            // gives 12.
            LengthOfLsbByte = (ChannelIdStringHex.Length + actionString.Length + TransmitPowerStringHex.Length + MaximumPowerStringHex.Length + MinimumPowerStringHex.Length +
                byte6string.Length + byte7string.Length + ChannelizationCodeStringHex.Length + ScramblingCodeStringHex.Length) / 2;

            return 0;

        }
        /// <summary>
        /// The first two characters of Response.Data are the status; GetElementData returns the
        /// rest. Both assume the response data is present.
        /// </summary>
        public String getStatus()
        {
            return Response.Data.Substring(0, 2);
        }
        public String GetElementData()
        {
            return Response.Data.Substring(2);
        }
    }

    /// <summary>
    /// P2K smart-card command whose action decides which output, if either, is filled from the
    /// response.
    /// </summary>
    public class SMARTCARD : testcommandclass
    {
        public enum Action : int
        {
            ReadFromAnElementaryFile = 0x00,
            WriteToAnElemntryFile = 0x01,
            DetectCardPresence = 0x02,
            TestSmartCardInterface = 0x03
        }

        public enum CardDetectStatus : byte
        {
            NoCardDetected = 0x00,
            CardDetected = 0x01
        }

        public enum HardwareInterfaceStatus : byte
        {
            Pass = 0x00,
            Fail = 0x01
        }

        [TestCommandInput(DefaultValue = Action.DetectCardPresence)]
        public Action SmartCardAction { get; set; }

        [TestCommandInput(DefaultValue = 0x00)]
        public Int32 CardReaderID { get; set; }

        [TestCommandOutput]
        public CardDetectStatus CardDetection { get; private set; }

        [TestCommandOutput]
        public HardwareInterfaceStatus CardInterfaceStatus { get; private set; }

        /// <summary>
        /// The outputs start as NoCardDetected and Fail, so an action that parses nothing, or a run
        /// with no parsed response, reports those values.
        /// </summary>
        public SMARTCARD()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "003C";
            ThrowExceptionOnFailBit = false;
            CardDetection = CardDetectStatus.NoCardDetected;
            CardInterfaceStatus = HardwareInterfaceStatus.Fail;
        }

        /// <summary>
        /// Payload is the action and the reader ID, two hex digits each: DetectCardPresence on
        /// reader 1 gives "0201".
        /// </summary>
        public override Int32 Build()
        {
            return this.Build(
                ((Int32)SmartCardAction).ToString("X2") +
                CardReaderID.ToString("X2"));
        }

        protected override void ParseResponseData(System.String responseData)
        {
            // The value returned by GetTestCommandDataStringHex(0, 2) is parsed as one hex byte
            // and cast straight to the enum, so 0x01 reads as CardDetected or Fail depending on
            // the action. The read and write actions leave both outputs unchanged.
            if (SmartCardAction == Action.DetectCardPresence)
                CardDetection = (CardDetectStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);

            else if (SmartCardAction == Action.TestSmartCardInterface)
                CardInterfaceStatus = (HardwareInterfaceStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
        }
    }

    /// <summary>
    /// P2K command that either checks the stored CRC against a freshly calculated one or just
    /// returns the calculated CRC.
    /// </summary>
    public class VERIFY_PHASE : testcommandclass
    {
        public enum Action : int
        {
            VerifyCRC = 0x00,
            CalculateCRC = 0x01
        }

        public enum VerifyPhaseStatus : byte
        {
            SuccessfulVerification = 0x00,
            VerificationFailure = 0x01,
            StoredCrcNeverUpdated = 0x02
        }

        [TestCommandInput(DefaultValue = Action.CalculateCRC)]
        public Action Verify_PhaseAction { get; set; }

        /// <summary>
        /// Status is not marked as a test command output and is set only by the VerifyCRC action.
        /// </summary>
        public VerifyPhaseStatus Status { get; private set; }

        [TestCommandOutput]
        public UInt16 CalculatedCrc { get; private set; }

        [TestCommandOutput]
        public UInt16 StoredCrc { get; private set; }

        public VERIFY_PHASE()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C2A";
            ThrowExceptionOnFailBit = false;
        }

        /// <summary>
        /// Payload is the action as two hex digits: "00" to verify and "01" to calculate.
        /// </summary>
        public override Int32 Build()
        {
            return this.Build(
                ((Int32)Verify_PhaseAction).ToString("X2"));
        }

        protected override void ParseResponseData(System.String responseData)
        {
            // For VerifyCRC the status, calculated CRC and stored CRC are read at offsets 0, 4 and
            // 8; each CRC is four hex digits, so "1A2B" gives 6699. CalculateCRC sets only
            // CalculatedCrc, and Status and StoredCrc keep their earlier values.
            if (Verify_PhaseAction == Action.VerifyCRC)
            {
                Status = (VerifyPhaseStatus)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                CalculatedCrc = Convert.ToUInt16(GetTestCommandDataStringHex(4, 4), 16);
                StoredCrc = Convert.ToUInt16(GetTestCommandDataStringHex(8, 4), 16);
            }
            else if (Verify_PhaseAction == Action.CalculateCRC)
            {
                CalculatedCrc = Convert.ToUInt16(GetTestCommandDataStringHex(0, 4), 16);
            }
        }

    }

    /// <summary>
    /// P2K command that writes Data into an element record, using the same four-field header as
    /// Rdelem, and checks the one-byte status reply.
    /// </summary>
    public class STELEM : testcommandclass
    {
        public STELEM()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "002F";
        }

        [TestCommandInput]
        public Int32 ElementID { get; set; }

        [TestCommandInput]
        public Int32 RecordNumber { get; set; }

        [TestCommandInput]
        public Int32 RecordOffset { get; set; }

        [TestCommandInput]
        public Int32 Length { get; set; }

        [TestCommandInput]
        public String Data { get; set; }

        /// <summary>
        /// Same layout as Rdelem.Build: ElementID, RecordNumber, RecordOffset and Length as four
        /// hex digits each, then Data. These inputs have no declared defaults.
        /// </summary>
        public override int Build()
        {
            return this.Build(
                ElementID.ToString("X4") +
                RecordNumber.ToString("X4") +
                RecordOffset.ToString("X4") +
                Length.ToString("X4") +
                Data);
        }

        /// <summary>
        /// This method validates if the response received from tablet is success or a failure
        /// along with the description of the status.  
        /// This function doesn't expect input string.  It processes the data found in "Response.Data".  This will be set
        /// when a test command is sent to executed.
        /// </summary>
        public int ValidateSTELEMResponse()
        {
            // The whole of Response.Data is compared, not just its first two characters, so "00"
            // with anything after it falls to the unknown-status exception. "00" returns 0, "01"
            // through "09" each throw their own STELEM error code, and empty data throws
            // DataNotPresent.
            if (!String.IsNullOrEmpty(Response.Data))
            {
                if ("00" == Response.Data)
                {
                    //Success
                    return Convert.ToInt32(Response.Data, 16);
                }
                else if ("01" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemNotAllowed, this);
                }
                else if ("02" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemBadRecordNumber, this);
                }
                else if ("03" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemBadPin, this);
                }
                else if ("04" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemBadLength, this);
                }
                else if ("05" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemOtherTechnicalProblem, this);
                }
                else if ("06" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSpecialProcessingUnsupportedForElement, this);
                }
                else if ("07" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureGenericSpecialProcessingFailure, this);
                }
                else if ("08" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureWriteAccessOutofBound, this);
                }
                else if ("09" == Response.Data)
                {
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureSeemWriteTimeout, this);
                }
                else
                {
                    // Unknown condition
                    throw new TestCommandException(TestCommandErrorCode.StelemStatusFailureUnknown, this);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.DataNotPresent, this);
            }
        }
    }
    /// <summary>
    /// P2K command for panic records whose payload length depends on the chosen action.
    /// </summary>
    public class PANIC : testcommandclass
    {
        public PANIC()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "006E";
        }

        public enum Action : int
        {
            GetPanicStatus = 0x00,
            GetPanicDescriptors = 0x01,
            GetPanicData = 0x02,
            ErasePanic = 0x03
        }

        [TestCommandInput]
        public Action PanicAction { get; set; }
        [TestCommandInput]
        public int PanicType { get; set; }
        [TestCommandInput]
        public int PanicID { get; set; }
        [TestCommandInput]
        public int OffsetIntoStructure { get; set; }
        [TestCommandInput]
        public int SizeToRetrieve { get; set; }

        /// <summary>
        /// Every field is four hex digits except offset and size, which take eight. GetPanicStatus
        /// sends 4 characters, GetPanicDescriptors 12 (type 2, ID 5 gives "000100020005"),
        /// GetPanicData 28, and ErasePanic 8.
        /// </summary>
        public override int Build()
        {
            switch (PanicAction)
            {
                case Action.GetPanicStatus:
                    return this.Build(
                        ((Int32)PanicAction).ToString("X4"));

                case Action.GetPanicDescriptors:
                    return this.Build(
                        ((Int32)PanicAction).ToString("X4") +
                        PanicType.ToString("X4") +
                        PanicID.ToString("X4"));

                case Action.GetPanicData:
                    return this.Build(
                        ((Int32)PanicAction).ToString("X4") +
                        PanicType.ToString("X4") +
                        PanicID.ToString("X4") +
                        OffsetIntoStructure.ToString("X8") +
                        SizeToRetrieve.ToString("X8"));

                case Action.ErasePanic:
                    return this.Build(
                        ((Int32)PanicAction).ToString("X4") +
                        PanicType.ToString("X4"));

                // A PanicAction outside the four named values returns 0 without calling Build.
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// P2K command that sets only its group and opcode; it has no inputs and does not override
    /// Build.
    /// </summary>
    public class PWR_OFF : testcommandclass
    {
        public PWR_OFF()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "001E";
        }
    }
    /// <summary>
    /// Waits until MyManager reports the device gone from the resolved port, and returns NoError on
    /// removal or Fail on timeout.
    /// </summary>
    public class WaitForRemoval : testcommandclass
    {
        public override int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // Here the caller's port is used only when IgnoreStaticPortNumber is set; a positive
            // port alone does not override portNumber, unlike the arrival and connect commands.
            int lPort = portNumber;
            if (IgnoreStaticPortNumber)
                lPort = portNumber1;
            // A positive sendTimeout, or waitTimeout in the second overload, replaces
            // WaitForRemovalTimeout.
            int timeout = WaitForRemovalTimeout;
            if (sendTimeout > 0)
                timeout = sendTimeout;
            // Status starts as Fail and changes only when the removal is seen, so a timeout needs
            // no separate branch.
            int status = (int)TestCommandErrorCode.Fail;
            if (MyManager.WaitForRemoval(lPort, type, timeout))
            {
                status = (int)TestCommandErrorCode.NoError;
            }
            return (status);
        }
        public int Execute(int portNumber1, int waitTimeout)
        {
            int lPort = portNumber;
            if (IgnoreStaticPortNumber)
                lPort = portNumber1;
            int timeout = WaitForRemovalTimeout;
            if (waitTimeout > 0)
                timeout = waitTimeout;
            int status = (int)TestCommandErrorCode.Fail;
            if (MyManager.WaitForRemoval(lPort, timeout))
            {
                status = (int)TestCommandErrorCode.NoError;
            }

            return (status);
        }
    }
    /// <summary>
    /// P2K command that queries or programs the part's fuse state, one question per action.
    /// </summary>
    public class EFUSE : testcommandclass
    {

        public enum Action : byte
        {
            IsPartSecure = 0x00,
            IsReadyToShip = 0x01,
            IsReadyToProgram = 0x02,
            ProgramIntoProductionState = 0x03
        }

        public enum EfuseStatus : byte
        {
            Unknown = 0x00,
            No = 0x01,
            Yes = 0x02
        }

        public enum EfuseProgrammingStatus : byte
        {
            ProgrammingFailed = 0x00,
            ProgrammingPassed = 0x01
        }

        [TestCommandInput(DefaultValue = Action.IsPartSecure)]
        public Action EfuseAction { get; set; }

        [TestCommandOutput]
        public EfuseStatus IsSecure { get; private set; }

        [TestCommandOutput]
        public EfuseStatus IsReadyToShip { get; private set; }

        [TestCommandOutput]
        public EfuseStatus IsReadyToProgram { get; private set; }

        [TestCommandOutput]
        public EfuseProgrammingStatus ProgrammingStatus { get; private set; }

        public EFUSE()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C2E";
            ThrowExceptionOnFailBit = false;
        }

        /// <summary>
        /// Payload is the action byte as two hex digits; IsReadyToProgram gives "02".
        /// </summary>
        public override Int32 Build()
        {
            return this.Build(
                ((Byte)EfuseAction).ToString("X2"));
        }

        protected override void ParseResponseData(System.String responseData)
        {
            // The first response byte is parsed once and stored into the output that matches the
            // action; the other outputs keep their earlier values.
            byte response = Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
            // The device's 0 or 1 is shifted up by one onto EfuseStatus, so 0 becomes No (1) and 1
            // becomes Yes (2). The programming action uses the raw byte instead: 0 means
            // ProgrammingFailed and 1 means ProgrammingPassed.
            if (EfuseAction == Action.IsPartSecure)
                IsSecure = ((EfuseStatus)(response + 1));
            else if (EfuseAction == Action.IsReadyToShip)
                IsReadyToShip = ((EfuseStatus)(response + 1));
            else if (EfuseAction == Action.IsReadyToProgram)
                IsReadyToProgram = ((EfuseStatus)(response + 1));
            else if (EfuseAction == Action.ProgramIntoProductionState)
                ProgrammingStatus = ((EfuseProgrammingStatus)response);
        }
    }
}
