/*
 * Checks that the unit reports a service-provider subsidy lock. It first runs the inherited
 * subsidy-lock read, then compares the value left in parametricdata.ResultReading with
 * UnitIsServiceProviderLocked (6). A failing parent status is returned unchanged. Any other
 * reading is logged by name and reported as SubsidyLockedIsNotActive. An exception is logged,
 * copied into parametricdata.ErrorMessage and mapped to UnhandledExceptionError.
 */
using CfcNexTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// implements psr VERIFY_SERVICE_PROVIDER_LOCK_ACTIVE
    /// no parameters
    /// verifies the service provider subsidy is activated
    /// </summary>
    [Test(Code = "VRSPAC", Name = "VERIFY_SERVICE_PROVIDER_LOCK_ACTIVE_8992",
             Group = "SUBSIDY_LOCK",
             Description = "verifies the service provider subsidy lock is activated")]
    public class VerifyServiceProviderSubsidyLockActive8992FTM : ReadSubsidyLockFinalStatus8992FTM
    {
        /// <summary>
        /// Holds the declaring type's name, VerifyServiceProviderSubsidyLockActive8992FTM, which is
        /// the log group for every message this class writes.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Primitives

        /// <summary>
        /// Status values for this test. Values 4 to 7 are the lock states compared with
        /// ResultReading. This nested enum hides the base class's enum of the same name, so an
        /// unqualified PreConditionEnum here means this one.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PSRstatus.PSR_STATUS_OKAY,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5, UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7
        };



        #endregion

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
           ref DataAccess.ParametricDataStruct parametricdata)
        {


            string methodName = MethodBase.GetCurrentMethod().Name;

            // Placeholder until the parent runs; every later path overwrites it.
            int statusParent = (int)CfcNexTestErrorCodes.UnknownError;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                // execute parent method


                statusParent = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // if parent failed
                if (statusParent != PSRstatus.PSR_STATUS_OKAY)
                    return statusParent;

                // Only an exact reading of 6 passes. For example, 4 (NWSCP-locked) or 5 (not
                // locked) enters this branch, and the test fails.
                if (parametricdata.ResultReading != (int)PreConditionEnum.UnitIsServiceProviderLocked)
                {
                    // Names the reading through the base class's enum. Enum.GetName returns null
                    // for an undefined value, which String.Format prints as empty text.
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                       String.Format("subsidy lock state value is {0}", Enum.GetName(typeof(ReadSubsidyLockFinalStatus8992FTM.PreConditionEnum),
                       (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);
                    statusParent = (int)CfcNexTestErrorCodes.SubsidyLockedIsNotActive;
                }

                // Returning inside try still runs the finally block, so the exit message is logged
                // on this path too.
                return statusParent;

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                // send exception into parametricdata
                parametricdata.ErrorMessage = ex.Message;

                statusParent = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                //clean up code used for both success and exception handling
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block has set UnhandledExceptionError.
            return statusParent;

        }
    }
}
