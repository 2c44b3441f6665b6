/*
 * Reduces the detailed subsidy-lock reading of the base test to a plain locked or not-locked
 * result. Execute runs the base class's Execute, which queries the unit and on success leaves a
 * code from 4 to 7 in parametricdata.ResultReading. Any non-OK status from the base is returned
 * unchanged. Otherwise every code other than UnitIsNotLocked (5) is rewritten as UnitIsLocked (8).
 * Exceptions are logged and reported as UnknownError, with the message copied into
 * parametricdata.ErrorMessage.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Diagnostics;


namespace CfcNexTest.Tests
{
    [Test(Code="CHSLST",Name= "CHECK_SUBSIDY_LOCK_STATE_8992", Group="SUBSIDY_LOCK", Description="check the subsidy lock is active or not active")]
    public class CheckSubsidyLockState8992FTM:ReadSubsidyLockFinalStatus8992FTM

    {
        /// <summary>
        /// This field initializer runs inside the constructor, so the declaring type is this class.
        /// Log lines are therefore grouped under this class's name, apart from the base class's
        /// group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Shadows the base class's enum of the same name. Values 0 to 7 match it number for
        /// number, so base readings compare directly against these members. UnitIsLocked (8) is
        /// added as the collapsed result.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5,
            UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7,
            UnitIsLocked = 8,
        }

        private string LogGroup => loggroup;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            int functionreturnstatus = (int)CfcNexTestErrorCodes.ReadSubsidyLockStateSendFailed;

            Logger.LogMessage(LogGroup, currentMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // Does the actual query and lock decoding. It also sets ErrorMessage on its own
                // failure paths, so this method only passes the status along.
                functionreturnstatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (functionreturnstatus != (int)CfcNexTestErrorCodes.OK)
                {
                    return functionreturnstatus;
                }

                // Names the reading through the base enum, because ResultReading still holds the
                // base's code at this point; for example, 6 logs as UnitIsServiceProviderLocked.
                Logger.LogMessage(LogGroup, currentMethod, $"subsidy lock state value is {System.Enum.GetName(typeof(ReadSubsidyLockFinalStatus8992FTM.PreConditionEnum), (int)parametricdata.ResultReading)}", TraceEventType.Information, AddTimeToLogMessage);

                // Every lock kind collapses to one value: 4, 6 or 7 becomes 8, while 5 is kept.
                if (parametricdata.ResultReading != (int)PreConditionEnum.UnitIsNotLocked)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLocked;
                    Logger.LogMessage(LogGroup, currentMethod, $"subsidy lock state is locked", TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
                    Logger.LogMessage(LogGroup, currentMethod, $"subsidy lock state is not locked", TraceEventType.Information, AddTimeToLogMessage);
                }
            }

            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentMethod, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);

                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, currentMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                functionreturnstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }


            return functionreturnstatus;
        }

    }
}
