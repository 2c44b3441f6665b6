/*
 * Checks that the ATTK public key and its UID read from a device match the ATTK_PUB_KEY and
 * ATTK_PUB_KEY_UID values in the unit's data set. Execute fetches both business values, opens a
 * diag port, then sends three fixed six-byte requests in order through QLIB_SendSync: a verify
 * request, a key read and a UID read. Each request has its own response buffer. Every response is
 * judged by byte 10, a device error code is taken from bytes 6 to 9, and the key and UID are cut
 * out after a length held in bytes 11 and 12. The first failing step ends the test with its error,
 * and the port is closed in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Globalization;
using PortAudioSharp;
using System.Drawing.Imaging;
using System.Management;
using System.Windows.Forms.DataVisualization.Charting;
using System.Security.Cryptography;
using CfcNexTest.DataAccess;
using Microsoft.VisualBasic;
using Conversion = Pritatro.DraleBex.Conversions.Conversion;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test for verifying weChat key in Device
    /// </summary>
    [Test(Code = "VGMWECHAT",
      Name = "VERIFY_WECHAT_KEY",
      Group = "PKI",
      CqaGroup = "PKI",
      Description = "verifies wechat key in device is valid")]
    public class QMSLVerifyWechatKey : QMSL
    {
        /// <summary>
        /// Precondition of Test
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set in a field initializer, so GetCurrentMethod is the constructor and the log group is
        /// this class's own name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Read again before each of the three QLIB_SendSync calls and cast to uint as that call's
        /// timeout.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so {0x4B, 0x0A} gives "4b0a" and an empty
        /// array gives an empty string. The response parsing below relies on byte i sitting at
        /// characters 2i and 2i+1.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            StringBuilder hexStr = new StringBuilder();
            foreach (byte b in array)
            {
                hexStr.AppendFormat("{0:x2}", b);
            }
            return hexStr.ToString();
        }

        /// <summary>
        /// Maps each byte to the character with the same code point through char.ConvertFromUtf32,
        /// so 0x41 gives "A" and bytes above 0x7F give characters in U+0080 to U+00FF rather than
        /// ASCII.
        /// </summary>
        public string convertToASCIIString(byte[] array)
        {
            string ASCIIstr = string.Empty;
            foreach (byte b in array)
            {
                ASCIIstr += char.ConvertFromUtf32(b);
            }
            return ASCIIstr;
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strLogString = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, strLogString, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // This starting value is always overwritten by the first unit data lookup.
            int ReturnValue = (int)MMIStatusCode.kLogicalOperationError;

            string bwskey = string.Empty;
            string bwskeyuid = string.Empty;

            uint diagHandle = 0;
            try
            {
                // Both business values must be present before the device is touched; a missing
                // field returns its own error code, and the finally block then calls
                // DisconnectDiagPort with diagHandle still 0.
                ReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata, out bwskey);
                if (ReturnValue != (int)CfcNexTestErrorCodes.kNoError)
                    return ReturnValue;

                ReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out bwskeyuid);
                if (ReturnValue != (int)CfcNexTestErrorCodes.kNoError)
                    return ReturnValue;

                diagHandle = ConnectDiagPort(portNumber);
                if (diagHandle == 0)
                {
                    ReturnValue = (int)CfcNexTestErrorCodes.kExecuteFirstCableConnectionCheck;
                    string strLogString1 = string.Format("Fail to connect to diag comport", new object[] { });
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                uint qmsltimeout = (uint)this.ResponseTimeOutInMilliSeconds;
                ushort request_length = 0x0006;
                byte[] request_ptr = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x00, 0x01 };
                short response_length = 16;
                byte[] response_ptr = new byte[16];
                ushort return_status = 0;
                string returnval_str = string.Empty;
                string returndata_inhex = string.Empty;
                string returndata_inhex_ascii = string.Empty;

                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);

                if (return_status == 1)
                {
                    // A successful send with byte 10 equal to 0x30 counts as a pass; any other
                    // byte 10 means the device's error code is read from bytes 6 to 9.
                    if (response_ptr[10] == 0x30)
                    {
                        string return_hex_str = convertToHexString(response_ptr);
                        string return_ascii_str = Conversion.HexStringToAsciiString(return_hex_str);

                        ReturnValue = 0;
                    }
                    else
                    {
                        // Reversing the whole array puts the original bytes 9, 8, 7, 6 at indices
                        // Length-10 to Length-7. A little-endian ToInt32 there therefore reads
                        // bytes 6 to 9 as big-endian, matching ToInt32 at index 6 on a big-endian
                        // host; bytes 00 00 01 02 give 258. The second reverse restores the order,
                        // so the logged response shows the bytes as received.
                        if (BitConverter.IsLittleEndian)
                        {

                            Array.Reverse(response_ptr);
                            ReturnValue = BitConverter.ToInt32(response_ptr, response_ptr.Length - 10);
                            Array.Reverse(response_ptr);
                        }
                        else
                        {
                            ReturnValue = BitConverter.ToInt32(response_ptr, 6);
                        }
                    }
                }
                else
                {

                    // -1 marks a failed QLIB_SendSync, kept apart from device error codes.
                    ReturnValue = -1;
                }

                // Logged after evaluation, so the request, response and library return are
                // recorded for both outcomes before any early return.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("verify wechat key, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("verify wechat key, receive data: {0}",
                convertToHexString(response_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                // A nonzero device code, or -1, is logged in hex (at least two digits) and
                // replaced by kWechatCmdVerifyWechatPkiError.
                if (ReturnValue != 0)
                {
                    string strLogString1 = string.Format("verify wechat key failed with test command return code {0:x2}",
                        ReturnValue);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1,
                        TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kWechatCmdVerifyWechatPkiError;
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // get wechat key
                qmsltimeout = (uint)this.ResponseTimeOutInMilliSeconds;
                request_length = 0x0006;
                // Differs from the first request only in its last byte and gets a 512-byte buffer.
                // The same byte 10 check and bytes 6 to 9 error decoding follow.
                request_ptr = new byte[6] { 0x4b, 0xFA, 0x21, 0x00, 0x00, 0x09 };
                response_length = 512;
                response_ptr = new byte[512];
                return_status = 0;
                returnval_str = string.Empty;
                returndata_inhex = string.Empty;

                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);

                if (return_status == 1)
                {
                    if (response_ptr[10] == 0x30)
                    {
                        returndata_inhex = convertToHexString(response_ptr);
                        returndata_inhex_ascii = Conversion.HexStringToAsciiString(returndata_inhex);

                        ReturnValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {

                            Array.Reverse(response_ptr);
                            ReturnValue = BitConverter.ToInt32(response_ptr, response_ptr.Length - 10);
                            Array.Reverse(response_ptr);
                        }
                        else
                        {
                            ReturnValue = BitConverter.ToInt32(response_ptr, 6);
                        }
                    }
                }
                else
                {
                    ReturnValue = -1;
                }

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get wechat key, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get wechat key, receive data: {0}",
                convertToHexString(response_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                // Unlike the first and third steps, a failure here returns the raw device code or
                // -1 itself, logged at Information level, instead of a mapped error code.
                if (ReturnValue != 0)
                {
                    string strLogString1 = string.Format("get wechat pki fail, error code is {0:x2}", ReturnValue);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // The length is a little-endian 16-bit value: hex characters 22-23 hold byte 11
                // (low) and 24-25 hold byte 12 (high). Bytes 11=0x40 and 12=0x01 build "0140",
                // which parses to 320.
                int PKILen = int.Parse(returndata_inhex.Substring(24, 2) + returndata_inhex.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                // Takes PKILen characters from index 13 of the converted string and compares them
                // case-sensitively with the business value. A length running past the end makes
                // Substring throw, which the catch turns into UnhandledExceptionError.
                string wechatKey = returndata_inhex_ascii.Substring(13, PKILen);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, string.Format("attk pub key size {0} and pub key data length {1}", PKILen, wechatKey.Length), TraceEventType.Information, AddTimeToLogMessage);
                if (!wechatKey.Equals(bwskey))
                {
                    string strLogString1 = string.Format("attk pub key {0} doesnt match business value {1}", wechatKey, bwskey);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kWechatCmdAttKPubKeyNotMatchBusinessError;
                    parametricdata.ErrorMessage = "attk pubkey doesnt match business system value";
                    return ReturnValue;
                }

                //get wechat key uid
                qmsltimeout = (uint)this.ResponseTimeOutInMilliSeconds;
                request_length = 0x0006;
                // The third request reads the UID into a 30-byte buffer and is judged the same way
                // as the first.
                request_ptr = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x00, 0x00 };
                response_length = 30;
                response_ptr = new byte[30];
                return_status = 0;
                returnval_str = string.Empty;
                returndata_inhex = string.Empty;

                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);

                if (return_status == 1)
                {
                    if (response_ptr[10] == 0x30)
                    {
                        returndata_inhex = convertToHexString(response_ptr);
                        string return_ascii_str = Conversion.HexStringToAsciiString(returndata_inhex);

                        ReturnValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {

                            Array.Reverse(response_ptr);
                            ReturnValue = BitConverter.ToInt32(response_ptr, response_ptr.Length - 10);
                            Array.Reverse(response_ptr);
                        }
                        else
                        {
                            ReturnValue = BitConverter.ToInt32(response_ptr, 6);
                        }
                    }
                }
                else
                {
                    ReturnValue = -1;
                }

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get wechat uid, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get wechat uid, receive data: {0}",
                convertToHexString(response_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                if (ReturnValue != 0)
                {
                    string strLogString1 = string.Format("get wechat uid failed, error code is {0:x2}",
                        ReturnValue);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1,
                        TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kWechatCmdVerifyWechatPkiError;
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // Uses the same little-endian length at bytes 11 and 12, but keeps the UID as hex:
                // PKIDLen bytes starting at byte 13 are hex characters 26 onward, two per byte.
                // The 30-byte buffer gives 60 hex characters, so a length above 17 makes Substring
                // throw.
                int PKIDLen = int.Parse(returndata_inhex.Substring(24, 2) + returndata_inhex.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                string wechatKeyUid = returndata_inhex.Substring(26, PKIDLen * 2);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, string.Format("attk uid size {0} and attk uid data length {1}", PKIDLen, wechatKeyUid.Length), TraceEventType.Information, AddTimeToLogMessage);
                // The hex is lowercase and this comparison is ordinal, so the business UID matches
                // only if it also uses lowercase digits.
                if (!wechatKeyUid.Equals(bwskeyuid))
                {
                    string strLogString1 = string.Format("attk pub key uid {0} doesnt match business value {1}", wechatKeyUid, bwskeyuid);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kWechatCmdAttKPubKeyNotMatchBusinessError;
                    parametricdata.ErrorMessage = "attk pubkey uid doesnt match business system value";
                    return ReturnValue;
                }
                // Reached only when both the key and the UID match the business data.
                ReturnValue = 0;
            }
            catch (System.Exception ex)
            {
                // Any exception, including a Substring overrun or a failed hex parse of the
                // length, is logged and reported as UnhandledExceptionError with its message.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strLogString1 =
                    string.Format("Exception Message {0}, Stack Trace {1}",
                    ex.Message, ex.StackTrace);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ReturnValue = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every return inside the try, closing the port and logging the exit.
                DisconnectDiagPort(diagHandle);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, "exit...",
                   TraceEventType.Information, AddTimeToLogMessage);
            }
            return ReturnValue;
        }
    }
}
