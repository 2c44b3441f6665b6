using System;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

using testcommandsharp;

using CfcNexTest.DataAccess;

using Conversion = Pritatro.DraleBex.Conversions.Conversion;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// call the fsac routine FSAC_DOES_FILE_EXISTS (0x15)
    /// 
    /// Request String Format -> <flags><file path string>: flags is 4 bytes big endian unsigned integer, and the remaining bytes is path string encoded in ASCII and terminated with 0x00. 
    /// the full path must be provided (see reference which mentions no use of encryption).
    ///
    /// Response String Format -> <result>: 4 bytes big endian unsigned integer. Response contains result code only. Bit 0 indicates file existence, Bit 1 indicates encryption use.
    /// For success, test should see result2 with 0x05 (dec val 5, bit 0 set, bit 2 set)
    ///
    /// All of the FSAC routines are subcommands of FSAC (0x88A), documentation can be found in the FSAC_SERVICES.pdf, search for "FSAC_DOES_FILE_EXISTS (0x15)" 
    /// </summary>
    /// <returns>TestFailed for test fail, ErrorCode (code of int type) for exception, and 0 for success</returns>
    [Test(Code = "VPHELB", Name = "VERIFY_PHONE_ELABEL_NOT_EXIST", Group = "PATCH", CqaGroup = "Patches", Description = "test to verify lack of file existence via fsac")]
    public class VerifyPhoneElabelDoesNotExist : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// File location on phone to write file to
        /// </summary>
        [TestParameter(DefaultValue = "/persist/factory/regulatory/regulatory_info.png", Description = "File location on phone to write file to")]
        public string elabelLocation { get; set; }

        /// <summary>
        /// Passes (0) only when FSACDoesFileExist returns PASS and its ResultReading is exactly
        /// 0x05. Any other reading fails with FileExistsFailed. A nonzero code from the helper is
        /// returned unchanged, and ResultReading is not looked at in that case.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int errorCode = 0;
            FSACDoesFileExist fsac = new FSACDoesFileExist();
            try
            {
                fsac.UpdateFrom(this);

                // encryption flag + filename
                fsac.filepath = elabelLocation;
                // elabelLocation is sent as given, so it must be the full path on the phone.
                errorCode = fsac.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (errorCode != (int)CfcNexTestErrorCodes.PASS)
                    return errorCode;
                // This is an exact comparison, so a reading such as 0x01 or 0x07 also fails here.
                if (parametricdata.ResultReading != 0x05)
                {
                    string message = string.Format("file {0} exists", elabelLocation);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    errorCode = (int)CfcNexTestErrorCodes.FileExistsFailed;
                    return errorCode;
                }
            }
            catch (TestCommandException tcexception)
            {
                // Here a TestCommandException maps to the TestCommandException code, unlike the
                // SHA1 test, which reports RegulatoryFileNameRequestFailed for it.
                parametricdata.ErrorMessage = tcexception.Message;
                errorCode = (int)CfcNexTestErrorCodes.TestCommandException;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcexception.ErrorCode, tcexception.Message, tcexception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                errorCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
