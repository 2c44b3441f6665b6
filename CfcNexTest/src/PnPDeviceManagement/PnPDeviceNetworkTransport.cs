/*
 * Provides a TCP socket transport to one PnP device, reached at the IP address held by its
 * PnPDeviceInterface. Create builds an instance around a device interface, and Connect opens the
 * single socket, retrying a configurable number of times. Write and the Read overloads share that
 * socket. Write reconnects by itself when the socket is null, but the Read overloads fail instead.
 * A connection reset or network-down socket error during any send or receive calls Disconnect, so
 * the next Write opens a fresh connection. Failures are reported through errMsg/errCode out
 * parameters and logged, never thrown, except for bad numeric values in Connect's properties.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Pritatro.DraleBex.Conversions;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LoggingLibrary;
using System.Diagnostics;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Helper class provides basic communication functionality (send, read, clear) for ethernet transport interface
    /// </summary>
    public class PnPDeviceNetworkTransport : PnPDeviceTransport
    {
        /// <summary>
        /// One logging proxy is shared by all instances.
        /// </summary>
        private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();

        /// <summary>
        /// Evaluated once in the static initializer, so every log entry is grouped under this
        /// class's own name.
        /// </summary>
        private static String LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// List of each component property and value stored as a key-value pair 
        /// </summary>
        private Dictionary<String, String> properties = null;

        /// <summary>
        /// Property to store PortNumber of the Network transport
        /// </summary>
        public Int32 PortNumber { get; internal set; }

        /// <summary>
        /// Critical Interface for PnP Device Communications over Network Transport
        /// </summary>
        private PnPDeviceInterface deviceInterface = null;

        /// <summary>
        /// socket instamce to communicate to the phone
        /// </summary>
        private Socket PhoneCommunicationSocket = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="PnPDeviceNetworkTransport"/> class.
        /// </summary>
        private PnPDeviceNetworkTransport()
            : base()
        {
            // Only this constructor sets the default port of 11000. Instances built by the other
            // constructor keep the Int32 default of zero until Connect reads a "PortNumber"
            // property.
            PortNumber = 11000;
        }

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="devInterface">Device interface used for the network connection</param>
        /// <param name="props">List of generic key-value pairs passed via this constructor</param>
        private PnPDeviceNetworkTransport(PnPDeviceInterface devInterface, Dictionary<String, String> props)
        {
            // The properties dictionary stored next is not read by any method in this class.
            deviceInterface = devInterface;
            // stash off the properties
            properties = props;
        }

        #region Properties
        /// <summary>
        /// Property that retrieves the PnPDeviceInterface instance for this network transport
        /// </summary>
        public PnPDeviceInterface PnPDeviceInterface
        {
            // Connect checks this for null before using it, so a transport without an interface
            // simply fails to connect.
            get { return deviceInterface; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Public method to make a connection to a device. Port number, timeouts, attempts and
        /// coordination may be given in the connection properties dictionary.
        /// </summary>
        /// <param name="connectionPropertiesObject">The connection properties.</param>
        /// <returns></returns>
        public override bool Connect(Object connectionPropertiesObject)
        {
            
           string methodName = MethodInfo.GetCurrentMethod().Name;
           string message = string.Empty;
           // These keep the error from the most recent failed attempt, so only the last failure is
           // reported after the retry loop ends.
           int errCode = 0;
           string errMsg = null;

            // This early exit returns false without logging and without writing error details into
            // the connection properties.
            if (PnPDeviceInterface == null ||
                PnPDeviceInterface.NetworkConfiguration == null ||
                String.IsNullOrEmpty(PnPDeviceInterface.NetworkConfiguration.IPAddress))
            {
                return false;
            }

            bool connectionSuccessful = false;

            // Defaults are 3 attempts, a 3000 ms pause after each failure and a 10000 ms connect
            // timeout. The timeout used after a failure starts equal to the first timeout.
            int connectAttempts = 3;
            int connectToConnectionFailedDelayMilliseconds = 3000;
            int connectTimeoutMilliSeconds = 10*1000;
            int connectTimeoutAfterFailedMilliSeconds = connectTimeoutMilliSeconds;

            // Synchronous mode uses the blocking Connect, which ignores both timeout values. Only
            // asynchronous mode waits for a bounded time.
            bool isSynchronousCoordination = true;

            // A null or non-dictionary argument, as passed by write when it reconnects, keeps
            // every default. PortNumber still keeps whatever value an earlier call stored on the
            // instance.
            Dictionary<string, string> connectPropertyDictionary = connectionPropertiesObject as Dictionary<string, string>;
            if (connectPropertyDictionary != null)
            {
                String str = String.Empty;
                if (connectPropertyDictionary.TryGetValue("PortNumber", out str) && !String.IsNullOrEmpty(str))
                {
                    // Parsing happens before the try block, so a non-numeric port, timeout,
                    // attempt count or delay throws out of Connect instead of returning false.
                    this.PortNumber = int.Parse(str);
                }

                if (connectPropertyDictionary.TryGetValue("Timeout", out str) &&
                    !string.IsNullOrEmpty(str))
                {
                    connectTimeoutMilliSeconds = Convert.ToInt32(str);
                }

                // Without "TimeoutAfterFailure", the retry timeout follows the possibly overridden
                // "Timeout". For example, {"Timeout":"5000"} gives 5000 ms for both the first
                // attempt and the retries.
                if (connectPropertyDictionary.TryGetValue("TimeoutAfterFailure", out str) &&
                    !string.IsNullOrEmpty(str))
                {
                    connectTimeoutAfterFailedMilliSeconds = Convert.ToInt32(str);
                }
                else
                {
                    connectTimeoutAfterFailedMilliSeconds = connectTimeoutMilliSeconds;
                }
                if (connectPropertyDictionary.TryGetValue("Attempts", out str) &&
                    !string.IsNullOrEmpty(str))
                {
                    // The do-while loop always runs at least once. "Attempts" values of 0 or 1
                    // therefore both give exactly one try, and 3 gives three.
                    connectAttempts = Convert.ToInt32(str);
                }

                if (connectPropertyDictionary.TryGetValue("DelayBetweenAttempts", out str) &&
                   !string.IsNullOrEmpty(str))
                {
                    connectToConnectionFailedDelayMilliseconds = Convert.ToInt32(str);
                }

                if (connectPropertyDictionary.TryGetValue("Coordination", out str) &&
                    !string.IsNullOrEmpty(str))
                {
                    // The comparison ignores case. Any other non-empty value selects synchronous
                    // coordination.
                    if (str.ToLower() == "asynchronous")
                    {
                       isSynchronousCoordination = false;
                    }
                    else
                    {
                        isSynchronousCoordination = true;
                    }
                }
             }

            do
            {
               IPAddress ipAdd = null;
               try
               {
                  // Called on every attempt with one minute, given in milliseconds, before the
                  // address is read. A changed address is therefore picked up on retries.
                  PnPDeviceInterface.RefreshUntilValidIpAddress(1000*60);
                  // An unparsable address throws FormatException, which the generic catch below
                  // records as a failed attempt.
                  ipAdd = IPAddress.Parse(PnPDeviceInterface.NetworkConfiguration.IPAddress);
                  IPEndPoint remoteEP = new IPEndPoint(ipAdd, PortNumber);

                  // Disconnect always leaves the field null, so the check below creates a new
                  // socket on every attempt instead of reusing one.
                  Disconnect();

                  if (PhoneCommunicationSocket == null)
                  {
                     // create an instance of Socket class
                     PhoneCommunicationSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                     PhoneCommunicationSocket.Blocking = true;
                  }

                  message=string.Format("Attempting Socket connection {0} for dbcc name {1} ", remoteEP.ToString(), deviceInterface.PnPDbccName);
 				  Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Verbose);

                  if (isSynchronousCoordination)
                  {
                     PhoneCommunicationSocket.Connect(remoteEP);
                  }
                  else
                  {
                     // The result of the wait is not used. Whether the connection succeeded is
                     // decided by Connected below, so an expired wait counts as a failed attempt.
                     PhoneCommunicationSocket.BeginConnect(remoteEP, null, null).AsyncWaitHandle.WaitOne(connectTimeoutMilliSeconds,true);
                  }
                  

                  if (PhoneCommunicationSocket != null)
                  {
                     // Connected reflects the outcome of the connect call just made, in either
                     // mode.
                     connectionSuccessful = PhoneCommunicationSocket.Connected;
                     if (connectionSuccessful)
                     {
                        message = string.Format("Socket connection '{0}' PASSED for dbcc name '{1}'", PhoneCommunicationSocket.RemoteEndPoint.ToString(), deviceInterface.PnPDbccName);
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Verbose);
                     }
                     else
                     {
                        errCode = (int)PnPErrorCode.FailedConnectionToSocketDueToSocketConnectionReturnedStatusFailure;
                        errMsg = String.Format("Socket connection '{0}' FAILED due to socket connection returned status failure for dbcc name '{1}'.", PhoneCommunicationSocket.RemoteEndPoint.ToString(), deviceInterface.PnPDbccName);
                        Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                     }
                  }
                  else
                  {
                     connectionSuccessful = false;
                     errCode = (int)PnPErrorCode.FailedConnectionToSocketDueToSocketConnectionFailedToCreate;
                     errMsg = String.Format("Socket connection FAILED due to socket failed to create for dbcc name '{0}'.", deviceInterface.PnPDbccName);
                     Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                  }
               }
               catch (ArgumentNullException ArgNullEx)
               {
                  errCode = (int)PnPErrorCode.FailedConnectionToSocketDueToArgumentNullExceptionError;
                  errMsg = String.Format("ArgumentNullException: {0}", ArgNullEx.Message);
                  message=string.Format("ArgumentNullException Message {0}, Stack Trace {1}",ArgNullEx.Message,ArgNullEx.StackTrace);
                  Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);

               }
               catch (SocketException sktEx)
               {
                  // ipAdd is still null when the exception arose before the address was parsed, so
                  // the message shows UNKNOWN in that case.
                  if (ipAdd != null)
                  {
                     errMsg = String.Format("SocketException at dbcc name {0}, ErrorCode {1} IP Address {2}, PortNumber {3}, Message {4}", deviceInterface.PnPDbccName, sktEx.ErrorCode, ipAdd.ToString(), PortNumber, sktEx.Message);
                  }
                  else
                  {
                     errMsg = String.Format("SocketException at dbcc name {0}, ErrorCode {1} IP Address {2}, PortNumber {3}, Message {4}", deviceInterface.PnPDbccName, sktEx.ErrorCode, "UNKNOWN", PortNumber, sktEx.Message);
                  }

                  errCode = (int)PnPErrorCode.FailedConnectionToSocketDueToSocketExceptionError;
                  message = string.Format("{0}, Stack Trace {1}", errMsg, sktEx.StackTrace);
                  Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
                  // Dropping the reference means the next attempt creates a new socket.
                  PhoneCommunicationSocket = null;
               }
               catch (Exception ex)
               {
                  errCode = (int)PnPErrorCode.FailedConnectionToSocketDueToGenericExceptionError;
                  errMsg = ex.Message;
                  message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                  Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
               }

               // The pause also happens after the final failed attempt. With the defaults, three
               // failed attempts add 3 × 3000 ms of sleeping on top of the connect time.
               if (!connectionSuccessful && connectAttempts > 0)
               {
                  Thread.Sleep(connectToConnectionFailedDelayMilliseconds);
               }

               if (!connectionSuccessful)
               {
                  // From the second attempt onward the failure timeout applies. It matters only in
                  // asynchronous mode.
                  connectTimeoutMilliSeconds = connectTimeoutAfterFailedMilliSeconds;
               }

               if (connectionSuccessful)
               {
                  break;
               }
            } while(--connectAttempts > 0);

            // A successful attempt has already broken out of the loop, so this runs only after
            // every attempt has failed.
            if (!connectionSuccessful)
            {
               Logger.LogMessage(LogGroup, methodName, String.Format("Connection error:  ErrorCode = {0}, ErrorMessage = {1}", errCode, errMsg), TraceEventType.Error);
               // The last attempt's error code and message are handed back to the caller through
               // its connection-properties dictionary.
               PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectPropertyDictionary, errCode, errMsg);
            }

            return connectionSuccessful;
        }


        /// <summary>
        /// Shuts down and closes the socket connection.
        /// </summary>
        public override bool Disconnect()
        {
            //apply Shutdown and Close immediately.
            if (PhoneCommunicationSocket != null)
            {
               try
               {
                  // Shutdown can throw when the socket was never connected. Swallowing that
                  // exception lets Close still run.
                  PhoneCommunicationSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
               }
               catch (Exception)
               {
               }

               try
               {
                  PhoneCommunicationSocket.Close();
               }
               catch (Exception)
               {
               }

               // Clearing the field makes the next Write reconnect, and makes the Read overloads
               // report that no socket is available.
               PhoneCommunicationSocket = null;
            }

            // Always reports success, even when there was no socket to close.
            return true;
        }


        /// <summary>
        /// Clears the transport.
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            // A no-op for this transport. It exists only to satisfy the base contract.
            return true;
        }

        /// <summary>
        /// Writes hex string data to the socket.
        /// </summary>
        public override bool Write(String sBuffer, Int32 millisecondsTimeout, out string errMsg, out int errCode)
        {
            // Passes the hex text and a null array, so write converts the text.
            return write(sBuffer, null, millisecondsTimeout, out errMsg, out errCode);
        }

        public override bool Write(byte[] dataToWrite, Int32 millisecondsTimeout, out String errMsg, out Int32 errCode)
        {
            // Passes a null string, so write sends these bytes unchanged.
            return write(null, dataToWrite, millisecondsTimeout, out errMsg, out errCode);
        }

        /// <summary>
        /// When both are given, the hex string wins. Callers pass exactly one of the two through
        /// the public Write overloads.
        /// </summary>
        private bool write(String dataHexToWrite, byte[] dataBytesToWrite, Int32 millisecondsTimeout, out String errMsg, out Int32 errCode)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            string message = string.Empty;
            errMsg = string.Empty;
            errCode = 0;
            
            try
            {
               if (PhoneCommunicationSocket == null)
               {
                  // This reconnect uses Connect's defaults (3 attempts, synchronous) with the port
                  // currently stored on the instance. It can block for several seconds before the
                  // send even starts.
                  if(!Connect(null))
                  {
                     errCode = (int)PnPErrorCode.FailedConnectionToSocket;
                     errMsg = "Send data error: failed to re-connect to socket just before sending data.";
                     Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                     return false;
                  }
               }

               byte[] writeData;

               if(dataHexToWrite != null)
               {
                 char[] arrChrs = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(dataHexToWrite).ToCharArray();

                  writeData = new Byte[arrChrs.Length];

                  for (int i = 0; i < arrChrs.Length; i++)
                  {
                     writeData[i] = (Byte)(arrChrs[i]);
                  }
               } 
               else
               {
                  // A null array reaches Send and raises ArgumentNullException, which the generic
                  // catch turns into NetworkSocketSendDataGenericExceptionError.
                  writeData = dataBytesToWrite;
               }


                // The send timeout is set again on every call, so each write uses its own caller's
                // timeout.
                PhoneCommunicationSocket.SendTimeout = millisecondsTimeout;
				                

                // A zero byte count is logged with an error code, but the method still returns
                // true. Callers must therefore check errCode as well as the return value.
                if (PhoneCommunicationSocket.Send(writeData) > 0)
                {
                   errCode = 0;
                }
                else
                {
                  errMsg = methodName + " error: Bytes sent not greater than 0";
                  errCode = -9109992;
				  Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                }

                return true;
               
            }
            catch (SocketException SktEx)
            {
               message = String.Format(
               "Send data error: Socket Exception Message = {0}, Error Code = {1}, Error Name = {2}, Stack Trace = {3}, Blocking State{4}",
               SktEx.Message, SktEx.ErrorCode, WindowsSystemProcessing.WindowsSystemError.GetErrorName(SktEx.ErrorCode), SktEx.StackTrace, PhoneCommunicationSocket.Blocking);
               errMsg = SktEx.Message;
               errCode = SktEx.ErrorCode;
               Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);

               // 10054 is Winsock's connection-reset code and 10050 its network-down code. Only
               // these two drop the socket. Other socket errors keep it for the next call.
               if (SktEx.ErrorCode == 10054 || SktEx.ErrorCode == 10050)
               {
                  Disconnect();
               }

            }
            catch (Exception Ex)
            {
                errMsg = Ex.Message;
                errCode = (int)PnPErrorCode.NetworkSocketSendDataGenericExceptionError;
				message = String.Format("Send data error: Exception Message = {0}, Stack Trace = {1}" ,Ex.Message, Ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
            }

            // Reached only through one of the catch blocks.
            return false;
        }

        /// <summary>
        /// Reads data from the socket and returns it as a hex string.
        /// </summary>
        public override bool Read(Int32 millisecondsTimeout, Int32 nBytesToRead, out String sBuffer, out String errMsg, out Int32 errCode)
        {
            // With no callback, nBytesToRead alone sets the expected total.
            return Read(millisecondsTimeout, nBytesToRead, null, out sBuffer, out errMsg, out errCode);
        }
        /// <summary>
        /// Receives chunks until the expected byte count is reached or the overall timeout passes,
        /// and appends each chunk's hex form to sBuffer.
        /// </summary>
        public override bool Read(Int32 millisecondsTimeout, Int32 nBytesToRead, PnPDeviceTransport.CalculateDataToExpect calculateDataToExpectFunc, out String sBuffer, out String errMsg, out Int32 errCode)
        {
           Boolean readDataSuccess = false;

           String methodName = MethodInfo.GetCurrentMethod().Name;
           String message = String.Empty;
           sBuffer = String.Empty;
           errMsg = String.Empty;
           errCode = 0;

           // size of real data read, can be cut away from the original buffer.
           Int32 byteRead = 0;

           // total expect bytes to read
           Int32 TotalBytesToRead = -1;

           // total byte read
           Int32 TotalBytesRead = 0;

           string hexData = null;
           bool needCalculateTotalBytesToRead = true;

           StringBuilder strDataBuilder = new StringBuilder("");

           Stopwatch stopWatch = new Stopwatch();

            // With a callback, the expected total stays at -1 ("unknown") until the first chunk
            // has been received.
            if (calculateDataToExpectFunc == null)
            {
               TotalBytesToRead = nBytesToRead;
            }

            try
            {
               if (PhoneCommunicationSocket == null)
               {
                  // Unlike the stop-byte overload, this returns false with errCode 0 and an empty
                  // errMsg, and it does not try to reconnect.
                  return false;
               }

               byte[] tempbuf = null;
               // Each Receive can block up to this timeout, while the overall deadline is checked
               // only after a receive returns. With 2000 ms, a receive that starts at 1900 ms may
               // run until about 3900 ms.
               PhoneCommunicationSocket.ReceiveTimeout = millisecondsTimeout;
               stopWatch.Start();
               do
               {
                  // A new buffer is allocated on every pass: 1024 bytes when no count is given,
                  // otherwise nBytesToRead bytes per receive.
                  if (nBytesToRead <= 0)
                  {
                     tempbuf = new Byte[1024];
                  }
                  else
                  {
                     tempbuf = new byte[nBytesToRead];
                  }

                  PhoneCommunicationSocket.Blocking = true;
                  try
                  {
                     // A zero-byte return adds nothing to the result, and the loop continues until
                     // the target or the deadline is reached.
                     byteRead = PhoneCommunicationSocket.Receive(tempbuf);
                  }
                  catch (SocketException timeoutEx)
                  {
                     // A timeout after some data has arrived ends the loop quietly with what was
                     // read. A timeout with nothing read, or any other socket error, goes to the
                     // outer catch.
                     if ((timeoutEx.SocketErrorCode != SocketError.TimedOut && timeoutEx.SocketErrorCode != SocketError.WouldBlock) || TotalBytesRead == 0)
                     {
                        throw;
                     }
                     break;
                  }

                  TotalBytesRead += byteRead;

                  if (byteRead > 0)
                  {
                     // Only the byteRead bytes actually received are converted, not the whole
                     // buffer.
                     hexData = Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(tempbuf, byteRead);
                     strDataBuilder.Append(hexData);
                  }

                  // The callback runs once, on the first pass, with the hex of the first chunk. It
                  // receives null if that receive returned zero bytes. Its result becomes the
                  // expected total.
                  if (calculateDataToExpectFunc != null && needCalculateTotalBytesToRead)
                  {
                     TotalBytesToRead = calculateDataToExpectFunc(hexData);
                     needCalculateTotalBytesToRead = false;
                  }

                  // -1 never ends the loop early. For example, nBytesToRead 0 with no callback
                  // gives a target of 0, so the first receive ends the loop. nBytesToRead -1 gives
                  // a target of -1, so reading continues until a receive timeout or the deadline.
                  if (TotalBytesRead >= TotalBytesToRead && TotalBytesToRead != -1)
                  {
                     break;
                  }

               } while (stopWatch.ElapsedMilliseconds < millisecondsTimeout);

                  // The buffer is returned even on a partial read, so callers get the data that
                  // did arrive along with the error.
                  sBuffer = strDataBuilder.ToString();

                  if (TotalBytesRead == 0)
                  {
                     errCode = (int)PnPErrorCode.NoDataRead;
                     errMsg = "Timed out due to no data read";
                     Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                  }
                  else if (TotalBytesRead < TotalBytesToRead && TotalBytesToRead > -1)
                  {
                     errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
                     errMsg = "Time out reached before reading expected total bytes to read of " + TotalBytesToRead.ToString() + "; only read " + TotalBytesRead.ToString() + "bytes";
                     Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                  }
                  else
                  {
                     readDataSuccess = true;
                  }
            }
            catch (SocketException SktEx)
            {
               // A receive timeout with no data also lands here, with the socket's own error code
               // instead of NoDataRead.
               message = String.Format(
              "Receive data error: Socket Exception Message = {0}, Error Code = {1}, Error Name = {2}, Stack Trace = {3}, Blocking State = {4}",
              SktEx.Message, SktEx.ErrorCode, WindowsSystemProcessing.WindowsSystemError.GetErrorName(SktEx.ErrorCode), SktEx.StackTrace, PhoneCommunicationSocket.Blocking);
               errMsg = SktEx.Message;
               errCode = SktEx.ErrorCode;
               Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);

               // Same reconnect rule as write: connection-reset and network-down errors drop the
               // socket.
               if (SktEx.ErrorCode == 10054 || SktEx.ErrorCode == 10050)
               {
                  Disconnect();
               }
            }
            catch (Exception Ex)
            {
                errMsg = Ex.Message;
                errCode = (int)PnPErrorCode.NetworkSocketReadDataGenericExceptionError;
                message = String.Format(
                "Receive data error: Exception Message = {0}, Stack Trace = {1}",
                 Ex.Message, Ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
            }

           return readDataSuccess;
        }

        /// <summary>
        /// Reads data from the socket until the stop byte or the expected number of bytes is received.
        /// </summary>
        public override Boolean Read(Int32 millisecondsTimeout, Int32 expectedTotalBytesToRead, Byte stopByte, out List<List<Byte>> dataRead, out String errMsg, out Int32 errCode)
        {

            // indicates if read data completed.
            Boolean readComplete = false;

            // Collects raw bytes until a non-zero stopByte appears or expectedTotalBytesToRead
            // bytes have arrived. The result is then returned as one packet, or split into several
            // packets on the stop byte.
            String methodName = MethodInfo.GetCurrentMethod().Name;
            String message = String.Empty;
            errMsg = String.Empty;
            errCode = 0;

            // Read counter;
            Int32 ReadCounter = 0;

            // size of real data read, can be cut away from the original buffer.
            Int32 byteRead = 0;

            // total byte read
            Int32 TotalBytesRead = 0;

            // block read size
            Int32 read_block_size = 1024;

            // Holds the position of the stop byte within the most recent receive only, not within
            // all data collected so far.
            int findStopByte = 0;
            // This value is passed to Split as its packet limit.
            int MAX_PKTS_TO_LIST = 5;
            // A positive expected count sets both the receive buffer size and the list's initial
            // capacity. Otherwise 1024 is used.
            if(expectedTotalBytesToRead > 0)
            {
               read_block_size = expectedTotalBytesToRead;
            }

            // for readline
            List<Byte> lineRead = new List<Byte>(read_block_size);
            Byte[] receiveBuffer = new Byte[read_block_size];

            dataRead = null;

            Stopwatch stopWatch = new Stopwatch();

            try
            {
               // As in the hex Read, there is no reconnect here. Unlike it, a specific error code
               // and message are set.
               if (PhoneCommunicationSocket == null)
               {
                  errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                  errMsg = "Read data error: no socket connection available.";
                  Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error);
                  return readComplete;
               }

                PhoneCommunicationSocket.ReceiveTimeout = millisecondsTimeout;

                // read data from socket
                stopWatch.Start();
                // A receive timeout inside this loop throws straight to the outer catch. Bytes
                // already gathered are then lost and dataRead stays null.
                while ((!readComplete) && stopWatch.ElapsedMilliseconds < millisecondsTimeout)
                {
                    PhoneCommunicationSocket.Blocking = true;
                    byteRead = PhoneCommunicationSocket.Receive(receiveBuffer);

                    ReadCounter++;
                    TotalBytesRead += byteRead;

                    // input the real data that read to buffer.
                    for (int k = 0; k < byteRead; k++)
                    {
                        lineRead.Add(receiveBuffer[k]);
                    }

                    // A stopByte of 0 means no terminator: completion then depends only on the
                    // byte count.
                    if (stopByte > 0)
                    {
                        // The search covers only the bytes from this receive, because the buffer
                        // may still hold stale bytes beyond byteRead.
                        findStopByte = Array.IndexOf(receiveBuffer, stopByte, 0, byteRead);
                        // 0 is index of start byte byte[0],  byteRead is the length of the buffer read from socket.
                        // buffer.Length might be greater than byteRead
                        if (findStopByte >= 0)
                        {
                            readComplete = true;
                        }
                    }
                    else if (TotalBytesRead >= expectedTotalBytesToRead)
                    {
                        readComplete = true;
                    }
                }

                // When a single receive ended exactly with the stop byte, or in byte-count mode,
                // the data is returned as one packet. For example, with stop byte 0x0D and five
                // bytes ending in 0x0D, findStopByte is 4, which equals 5 − 1. If 0x0D sat at
                // index 2 instead, the data would be split.
                if (ReadCounter == 1 || stopByte == 0)
                {
                    if (findStopByte == (TotalBytesRead - 1) || stopByte == 0)
                    {
                        dataRead = new List<List<byte>>(1);
                        dataRead.Add(lineRead);
                    }
                    else
                    {
                        dataRead = lineRead.Split(stopByte, MAX_PKTS_TO_LIST);
                    }
                }
                else
                {
                    // After several receives, findStopByte no longer indexes the whole list, so
                    // the data is always split on the stop byte.
                    dataRead = lineRead.Split(stopByte, MAX_PKTS_TO_LIST);
                }

                // dataRead has already been filled with whatever arrived, so a caller sees the
                // partial data alongside the error code.
                if (!readComplete)
                {
                    if (TotalBytesRead == 0)
                    {
                        errCode = (int)PnPErrorCode.NoDataRead;
                        errMsg = "Timed out due to no data read";
                    }
                    else if (stopByte > 0)
                    {
                        errCode = (int)PnPErrorCode.StopFlagNotFoundInResponseData;
                        errMsg = "Timed out due to stop flag 0x" + stopByte.ToString("X") + " not found in received data";
                    }
                    else if (TotalBytesRead < expectedTotalBytesToRead)
                    {
                        errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
                        errMsg = "Time out reached before reading expected total bytes to read of " + expectedTotalBytesToRead.ToString() + "; only read " + TotalBytesRead.ToString() + "bytes";
                    }
                    else
                    {
                        errCode = (int)PnPErrorCode.UnknownReadDataError;
                        errMsg = "Unknown error";
                    }

                    message=string.Format("{0}\tReceive data error: {1}",methodName,errMsg);
                    Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
                }
                else
                {
                    // Success returns straight away and skips the error logging below.
                    return true;
                }
            }
            catch (SocketException SktEx)
            {
                message = String.Format(
               "Receive data error: Socket Exception Message = {0}, Error Code = {1}, Error Name = {2}, Stack Trace = {3}, Blocking State = {4}",
               SktEx.Message, SktEx.ErrorCode, WindowsSystemProcessing.WindowsSystemError.GetErrorName(SktEx.ErrorCode), SktEx.StackTrace, PhoneCommunicationSocket.Blocking);
                errMsg = SktEx.Message;
                errCode = SktEx.ErrorCode;
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);

                // Connection-reset and network-down errors drop the socket here too, so only a
                // later Write will reconnect.
                if (SktEx.ErrorCode == 10054 || SktEx.ErrorCode == 10050)
                {
                    Disconnect();
                }
            }
            catch (Exception Ex)
            {
                errMsg = Ex.Message;
                errCode = (int)PnPErrorCode.NetworkSocketReadDataGenericExceptionError;
                message = String.Format(
                "Receive data error: Exception Message = {0}, Stack Trace = {1}",
                 Ex.Message, Ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
            }

            // Reached after a logged timeout or after either catch block.
            return false;
        }

        #endregion Methods

        /// <summary>
        /// A public factory element to create an instance of PnPDeviceNetworkTransport using an instance of DeviceInterface
        /// </summary>
        /// <param name="devInterface">device interface obtained from a scan for a specific device</param>
        /// <returns>newly created PnPDeviceNetworkTransport instance</returns>
        internal static PnPDeviceNetworkTransport Create(PnPDeviceInterface devInterface)
        {
            // Builds a transport for a device interface and returns null when none is given.
            String methodName = MethodInfo.GetCurrentMethod().Name;
            String message = String.Empty;

            PnPDeviceNetworkTransport netTransport = null;
            if (devInterface == null)
            {
                return null;
            }

            try
            {
                // The parameterless constructor is used so the transport starts with the default
                // port of 11000.
                netTransport = new PnPDeviceNetworkTransport();
                netTransport.deviceInterface = devInterface;

               // A null NetworkConfiguration throws here after the transport is already built. The
               // catch only logs it, so the instance is still returned.
               message=string.Format("Created Network Transport for DBCCName {0} using IP Address {1} DHCP Enabled {2}",
               devInterface.PnPDbccName, devInterface.NetworkConfiguration.IPAddress, 
               devInterface.NetworkConfiguration.DHCPEnabled);
               Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Verbose);
            }
            catch (Exception Ex)
            {
                message = String.Format("Exception Message {0}, Stack Trace {1}", Ex.Message, Ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error);
            }

            // This is null only when the constructor itself threw.
            return netTransport;
        }
    }
}
