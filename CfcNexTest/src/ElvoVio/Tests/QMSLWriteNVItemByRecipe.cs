/*
 * Writes one NV item to the device through the base class's NVWrite, taking the item number, byte
 * length and value from test parameters. Execute connects the diag port and builds an array of
 * LenOfNVItem bytes. The bytes are all zero when NVItemValue is "0"; otherwise they are parsed
 * from its hex text after a length check. The array goes to NVWrite, and a result other than
 * NoError is logged and returned. The port is closed in finally on every exit.
 */
using ElvoVioErrorCodes = ElvoVio.ApplicationErrorCodes;
using System;
using System.Collections.Generic;
using System.Text;
using Conversion = Pritatro.DraleBex.Conversions.Conversion;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

namespace ElvoVio.Tests
{
    /// <summary>
    /// qmsl write nv
    /// </summary>
    [Test(Code = "QMSLWNV",
        Name = "QMSL_WRITE_NV_ITEM_BY_RECIPE",
        Group = "", CqaGroup = "",
        Description = "QMSL WRITE NV ITEM BY RECIPE")]
    public class QMSLWriteNVItemByRecipe : QMSL
    {
        /// <summary>
        /// Either the literal "0", meaning all bytes zero, or exactly 2 * LenOfNVItem characters
        /// after Trim, parsed as hex.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "value of NV Item")]
        public string NVItemValue { get; set; }

        /// <summary>
        /// Cast to ushort when passed to NVWrite.
        /// </summary>
        [TestParameter(DefaultValue = "8374", Description = "NVItem")]
        public int NVItem { get; set; }

        /// <summary>
        /// Execute uses this as a byte count: it sizes the value array and is passed to NVWrite as
        /// a short; the default 128 needs 256 hex digits.
        /// </summary>
        [TestParameter(DefaultValue = "128", Description = "Bits length of NVItem")]
        public int LenOfNVItem { get; set; }

        /// <summary>
        /// enumertate status code
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0x00,
            TestSkipped = 0x03
        }

        /// <summary>
        /// define log group
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// get loggroup in readonly mode
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Convert hex bytes to hex string.
        /// </summary>
        /// <param name="array"> byte array.</param>
        /// <returns> string </returns>
        public string convertToHexString(byte[] array)
        {
            // Two lowercase hex digits per byte.
            StringBuilder strBuilder = new StringBuilder();

            foreach (byte arrayb in array)
            {
                strBuilder.AppendFormat("{0:x2}", arrayb);
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Convert hex string to hex bytes.
        /// </summary>
        /// <param name="hexString">hex string.</param>
        /// <returns>byte array.</returns>
        public byte[] strToHexByte(string hexString)
        {
            // Spaces are stripped first; an odd-length string gets one space appended so the last
            // Substring still has two characters.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            // Output byte i is parsed in base 16 from characters 2i and 2i+1.
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);

            return returnBytes;
        }

        /// <summary>
        /// execute test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts as General_Failure so a path that skips NVWrite does not report success.
            int status = ElvoVioErrorCodes.General_Failure;
            uint diagckt = 0;

            try
            {
                diagckt = ConnectDiagPort(portNumber);
                if (diagckt == 0)
                {
                    status = ElvoVioErrorCodes.QCATClient_ConnectionFailure;
                    string iDataMissingErrMsg = String.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(LogGroup, methodName, iDataMissingErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = iDataMissingErrMsg;

                    return status;
                }

                byte[] NVItemValueHex;
                // The literal "0" skips the length check entirely.
                if (NVItemValue.Trim().Equals("0"))
                {
                    // A new byte array is already zero-filled; the loop sets the same values
                    // again.
                    NVItemValueHex = new byte[LenOfNVItem];
                    for (int i = 0; i < LenOfNVItem; i++)
                    {
                        NVItemValueHex[i] = 0x00;
                    }
                }
                else if (NVItemValue.Trim().Length / 2 != LenOfNVItem || NVItemValue.Trim().Length % 2 != 0)
                {
                    //check NVItemValue length matches LenOfNVItem.
                    status = ElvoVioErrorCodes.General_Failure;
                    // The check passes only when the trimmed text has exactly 2 * LenOfNVItem
                    // characters, for example 256 for 128 bytes. This early return leaves
                    // parametricdata.ErrorMessage unset.
                    string errorText = String.Format("args set in recipe is mismatch."
                                                     + "LenOfNVItem * 2 is {0}, NVItemValue len is {1}", 2 * LenOfNVItem, NVItemValue.Trim().Length);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, errorText, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    return status;
                }
                else
                {
                    // After the length check, text without spaces parses to LenOfNVItem bytes.
                    // Non-hex characters make the parse throw into the catch.
                    NVItemValueHex = new byte[LenOfNVItem];
                    Array.Copy(strToHexByte(NVItemValue), NVItemValueHex, NVItemValueHex.Length);     
                }

                // NVWrite's result becomes the test result, so on success the method returns
                // NoError.
                status = NVWrite (diagckt, (ushort)NVItem, NVItemValueHex, (short)LenOfNVItem);
                if (status != ElvoVioErrorCodes.NoError)
                {
                    // Formatting with {0:x2} prints the NVWrite result in lowercase hex.
                    string nvWriteErrMsg = String.Format("NV write failed with test command return code {0:x2}", status);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, nvWriteErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = nvWriteErrMsg;
                    return status;
                }
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string exceptionMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including a failed hex parse, replaces status with
                // QCATClient_NexTestSendCommandFailure.
                status = ElvoVioErrorCodes.QCATClient_NexTestSendCommandFailure;
            }
            finally
            {
                // Runs on every exit, including the returns after a failed connect or a length
                // mismatch.
                DisconnectDiagPort(diagckt);
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return status;
        }
    }
}
