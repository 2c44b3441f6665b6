using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// checks if unit is subsidy locked
    /// </summary>
    [Test(Code = "ISLOCK", Name = "IS_UNIT_LOCKED_8960PRO", Group = "SUBSIDY_LOCK", Description = "checks if device is subsidy locked")]
    public class IsSubsidyLock8960ProFtm : ProgramSubsidyLockTest8960Pro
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
        /// Evaluated once per instance; GetCurrentMethod here reports the field initializer, so
        /// DeclaringType is this class and log entries are grouped under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        
        /// <summary>
        /// tests to see if the unit is subsidy locked
        /// </summary>
        /// <param name="testname">name of the test, can be empty string</param>
        /// <param name="portNumber">Which comm port this unit is in</param>
        /// <param name="testcommandsharp">COM interface to comm-h</param>
        /// <param name="parametricdata">The datastructure passed back to nex</param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Gives the method name Execute for the enter, exit and error log lines.
            string functionName = MethodBase.GetCurrentMethod().Name;
            int returnStatus = (int)CfcNexTestErrorCodes.IsNotDefined;
        
            
            // The exit line is written in the finally block, so every enter line is paired with an
            // exit, even on an early return.
            Logger.LogMessage(LogGroup, functionName, LogConstants.EnterMessage, TraceEventType.Information, AddTimeToLogMessage);
            string isLock = null;

            try
            {
                // The client must be registered before it is opened; the first failing step's
                // status is returned unchanged.
                returnStatus = RegisterAClient(portNumber, ref parametricdata);
                if (returnStatus!= (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                // Opening needs the registration above; a non-OK status ends the test here.
                returnStatus = OpenAClient(portNumber, ref parametricdata);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                // isLock is only read after an OK status, since that is the only path on which it
                // has been given a value.
                returnStatus = CheckIfSubsidyLockIsActive(portNumber, ref parametricdata, out isLock);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    return returnStatus;
                }

                
                // Only the exact, case-sensitive "LOCKED" counts as locked; any other text is
                // reported as not locked.
                if (isLock.Equals("LOCKED"))
                {
                    // The reading 5 or 7 is the result; the return status stays OK, so either
                    // state passes this test.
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
                // Status kept when the command interface throws; it differs from the general
                // exception path so the two causes can be told apart.
                returnStatus = (int)CfcNexTestErrorCodes.IsSubsidyLock8960ProTestFailed;

                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                Logger.LogMessage(LogGroup, functionName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                // Any other exception is logged twice, first the fixed message and then its text
                // and stack trace.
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

            // Reached with OK after a successful read, or with the status set by a catch block.
            return returnStatus;
        }
    }
}
