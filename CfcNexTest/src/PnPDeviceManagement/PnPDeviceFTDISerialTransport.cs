/*
 * Drives a serial link with fixed settings (115200 baud, 8 data bits, no parity, one stop bit,
 * 15-second timeouts) for interfaces that carry an FTDI serial configuration. Create attaches the
 * device interface. Connect opens the port and subscribes port_DataReceived, which copies incoming
 * text into receiveQueue on the port's event thread. Read then drains that queue by polling, so
 * data is gathered in the background rather than read on demand. Write opens the port on first use
 * if no port object exists, and it ends each command with a line feed. Only the plain Read
 * overload is implemented; the other two always report failure.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Pritatro.DraleBex.Conversions;
using System.Windows.Forms;

namespace PnPDeviceManagement
{
    public class PnPDeviceFTDISerialTransport : PnPDeviceTransport
    {
        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Name of this class, found by reflection in the static initializer and passed as the
        /// group on every log call.
        /// </summary>
        private static string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private SerialPort PhoneSerialPort = null;
        /// <summary>
        /// Holds chunks of text from port_DataReceived in arrival order. The serial event thread
        /// and Read both use it, so enqueues, dequeues and clears go through _receiveBufferLock.
        /// </summary>
        public Queue<string> receiveQueue = new Queue<string>();
        public object _receiveBufferLock = new object();      

        PnPDeviceInterface deviceInterface = null;

        /// <summary>
        /// Returns null only for a null interface. The transport is built and its interface
        /// assigned before the log line, so a null FTDI configuration makes the log line throw.
        /// That exception is logged and the transport is still returned, for Connect to reject
        /// later.
        /// </summary>
        internal static PnPDeviceFTDISerialTransport Create(PnPDeviceInterface devInterface)
        {
            PnPDeviceFTDISerialTransport transport = null;
            if (devInterface == null)
            {
                return null;
            }

            String strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String strLog = String.Empty;

            try
            {
                transport = new PnPDeviceFTDISerialTransport();
                transport.deviceInterface = devInterface;

                strLog = String.Format("Created Serial Transport For Port {0}", devInterface.FTDISerialConfiguration.PortName);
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
        /// connectionProperties is ignored here; the port name comes from the FTDI configuration
        /// and every line setting is fixed. Returns false, without throwing, when the configuration
        /// is incomplete or opening fails.
        /// </summary>
        public override bool Connect(Object connectionProperties)
        {
            String strLog = String.Empty;
            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (PnPDeviceInterface == null || PnPDeviceInterface.FTDISerialConfiguration == null || String.IsNullOrEmpty(PnPDeviceInterface.FTDISerialConfiguration.PortName))
            {
                strLog = "Unable to connect as interface is null or Serial Configuration is null or Port Name is null";

                Logger.LogMessage(LogGroup, strMethodName, strLog,
                    System.Diagnostics.TraceEventType.Error);

                return false;
            }


            strLog = String.Format("Connecting to Serial Port with Name {0}", PnPDeviceInterface.FTDISerialConfiguration.PortName);
            Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Verbose);


            try
            {
                // Closes and disposes any earlier port first, so calling Connect again replaces
                // the port rather than leaving a second handle open.
                Disconnect();

                PhoneSerialPort = new SerialPort(PnPDeviceInterface.FTDISerialConfiguration.PortName);
                PhoneSerialPort.BaudRate = 115200;
                PhoneSerialPort.DataBits = 8;
                PhoneSerialPort.Parity = Parity.None;
                PhoneSerialPort.StopBits = StopBits.One;
                PhoneSerialPort.ReadTimeout = 15000;
                PhoneSerialPort.WriteTimeout = 15000;
                // Without this handler receiveQueue is never filled and every Read times out.
                PhoneSerialPort.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
                PhoneSerialPort.Open();
            }
            catch (Exception ex)
            {

                strLog = String.Format("Failed to open serial port {0}.  Error message = {1}", PhoneSerialPort.PortName, ex.Message);

                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Warning);

                return false;
            }

            return true;
        }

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
                    // Dispose follows Close, and the field is then set to null, so the null check
                    // in Write triggers a fresh Connect on the next write.
                    PhoneSerialPort.Dispose();
                    PhoneSerialPort = null;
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
        /// Needs a connected port. Empties both the driver's input buffer and the text already
        /// moved into receiveQueue under one lock, so the handler cannot enqueue a chunk between
        /// the two steps.
        /// </summary>
        public override bool Clear()
        {
            lock (_receiveBufferLock)
            {
                PhoneSerialPort.DiscardInBuffer();
                receiveQueue.Clear();
            }

            return true;
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Skips events that arrive after the port has been closed.
            if (!PhoneSerialPort.IsOpen)
            {
                return;
            }

            lock (_receiveBufferLock)
            {
                // ReadExisting returns whatever is buffered at that moment, decoded with the
                // port's encoding, so one event may enqueue part of a line or several lines.
                receiveQueue.Enqueue(PhoneSerialPort.ReadExisting());
            }
        }

        public override bool Write(String sBuffer, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;

            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strLog = String.Empty;

            // Connect is attempted only when no port object exists, and it then takes everything
            // from the FTDI configuration.
            if (PhoneSerialPort == null && !Connect(null))
            {
                errCode = (int)PnPErrorCode.FailedConnectionToSerialCommPort;
                strLog = "Failed to connect to serial comm port";
                Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);
                return false;
            }

            try
            {
                // A timeout of 0 is turned into the 15-second default used when connecting.
                PhoneSerialPort.WriteTimeout = millisecondsTimeout == 0 ? 15000 : millisecondsTimeout;

                PhoneSerialPort.Write(sBuffer + '\n'); //need line feed at the end.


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

        /// <summary>
        /// Gathers queued chunks until at least minBytesToRead characters are collected or
        /// millisecondsTimeout elapses. It returns false with the fixed error code only when
        /// nothing at all arrived. If some data came but fewer than minBytesToRead characters, it
        /// returns true with the partial text. Example: minBytesToRead 20, with chunks of 8 and
        /// then 15 characters: after the first pass sBuffer has length 8, the loop waits again, and
        /// after the second pass it has 23 and returns true.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int minBytesToRead, out String sBuffer, out String errMsg, out int errCode)
        {
            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            errMsg = "";
            errCode = 0;
            sBuffer = "";

            Stopwatch timer = new Stopwatch();
            timer.Start();

            Thread.Sleep(10);

            do
            {
                // Polls every 10 ms. Once the timeout has passed this wait is skipped, so a later
                // pass still drains anything already queued.
                while (receiveQueue.Count == 0 && timer.ElapsedMilliseconds < millisecondsTimeout)
                {
                    Thread.Sleep(10);
                }

                if (receiveQueue.Count == 0 && sBuffer.Length == 0)
                {
                    errCode = -9109989;
                    errMsg = "Read timeout, no received data.";
                    Logger.LogMessage(LogGroup, strMethodName, errMsg, System.Diagnostics.TraceEventType.Error);
                    return false;
                }
                else
                {
                    // Dequeues under the lock so port_DataReceived cannot enqueue during the
                    // drain; every chunk present is appended in arrival order.
                    lock(_receiveBufferLock)
                    { 
                        while (receiveQueue.Count > 0)
                        {

                            sBuffer += receiveQueue.Dequeue();
                        }
                    }
                }
            } while (sBuffer.Length < minBytesToRead && timer.ElapsedMilliseconds < millisecondsTimeout);

            return true;
        }

        /// <summary>
        /// Not implemented for this transport: always returns false with the same fixed error code
        /// and an explanatory message, and reads nothing.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, PnPDeviceTransport.CalculateDataToExpect func, out string sBuffer, out string errMsg, out int errCode)
        {
            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            errCode = -9109989;
            errMsg  = "Read(int, int, CalculateDataToExpect, out string, out string, out int) not currently supported";
            sBuffer = "";
            string strLog = String.Format("Read data error: Message = {0}", errMsg);
            Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);

            return false;
        }

        /// <summary>
        /// Also unsupported here; dataRead is always null and the result is always false.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int expectedTotalBytesToRead,
                                    byte stopByte, out List<List<byte>> dataRead,
                                    out string errMsg, out int errCode)
        {
            string strMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            errCode = -9109989;
            errMsg  = "Read(int, int, byte, out string, out List<List<byte>>, out string, out int) not currently supported";
            dataRead = null;
            string strLog = String.Format("Read data error: Message = {0}", errMsg);
            Logger.LogMessage(LogGroup, strMethodName, strLog, System.Diagnostics.TraceEventType.Error);

            return false;
        }



    }
}
