/*
 * Passes only when the subsidy lock reads as not active. Execute runs the inherited LOCKREAD read
 * and returns its code unchanged if it is not Ok. Any ResultReading other than 6 (UnitIsNotLocked)
 * then becomes UnitIsLocked, and 6 keeps Ok. ResultReading stays in parametricdata for the caller
 * either way.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// SamVerifySubsidyLockUnlockedTCMD
    /// </summary>
    [Test(Code = "SAMVSLUL", Name = "SAM_VERIFY_SUBSIDY_LOCK_NOT_ACTIVE_TCMD", Group = "SUBSIDY_LOCK",
        Description = "verifies the subsidy lock is not active")]
    public class SamVerifySubsidyLockUnlockedTCMD : SamReadSubsidyLockFinalStatus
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
        /// This enum hides the base enum with identical values. The check below compares against
        /// this copy's 6, so the numbers must match what the base writes.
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

                // Any reading other than 6 fails, so a reading of 7 becomes UnitIsLocked. A failed
                // base call never reaches this check because its code was already returned.
                if (parametricdata.ResultReading != (double)PreConditionEnum.UnitIsNotLocked)
                {
                    // The value is named with the base class's enum rather than this class's copy.
                    // The numbers match, so 7 logs UnitIsLocked either way.
                    Logger.LogMessage(LogGroup, mname, string.Format("subsidy lock state value is {0}",
                        Enum.GetName(typeof(SamReadSubsidyLockFinalStatus.PreConditionEnum), (int)parametricdata.ResultReading)), 
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // This overwrites the base's Ok, and the code reaches the caller through the
                    // final return.
                    rc = (int)CfcNexTestErrorCodes.UnitIsLocked;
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
