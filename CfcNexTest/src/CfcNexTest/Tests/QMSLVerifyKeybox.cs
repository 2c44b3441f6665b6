/*
 * Verifies the phone's keybox by sending one fixed 7-byte diag command through QLIB_SendSync and
 * reading a status from the reply buffer of up to 16 bytes. A send status other than 1, or a reply
 * shorter than 11 bytes, gives -1. Otherwise, a 0x30 at reply offset 10 gives 0. Any other reply
 * uses bytes 6 to 9, read as a big-endian int, as the result. A nonzero result is a failure,
 * reported with the value in hex. Two helpers turn byte arrays into text for logging, and the port
 * is disconnected in finally.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;
    
    [Test(Code = "QMSLVKEYBOX", Name = "QMSL_VERIFY_KEYBOX", Group = "", CqaGroup = "", Description = "QMSL VERIFY KEYBOX")]
    public class QMSLVerifyKeybox : QMSL
    {
        /// <summary>
        /// A field initializer runs during construction, so the current method here is a
        /// constructor of this class. DeclaringType.Name is therefore "QMSLVerifyKeybox", and this
        /// class's log lines are grouped under that name.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup; 
            }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte with no separators. For example, {0x4B, 0x0A}
        /// gives "4b0a", and an empty array gives an empty string.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder();
            foreach (byte b in array)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Turns each byte into the character with the same code point (0 to 255) by repeated
        /// string concatenation. For example, 0x41 gives "A" and 0xE9 gives "é".
        /// </summary>
        public string convertToASCIIString(byte[] array)
        {
            string str = string.Empty;
            foreach (byte b in array)
            {
                str = str + char.ConvertFromUtf32(b);
            }
            return str;
        }

        /// <summary>
        /// Check keybox validity
        /// </summary>
        /// <param name="testname">Name of test function</param>
        /// <param name="portNumber">Diag Port number</param>
        /// <param name="testcommandsharp">command from execution engine</param>
        /// <param name="parametricdata">to write as parametric</param>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            uint diag_port = 0;

            try
            {
                diag_port = ConnectDiagPort(portNumber);

                if (diag_port == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.QCMESsdkManualTestFactToQuartetComPortInvalid;
                    string errMsg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                #region Verify keybox
                uint diag_timeout = 2000;
                // The command length passed to SendSync, equal to commandHex.Length. A 2000
                // timeout goes with it.
                short test_command_number = 7;
                byte[] commandHex = { 0x4B, 0xFA, 0x21, 0x00, 0x02, 0x08, 0x01 }; /* device type q/a/b = 0x01 */
                // Passed by ref. On input it is the reply buffer capacity. After the call, the
                // check below reads it as the number of reply bytes.
                short dataPacketSizeFromPhone = 16;
                byte[] dataFromPhone = new byte[dataPacketSizeFromPhone];
                ushort retStatus = 0;

                retStatus = QMSL.QLIB_SendSync(diag_port,
                                            test_command_number,
                                            commandHex,
                                            ref dataPacketSizeFromPhone,
                                            dataFromPhone,
                                            diag_timeout);

                Logger.LogMessage(LogGroup, methodName, string.Format("Check keybox. Send command: {0}", convertToHexString(commandHex)), TraceEventType.Information, AddTimeToLogMessage);
                // Logs all 16 buffer bytes even when fewer were received. Unfilled positions keep
                // their initial zeros.
                Logger.LogMessage(LogGroup, methodName, string.Format("Check keybox. Recieve data: {0}", convertToHexString(dataFromPhone)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodName, string.Format("QLIB_SendSync return: {0}", retStatus), TraceEventType.Information, AddTimeToLogMessage);
                
                // Only a status of 1 with a reply long enough to reach offset 10 counts as a sent
                // command. Anything else becomes -1 without looking at the reply.
                if (retStatus == 1 && dataPacketSizeFromPhone >= 11)
                {
                    // A 0x30 at offset 10 passes without reading the status bytes at all.
                    if (dataFromPhone[10] == 0x30)
                    {
                        //30 30 30 00  ==== Feature not available 
                        ret = 0;                        
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            // Both branches read original bytes 6 to 9 as a big-endian int. After
                            // reversal, those bytes sit at positions 6 to 9 (16 − 10) in reverse
                            // order, and little-endian ToInt32 reads them most-significant first.
                            // For example, bytes 00 00 01 02 give 258. The second Reverse restores
                            // the buffer.
                            Array.Reverse(dataFromPhone);
                            ret = BitConverter.ToInt32(dataFromPhone, dataFromPhone.Length - 10);
                            Array.Reverse(dataFromPhone);
                        }
                        else
                        {
                            ret = BitConverter.ToInt32(dataFromPhone, 6);
                        }
                    }
                }
                else
                    ret = -1;                       

				if (ret != 0)
                {
                    // The format prints ret in lowercase hex with at least two digits, so -1 shows
                    // as "ffffffff" and 258 as "102". It is logged at Information level.
                    string errMsg = string.Format("verify keybox fail, error code is {0:x2}", ret);
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Information, AddTimeToLogMessage);                    
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                #endregion
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions from the send or the parsing map to SystemException, and the message
                // goes into ErrorMessage.
                ret = (int)CfcNexTestErrorCodes.SystemException;
            }
            finally
            {
                // Runs on every exit path, including the early returns for a failed connect and a
                // nonzero keybox result.
                DisconnectDiagPort(diag_port);
            }
            return ret;
        }
    }
}
