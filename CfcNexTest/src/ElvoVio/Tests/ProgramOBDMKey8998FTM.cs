/*
 * Registers a test variant whose Execute stores its own fixed hex key blob in the inherited
 * obdmKeyBlob field and then delegates to the base Execute for the actual run and result. Apart
 * from enter and exit logging, the only added behaviour maps an exception escaping the base call
 * to GeneralException. In that case the exception message is recorded as the parametric error
 * message.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using testcommandsharp;

namespace ElvoVio.Tests
{
    [Test(
           Code = "POBAPQ",
            Name = "PROGRAM_OBDM_8998",
            Group = "FTM",
            CqaGroup = "FTM",
            Description = "program obdm key")
        ]

    public class ProgramOBDMKey8998FTM : ProgramOBDMKeyFTM

    {
        /// <summary>
        /// Explicit result values, with 1 and 2 unused. Keep the numbers as written, since other
        /// code may compare ResultReading against them by value.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        }
        /// <summary>
        /// Evaluated when the instance is constructed, giving the name of this class as the log
        /// group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)ElvoVioErrorCodes.Success;
           
            try
            {
                // Must be set before the base call so the base sees this variant's blob rather
                // than one left by an earlier run.
                obdmKeyBlob = "80560600010000000400000002000000010000000000000000000000000000005B00badccdab1083c2c4aa2d06029d7ff7e05144b75f2010ad506500568b86c5b362ab0daa56ed0d20a0000000871002f310ffff89080001ff000000000000000000000000000000006ff218df2d12c835039f961932e757e17bccf155";

                // The base return value is passed through unchanged, success or failure.
                returnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                return returnStatus;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // The caller gets GeneralException, and the parametric data holds the message but
                // not the stack trace.
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
                return returnStatus;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
