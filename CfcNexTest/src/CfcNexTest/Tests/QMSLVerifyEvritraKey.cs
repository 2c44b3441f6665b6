/*
 * Checks that the key and key UID stored on the device match the EVRITRA_PUB_KEY and
 * EVRITRA_PUB_KEY_UID values of the current unit data set. Execute reads both business values
 * first, opens one diag connection and sends three six-byte requests through QMSL.QLIB_SendSync
 * that differ only in their last byte: a verify step, a key read and a UID read. Each reply is
 * judged the same way: call status 1 with byte 10 equal to 0x30 is success, otherwise a code is
 * taken from bytes 6 to 9. The key is compared as text and the UID as lowercase hex, both parsed
 * from the hex string built by convertToHexString. The result is 0 only when all three exchanges
 * and both comparisons pass.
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
    /// Test for verifying evritra key in Device
    /// </summary>
    [Test(Code = "VGMLENOVO",
      Name = "VERIFY_EVRITRA_KEY",
      Group = "PKI",
      CqaGroup = "PKI",
      Description = "verifies evritra key in device is valid")]
    public class QMSLVerifyEvritraKey : QMSL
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
        /// Set once per instance from the declaring type of the running initializer, so all log
        /// lines of this test share the QMSLVerifyEvritraKey group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Bound as a test parameter with a default of 5000. Each step casts it to uint before
        /// sending, so a negative setting wraps to a value above int.MaxValue.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        /// <summary>
        /// Renders every byte as two lowercase hex digits, so the result is always twice the array
        /// length; an empty array gives an empty string.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            StringBuilder hexStr = new StringBuilder();
            foreach (byte b in array)
            {
                // The x2 format fixes exactly two characters per byte. Execute indexes this string
                // at hex offsets 22, 24 and 26 to read the length and the UID, so those offsets
                // depend on this layout.
                hexStr.AppendFormat("{0:x2}", b);
            }
            return hexStr.ToString();
        }

        /// <summary>
        /// Each byte becomes the character with that code point, so values 0 to 255 map one to one
        /// and a zero byte becomes a NUL character rather than ending the string.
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
        /// <summary>
        /// Runs verify, read key and read key UID over one diag connection, stopping at the first
        /// failure; the finally block always disconnects.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strLogString = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, strLogString, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as a failure code so that only passing every check yields zero.
            int ReturnValue = (int)MMIStatusCode.kLogicalOperationError;

            // Filled from the unit data set. The key is later compared against ASCII text from the
            // device, and the UID against lowercase hex.
            string EvritraKey = string.Empty;
            string EvritraKeyUid = string.Empty;

            uint diagHandle = 0;
            try
            {
                // Business values are read before connecting, so a missing field fails without any
                // device traffic.
                ReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyFieldMissing, ref parametricdata, out EvritraKey);
                // A nonzero code from GetUnitDataSetData is returned as it is. The finally block
                // still runs and passes the still-zero handle to DisconnectDiagPort.
                if (ReturnValue != (int)CfcNexTestErrorCodes.kNoError)
                    return ReturnValue;

                ReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyUidFieldMissing, ref parametricdata, out EvritraKeyUid);
                if (ReturnValue != (int)CfcNexTestErrorCodes.kNoError)
                    return ReturnValue;

                // A zero handle means the connect failed; it is still passed to DisconnectDiagPort
                // in finally.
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
                // request_length must equal this six-byte array.
                byte[] request_ptr = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x03, 0x0D };
                // Sixteen bytes cover the header through byte 10, including the code bytes 6 to 9.
                // SendSync may rewrite response_length, but this step never reads it back.
                short response_length = 16;
                byte[] response_ptr = new byte[16];
                ushort return_status = 0;
                string returnval_str = string.Empty;
                string returndata_inhex = string.Empty;
                string returndata_inhex_ascii = string.Empty;

                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);

                // Only status 1 counts as a completed exchange; anything else becomes -1.
                if (return_status == 1)
                {
                    // 0x30 at byte 10 is treated as success for the command.
                    if (response_ptr[10] == 0x30)
                    {
                        string return_hex_str = convertToHexString(response_ptr);
                        string return_ascii_str = Conversion.HexStringToAsciiString(return_hex_str);

                        ReturnValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {

                            // After reversing, index 16 - 10 = 6 reads the original bytes 6 to 9
                            // as a big-endian int. Reversing again restores the order for the logs
                            // below.
                            Array.Reverse(response_ptr);
                            ReturnValue = BitConverter.ToInt32(response_ptr, response_ptr.Length - 10);
                            Array.Reverse(response_ptr);
                        }
                        else
                        {
                            // On a big-endian host the bytes are already in reading order. Bytes 6
                            // to 9 holding 00 00 01 02 give 258 on either branch.
                            ReturnValue = BitConverter.ToInt32(response_ptr, 6);
                        }
                    }
                }
                else
                {
                    ReturnValue = -1;
                }

                // The exchange is logged before ReturnValue is checked, so the reply bytes of a
                // failed verify step are recorded as well.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("verify evritra key, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("verify evritra key, receive data: {0}",
                convertToHexString(response_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                // The device code is logged and then replaced by the test's PKI error code.
                if (ReturnValue != 0)
                {

                    // {0:x2} prints the code as lowercase hex with at least two digits, so -1 logs
                    // as ffffffff and 5 as 05.
                    string strLogString1 = string.Format("verify evritra key failed with test command return code {0:x2}",
                        ReturnValue);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1,
                        TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kEvritraCmdVerifyEvritraPkiError;

                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // get evritra key
                qmsltimeout = (uint)this.ResponseTimeOutInMilliSeconds;
                request_length = 0x0006;
                // Same request as the verify step except for the last byte; request_length stays 6
                // to match.
                request_ptr = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x03, 0x11 };
                // 512 bytes hold the 13-byte header plus up to 499 key characters. A decoded
                // length above 499 makes the Substring below throw.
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
                        // Both forms are kept: the hex string gives the length field, and its
                        // ASCII form gives the key text. Each byte becomes one character, so ASCII
                        // index 13 is byte 13.
                        returndata_inhex = convertToHexString(response_ptr);
                        returndata_inhex_ascii = Conversion.HexStringToAsciiString(returndata_inhex);

                        ReturnValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(response_ptr);
                            // With the 512-byte buffer the offset is 502. After reversal that
                            // index is still original byte 9, because Length - 10 always maps to
                            // byte 9. The read therefore covers bytes 6 to 9 just as in the
                            // 16-byte step.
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
                string.Format("get evritra key, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get evritra key, receive data: {0}",
                convertToHexString(response_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                // This path returns the raw device or -1 code unchanged.
                if (ReturnValue != 0)
                {
                    string strLogString1 = string.Format("get evritra key fail, error code is {0:x2}", ReturnValue);
                    // This failure is logged at Information level, while the other two steps log
                    // theirs as Error.
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // The length sits in bytes 11 and 12, low byte first. Hex "2C01" is swapped to
                // "012C", which is 300.
                int PKILen = int.Parse(returndata_inhex.Substring(24, 2) + returndata_inhex.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                // Reads PKILen characters from byte 13; a length past the 512-byte buffer throws,
                // and the catch block handles it.
                string lenovokey = returndata_inhex_ascii.Substring(13, PKILen);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, string.Format("attk pub key size {0} and pub key data length {1}", PKILen, lenovokey.Length), TraceEventType.Information, AddTimeToLogMessage);
                // The comparison is ordinal and case-sensitive.
                if (!lenovokey.Equals(EvritraKey))
                {
                    string strLogString1 = string.Format("evritra pub key {0} doesnt match business value {1}", lenovokey, EvritraKey);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    // Both a key mismatch and a UID mismatch return this same code; only
                    // ErrorMessage tells them apart.
                    ReturnValue = (int)CfcNexTestErrorCodes.kEvritraCmdPubKeyNotMatchBusinessError;

                    parametricdata.ErrorMessage = "evritra pub key doesnt match business value";
                    return ReturnValue;
                }

                //get evritra key uid
                qmsltimeout = (uint)this.ResponseTimeOutInMilliSeconds;
                request_length = 0x0006;
                // Same request again except for the last byte, this time for the UID.
                request_ptr = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x03, 0x10 };
                // A 100-byte buffer allows up to 87 UID bytes after the 13-byte header.
                response_length = 100;
                // 100 bytes leave room for up to 87 UID bytes after the header, so a decoded
                // length above 87 makes the UID Substring throw.
                response_ptr = new byte[100];
                return_status = 0;
                returnval_str = string.Empty;
                returndata_inhex = string.Empty;

                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);

                if (return_status == 1)
                {
                    if (response_ptr[10] == 0x30)
                    {
                        // returndata_inhex is set only on this success branch. Every other branch
                        // returns below before the string is parsed, so the empty value is never
                        // indexed.
                        returndata_inhex = convertToHexString(response_ptr);
                        string return_ascii_str = Conversion.HexStringToAsciiString(returndata_inhex);
                        ReturnValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(response_ptr);
                            // With 100 bytes the offset is 90, which after reversal is again
                            // original byte 9.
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
                string.Format("get evritra uid, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                // Only the response_length bytes returned by SendSync are logged. If that value
                // grew beyond 100, Substring would throw.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("get evritra uid, receive data: {0}",
                convertToHexString(response_ptr).Substring(0, response_length * 2)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);

                // As in the verify step, the device code or -1 is logged and then replaced by the
                // PKI verify error code.
                if (ReturnValue != 0)
                {
                    string strLogString1 = string.Format("get evritra uid failed, error code is {0:x2}",
                        ReturnValue);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1,
                        TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kEvritraCmdVerifyEvritraPkiError;

                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // Same length decoding; the UID is compared as lowercase hex from hex offset 26,
                // which is byte 13.
                int PKIDLen = int.Parse(returndata_inhex.Substring(24, 2) + returndata_inhex.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                // Example: a decoded length of 8 takes 16 hex characters from offset 26, so the
                // business UID must be 16 lowercase hex digits to match.
                string lenovokeyUid = returndata_inhex.Substring(26, PKIDLen * 2);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, string.Format("evritra uid size {0} and evritra uid data length {1}", PKIDLen, lenovokeyUid.Length), TraceEventType.Information, AddTimeToLogMessage);
                // The comparison is ordinal, so a business UID written in uppercase hex does not
                // match.
                if (!lenovokeyUid.Equals(EvritraKeyUid))
                {
                    string strLogString1 = string.Format("evritra pub key uid {0} doesnt match business value {1}", lenovokeyUid, EvritraKeyUid);
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    ReturnValue = (int)CfcNexTestErrorCodes.kEvritraCmdPubKeyNotMatchBusinessError;

                    parametricdata.ErrorMessage = "evritra pub key uid doesnt match business value";
                    return ReturnValue;
                }
                // Reached only after both comparisons pass. ReturnValue is already 0 at this
                // point, so this line states the final result.
                ReturnValue = 0;
            }
            catch (System.Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strLogString1 =
                    string.Format("Exception Message {0}, Stack Trace {1}",
                    ex.Message, ex.StackTrace);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    strLogString1, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including an out-of-range length, is reported with this fixed
                // code.
                ReturnValue = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every return above, including those made before connecting, when
                // diagHandle is still zero.
                DisconnectDiagPort(diagHandle);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, "exit...",
                   TraceEventType.Information, AddTimeToLogMessage);
            }
            return ReturnValue;
        }
    }
}
