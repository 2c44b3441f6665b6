/*
 * Checks that the unit has no subsidy lock. It runs the inherited subsidy-lock read and passes
 * only when ResultReading is UnitIsNotLocked (5). A failing parent status is returned unchanged.
 * Any other reading is logged by name and reported as SubsidyLockedIsActive, the opposite code to
 * the other subsidy checks. Exceptions are logged, copied into parametricdata.ErrorMessage and
 * turned into UnhandledExceptionError.
 */
using CfcNexTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// implements psr VERIFY_SUBSIDY_LOCK_NOT_ACTIVE
    /// no parameters
    /// verifies the subsidy lock is not active
    /// </summary>
    [Test(Code = "VIACTV", Name = "VERIFY_SUBSIDY_LOCK_NOT_ACTIVE_8992",
             Group = "SUBSIDY_LOCK",
             Description = "verifies the subsidy lock is not active")]
    public class VerifySubsidyLockUnlocked8992FTM : ReadSubsidyLockFinalStatus8992FTM
    {
        /// <summary>
        /// Declaring type's name, used as the log group for this class's messages.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Primitives

        /// <summary>
        /// This class's lock-state values, hiding the base class's PreConditionEnum. Only
        /// UnitIsNotLocked is compared.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum { TestPassed = PSRstatus.PSR_STATUS_OKAY,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5, UnitIsServiceProviderLocked = 6,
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

            // Holds UnknownError until the parent call or the catch assigns a real code.
            int statusParent = (int)CfcNexTestErrorCodes.UnknownError;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                // execute parent method


                statusParent = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // if parent failed
                if (statusParent != PSRstatus.PSR_STATUS_OKAY)
                    return statusParent;

                // Readings 4, 6 and 7, and values outside the enum, all fail. For example, 6 gives
                // SubsidyLockedIsActive even though the parent reported OK.
                if (parametricdata.ResultReading != (int)PreConditionEnum.UnitIsNotLocked)
                {
                    // The reading is named through the base class's enum, not the nested one
                    // declared here.
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                       String.Format("subsidy lock state value is {0}", Enum.GetName(typeof(ReadSubsidyLockFinalStatus8992FTM.PreConditionEnum),
                       (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);
                    statusParent = (int)CfcNexTestErrorCodes.SubsidyLockedIsActive;
                }

                // The finally block runs before this return completes, so the exit is logged.
                return statusParent;

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                // send exception into parametricdata
                parametricdata.ErrorMessage = ex.Message;

                // Overrides any earlier status, including an OK from the parent.
                statusParent = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                //clean up code used for both success and exception handling
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block runs.
            return statusParent;

        }
    }
}
