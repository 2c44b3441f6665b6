/*
 * Passes only when the phone reports no active subsidy lock. Execute runs the inherited
 * ReadSubsidyLockFinalStatusAPQP2K read, returns its code if the read failed, and otherwise
 * requires ResultReading to equal 5. Any locked state is logged by name and returns
 * PhoneSubsidyLockActiveError.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "VNACTV", Name = "VERIFY_SUBSIDY_LOCK_NOT_ACTIVE_APQ", Group = "SUBSIDY_LOCK", Description = "verifies the subsidy lock is not active")]
    public class VerifySubsidyLockUnlockedAPQP2K : ReadSubsidyLockFinalStatusAPQP2K
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5,
            UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7,
        }
        
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            int retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            try
            {
                // This also covers the case where the lock element was never programmed, because
                // the base reports that as NoError with reading 5.
                retstatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retstatus;
                }
                // Readings 4, 6 and 7 all fail here, since each of them means a lock of some kind
                // is set.
                if (parametricdata.ResultReading != (double)PreConditionEnum.UnitIsNotLocked)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("subsidy lock state value is {0}", Enum.GetName(typeof(ReadSubsidyLockFinalStatusAPQP2K.PreConditionEnum), (int)parametricdata.ResultReading)), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    // This returns a lock-specific code, where the other two verifiers return
                    // TestResultOutOfRangeError.
                    retstatus = (int)CfcNexTestErrorCodes.PhoneSubsidyLockActiveError;
                    return retstatus;
                }
            }
            catch (Exception exp)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logmessage = String.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                //set error description
                parametricdata.ErrorMessage = exp.Message;

                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // NoError only when the read succeeded and the phone was not locked.
            return retstatus;
        }
    }
}
