/*
 * Wraps System.IO.Ports.SerialPort for one-shot text exchanges with a phone. Each public call
 * (writeread, send, read) records the port name in comport and calls connect if the port is not
 * open. It then does its I/O and always calls disconnect before returning, whether it succeeds or
 * fails. Because of this the port is normally closed between calls, and each call opens it again
 * with fixed settings of 9600 baud, 8N1 and 5-second timeouts. Results are reported as
 * CfcNexTestErrorCodes values, with the error text in an out parameter rather than in exceptions.
 */
using System;
using System.Reflection;
using System.Threading;
using PnPDeviceManagement;
using testcommandsharp;
using System.IO.Ports;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Derives from BaseTest but is created directly and driven through its public methods; the
    /// port object and port name are per-instance state, so one instance should not be shared
    /// across calls running in parallel.
    /// </summary>
    public  class ThirdPartyGenericSerialPort:BaseTest
    {
        #region internal variables

        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Set by connect and read by every I/O method; null until the first connect.
        /// </summary>
        private SerialPort PhoneSerialPort = null;
        /// <summary>
        /// Set by each public method before connect runs, because connect opens whatever name this
        /// holds.
        /// </summary>
        private string comport = string.Empty;


        #endregion


        #region internal properties
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion


        /// <summary>
        /// Only closes the port; the SerialPort object itself is kept.
        /// </summary>
        public void Dispose()
        {
            disconnect();
        }

        /// <summary>
        /// make phone serial connection
        /// </summary>
        /// <returns></returns>
        private bool connect()
        {

            // check if it is already open, if so return true
            if (PhoneSerialPort != null)
            {
                // An already open port is reused as is, even if comport has since changed to a
                // different name.
                if (PhoneSerialPort.IsOpen == true)
                {
                    return (true);
                }
            }
            // Closes any earlier port that is not open, before a new SerialPort replaces the
            // reference.
            disconnect();       // make sure we are closed

            try
            {
                PhoneSerialPort = new SerialPort(this.comport);
                // The settings are fixed at 9600 baud, 8 data bits, no parity, 1 stop bit, with
                // DTR and RTS off; read and write block for up to 5000 ms.
                PhoneSerialPort.BaudRate = 9600;
                PhoneSerialPort.DtrEnable = false;
                PhoneSerialPort.RtsEnable = false;
                PhoneSerialPort.DataBits = 8;
                PhoneSerialPort.Parity = Parity.None;
                PhoneSerialPort.StopBits = StopBits.One;
                PhoneSerialPort.ReadTimeout = 5000;
                PhoneSerialPort.WriteTimeout = 5000;

                // Throws if the name is empty or invalid, or if the port is missing or busy; the
                // catch turns all such failures into false.
                PhoneSerialPort.Open();

                return (PhoneSerialPort.IsOpen);
            }

            catch (Exception)
            {
                // Callers report a false result as Serialportinitializationissues.
                return (false);
            }


        }

        /// <summary>
        /// disconnect and release resources
        /// </summary>
        /// <returns></returns>
        private bool disconnect()
        {
            try
            {
                // Safe to call before any connect or after a close; it then does nothing and
                // returns true.
                if (PhoneSerialPort != null)
                {
                    if (PhoneSerialPort.IsOpen == true)
                    {
                        PhoneSerialPort.Close();
                    }
                }
                return (true);
            }
            catch (Exception)
            {
                // A failed Close is swallowed, and callers ignore the result.
                return (false);
            }

        }


        private bool Clear()
        {
            // Drops any buffered input so that the following read sees only bytes that arrive
            // after the write; it needs PhoneSerialPort to be non-null, which connect guarantees
            // before any caller gets here.
            PhoneSerialPort.DiscardInBuffer();
            return (true);
        }

        /// <summary>
        /// write read from serial port
        /// </summary>
        /// <param name="serialport"></param>
        /// <param name="data"></param>
        /// <param name="response"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public Int32 writeread(string serialport, string data, out string response, out string err)
        {

            // The outputs are set to empty first, so they are valid on every return path,
            // including a failed connect.
            response = string.Empty;
            err = string.Empty;
            Int32 retCode = (Int32)CfcNexTestErrorCodes.PASS;

            comport = serialport;

            // connect if we are not connected
            if (PhoneSerialPort == null || PhoneSerialPort.IsOpen == false)
            {

                // A failed open returns at once, with the code's enum name as err and response
                // left empty.
                if (connect() == false)
                {
                    retCode = (Int32)CfcNexTestErrorCodes.Serialportinitializationissues;
                    err = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }

            try
            {

                Clear();
                // Write sends the string as text through the port's encoding and gives up after
                // the 5000 ms write timeout.
                PhoneSerialPort.Write(data);
                // wait before reading
                Thread.Sleep(100);
                // ReadExisting does not wait, so the reply is whatever arrived within the 100 ms
                // pause; a slow or longer reply comes back cut short or empty, and this still
                // counts as PASS.
                response = PhoneSerialPort.ReadExisting();


            }
            catch (Exception ex)
            {
                err = ex.Message;
                // Any write or read error closes the port and returns ErrorDeviceCommunication
                // with the exception message.
                retCode = (Int32)CfcNexTestErrorCodes.ErrorDeviceCommunication;
                disconnect();
                return retCode;
            }

            // The port is closed even on success, so the next call opens it again.
            disconnect();
            return retCode;
        }


        /// <summary>
        /// send command
        /// </summary>
        /// <param name="serialport"></param>
        /// <param name="data"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public Int32 send(string serialport, string data, out string err)
        {

            // Uses the same connect and clear steps as writeread but does not read afterwards.
            err = string.Empty;
            Int32 retCode = (Int32)CfcNexTestErrorCodes.PASS;
            comport = serialport;

            // connect if we are not connected
            if (PhoneSerialPort == null || PhoneSerialPort.IsOpen == false)
            {

                if (connect() == false)
                {
                    retCode = (Int32)CfcNexTestErrorCodes.Serialportinitializationissues;
                    err = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }

            try
            {

                Clear();
                PhoneSerialPort.Write(data);


            }
            catch (Exception ex)
            {
                err = ex.Message;
                // Failures here use ErrorDeviceIOFailure, not the ErrorDeviceCommunication code
                // that writeread uses.
                retCode = (Int32)CfcNexTestErrorCodes.ErrorDeviceIOFailure;
                disconnect();
                return retCode;
            }

            disconnect();
            return retCode;
        }


        /// <summary>
        /// read only, no write
        /// </summary>
        /// <param name="serialport"></param>
        /// <param name="readdata"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public Int32 read(string serialport, out string readdata, out string err)
        {

            readdata = string.Empty;
            err = string.Empty;
            Int32 retCode = (Int32)CfcNexTestErrorCodes.PASS;
            comport = serialport;

            // connect if we are not connected
            if (PhoneSerialPort == null || PhoneSerialPort.IsOpen == false)
            {

                if (connect() == false)
                {
                    retCode = (Int32)CfcNexTestErrorCodes.Serialportinitializationissues;
                    err = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }

            try
            {

                // Nothing is cleared before this read, so the result is whatever has arrived since
                // the port was opened; on a port that was just opened this is usually empty or
                // partial, and it still returns PASS.
                readdata = PhoneSerialPort.ReadExisting();


            }
            catch (Exception ex)
            {
                err = ex.Message;
                retCode = (Int32)CfcNexTestErrorCodes.ErrorDeviceIOFailure;
                disconnect();
                return retCode;
            }

            disconnect();
            return retCode;
        }





    }



}
