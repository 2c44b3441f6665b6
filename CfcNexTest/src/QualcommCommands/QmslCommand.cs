#region Imports

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

#endregion Imports

namespace QualcommCommands
{
    public class QmslCommand : QualcommCommand
    {
        #region ===== QMSL / QTester =====

        public delegate Byte QLIB_SendSync(Int16 iRequestSize, IntPtr piRequestBytes,
            ref Int16 piResponseSize, IntPtr piResponseBytes, Int64 iTimeout);

        /// <summary>
        /// Set when a command was sent and its response has not been read yet
        /// </summary>
        private bool CommandSentButNoResponseHasBeenReadYet = false;

        /// <summary>
        /// Max allow response byte length
        /// </summary>
        private Int16 MAX_RESPONSE_BYTE_LENGTH_ALLOWED = 8192;

        /// <summary>
        /// Handler to QMSL QLIB_SendSync function.
        /// </summary>
        public QLIB_SendSync SendSyncHandler;

        /// <summary>
        /// Object is used for suspend and sending commands to phone.
        /// </summary>
        private static object QMSL_UsbLock = new object();

        /// <summary>
        /// Purges the Tx and Rx buffers.
        /// </summary>
        /// <returns></returns>
        public bool QMSL_FlushTxRx()
        {
            bool ok = false;

            // All USB access in the class shares one static lock, so sends, reads and flushes from
            // every instance run one at a time.
            lock (QMSL_UsbLock)
            {
                Log("Clear", string.Format("Clearing buffer on port # {0}.", portNumber), System.Diagnostics.TraceEventType.Information);
                ok = MyManager.Clear(portNumber, ActiveInterface);
                // The buffers have been purged, so any reply still outstanding is gone and the
                // next receive must wait for a new send.
                CommandSentButNoResponseHasBeenReadYet = false;
            }

            return ok;
        }

        /// <summary>
        /// Sends specified data to a phone using a specified port number.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="dataToSend"></param>
        /// <param name="timeoutInMsec"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public bool QMSL_Send(int portNumber, Byte[] dataToSend, int timeoutInMsec, out
            string errorMessage, out int errorCode)
        {
            bool ok = false;
            int port = portNumber;

            // A port of -1 means the command port number shared by all test commands.
            if (port == -1)
            {
                port = testcommandsharp.testcommandclass.portNumber;
            }

            lock (QMSL_UsbLock)
            {
                // reset stop watch
                if (Timer == null)
                {
                    Timer = new Stopwatch();
                }
                // The stopwatch runs from here until QMSL_Receive logs the total, so the logged
                // time covers the send, the wait and the read together.
                Timer.Reset();

                Timer.Start();

                Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", System.Diagnostics.TraceEventType.Information);
                Log("Send", string.Format("Port #{0} | Send timeout = {1}msec", port, timeoutInMsec), System.Diagnostics.TraceEventType.Information);
                string ascii = Conversion.AsciiBytesToHexString(dataToSend, dataToSend.Length);
                Log("Send", string.Format("'{0}'", ascii), System.Diagnostics.TraceEventType.Information);

                ok = MyManager.Write(port, ActiveInterface, dataToSend, timeoutInMsec, out errorMessage, out errorCode);

                // The flag is set even when the write failed, so a later receive still goes ahead
                // and attempts a read.
                CommandSentButNoResponseHasBeenReadYet = true;
            }

            return ok;
        }

        /// <summary>
        /// Receives data from a phone using a specified port number.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="timeoutInMsec"></param>
        /// <param name="maxResponseSize"></param>
        /// <param name="dataReceived"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public bool QMSL_Receive(int portNumber, int timeoutInMsec, int maxResponseSize, out byte[] dataReceived,
             out string errorMessage, out int errorCode)
        {
            bool ok = false;
            dataReceived = null;
            errorCode = 0;
            errorMessage = null;
            int port = portNumber;

            // A port of -1 means the command port number shared by all test commands.
            if (port == -1)
            {
                port = testcommandsharp.testcommandclass.portNumber;
            }

            // If command was never sent, just return false, there is no response to return
            if (!CommandSentButNoResponseHasBeenReadYet)
            {
                return ok;
            }

            lock (QMSL_UsbLock)
            {
                List<List<byte>> allBytesRead = null;

                Log("Receive", string.Format("Port #{0} | Receive timeout = {1}msec", port, timeoutInMsec), System.Diagnostics.TraceEventType.Information);

                ok = MyManager.Read(port, ActiveInterface, timeoutInMsec, 0, StopFlag, out allBytesRead, out
                    errorMessage, out errorCode);

                // The pending flag is cleared whether the read succeeded or failed, so a second
                // receive after the same send returns false without reading.
                CommandSentButNoResponseHasBeenReadYet = false;

                if (ok)
                {
                    if (allBytesRead != null && allBytesRead.Count > 0)
                    {
                        // Only the first block returned by the reader is handed back. If the read
                        // succeeds but returns no blocks, dataReceived stays null while the method
                        // still returns true.
                        dataReceived = allBytesRead[0].ToArray();
                        string ascii = Conversion.AsciiBytesToHexString(allBytesRead[0], allBytesRead[0].Count);
                        Log("Receive", string.Format("'{0}'", ascii), System.Diagnostics.TraceEventType.Information);
                    }
                }
                else
                {
                    Log("Receive", string.Format("Received data error: ErrorCode = {0};  Error Message = {1}.",
                        errorCode, errorMessage), System.Diagnostics.TraceEventType.Error);
                }

                // End stop watch
                Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds), System.Diagnostics.TraceEventType.Information);
                Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", System.Diagnostics.TraceEventType.Information);
            }

            return ok;
        }

        /// <summary>
        /// Sends a request through the QMSL SendSync handler and collects the response
        /// </summary>
        /// <param name="sendDataBytes"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public byte QMSL_SendSync(List<byte> sendDataBytes, int timeout)
        {
            // Reset local variables
            SendDataBytes = sendDataBytes;
            ReceivedDataBytes = new List<byte>();
            Int16 maxByteResponseSizeAllowed = MAX_RESPONSE_BYTE_LENGTH_ALLOWED;
            byte[] responseBytes = new byte[maxByteResponseSizeAllowed];

            // send request to the phone and wait for response
            IntPtr dataToSendPtr = Conversion.ConvertArrayToIntPtr(SendDataBytes.ToArray());
            IntPtr ReceivedDataBytesPtr = Conversion.ConvertArrayToIntPtr(responseBytes);
            // The size is passed by ref: it goes in as the buffer capacity and comes back as the
            // reply length the handler reports. The request count is cast to Int16, so a request
            // longer than 32767 bytes does not arrive with its real length.
            byte status = SendSyncHandler((Int16)SendDataBytes.Count, dataToSendPtr, ref
                maxByteResponseSizeAllowed, ReceivedDataBytesPtr, timeout);

            // A status of 1 is the only value treated as success; any other status is thrown as a
            // failed command rather than returned.
            if (status == 1)
            {
                // Throw if the response length is greater than the max allowed length
                if (maxByteResponseSizeAllowed > MAX_RESPONSE_BYTE_LENGTH_ALLOWED)
                {
                    throw new TestCommandException(TestCommandResponseCode.PhoneResponseOverrunError, this,
                        string.Format("Response length over-run error: Response length is {0} bytes but max allowed response length is {1} bytes.",
                        maxByteResponseSizeAllowed, MAX_RESPONSE_BYTE_LENGTH_ALLOWED), TraceEventType.Error);
                }

                // Add received data bytes to collection
                Conversion.ConvertIntPtrToArray(ReceivedDataBytesPtr, responseBytes);
                if (responseBytes != null)
                {
                    // Only the reported number of bytes is copied, not the whole 8192-byte buffer.
                    // If the handler reports 12, ReceivedDataBytes ends up with 12 payload bytes
                    // and then the appended CRC and StopFlag.
                    for (int i = 0; i < maxByteResponseSizeAllowed; i++)
                    {
                        ReceivedDataBytes.Add(responseBytes[i]);
                    }

                    // Calcualte CRC and add it to response bytes
                    UInt16 CRC = QualcommCRC.CalculateCRC(ReceivedDataBytes, ReceivedDataBytes.Count);
                    // The checksum goes on after the copied payload and is computed over those
                    // bytes only, so the added bytes do not feed into their own value.
                    ReceivedDataBytes.Add(CRC);

                    // Add StopFlag
                    ReceivedDataBytes.Add(StopFlag);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.PhoneResponseStatusByteIndicatesCommandFailed,
                    this, string.Format("Response status byte value of {0} indicates command failed.", status), TraceEventType.Error);
            }

            return status;
        }

        #endregion ===== QMSL / QTester =====
    }
}
