using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// this class confirms the final state of the 8960pro phone after the programming is complete
    /// </summary>
    public class VerifySubsidyLockFinalStatus8960Pro : BaseTest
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
            /// unit is subsidy locked with fsg only
            /// </summary>
            UnitIsLockedFsg = 5,
            /// <summary>
            /// unit is not subsidy locked with fsg only
            /// </summary>
            UnitIsNotLockedFsg = 7,
            /// <summary>
            /// unit is not subsidy locked with developer edition checked
            /// </summary>
            UnitIsNotLockedDev = 9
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
        /// verifies the final subsidy lock status
        /// </summary>
        /// <param name="testname">name of the test, can be empty string</param>
        /// <param name="portNumber">port number being used</param> 
        /// <param name="testcommandsharp">reference to libtestcommandsharp dll used to TestCommand plus devices</param>
        /// <param name="parametricdata">ParametricDataStruct returned</param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            int returnStatus = (int)CfcNexTestErrorCodes.IsNotDefined;

            // Assumes a lock is required until the required check reports otherwise.
            bool isSubLockRequired = true;

            bool isDeveloperEdition = false;

            // The exit line is written in the finally block, so every enter line is paired with an
            // exit, even on an early return.
            Logger.LogMessage(LogGroup, functionName, LogConstants.EnterMessage, TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                //first check if subsidy lock is required
                ParametricDataStruct data = new ParametricDataStruct();

                // Sub-tests run in-process; UpdateFrom shares this test's context with each of
                // them before it runs.
                IsSubsidyLockRequired8960Pro lockIsRequired = new IsSubsidyLockRequired8960Pro();

                lockIsRequired.UpdateFrom(this);

                // Each sub-test gets a fresh struct so readings from one step never carry over
                // into the next.
                data = new ParametricDataStruct();

                returnStatus = lockIsRequired.Execute(testname, portNumber, testcommandsharp, ref data);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    // On failure the sub-test's reading and message are passed up, so the caller
                    // sees why the step failed.
                    parametricdata.ResultReading = data.ResultReading;
                    parametricdata.TestHasVariableResultReading = data.TestHasVariableResultReading;
                    parametricdata.ErrorMessage = data.ErrorMessage;
                    return returnStatus;
                }

                // The reading is compared as an int; 6 means a lock is not required.
                if ((int)data.ResultReading == (int)IsSubsidyLockRequired8960Pro.PreConditionEnum.SubsidyLockNotRequired)
                {
                    Logger.LogMessage(LogGroup, functionName, "subsidy lock is not required", TraceEventType.Information, AddTimeToLogMessage);
                    isSubLockRequired = false;
                }

               //check to see if the order is for a developer edition phone, 
                //if it is then the phone will not be FSG locked, set the flag appropriately

                DetermineIfOrderIsForDeveloperEdition determineIfDev = new DetermineIfOrderIsForDeveloperEdition();

                determineIfDev.UpdateFrom(this);

                data = new ParametricDataStruct();

                returnStatus = determineIfDev.Execute(testname, portNumber, testcommandsharp, ref data);
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    parametricdata.ResultReading = data.ResultReading;
                    parametricdata.TestHasVariableResultReading = data.TestHasVariableResultReading;
                    parametricdata.ErrorMessage = data.ErrorMessage;
                    return returnStatus;
                }

                // 5 is the developer-edition reading; developer units must ship unlocked even if a
                // lock was reported as required.
                if ((int)data.ResultReading == 5)
                {
                    Logger.LogMessage(LogGroup, functionName, "order is for developer edition", TraceEventType.Information, AddTimeToLogMessage);
                    isDeveloperEdition = true;
                }

                //now execute the proper subsidy lock verification test based on the need for it

                if ((!isSubLockRequired) || (isDeveloperEdition))
                {
                    VerifySubsidyIsNotActiveAndLocked8960Pro verifySubLockIsNotRequired = new VerifySubsidyIsNotActiveAndLocked8960Pro();
                    verifySubLockIsNotRequired.UpdateFrom(this);

                    data = new ParametricDataStruct();                               
                    returnStatus = verifySubLockIsNotRequired.Execute(testname, portNumber, testcommandsharp, ref data);
                  
                    if (isDeveloperEdition)
                    {
                        // The reading is chosen before the sub-test status is known; a failure
                        // below replaces it with the sub-test's reading.
                        parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLockedDev;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLockedFsg;
                    }
                
                }
                else
                {
                    VerifySubsidyLockIsActiveAndLocked8960Pro verifySubLockIsRequired = new VerifySubsidyLockIsActiveAndLocked8960Pro();
                    verifySubLockIsRequired.UpdateFrom(this);

                    data = new ParametricDataStruct();
                    returnStatus = verifySubLockIsRequired.Execute(testname, portNumber, testcommandsharp, ref data);
                    // The reading 5 is only kept if the locked verification returns OK.
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsLockedFsg;
                }

                // The verify status decides the result; on failure the verify test's own data is
                // passed up.
                if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
                {
                    parametricdata.ResultReading = data.ResultReading;
                    parametricdata.TestHasVariableResultReading = data.TestHasVariableResultReading;
                    parametricdata.ErrorMessage = data.ErrorMessage;
                    return returnStatus;
                }

            }
            catch (testcommandsharp.TestCommandException te)
            {
                parametricdata.ErrorMessage = te.Message;
                // Command-exception status shared with the verify tests.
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

            // Returns OK with reading 5, 7 or 9, or the first failing status.
            return returnStatus;
        }
    }
}
