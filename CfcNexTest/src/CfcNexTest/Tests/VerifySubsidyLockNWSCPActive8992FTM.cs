/*
 * Checks that the unit reports an NWSCP subsidy lock. It runs the inherited subsidy-lock read,
 * then requires ResultReading to be exactly UnitIsNWSCPLocked (4). A non-OK parent status is
 * returned as is. Any other reading is logged by name and reported as SubsidyLockedIsNotActive.
 * Exceptions are logged, their message is stored in parametricdata.ErrorMessage, and
 * UnhandledExceptionError is returned.
 */
using CfcNexTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// implements psr VERIFY_SUBSIDY_LOCK_NWSCP_ACTIVE
    /// no parameters
    /// verifies the subsidy lock is activated
    /// </summary>
    [Test(Code = "VNACTV", Name = "VERIFY_SUBSIDY_LOCK_NWSCP_ACTIVE_8992",
             Group = "SUBSIDY_LOCK",
             Description = "verifies the subsidy lock is activated")]
    public class VerifySubsidyLockNWSCPActive8992FTM : ReadSubsidyLockFinalStatus8992FTM
    {
        /// <summary>
        /// Name of the declaring type, passed as the log group on every log call here.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Primitives

        /// <summary>
        /// Lock states for this test, hiding the base class's PreConditionEnum. The comparison
        /// below uses this enum's value 4.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = PSRstatus.PSR_STATUS_OKAY,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5,
            UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7 };

        #endregion

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
           ref DataAccess.ParametricDataStruct parametricdata)
        {


            string methodName = MethodBase.GetCurrentMethod().Name;

            // Default status; the parent result or the exception code replaces it.
            int statusParent = (int)CfcNexTestErrorCodes.UnknownError;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                // execute parent method


                statusParent = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // if parent failed
                if (statusParent != PSRstatus.PSR_STATUS_OKAY)
                    return statusParent;

                // Only 4 passes. For example, a reading of 6 (service-provider lock) or 7 (other
                // locks) is treated as not active here.
                if (parametricdata.ResultReading != (int)PreConditionEnum.UnitIsNWSCPLocked)
                {
                    // Uses the base class's enum to print the reading. An undefined value gives a
                    // null name and an empty field in the message.
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                       String.Format("subsidy lock state value is {0}", Enum.GetName(typeof(ReadSubsidyLockFinalStatus8992FTM.PreConditionEnum),
                       (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);
                    statusParent = (int)CfcNexTestErrorCodes.SubsidyLockedIsNotActive;
                }

                // Leaving from inside try still runs the finally block, which logs the exit.
                return statusParent;

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                // send exception into parametricdata
                parametricdata.ErrorMessage = ex.Message;

                // Any exception thrown by the parent read or the logging lands here and overrides
                // the status.
                statusParent = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                //clean up code used for both success and exception handling
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Only the exception path gets here.
            return statusParent;

        }
    }
}
