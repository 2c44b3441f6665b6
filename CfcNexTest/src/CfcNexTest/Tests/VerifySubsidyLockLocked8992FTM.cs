/*
 * Checks that the unit has some subsidy lock in place. It runs the inherited subsidy-lock read and
 * then fails only when ResultReading equals UnitIsNotLocked (5). A parent failure is passed
 * straight back. A reading of 5 is logged by its base-enum name and reported as
 * SubsidyLockedIsNotActive. Exceptions are logged with their stack trace, stored in
 * parametricdata.ErrorMessage and reported as UnhandledExceptionError.
 */
using CfcNexTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// implements psr VERIFY_SUBSIDY_LOCK_ACTIVE
    /// no parameters
    /// verifies the subsidy lock is active
    /// </summary>
    [Test(Code = "VLACTV", Name = "VERIFY_SUBSIDY_LOCK_ACTIVE_8992",
             Group = "SUBSIDY_LOCK",
             Description = "verifies the subsidy lock is active")]
    public class VerifySubsidyLockLocked8992FTM : ReadSubsidyLockFinalStatus8992FTM
    {
        /// <summary>
        /// The declaring type's name, used as the log group for every message from this class.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Primitives

        /// <summary>
        /// Lock-state values for this test, hiding the base class's PreConditionEnum. Only
        /// UnitIsNotLocked is read by Execute.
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

            // Starts as UnknownError; the parent call or the catch block replaces it.
            int statusParent = (int)CfcNexTestErrorCodes.UnknownError;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                // execute parent method


                statusParent = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // if parent failed
                if (statusParent != PSRstatus.PSR_STATUS_OKAY)
                    return statusParent;

                // This is an equality test, unlike the sibling checks. Readings 4, 6 and 7, and
                // any value outside the enum, all pass with the parent's OK status. Only 5 fails.
                if (parametricdata.ResultReading == (int)PreConditionEnum.UnitIsNotLocked)
                {
                    // Looks up the name in the base class's enum. Since this branch is only
                    // entered on 5, the name logged is the base enum's name for 5.
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                       String.Format("subsidy lock state value is {0}", Enum.GetName(typeof(ReadSubsidyLockFinalStatus8992FTM.PreConditionEnum),
                       (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);
                    statusParent = (int)CfcNexTestErrorCodes.SubsidyLockedIsNotActive;
                }

                // The finally block still logs the exit before this value leaves the method.
                return statusParent;

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                // send exception into parametricdata
                parametricdata.ErrorMessage = ex.Message;

                // Replaces the status, so a half-finished run is never reported with the parent's
                // result.
                statusParent = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                //clean up code used for both success and exception handling
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Only reached after an exception; the try block returns on its own paths.
            return statusParent;

        }
    }
}
