/*
 * Reads a block of device memory with an AT command, decodes the hex reply into bytes, and passes
 * only when every byte is one of two accepted factory values. Execute sends the command through
 * the base AT-command test, cuts 20 hex characters out of the hex response, converts them with
 * ConverHexStringToByte, and checks each byte. A failed read, a rejected byte and any exception
 * each map to their own error code and error message.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using testcommandsharp;

    [Test(Code = "SAMCFNSP2",
        Name = "SAM_CHECK_FTI_NO_CHECKSUM_TCMD",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "checks if device passed all factory processes")]
    public class SamCheckFTINoChecksumTCMD : AtCommandTCMD
    {
        #region PreCondition
        /// <summary>
        /// Predefined PreCondition values for the test. This can be modified if needed.<br/>
        /// The first value will be used as fail pre condition.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        #endregion

        /// <summary>
        /// Evaluated once by the type initializer, so the log group is this class's name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // Starts as TestAborted and is overwritten by base.Execute.
            int retCode = (int)CfcNexTestErrorCodes.TestAborted;
            try
            {
                Logger.LogMessage(LogGroup, currentMethod, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                AtCommand = "SAT+READNV=0,90,10";
                // The base test sends AtCommand and fills AtCommandResponseHex when it returns
                // NoError.
                retCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retCode == (int)ReturnErrorCode.NoError)
                {
                    // Takes the 20 hex characters (10 bytes) that follow the first "3A" in the
                    // reply. If fewer than 20 characters remain, Substring throws, and the catch
                    // below reports GeneralFailure.
                    string data = AtCommandResponseHex.Substring(AtCommandResponseHex.IndexOf("3A") + 2, 20);
                    byte[] factoryTestData = this.ConverHexStringToByte(data);
                    Logger.LogMessage(LogGroup, currentMethod, string.Format("fti data is {0}", data), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // Example: "F0F08080F0F0F0F0F0F0" decodes to 240,240,128,128,… and passes. The
                    // first byte that is neither value sets the failure code and stops the scan.
                    for (int i = 0; i < factoryTestData.Length; i++)
                    {
                        // both 240 and 128 represents factory bits are set correctly
                        if (factoryTestData[i] != 240 && factoryTestData[i] != 128)
                        {
                            retCode = (int)CfcNexTestErrorCodes.SAMFactoryTestVerificationFailure;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                            break;
                        }
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, currentMethod, string.Format("Reading of factory info failed with return code {0}", retCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Replaces the base return code with this test's read-failure code.
                    retCode = (int)CfcNexTestErrorCodes.SAMReadNVFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                }
            }
            catch (Exception exception)
            {
                //General Failure
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, currentMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.GeneralFailure;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retCode;
        }

        /// <summary>
        /// Removes spaces and turns each pair of hex digits into one byte, so "F0 80" becomes {240,
        /// 128}. An odd-length string is padded with a space so the last digit still forms a pair.
        /// A non-hex pair throws, because Convert.ToByte with base 16 rejects it.
        /// </summary>
        public byte[] ConverHexStringToByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
            {
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }
    }
}
