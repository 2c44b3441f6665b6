/*
 * Implements the general serial transport. The port name, line settings and text encoding come
 * from the interface's serial configuration and from an optional string dictionary passed to
 * Connect. Defaults are 9600 baud, 8N1, 5-second timeouts and ASCII. Unlike the event-driven FTDI
 * variant, nothing is buffered in the background; every Read pulls bytes from the port
 * synchronously. Write sends text ending in a carriage return in ASCII mode, or raw encoded bytes
 * otherwise. Reads either convert bytes to a string until a byte count is reached, or collect raw
 * bytes until a stop byte, a count or an idle buffer.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using System.Windows.Forms;

namespace PnPDeviceManagement
{
    public class PnPDeviceSerialTransport : PnPDeviceTransport
    {
        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        private static string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// The one port handle used by every read and write; null until the first Connect.
        /// </summary>
        private SerialPort PhoneSerialPort = null;
        PnPDeviceInterface deviceInterface = null;

        /// <summary>
        /// Returns null only for a null interface. A null serial configuration makes the log line
        /// throw; that exception is caught and logged, and the transport is still returned.
        /// </summary>
        internal static PnPDeviceSerialTransport Create(PnPDeviceInterface devInterface)
        {
            PnPDeviceSerialTransport transport = null;
            if (devInterface == null)
            {
                return null;
            }

            String strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String strLog = String.Empty;

            try
            {
                transport = new PnPDeviceSerialTransport();
                transport.deviceInterface = devInterface;

                strLog = String.Format("Created Serial Transport For Port {0}", devInterface.SerialConfiguration.PortName);
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Verbose);
            }
            catch (Exception ex)
            {
                strLog = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
            }

            return transport;
        }

        public PnPDeviceInterface PnPDeviceInterface
        {
            get
            {
                return deviceInterface;
            }
        }

        /// <summary>
        /// Only logs if the port is already open, so settings passed in a later call take effect
        /// only after the port has been closed. No exception handling is done here: a failing Open,
        /// or Convert.ToInt32 on a non-numeric value, throws to the caller.
        /// </summary>
        public override bool Connect(Object connectionPropertiesObject)
        {
            String strLog = String.Empty;
            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string resultString = null;

            if (PnPDeviceInterface == null || PnPDeviceInterface.SerialConfiguration == null || String.IsNullOrEmpty(PnPDeviceInterface.SerialConfiguration.PortName))
            {
                strLog = "Unable to connect as interface is null or Serial Configuration is null or Port Name is null";

                Logger.LogMessage(LogGroup, strMethodName, strLog,
                    System.Diagnostics.TraceEventType.Error);

                return false;
            }

            if (PhoneSerialPort == null || !PhoneSerialPort.IsOpen)
            {
                Dictionary<string, string> connectionProperties = connectionPropertiesObject as Dictionary<string, string>;

                String portName = PnPDeviceInterface.SerialConfiguration.PortName;
                // A ComPort entry replaces the configured name when it is non-empty and not "-1";
                // for example, a value of "7" opens COM7.
                if (connectionProperties != null && connectionProperties.TryGetValue("ComPort", out resultString) && !String.IsNullOrEmpty(resultString) && !resultString.Equals("-1"))
                {
                    portName = "COM" + resultString;
                }


                PhoneSerialPort = new SerialPort(portName);

                // set default properties
                PhoneSerialPort.BaudRate = 9600;
                PhoneSerialPort.DataBits = 8;
                PhoneSerialPort.Parity = Parity.None;
                PhoneSerialPort.StopBits = StopBits.One;
                PhoneSerialPort.WriteTimeout = 5000;
                PhoneSerialPort.ReadTimeout = 5000;
                // ASCII is the default, and Write checks for it to decide whether to add a
                // carriage return.
                PhoneSerialPort.Encoding = Encoding.ASCII;

                // change properties if specified in connectionProperties Dictionary
                if (connectionProperties != null)
                {
                    // Only the five exact names below change the encoding. Any other value,
                    // including "ASCII", leaves it at ASCII. The comparison is case-sensitive, so
                    // "utf8" has no effect.
                    if (connectionProperties.TryGetValue("Encoding", out resultString))
                    {
                        if (resultString.Equals("BigEndianUnicode"))
                        {
                            PhoneSerialPort.Encoding = System.Text.Encoding.BigEndianUnicode;
                        }
                        else if (resultString.Equals("Unicode"))
                        {
                            PhoneSerialPort.Encoding = System.Text.Encoding.Unicode;
                        }
                        else if (resultString.Equals("UTF32"))
                        {
                            PhoneSerialPort.Encoding = System.Text.Encoding.UTF32;
                        }
                        else if (resultString.Equals("UTF7"))
                        {
                            PhoneSerialPort.Encoding = System.Text.Encoding.UTF7;
                        }
                        else if (resultString.Equals("UTF8"))
                        {
                            PhoneSerialPort.Encoding = System.Text.Encoding.UTF8;
                        }
                    }

                    if (connectionProperties.TryGetValue("BaudRate", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        PhoneSerialPort.BaudRate = Convert.ToInt32(resultString);
                    }

                    if (connectionProperties.TryGetValue("DataBits", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        PhoneSerialPort.DataBits = Convert.ToInt32(resultString);
                    }


                    if (connectionProperties.TryGetValue("Parity", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        // Enum.IsDefined with a string needs an exact, case-sensitive member name
                        // such as "Even" or "Odd". Numbers and other spellings are skipped
                        // silently, which keeps Parity.None.
                        if (Enum.IsDefined(typeof(System.IO.Ports.Parity), resultString))
                        {
                            PhoneSerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), resultString);
                        }
                    }

                    if (connectionProperties.TryGetValue("StopBits", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        // Same rule as for Parity: a name such as "Two" is accepted, and anything
                        // else keeps StopBits.One.
                        if (Enum.IsDefined(typeof(System.IO.Ports.StopBits), resultString))
                        {
                            PhoneSerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), resultString);
                        }
                    }

                    if (connectionProperties.TryGetValue("WriteTimeout", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        PhoneSerialPort.WriteTimeout = Convert.ToInt32(resultString);
                    }

                    if (connectionProperties.TryGetValue("ReadTimeout", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        PhoneSerialPort.ReadTimeout = Convert.ToInt32(resultString);
                    }

                    // Checked last, so a Timeout entry overrides both the WriteTimeout and
                    // ReadTimeout entries. Example: with ReadTimeout=2000 and Timeout=8000, both
                    // timeouts end up at 8000.
                    if (connectionProperties.TryGetValue("Timeout", out resultString) && !String.IsNullOrEmpty(resultString))
                    {
                        PhoneSerialPort.WriteTimeout = Convert.ToInt32(resultString);
                        PhoneSerialPort.ReadTimeout = PhoneSerialPort.WriteTimeout;
                    }
                }

                strLog = String.Format("Connecting to Serial Port with Name {0}", PnPDeviceInterface.SerialConfiguration.PortName);
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Information);

                PhoneSerialPort.Open();
            }
            else
            {
                Logger.LogMessage(LogGroup, strMethodName, "Serial port connection is already open.", System.Diagnostics.TraceEventType.Information);
            }

            return true;
        }

        /// <summary>
        /// Always returns true, and a failure to close is only logged as a warning. The port object
        /// is kept, so a later Connect sees IsOpen false and builds a new port.
        /// </summary>
        public override bool Disconnect()
        {
            String strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String strLog = String.Empty;

            if (PhoneSerialPort != null)
            {
                try
                {
                    PhoneSerialPort.Close();
                    strLog = String.Format("Successfully closed serial port {0}", PhoneSerialPort.PortName);
                    Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Verbose);
                }
                catch (Exception ex)
                {
                    strLog = String.Format("Error closing serial port {0}.  Error message = {1}", PhoneSerialPort.PortName, ex.Message);
                    Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Warning);
                }
            }

            return true;
        }

        /// <summary>
        /// Discards only bytes still held by the port driver, and needs a non-null port.
        /// </summary>
        public override bool Clear()
        {
            PhoneSerialPort.DiscardInBuffer();

            return true;
        }

        public override bool Write(String sBuffer, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;

            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strLog = String.Empty;

            // Connect is tried only when no port object exists, and it is called with no
            // properties, so the defaults apply.
            if (PhoneSerialPort == null && !Connect(null))
            {
                errCode = (int)PnPErrorCode.FailedConnectionToSerialCommPort;
                strLog = "Failed to connect to serial comm port";
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
                return false;
            }

            try
            {
                // A timeout of 0 falls back to the 5-second default.
                if (millisecondsTimeout == 0)
                {
                    PhoneSerialPort.WriteTimeout = 5000;
                }
                else
                {
                    PhoneSerialPort.WriteTimeout = millisecondsTimeout;
                }

                // Each branch compares by reference with the shared Encoding static properties
                // that Connect assigns, so any encoding Connect can set matches exactly one
                // branch.
                if (PhoneSerialPort.Encoding == System.Text.Encoding.ASCII)
                {
                    // Adds a carriage return unless the command already ends with one, so "AT" and
                    // "AT\r" send the same bytes. An empty string makes the index -1, which
                    // throws, ends in the catch block and gives a false result.
                    if (sBuffer[sBuffer.Length - 1] != '\r')
                    {
                        PhoneSerialPort.Write(sBuffer + '\r');
                    }
                    else
                    {
                        PhoneSerialPort.Write(sBuffer);
                    }
                }
                else if (PhoneSerialPort.Encoding == System.Text.Encoding.BigEndianUnicode)
                {
                    // Non-ASCII encodings are written as raw bytes with no terminator, so the
                    // caller must supply any line ending. Example: "AT" in BigEndianUnicode
                    // becomes the four bytes 00 41 00 54.
                    byte[] bytes = System.Text.Encoding.BigEndianUnicode.GetBytes(sBuffer);
                    PhoneSerialPort.Write(bytes, 0, bytes.Length);
                }
                else if (PhoneSerialPort.Encoding == System.Text.Encoding.Unicode)
                {
                    byte[] bytes = System.Text.Encoding.Unicode.GetBytes(sBuffer);
                    PhoneSerialPort.Write(bytes, 0, bytes.Length);
                }
                else if (PhoneSerialPort.Encoding == System.Text.Encoding.UTF32)
                {
                    byte[] bytes = System.Text.Encoding.UTF32.GetBytes(sBuffer);
                    PhoneSerialPort.Write(bytes, 0, bytes.Length);
                }
                else if (PhoneSerialPort.Encoding == System.Text.Encoding.UTF7)
                {
                    byte[] bytes = System.Text.Encoding.UTF7.GetBytes(sBuffer);
                    PhoneSerialPort.Write(bytes, 0, bytes.Length);
                }
                else if (PhoneSerialPort.Encoding == System.Text.Encoding.UTF8)
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sBuffer);
                    PhoneSerialPort.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                errCode = (int)PnPErrorCode.SerialCommunicationSendDataGenericExceptionError;
                errMsg = ex.Message;
                strLog = String.Format("Send data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
            }

            if (errCode == 0)
            {
                errCode = (int)PnPErrorCode.UnknownSendDataError;
            }

            return false;
        }

        public override bool Read(int millisecondsTimeout, int nBytesToRead, out string sBuffer, out string errMsg, out int errCode)
        {
            // Passes no calculator, so the loop below stops on nBytesToRead alone.
            return Read(millisecondsTimeout, nBytesToRead, null, out sBuffer, out errMsg, out errCode);
        }

        /// <summary>
        /// Reads byte chunks, converts each one with Conversion.AsciiBytesToHexString and joins the
        /// strings. Without func, it stops once nBytesToRead bytes have arrived. With func, the
        /// first chunk's string goes to func once, and the result becomes the byte total to reach.
        /// A timed-out port Read throws, which makes the method return false and drops the data
        /// gathered so far. Example: nBytesToRead 10 with no func, and chunks of 4 and 6 bytes,
        /// give a total of 10 and the loop ends.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, PnPDeviceTransport.CalculateDataToExpect func, out string sBuffer, out string errMsg, out int errCode)
        {
            sBuffer = String.Empty;
            errMsg = String.Empty;
            errCode = 0;

            // A count of zero or less reads in chunks of up to 255 bytes.
            int nBytesToAlloc = nBytesToRead;
            if (nBytesToAlloc <= 0)
            {
                nBytesToAlloc = 255;
            }

            byte[] cbBuf = null;

            String strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String strLog = String.Empty;
            int cbCountIn = 0;
            // -1 means the total is not known yet. It keeps the loop running until func replaces
            // it; if func itself returns -1, reading goes on until a read times out.
            int dataExpectedTotal = -1;
            int dataReceivedTotal = 0;
            String tempstr = null;
            bool calculateDataNotSent = true;

            StringBuilder sbBuffer = new StringBuilder("");

            if (func == null)
            {
                // Negative counts become 0, and that still reads exactly one chunk because the
                // loop is do-while.
                dataExpectedTotal = Math.Max(nBytesToRead, 0);
            }

            try
            {
                // SerialPort.Read blocks until at least one byte arrives or the timeout expires.
                // On timeout it throws, which is reported as error SerialCommunicationReadDataGenericExceptionError.
                PhoneSerialPort.ReadTimeout = millisecondsTimeout;

                do
                {
                    // A fresh buffer of nBytesToAlloc bytes on each pass; the number of bytes
                    // actually read is passed to the conversion with it.
                    cbBuf = new byte[nBytesToAlloc];

                    cbCountIn = PhoneSerialPort.Read(cbBuf, 0, nBytesToAlloc);
                    dataReceivedTotal += cbCountIn;
                    tempstr = Conversion.AsciiBytesToHexString(cbBuf, cbCountIn);
                    sbBuffer.Append(tempstr);

                    if ((func != null)  && (calculateDataNotSent))
                    {
                        // dataExpectedTotal is compared with raw byte counts, while func gets the
                        // converted string of the first chunk only; later chunks never reach func.
                        dataExpectedTotal = func(tempstr);
                        calculateDataNotSent = false;
                    }
                } while (dataReceivedTotal < dataExpectedTotal || dataExpectedTotal == -1);

                sBuffer = sbBuffer.ToString();

                return true;
            }
            catch (Exception ex)
            {
                errCode = (int)PnPErrorCode.SerialCommunicationReadDataGenericExceptionError;
                errMsg = ex.Message;
                strLog = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
            }

            return false;
        }

        /// <summary>
        /// Collects raw bytes by polling BytesToRead until a completion rule is met or the
        /// stopwatch passes millisecondsTimeout, then packs them into dataRead. A null port returns
        /// false with dataRead null and errCode 0. On timeout, dataRead still holds whatever
        /// arrived, along with the false result and an error code.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int expectedTotalBytesToRead, 
                                    byte stopByte, out List<List<byte>> dataRead,
                                    out string errMsg, out int errCode)
        {
            bool bDone = false;
            String strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String strLog = String.Empty;
            errMsg = String.Empty;
            errCode = 0;
            int readIterations = 0;
            int totalReceived = 0;
            int stopFlagPos = 0;
            // Starting buffer size is expectedTotalBytesToRead when that is positive, else 1024.
            // It grows to BytesToRead when more bytes than that are waiting.
            int allocLength = 1024;
            if (expectedTotalBytesToRead > 0)
            {
                allocLength = expectedTotalBytesToRead;
            }
            List<byte> bytesReceived = new List<byte>(allocLength);
            byte[] cbBuf = new byte[allocLength];
            dataRead = null;

            Stopwatch sw = new Stopwatch();
            

            try
            {
                if (PhoneSerialPort == null)
                {
                    return false;
                }

                PhoneSerialPort.ReadTimeout = millisecondsTimeout;

                sw.Start();

                while (!bDone && sw.ElapsedMilliseconds < millisecondsTimeout)
                {
                    // Nothing is waiting, so the loop sleeps 2 ms and checks the clock again. An
                    // idle port therefore ends the loop at the timeout with bDone false.
                    if (PhoneSerialPort.BytesToRead == 0)
                    {
                        System.Threading.Thread.Sleep(2);
                        continue;
                    }

                    // Grows the scratch buffer so that one Read can take everything that is
                    // waiting.
                    if (PhoneSerialPort.BytesToRead > allocLength)
                    {
                        allocLength = PhoneSerialPort.BytesToRead;
                        cbBuf = new byte[allocLength];
                    }

                    // BytesToRead was non-zero, so Read returns the bytes already available
                    // instead of waiting for allocLength of them.
                    int bytesReceivedThisIteration = PhoneSerialPort.Read(cbBuf, 0, allocLength);
                    readIterations++;
                    totalReceived += bytesReceivedThisIteration;

                    for (int ndx = 0; ndx < bytesReceivedThisIteration; ndx++)
                    {
                        bytesReceived.Add(cbBuf[ndx]);
                    }

                    //completed when
                    //      no extra bytes on buffer when no stop byte requested and no expected total bytes requested OR
                    //      stop byte requested and found one on this read operation OR
                    //      "expected total bytes to read" greater than 0 and the number of bytes read so far is greater than or equal to that requested
                    //note set bDone at end of loop body rather than in the while condition
                    if (stopByte == 0 && expectedTotalBytesToRead <= 0)
                    {
                        // With neither a stop byte nor a count, the read ends as soon as the
                        // buffer is empty right after a read, so a gap between chunks of a reply
                        // ends it.
                        if (PhoneSerialPort.BytesToRead == 0)
                        {
                            bDone = true;
                        }
                    }
                    else if (stopByte > 0)
                    {
                        // Searches cbBuf from its start for stopByte. The position found is used
                        // after the loop to decide whether there is a single packet.
                        stopFlagPos = Array.IndexOf(cbBuf, stopByte, 0);
                        if (stopFlagPos >= 0)
                        {
                            //stop flag found
                            bDone = true;
                        }
                    }
                    else if (totalReceived >= expectedTotalBytesToRead)
                    {
                        // Byte-count rule, reached only when stopByte is 0 and a positive count
                        // was given.
                        bDone = true;
                    }
                }

                // Example: "OK\n" with stopByte 10, arriving in one 3-byte read, gives
                // readIterations 1 and stopFlagPos 2, which equals totalReceived - 1, so the
                // result is one list of 3 bytes. Any stop byte other than 10, including 0, also
                // yields a single list.
                if ((readIterations == 1 && stopFlagPos == totalReceived - 1)
                        || (stopByte != 10))
                {
                    //there is only one response packet and it ends with the stop flag
                    //OR we're not waiting for the line feed terminator
                    //this can be treated as a raw "isolated" response and there's no need
                    //to go through the process of splitting up the returned data
                    dataRead = new List<List<byte>>(1);
                    dataRead.Add(bytesReceived);
                }
                else
                {
                    //there may be more than one response packet returned
                    //the split function is designed to handle extra logs sent by the transport
                    dataRead = ByteListExtension.Split(bytesReceived, stopByte, 5);
                }

                // Picks the error by cause: nothing received, stop byte never found, fewer bytes
                // than expected, or else an unknown error.
                if (!bDone)
                {
                    if (totalReceived == 0)
                    {
                        errCode = (int)PnPErrorCode.NoDataRead;
                        errMsg = "Timed out due to no data read";
                    }
                    else if (stopByte > 0)
                    {
                        errCode = (int)PnPErrorCode.StopFlagNotFoundInResponseData;
                        errMsg = "Timed out due to stop flag 0x" + stopByte.ToString("X") + " not found in received data";
                    }
                    else if (totalReceived < expectedTotalBytesToRead)
                    {
                        errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
                        errMsg = "Time out reached before reading expected total bytes to read of " + expectedTotalBytesToRead.ToString() + "; only read " + totalReceived.ToString() + "bytes";
                    }
                    else
                    {
                        errCode = (int)PnPErrorCode.UnknownReadDataError;
                        errMsg = "Unknown error";
                    }

                    strLog = String.Format("{0}\tReceive data error: {1}", strMethodName, errMsg);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown inside the loop leaves dataRead null, because it is only
                // filled after the loop ends.
                errCode = (int)PnPErrorCode.SerialCommunicationReadDataGenericExceptionError;
                errMsg = ex.Message;
                strLog = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);

                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
            }

            return false;
        }

    }
}
