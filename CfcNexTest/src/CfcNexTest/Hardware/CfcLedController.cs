/*
 * Drives a serial-attached LED controller: it finds the controller's port, sends short ASCII
 * commands that set board LEDs, and listens for push-button messages on a background thread.
 * CreateLedController finds the device and builds the one shared instance, and that instance opens
 * the port. The public Set methods build a command string and pass it to GenericReadWrite, which
 * clears input, writes the command and reads one reply. The constructor starts ReadPushButton,
 * which sleeps until SetReadPushButtonEvent signals it, then reads until a button message gives a
 * board id for the ReadPushButtonValue callback. Both paths reach the port only while holding the
 * static _lockreadwrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Management;
using System.IO.Ports;
using System.Globalization;
using System.Reflection;



namespace CfcNexTest.Hardware
{
    /// <summary>
    /// A single instance is kept in the static controller field and handed out by
    /// CreateLedController; the constructor is private, and each call to it starts another
    /// push-button thread.
    /// </summary>
    public class CfcLedController : IDisposable
    {
        #region Constants
        /// <summary>
        /// Cached device id and port name, filled by IsLedControllerOnline or by PortName's
        /// registry read and reused afterwards; nothing in this class clears them.
        /// </summary>
        private static string pnpdeviceid = string.Empty;
        private static string comport = string.Empty;
        #endregion

        #region Data Member
        /// <summary>
        /// Null until the first Connect, then replaced by a new port object on each reconnect.
        /// </summary>
        private SerialPort PhoneSerialPort = null;
        /// <summary>
        /// Shared by command exchanges and the push-button reader, so a command's write and its
        /// reply read are never interleaved with a button read.
        /// </summary>
        private static object _lockreadwrite = new Object();
        #endregion
        #region LoggingProxyObject
        /// <summary>
        /// Evaluated in the static initializer, where the current method's declaring type is this
        /// class, so log entries are grouped under the class name.
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        protected static readonly LoggingLibrary.LoggingProxy _logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        protected static bool AddTimeToLogMessage = true;
        private static LoggingLibrary.LoggingProxy Logger
        {
            get { return _logger; }
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }
        #endregion
        /// <summary>
        /// SetColor maps each colour to a command letter for ON and BLINKING; OFF is mapped only
        /// for ALL.
        /// </summary>
        public enum LedColor
        {
            RED = 1,
            GREEN = 2,
            BLUE = 3,
            ALL = 4
        }
        public enum LedState
        {
            ON = 1,
            OFF = 2,
            BLINKING = 3
        }
        private Thread pushreadbuttonthread = null;
        /// <summary>
        /// Invoked on the reader thread, not the caller's thread, with the board id of a pressed
        /// button.
        /// </summary>
        public delegate void ReadPushButtonDelegate(int boardno);
        public ReadPushButtonDelegate ReadPushButtonValue { get; set; }
        /// <summary>
        /// Manual-reset event that gates the reader: once set, it keeps the reader active until the
        /// reader resets it after reporting a button.
        /// </summary>
        private ManualResetEvent readpushbuttonevent = new ManualResetEvent(false);

        #region Constructor
        /// <summary>
        /// The reader runs as a background thread so it does not keep the process alive, and it
        /// blocks at once because the event starts unsignaled.
        /// </summary>
        private CfcLedController()
        {
            pushreadbuttonthread = new Thread(ReadPushButton);
            pushreadbuttonthread.IsBackground = true;
            pushreadbuttonthread.Start();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns the cached id, or runs detection when the cache is empty; if nothing is found
        /// the id stays empty and detection runs again on the next read.
        /// </summary>
        public static string PnPDeviceID
        {
            get
            {
                if (!string.IsNullOrEmpty(CfcLedController.pnpdeviceid))
                {
                    return CfcLedController.pnpdeviceid;
                }
                IsLedControllerOnline();
                return CfcLedController.pnpdeviceid;
            }
        }
        /// <summary>
        /// Empty when no device is known. Otherwise the name is read once from the device's Device
        /// Parameters key, e.g. id USB\X gives SYSTEM\CurrentControlSet\Enum\USB\X\Device
        /// Parameters, and then cached. When the environment setting was used, both caches already
        /// hold the port, so the registry is not read.
        /// </summary>
        public static string PortName
        {
            get
            {
                if (string.IsNullOrEmpty(PnPDeviceID))
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(CfcLedController.comport))
                {
                    CfcLedController.comport = CfcNexTest.Hardware.RegistryHelper.ReadRegistryItem("SYSTEM\\CurrentControlSet\\Enum\\" + CfcLedController.PnPDeviceID + "\\Device Parameters", "PortName");
                }

                return CfcLedController.comport;
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Reruns detection on every call, creates the shared instance on the first success and
        /// makes sure the port is open. It returns null when the device is not found or the port
        /// cannot be opened, and logs the same not-online error in both cases; repeated calls
        /// return the same object.
        /// </summary>
        public static CfcLedController CreateLedController()
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...",
                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                if (IsLedControllerOnline())
                {
                    if (controller == null)
                    {
                        controller = new CfcLedController();
                    }
                    if (controller.Connect())
                    {
                        return controller;
                    }
                }
                Logger.LogMessage(LogGroup, methodname, $"LedController is not online",
                System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return null;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
        /// <summary>
        /// Only closes the port; the shared instance and its reader thread remain, and a later
        /// CreateLedController reopens the port through Connect.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
        #endregion Public Method

        #region Private Method
        /// <summary>
        /// Returns true at once when the port is already open. Otherwise it closes any old port and
        /// opens a new one at 19200 baud, 8 data bits, no parity and one stop bit, with DTR and RTS
        /// off and 5 s timeouts. Any exception while creating or opening the port returns false.
        /// </summary>
        private bool Connect()
        {
            if (PhoneSerialPort != null && PhoneSerialPort.IsOpen)
            {
                return true;
            }
            Disconnect();
            try
            {
                PhoneSerialPort = new SerialPort(CfcLedController.PortName);

                PhoneSerialPort.BaudRate = 19200;
                PhoneSerialPort.DtrEnable = false;
                PhoneSerialPort.RtsEnable = false;
                PhoneSerialPort.DataBits = 8;
                PhoneSerialPort.Parity = Parity.None;
                PhoneSerialPort.StopBits = StopBits.One;
                PhoneSerialPort.ReadTimeout = 5000;
                PhoneSerialPort.WriteTimeout = 5000;
                PhoneSerialPort.Open();
                return PhoneSerialPort.IsOpen;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Closes an open port but keeps the object, so the IsOpen checks elsewhere still see it;
        /// always returns true.
        /// </summary>
        private bool Disconnect()
        {
            if (PhoneSerialPort != null && PhoneSerialPort.IsOpen)
            {
                PhoneSerialPort.Close();
            }
            return true;
        }

        /// <summary>
        /// Drops bytes already received, so the next Read sees only data that arrives after this
        /// point.
        /// </summary>
        private bool Clear()
        {
            PhoneSerialPort.DiscardInBuffer();
            return true;
        }

        #endregion Private Method

        /// <summary>
        /// Builds 'S', the board id padded to at least two digits, and a letter for the colour and
        /// state; e.g. board 5 with RED and BLINKING gives "S05T". OFF for a single colour leaves
        /// the command empty, so the method returns UnknownError with "invalid command" without
        /// touching the port.
        /// </summary>
        public int SetColor(int boardid, LedColor color, LedState state, out string err)
        {
            string commandname = string.Empty;
            switch (color)
            {
                case LedColor.RED:
                    switch (state)
                    {
                        case LedState.ON:
                            commandname = string.Format("S{0}R", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        case LedState.BLINKING:
                            commandname = string.Format("S{0}T", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        default:
                            break;
                    }
                    break;
                case LedColor.BLUE:
                    switch (state)
                    {
                        case LedState.ON:
                            commandname = string.Format("S{0}B", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        case LedState.BLINKING:
                            commandname = string.Format("S{0}N", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        default:
                            break;
                    }
                    break;
                case LedColor.GREEN:
                    switch (state)
                    {
                        case LedState.ON:
                            commandname = string.Format("S{0}G", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        case LedState.BLINKING:
                            commandname = string.Format("S{0}H", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        default:
                            break;
                    }
                    break;
                case LedColor.ALL:
                    switch (state)
                    {
                        case LedState.ON:
                            commandname = string.Format("S{0}A", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        case LedState.BLINKING:
                            commandname = string.Format("S{0}S", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        case LedState.OFF:
                            commandname = string.Format("S{0}D", boardid.ToString("D2", CultureInfo.InvariantCulture));
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            if (string.IsNullOrEmpty(commandname))
            {
                err = "invalid command";
                return (int)CfcNexTestHardwareErrorCodes.UnknownError;
            }
            return GenericReadWrite(commandname, 3, out err);
        }

        /// <summary>
        /// These three send board number 00, the same strings SetColor builds for board 0 with ALL.
        /// </summary>
        public int SetAllLedsOn(out string err)
        {
            return GenericReadWrite("S00A", 3, out err);
        }

        public int SetAllLedsOff(out string err)
        {
            return GenericReadWrite("S00D", 3, out err);
        }

        public int SetAllLedsBlinking(out string err)
        {
            return GenericReadWrite("S00S", 3, out err);
        }

        /// <summary>
        /// Sends 'I' followed by the number in two digits, e.g. 7 gives "I07".
        /// </summary>
        public int ProgramSlaveBoardNumber(int boardnumber, out string err)
        {
            return GenericReadWrite(string.Format("I{0}", boardnumber.ToString("D2", CultureInfo.InvariantCulture)), 3, out err);
        }

        ///
        /// getID will be S00 (or G00 depending on whether the command is a set or get)
        /// Write Command
        /// Read ErrorCode
        /// IF No Failure Get SubCommand Reply
        /// Return ErrorCode
        private int GenericReadWrite(string command, int numOfTries, out string err)
        {
            err = string.Empty;
            int error = 0;
            int numofatteptedtries = 0;
            // The caller's count is overwritten, so the loop condition allows at most two
            // attempts: the counter is 1 after the first try (1 <= 1) and 2 after the second.
            numOfTries = 1;
            // The expected length is taken from the first chunk received, so Read returns after
            // its first successful read.
            CalculateDataToExpect calc = new CalculateDataToExpect(CalculateTotalByesToExpect);
            do
            {
                string readbuffer = string.Empty;
                // Reset on each attempt so that a success after a failed attempt returns 0.
                error = 0;
                try
                {
                    lock (_lockreadwrite)
                    {
                        // Stale input is discarded inside the lock before writing, so the read
                        // that follows sees only bytes arriving after this point.
                        Clear();
                        if (Write(command, 1000, out err, out error))
                        {
                            // The reply text is not inspected: any bytes arriving within 1000 ms
                            // count as success, and a timeout makes Read report its failure code.
                            if (Read(1000, 10, calc, out readbuffer, out err, out error))
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = (int)CfcNexTestHardwareErrorCodes.UnknownError;
                    err = ex.Message;
                }
            } while (++numofatteptedtries <= numOfTries);
            // Returns 0 on success, otherwise the code from the last failed Write or Read. An
            // exception outside Write or Read gives -7339998 with its message.
            return error;
        }
        /// <summary>
        /// Returns false with NoLedControllerSerialPort when Connect never created a port, or with
        /// UnknownError and the exception text when the write fails or times out. The timeout is
        /// set on the port before each write.
        /// </summary>
        private bool Write(string sBuffer, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            errMsg = string.Empty;
            errCode = 0;
            try
            {
                if (PhoneSerialPort == null)
                {
                    errCode = (int)CfcNexTestHardwareErrorCodes.NoLedControllerSerialPort;
                    errMsg = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), errCode);
                    return false;
                }
                // Check timeout
                PhoneSerialPort.WriteTimeout = millisecondsTimeout;

                PhoneSerialPort.Write(sBuffer);
                return true;
            }
            catch (Exception ex)
            {
                errCode = (int)CfcNexTestHardwareErrorCodes.UnknownError;
                errMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Counts the characters of the first chunk; with ASCII decoding each byte gives one
        /// character, so this equals the bytes read in that chunk.
        /// </summary>
        private int CalculateTotalByesToExpect(string datareceived)
        {
            return datareceived.Length;
        }

        /// <summary>
        /// Given the first decoded chunk, returns the total number of bytes Read should collect.
        /// </summary>
        private delegate int CalculateDataToExpect(string dataReceived);

        /// <summary>
        /// Reads chunks of up to nBytesToRead bytes, decodes them as ASCII and appends them; after
        /// the first chunk, func fixes the total to wait for, and the loop runs until that total is
        /// reached. With func null the total stays -1, so the loop ends only through an exception,
        /// which returns false with sBuffer empty.
        /// </summary>
        private bool Read(int millisecondsTimeout, int nBytesToRead, CalculateDataToExpect func, out string sBuffer, out string errMsg, out int errCode)
        {
            sBuffer = string.Empty;
            errMsg = string.Empty;
            errCode = 0;

            // Default buffer size is 255
            int n = nBytesToRead;
            if (n <= 0)
            {
                n = 255;
            }

            // declare vars
            byte[] b = null;
            int bytesread = 0;
            int databytestoexpect = -1;
            int totalbytesread = 0;
            String bufferOut = null;
            bool bfirstiteration = true;
            StringBuilder bufferOutSB = new StringBuilder("");

            if (PhoneSerialPort == null)
            {
                errCode = (int)CfcNexTestHardwareErrorCodes.NoLedControllerSerialPort;
                errMsg = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), errCode);
                return false;
            }
            try
            {
                PhoneSerialPort.ReadTimeout = millisecondsTimeout;
                do
                {
                    b = new byte[n];
                    // SerialPort.Read blocks until at least one byte arrives, or throws
                    // TimeoutException when the timeout passes, which goes to the catch below.
                    bytesread = PhoneSerialPort.Read(b, 0, n);
                    totalbytesread += bytesread;
                    bufferOut = Encoding.ASCII.GetString(b, 0, bytesread);
                    bufferOutSB.Append(bufferOut);
                    // Example: a first chunk of 4 bytes sets the expected total to 4, which
                    // totalbytesread already equals, so the loop ends after this pass.
                    if (func != null && bfirstiteration)
                    {
                        databytestoexpect = func(bufferOut);
                        bfirstiteration = false;
                    }
                }
                while (totalbytesread < databytestoexpect || databytestoexpect == -1);
                sBuffer = bufferOutSB.ToString();
                return true;
            }
            catch (Exception ex)
            {
                errCode = (int)CfcNexTestHardwareErrorCodes.SerialCommunicationReadDataGenericExceptionError;
                errMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Discards pending input and wakes the reader thread; the event stays set until the reader
        /// has reported one button, so calling again before then adds nothing.
        /// </summary>
        public void SetReadPushButtonEvent()
        {
            Clear();
            readpushbuttonevent.Set();
        }
        /// <summary>
        /// Runs for the life of the process on the background thread. Each cycle waits for the
        /// event, then reads with a 5 s timeout until a message containing "Bu" gives a board id
        /// above 0. It then reports the id, resets the event and waits again.
        /// </summary>
        private void ReadPushButton()
        {
            while (true)
            {
                CalculateDataToExpect calc = new CalculateDataToExpect(CalculateTotalByesToExpect);
                try
                {
                    // Blocks here between reports; after any exception in a cycle, which the empty
                    // catch below ignores, control also returns here.
                    readpushbuttonevent.WaitOne();
                    int boardid = -1;
                    do
                    {
                        string readbuffer = string.Empty;
                        int error = 0;
                        string err = string.Empty;
                        bool bread = false;
                        lock (_lockreadwrite)
                        {
                            // The lock can be held for up to 5 s here, so a command exchange may
                            // wait that long for the port; a timeout returns false and the loop
                            // reads again.
                            bread = Read(5000, 10, calc, out readbuffer, out err, out error);
                        }
                        if (bread)
                        {
                            if (readbuffer.LastIndexOf("Bu") != -1)
                            {
                                string methodname = MethodInfo.GetCurrentMethod().Name;
                                Logger.LogMessage(LogGroup, methodname, $"pushbutton read is {readbuffer}",
                                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                                // Keeps the text from the last "Bu" on, so when one read holds
                                // several messages only the newest counts; its third byte holds
                                // the board id.
                                readbuffer = readbuffer.Substring(readbuffer.LastIndexOf("Bu"));
                                byte[] result = Encoding.ASCII.GetBytes(readbuffer);
                                // Example: "Bu" followed by byte 0x23 gives 0x23 & 0x1F = 3; low
                                // bits of 0 leave boardid at 0, so reading continues.
                                if (result != null && result.Length >= 3)
                                {
                                    // board id is held in the lower five bits
                                    boardid = ((int)result[2]) & 0x1F;
                                    Logger.LogMessage(LogGroup, methodname, $"pushbutton board no identified is {boardid}",
                                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                }
                            }
                            // After a read without "Bu", boardid stays -1 and the inner loop reads
                            // again.
                            if (boardid > 0)
                            {
                                // Reset before the callback, so the reader goes back to waiting
                                // after this report unless SetReadPushButtonEvent is called again,
                                // even from inside the callback.
                                readpushbuttonevent.Reset();
                                if (ReadPushButtonValue != null)
                                {
                                    ReadPushButtonValue(boardid);
                                }
                                break;
                            }
                        }
                    }
                    while (boardid <= 0);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Decides whether the controller is present and records its device id. Otherwise, the
        /// values stored under two registry keys, three names each, are excluded, and a WMI query
        /// lists devices of the FTSER2K or usbser services. A device whose lowercased PNPDeviceID
        /// contains none of those values is taken, and if several qualify the last one listed wins.
        /// Any exception returns false and keeps whatever id was already cached.
        /// </summary>
        private static bool IsLedControllerOnline()
        {
            bool bretvalue = false;
            // Off Windows (no WMI) the controller's serial port is the one the setting LED_CONTROLLER_PORT names.
            string settingport = Environment.GetEnvironmentVariable("LED_CONTROLLER_PORT");
            if (!string.IsNullOrEmpty(settingport))
            {
                CfcLedController.pnpdeviceid = settingport;
                CfcLedController.comport = settingport;
                return true;
            }
            try
            {
                Dictionary<string, string> contollers = new Dictionary<string, string>();

                string[] oscontrolpanelitems = new string[]{"PathPrefix201",
                    "PathPrefix202","PathPrefix203"};

                string[] osregistryreadpath = new string[]{"SOFTWARE\\Pritatro\\NexTest\\CUsbCSequencer\\",
                "SOFTWARE\\Pritatro\\NexTest\\CUsbCSequencer20\\"};
                foreach (string path in osregistryreadpath)
                {
                    foreach (string item in oscontrolpanelitems)
                    {
                        string value = CfcNexTest.Hardware.RegistryHelper.ReadRegistryItem(path, item, string.Empty);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Remove before Add keeps Add from throwing if the key were already
                            // present.
                            contollers.Remove(path + item);
                            // Lowercased here, and device ids are lowercased below, so the match
                            // ignores case.
                            contollers.Add(path + item, value.ToLower());
                        }
                    }
                }
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT * 
                                     FROM   Win32_PnPEntity WHERE Service = 'FTSER2K' OR Service = 'usbser'");

                List<ManagementObject> list = searcher.Get().Cast<ManagementObject>().ToList();
                foreach (var wmid in list)
                {
                    string localpnpdeviceid = wmid.Properties["PNPDeviceID"].Value as string;
                    localpnpdeviceid = localpnpdeviceid.ToLower();
                    // Count() < 1 means no stored value is a substring of the id; values read
                    // empty are never added above, so every entry is a real substring to test.
                    if (contollers.Where(kv => localpnpdeviceid.Contains(kv.Value)).Count() < 1)
                    {
                        // There is no break, so a later qualifying device overwrites an earlier
                        // one; bretvalue stays true once set.
                        CfcLedController.pnpdeviceid = localpnpdeviceid;
                        bretvalue = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bretvalue;
        }
        /// <summary>
        /// Created by CreateLedController and never cleared, so Dispose leaves it reusable.
        /// </summary>
        static CfcLedController controller= null;                 
    }
}
