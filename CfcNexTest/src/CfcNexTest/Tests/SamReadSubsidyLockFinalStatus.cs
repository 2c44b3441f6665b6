/*
 * Reads the subsidy lock state by sending SAT+LOCKREAD through base.Execute and turns the reply
 * into a numeric reading. Execute sets AtCommand, passes the call to the AtCommandTCMD base, then
 * takes the text between LOCKREAD: and the first OK. Eight zeros gives ResultReading 6
 * (UnitIsNotLocked), and any other text gives 7 (UnitIsLocked). A non-Ok base result is returned
 * unchanged, and the two verify tests derived from this class judge pass or fail from
 * ResultReading.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// SamReadSubsidyLockFinalStatus
    /// </summary>
    [Test(Code = "SAMRSL01", Name = "SAM_READ_SUBSIDY_LOCK_STATUS_TCMD", Group = "SUBSIDY_LOCK",
        Description = "verifies the subsidy lock status")]
    public class SamReadSubsidyLockFinalStatus : AtCommandTCMD
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// These are the ResultReading values that Execute writes. The derived verify tests
        /// redeclare this enum with the same numbers and compare against their own copy, so the
        /// values must stay in step.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNotLocked = 6,
            UnitIsLocked = 7
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string mname = MethodBase.GetCurrentMethod().Name;
            int rc = (int)CfcNexTestErrorCodes.xUnknwonErr;

            Logger.LogMessage(LogGroup, mname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Assigned before base.Execute so that call sends this command.
            AtCommand = "SAT+LOCKREAD";

            try
            {
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }
                // Returning Response: the content must be similar to following string:
                // 00000000200000016E0D9A080C780C780A08950B020D9B0E041004160D9B041004160C780C78000000000000000000000000000000006E0D9A080C780C780A08950B020D9B0E0410041B0A08950A08950A08950A08950A089500001BC6\r\nLOCKREAD:00000000\r\nOK\r\n
                int startIndex = this.AtCommandResponse.IndexOf("LOCKREAD:") + 9;
                // startIndex skips the 9 characters of "LOCKREAD:". If that marker is missing,
                // IndexOf gives -1 and startIndex becomes 8. endIndex is the first OK, which the
                // hex prefix in the sample cannot contain. For the sample the slice is 00000000
                // plus CRLF, and Trim leaves 00000000, which gives reading 6.
                int endIndex = this.AtCommandResponse.IndexOf("OK");
                // If OK is missing or comes before the marker, Substring gets a negative length
                // and throws. The catch then returns xGenTestErrorNoRetest and ResultReading is
                // not written.
                if (this.AtCommandResponse.Substring(startIndex, endIndex - startIndex).Trim().Equals("00000000"))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked; //6
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsLocked; //7
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, mname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return rc;
        }
    }
}
