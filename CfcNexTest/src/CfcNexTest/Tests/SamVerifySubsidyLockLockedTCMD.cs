/*
 * Passes only when the subsidy lock reads as active. Execute runs the inherited LOCKREAD read and
 * returns its code unchanged if it is not Ok. Otherwise a ResultReading of 6 (UnitIsNotLocked)
 * becomes xUnitIsNotLocked, and a reading of 7 keeps Ok. ResultReading stays in parametricdata for
 * the caller either way.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// SamVerifySubsidyLockLockedTCMD
    /// </summary>
    [Test(Code = "SAMVSLL", Name = "SAM_VERIFY_SUBSIDY_LOCK_ACTIVE_TCMD", Group = "SUBSIDY_LOCK",
        Description = "verifies the subsidy lock is active")]
    public class SamVerifySubsidyLockLockedTCMD : SamReadSubsidyLockFinalStatus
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
        /// This enum hides the base enum with identical values. The comparison below uses this
        /// copy, so its UnitIsNotLocked must equal the 6 that the base writes.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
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
            try
            {
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // The exact double comparison holds because, whenever the base returns Ok, it has
                // stored exactly 6 or 7.
                if (parametricdata.ResultReading == (double)PreConditionEnum.UnitIsNotLocked)
                {
                    // The state is named from this class's enum, so a reading of 6 logs
                    // UnitIsNotLocked.
                    Logger.LogMessage(LogGroup, mname, string.Format("subsidy lock state value is {0}",
                        Enum.GetName(typeof(PreConditionEnum), (int)parametricdata.ResultReading)), 
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // This replaces the Ok from the base, and the code reaches the caller through
                    // the final return.
                    rc = (int)CfcNexTestErrorCodes.xUnitIsNotLocked;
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
