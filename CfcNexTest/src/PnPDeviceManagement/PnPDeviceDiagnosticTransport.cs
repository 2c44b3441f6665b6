/*
 * Opens a serial port as a Win32 device file and exchanges raw bytes with the device through a
 * FileStream over that handle. Create builds an instance from a device interface and derives the
 * device path from its port name; Connect then checks the serial configuration, closes any earlier
 * handle, opens the port and sets read timeouts that make reads return at once. Write and Read
 * share the handle and stream fields set by Connect, so Connect must succeed first. Each of them
 * checks the handle before any I/O, and failures come back as a false result plus error details
 * instead of exceptions. Reads poll in loops bounded by a Stopwatch until enough data, a stop byte
 * or the timeout is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.Threading;
using System.Security.Permissions;
using Pritatro.DraleBex.Conversions;
using LoggingLibrary;

namespace PnPDeviceManagement
{
    public class PnPDeviceDiagnosticTransport: PnPDeviceTransport
    {
        #region Variables
        /// <summary>
        /// Shared by all instances; LogGroup resolves through reflection to this class's name, so
        /// every log entry from this type is grouped under it.
        /// </summary>
        static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();
        static string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Set by Create to the Win32 device namespace form of the port name, e.g. "COM12" becomes
        /// "\\.\COM12", which CreateFile needs for ports numbered above 9.
        /// </summary>
        private string devicePath;
        /// <summary>
        /// Stays null until Connect gets a handle; Write and the Read overloads treat null or
        /// invalid as "not connected".
        /// </summary>
        private SafeFileHandle transportHandle;
        /// <summary>
        /// Created only when Connect succeeds, over transportHandle; all data transfer goes through
        /// this stream.
        /// </summary>
        private FileStream transportDataStream;
        private NativeOverlapped inputOutputOverlapped;
        #endregion

        #region Properties
        /// <summary>
        /// Reads the calling thread's Win32 last error on each access, so its value reflects the
        /// most recent Win32 call made on this thread at the moment it is read.
        /// </summary>
        public int LastErrorCode
        {
            get
            {
                return Win32Api.GetLastError();
            }
        }

        public PnPDeviceInterface PnPDeviceInterface { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null for a null interface. If reading the port name throws (for example when
        /// SerialConfiguration is null), the exception is logged and the transport built at that
        /// point is still returned, with PnPDeviceInterface set and devicePath left null.
        /// </summary>
        internal static PnPDeviceDiagnosticTransport Create(PnPDeviceInterface devInterface)
        {
            PnPDeviceDiagnosticTransport transport = null;

            if (devInterface == null)
            {
                return null;
            }
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;
            try
            {
                transport = new PnPDeviceDiagnosticTransport();
                transport.PnPDeviceInterface = devInterface;
                transport.devicePath = "\\\\.\\" + devInterface.SerialConfiguration.PortName;
                logMessage = String.Format("Created diagnostic transport for port {0}", devInterface.SerialConfiguration.PortName);
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Verbose);
            }
            catch (Exception ex)
            {
                logMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
            }
            return transport;
        }

        /// <summary>
        /// The properties object is expected to be a Dictionary&lt;string, string&gt;; any other
        /// type becomes null through the "as" cast and is passed on as is. The interface, its
        /// serial configuration and its port name are checked in that order, and the first missing
        /// one records its PnPErrorCode and returns false without touching the port.
        /// </summary>
        public override bool Connect(object connectionPropertiesObject)
        {
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;
            Dictionary<string, string> connectionProperties = connectionPropertiesObject as Dictionary<string, string>;
            if (this.PnPDeviceInterface== null)
            {
                logMessage = "Cannot find any device with 'Diagnostic' interface type to connect to.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, (int)PnPErrorCode.NoInterfaceFoundToConnectTo, logMessage);
                return false;
            }

            if (this.PnPDeviceInterface.SerialConfiguration == null)
            {
                logMessage = "Serial configuration is not defined for the 'Diagnostic' interface.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, (int)PnPErrorCode.SerialConfigurationIsNotDefinedForInterface, logMessage);
                return false;
            }

            if (String.IsNullOrEmpty(this.PnPDeviceInterface.SerialConfiguration.PortName))
            {
                logMessage = "Port name is not defined in the serial configuration for the device 'Diagnostic' interface.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, (int)PnPErrorCode.PortNameIsNotDefined, logMessage);
                return false;
            }

            // Check to see if port is already opened.  Close it if it is.
            Disconnect();

            logMessage = String.Format("Connecting to device on serial diagnostic port '{0}'...", this.PnPDeviceInterface.SerialConfiguration.PortName);
            Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Verbose);
            // FileMode.Open maps to OPEN_EXISTING, so a port that does not exist fails here. Flags
            // of 0 request synchronous, non-overlapped I/O, so each FileStream call blocks only as
            // long as the comm timeouts allow.
            IntPtr hFile = Win32Api.CreateFile(devicePath,
                                           Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE,
                                           FileShare.ReadWrite | FileShare.Write,
                                           IntPtr.Zero,
                                           FileMode.Open,
                                           0,
                                           IntPtr.Zero);

            // Success is judged by the last error code being zero; the handle is wrapped with
            // ownsHandle true, so closing the SafeFileHandle also closes the OS handle.
            if (LastErrorCode == 0)
            {
                transportHandle = new SafeFileHandle(hFile, true);
            }

            if (LastErrorCode == 0 && !transportHandle.IsInvalid)
            {
                // Successfully obtained the file handle for communications with the device.
                transportDataStream = new FileStream(transportHandle, FileAccess.ReadWrite);
                // ReadIntervalTimeout at MAXDWORD with both read total values at 0 makes ReadFile
                // return at once with whatever bytes are already buffered, possibly none, which is
                // why the Read methods poll against their own timeouts. Writes time out after 1 ms
                // per byte plus 50 ms, e.g. 70 ms for a 20-byte write.
                Win32Api.COMMTIMEOUTS timeouts;
                // Set the timeouts to immediate timeout.
                timeouts.ReadIntervalTimeout = uint.MaxValue;
                timeouts.ReadTotalTimeoutConstant = 0;
                timeouts.ReadTotalTimeoutMultiplier = 0;
                timeouts.WriteTotalTimeoutMultiplier = 1;
                timeouts.WriteTotalTimeoutConstant = 50;
                Win32Api.SetCommTimeouts(hFile, ref timeouts);

                // Reset the input/output overlapped structure
                inputOutputOverlapped.OffsetHigh = 0;
                inputOutputOverlapped.OffsetLow = 0;
                inputOutputOverlapped.EventHandle = IntPtr.Zero;
                inputOutputOverlapped.InternalHigh = IntPtr.Zero;
                inputOutputOverlapped.InternalLow = IntPtr.Zero;
            }
            else
            {
                // A nonzero Win32 error is passed on as the errCode itself, with its system
                // message text taken from Win32Exception.
                if (LastErrorCode != 0)
                {
                    Win32Exception win32Exception = new Win32Exception(LastErrorCode);
                    logMessage = String.Format("Failed to connect to device '{0}'.  Error Message = '{1}'; Error code = {2}",
                        devicePath, win32Exception.Message, LastErrorCode);
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                    PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, LastErrorCode, logMessage);
                    return false;
                }
                else if (transportHandle.IsInvalid)
                {
                    // A zero error code with an invalid handle is reported with the InvalidHandle
                    // code instead of a Win32 code.
                    logMessage = String.Format("Failed to connect to device '{0}'.  Invalid transport handle.", devicePath);
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                    PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, (int)PnPErrorCode.InvalidHandle, logMessage);
                    return false;

                }
            }

            return true;
        }

        /// <summary>
        /// Closes the handle if one was ever created and returns true in every case; an exception
        /// from Close is only logged as a warning. The log messages read
        /// PnPDeviceInterface.SerialConfiguration.PortName.
        /// </summary>
        public override bool Disconnect()
        {
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;
            if (transportHandle != null)
            {
                try
                {
                    transportHandle.Close();
                    logMessage = String.Format("Successfully closed serial diagnostic port {0}", this.PnPDeviceInterface.SerialConfiguration.PortName);
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Verbose);
                }
                catch (Exception ex)
                {
                    logMessage = String.Format("Error closing serial diagnostic port {0}.  Error message = {1}", this.PnPDeviceInterface.SerialConfiguration.PortName,
                        ex.Message);
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Warning);
                }
            }
            return true;
        }

        /// <summary>
        /// Flushes any data buffered in the FileStream out to the port; it returns true even when
        /// no stream exists.
        /// </summary>
        public override bool Clear()
        {
            if (transportDataStream != null)
            {
                transportDataStream.Flush();
            }
            return true;
        }

        /// <summary>
        /// Sends the whole array in one stream write, bounded by the write timeouts set in Connect.
        /// When no valid handle exists, errCode is set but errMsg stays empty and nothing is
        /// written.
        /// </summary>
        public override bool Write(byte[] dataToWrite, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            bool sendDataStatus = false;
            errMsg = String.Empty;
            errCode = 0;
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;

            if (transportHandle == null || (transportHandle != null && transportHandle.IsInvalid))
            {
                errCode = (int)PnPErrorCode.NoInterfaceFoundToSendDataTo;
                logMessage = "No serial diagnostic interface found to send data to.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                return false;
            }

            try
            {
                // Write diagnostic data
                transportDataStream.Write(dataToWrite, 0, dataToWrite.Length);
                // Reached only if the stream write did not throw.
                sendDataStatus = true;
            }
            catch (Exception ex)
            {
                sendDataStatus = false;
                errCode = (int)PnPErrorCode.SerialCommunicationSendDataGenericExceptionError;
                errMsg = ex.Message;
                logMessage = String.Format("Send data error: Exception Message = {0}, Stack Trace = {1}",
                    ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
            }

            return sendDataStatus;
        }

        /// <summary>
        /// sBuffer holds hex text that is turned into bytes and sent through the byte-array
        /// overload, so both overloads report errors the same way.
        /// </summary>
        public override bool Write(string sBuffer, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            byte[] data = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray(sBuffer);
            return Write(data, millisecondsTimeout, out errMsg, out errCode);
        }

        /// <summary>
        /// Passing no calculator makes nBytesToRead the target count for the loop.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, out string sBuffer, out string errMsg, out int errCode)
        {
            return Read(millisecondsTimeout, nBytesToRead, null, out sBuffer, out errMsg, out errCode);
        }
        /// <summary>
        /// Collects the received bytes as a hex string in sBuffer. The target count is
        /// nBytesToRead, or, when func is supplied, what func returns for the hex text of the first
        /// chunk read.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, CalculateDataToExpect func, out string sBuffer, out string errMsg, out int errCode)
        {
            bool receiveDataStatus = false;
            sBuffer = String.Empty;
            errMsg = String.Empty;
            errCode = 0;

            // Chunk size per read; a value of 0 or less falls back to 255 bytes.
            int readLength = nBytesToRead;
            if (readLength <= 0)
            {
                readLength = 255;
            }

            byte[] inputDataBuffer = null;
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;
            int bytesJustRead = 0;
            int totalBytesRead = 0;
            // -1 marks "target unknown", so the loop cannot end on byte count and only ends on the
            // timeout. With no func and nBytesToRead of -1, for example, the loop keeps reading
            // for the full timeout.
            int totalBytesExpected = -1;
            string inputDataString = null;
            // Ensures func is consulted once only, on the first chunk, even if that chunk is
            // empty.
            bool calculating = true;

            StringBuilder totalInputMsg = new StringBuilder("");

            Stopwatch stopWatch = new Stopwatch();

            // Without a calculator a nBytesToRead of 0 gives a target of 0, so the loop stops
            // after the first read whatever arrives.
            if (func == null)
            {
                totalBytesExpected = nBytesToRead;
            }

            if (transportHandle == null || (transportHandle != null && transportHandle.IsInvalid))
            {
                errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                logMessage = "No serial diagnostic interface found to read data from.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                return false;
            }

            try
            {
                // The do-while always performs at least one read, even when millisecondsTimeout is
                // 0 or less.
                stopWatch.Start();
                do
                {
                    // Read diagnostic data
                    inputDataBuffer = new byte[readLength];
                    // Returns at once because of the timeouts set in Connect, often with 0 bytes,
                    // so the loop polls until the deadline.
                    bytesJustRead = transportDataStream.Read(inputDataBuffer, 0, readLength);

                    totalBytesRead += bytesJustRead;

                    // Only the bytes actually read in this pass are converted, so the rest of the
                    // fresh buffer is never appended.
                    inputDataString = Conversion.AsciiBytesToHexString(inputDataBuffer, bytesJustRead);
                    totalInputMsg.Append(inputDataString);

                    if ((func != null) && calculating)
                    {
                        totalBytesExpected = func(inputDataString);
                        calculating = false;
                    }

                    // Example: a target of 10 with chunks of 4 and then 6 bytes gives 10 after the
                    // second read, which ends the loop.
                    if ((totalBytesRead >= totalBytesExpected) && (totalBytesExpected != -1))
                    {
                        break;
                    }

                } while (stopWatch.ElapsedMilliseconds < millisecondsTimeout);
                sBuffer = totalInputMsg.ToString();
                // Outcome: no bytes at all is NoDataRead, fewer bytes than a known target is the
                // timeout error, and anything else, including reading more than the target, counts
                // as success.
                if (totalBytesRead == 0)
                {
                    errCode = (int)PnPErrorCode.NoDataRead;
                    errMsg = "Timed out due to no data read";
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                }
                else if ((totalBytesRead < totalBytesExpected) && (totalBytesExpected > -1))
                {
                    errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
                    errMsg = "Time out reached before reading expected total bytes to read of " + totalBytesExpected.ToString() +
                        "; only read " + totalBytesRead.ToString() + "bytes";
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                }
                else
                {
                    receiveDataStatus = true;
                }
            }
            catch (Exception ex)
            {
                errCode = (int)PnPErrorCode.SerialCommunicationReadDataGenericExceptionError;
                errMsg = ex.Message;
                logMessage = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}",
                    ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
            }
            return receiveDataStatus;
        }

        /// <summary>
        /// Reads until a chunk contains stopByte, when stopByte is nonzero, or until the running
        /// total reaches expectedTotalBytesToRead when stopByte is 0. The collected bytes are
        /// returned as one or more lists.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int expectedTotalBytesToRead, Byte stopByte, out List<List<byte>> dataRead, out string errMsg, out int errCode)
        {
            bool receiveDataStatus = false;
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            string logMessage = String.Empty;
            errMsg = String.Empty;
            errCode = 0;
            int readCount = 0;
            int totalBytesRead = 0;
            int stopIndex = 0;

            // Chunk size is the expected total when positive, otherwise 1024 bytes.
            int readLength = 1024;
            if (expectedTotalBytesToRead > 0)
            {
                readLength = expectedTotalBytesToRead;
            }

            List<Byte> dataReceived = new List<Byte>(readLength);
            Byte[] dataReceivedSinceLastRead = new Byte[readLength];
            dataRead = null;

            Stopwatch stopWatch = new Stopwatch();

            if (transportHandle == null || (transportHandle != null && transportHandle.IsInvalid))
            {
                errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                logMessage = "No serial diagnostic interface found to read data from.";
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                return false;
            }

            try
            {
                stopWatch.Start();
                while (!receiveDataStatus && stopWatch.ElapsedMilliseconds < millisecondsTimeout)
                {
                    // Each pass refills the same array from index 0, and only the first
                    // bytesJustRead bytes are copied into dataReceived.
                    int bytesJustRead = transportDataStream.Read(dataReceivedSinceLastRead, 0, readLength);
                    readCount++;
                    totalBytesRead += bytesJustRead;

                    for (int i = 0; i < bytesJustRead; i++)
                    {
                        dataReceived.Add(dataReceivedSinceLastRead[i]);
                    }

                    if (stopByte > 0)
                    {
                        stopIndex = Array.IndexOf(dataReceivedSinceLastRead, stopByte, 0);
                        if (stopIndex >= 0)
                        {
                            receiveDataStatus = true;
                        }
                    }
                    else
                    {
                        // With stopByte 0 and an expected total of 0 or less, the first read
                        // always satisfies this, even if it returned nothing.
                        if (totalBytesRead >= expectedTotalBytesToRead)
                        {
                            receiveDataStatus = true;
                        }
                    }
                }
                // Example: one read of 5 bytes whose last byte, at index 4, is the stop byte gives
                // stopIndex 4 equal to 5 - 1, so the data is returned as a single list. Any other
                // case goes to the Split extension with the stop byte.
                if ((readCount == 1) && ((stopIndex == totalBytesRead - 1) || (stopByte == 0)))
                {
                    dataRead = new List<List<byte>>(1);
                    dataRead.Add(dataReceived);
                }
                else
                {
                    dataRead = (dataReceived).Split(stopByte, 5);
                }

                // Timeout causes are checked in order: nothing read, stop byte not seen, short of
                // the expected total, then a generic unknown error.
                if (!receiveDataStatus)
                {
                    if (totalBytesRead == 0)
                    {
                        errCode = (int)PnPErrorCode.NoDataRead;
                        errMsg = "Timed out due to no data read";
                    }
                    else if (stopByte > 0)
                    {
                        errCode = (int)PnPErrorCode.StopFlagNotFoundInResponseData;
                        errMsg = "Timed out due to stop flag 0x" + stopByte.ToString("X") + " not found in received data";
                    }
                    else if (totalBytesRead < expectedTotalBytesToRead)
                    {
                        errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
                        errMsg = "Time out reached before reading expected total bytes to read of " + expectedTotalBytesToRead.ToString() +
                            "; only read " + totalBytesRead.ToString() + "bytes";
                    }
                    else
                    {
                        errCode = (int)PnPErrorCode.UnknownReadDataError;
                        errMsg = "Unknown error";
                    }
                    logMessage = String.Format("{0}\tReceive data error: {1}",
                        logMethodName, errMsg);
                    Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
                }
                else
                {
                    // dataRead is already filled above, so a successful read returns it with
                    // errCode 0.
                    return true;
                }

            }

            catch (Exception ex)
            {
                // On an exception dataRead may still be null, because it is only assigned after
                // the read loop finishes.
                errCode = (int)PnPErrorCode.SerialCommunicationReadDataGenericExceptionError;
                errMsg = ex.Message;
                logMessage = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}",
                                ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, logMessage, TraceEventType.Error);
            }
            return false;
        }
        #endregion
    }
}
