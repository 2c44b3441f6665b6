using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// checks that the unit that ships is not subsidy locked
    /// </summary>
    [Test(Code = "VNACTV", Name = "VERIFY_SUBSIDY_LOCK_NOT_ACTIVE_8960PRO", Group = "SUBSIDY_LOCK", Description = "verifies the subsidy lock is not active")]
    public class VerifySubsidyIsNotActiveAndLocked8960Pro : ProgramSubsidyLockTest8960Pro
    {
        /// <summary>
        /// precondition that can come back
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// all has gone good
            /// </summary>
            TestPassed,
            /// <summary>
            /// test was skipped
            /// </summary>
            TestSkipped = 3
        }

        //the name of the function that is being logged, usefull for debugging purposes
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Evaluated once per instance; DeclaringType is this class, so log entries are grouped
        /// under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        
        /// <summary>
        /// verifies the subsidy lock is not active
        /// </summary>
        /// <param name="testname">name of the test, can be empty string</param>
        /// <param name="portNumber">Which comm port this unit is in</param>
        /// <param name="testcommandsharp">COM interface to comm-h</param>
        /// <param name="parametricdata">The datastructure passed back to nex</param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            int returnStatus = (int)CfcNexTestErrorCodes.IsNotDefined;

            // The exit line is written in the finally block, so every enter line is paired with an
            // exit, even on an early return.
            Logger.LogMessage(LogGroup, functionName, LogConstants.EnterMessage, TraceEventType.Information, AddTimeToLogMessage);


            try
            {

                // Register, then open; each step must return OK before the next one runs.
                returnStatus = RegisterAClient(portNumber, ref parametricdata);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                returnStatus = OpenAClient(portNumber, ref parametricdata);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                //check to see if the unit is locked
                string isLock = null;
                returnStatus = CheckIfSubsidyLockIsActive(portNumber, ref parametricdata, out isLock);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                // An exact "LOCKED" fails this test, because this unit must ship unlocked.
                if (isLock.Equals("LOCKED"))
                {
                    // Failure status for a unit that should ship unlocked but reads locked.
                    returnStatus = (int)CfcNexTestErrorCodes.SubsidyLockedIsActive;
                    return returnStatus;
                }

                // Same pass code query and STATUS override as the locked verification.
                returnStatus = this.QueryThePassCode(portNumber, ref parametricdata);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    //even with an error the lock can be activated - check to see if that is the case  
                    if (Convert.ToInt64(ByteSwapString(ReverseString(STATUS))) == 4)
                    {
                        returnStatus = (int)CfcNexTestErrorCodes.TestOkStatus;
                    }
                }

            }
            catch (testcommandsharp.TestCommandException te)
            {
                parametricdata.ErrorMessage = te.Message;
                // Command-exception status shared with the other verify tests.
                returnStatus = -7739548;

                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                Logger.LogMessage(LogGroup, functionName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionName, string.Format(LogConstants.ExceptionRaisedMessage), TraceEventType.Error, AddTimeToLogMessage);

                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                returnStatus = (int)CfcNexTestErrorCodes.TestProgramExceptionRaised;

            }
            finally
            {
                Logger.LogMessage(LogGroup, functionName, string.Format(LogConstants.ExitMessage), TraceEventType.Information, AddTimeToLogMessage);
            }

            // Returns the query status unless it was overridden to OK or set by a catch block.
            return returnStatus;
        }
    }
}
