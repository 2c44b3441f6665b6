using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// checks if unit is service provider subsidy locked
    /// </summary>
    [Test(Code = "ISSPLK", Name = "IS_UNIT_SERVICE_PROVIDER_LOCKED", Group = "SUBSIDY_LOCK", Description = "checks if device is SP subsidy locked")]
    public class IsServiceProviderSubsidyLockedFtm : ProgramSubsidyLockTest8960Pro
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
            TestSkipped = 3,
            /// <summary>
            /// unit is subsidy locked
            /// </summary>
            UnitIsLocked = 5,
            /// <summary>
            /// unit is not subsidy locked
            /// </summary>
            UnitIsNotLocked = 7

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
        /// tests to see if the unit is service provider subsidy locked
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
            Logger.LogMessage( LogGroup, functionName, LogConstants.EnterMessage, TraceEventType.Information, AddTimeToLogMessage);
            string isLock = null;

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

                // The argument 3 selects which lock the base class checks; the ISSPLK test
                // attribute ties this class to the service provider lock.
                returnStatus = CheckIfSpecificSubsidyLockIsActive(portNumber, ref parametricdata, out isLock, 3);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }


                // Only the exact "LOCKED" counts as locked; any other text, including an
                // unexpected value, reads as not locked.
                if (isLock.Equals("LOCKED"))
                {
                    // The reading 5 or 7 is the result; the status stays OK for both states.
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsLocked;
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked;
                }


            }
            catch (testcommandsharp.TestCommandException te)
            {
                parametricdata.ErrorMessage = te.Message;
                // Same status as the ISLOCK test, so a command exception cannot show which of the
                // two tests raised it.
                returnStatus = -7739550;

                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                Logger.LogMessage( LogGroup, functionName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage( LogGroup, functionName, string.Format(LogConstants.ExceptionRaisedMessage), TraceEventType.Error, AddTimeToLogMessage);

                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage( LogGroup, functionName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                // Any other exception maps to the generic program-exception status.
                returnStatus = (int)CfcNexTestErrorCodes.TestProgramExceptionRaised;

            }
            finally
            {
                Logger.LogMessage( LogGroup, functionName, string.Format(LogConstants.ExitMessage), TraceEventType.Information, AddTimeToLogMessage);
            }

            // Returns OK after a successful read, otherwise the status set by the failing step or
            // catch block.
            return returnStatus;
        }
    }
}
