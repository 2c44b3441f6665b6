using System;
using System.Collections.Generic;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using PnPDeviceManagement;

namespace ElvoVio.Tests
{
    ///<summary>
    ///Determine whether a unit is subsidy locked
    ///Most of the aspects are like Read Device Lock with a non linear logic to determine result
    ///<returns>the result will be Locked / Unlocked as possible / Unlocked as it should</returns>
    /// </summary>
    [Test(Code = "ISMSLL", Name = "IS_CDMA_MASTER_SUB_LOCKED", Group = "SUBSIDY_LOCK", Description = "program the one time keypad subsidy lock via ftm")]
    public class IsCDMAMasterSubsidyLocked : BaseTest
    {
        /// <summary>
        /// PreCondition defines the possible Test Result for Precondition Evaluations
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Return this enum to indicate the test has passed precondition evaluation and will be executed
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Return this enum to indicate the test has failed precondition evaluation and will not be executed
            /// </summary>
            TestSkipped = 3,
            /// <summary>
            /// Return this enum to indicate the unit is locked, for reporting purposes
            /// </summary>
            UnitIsLocked = 5,
            /// <summary>
            /// Return this enum to indicate the unit is unlocked, for reporting purposes
            /// </summary>
            UnitIsNotLocked = 7
        }

        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Executes the test on unit under test and determine test result.
        /// </summary>
        /// <param name="testname">name of the test to be executed</param>
        /// <param name="portNumber">port number on which to execute test on unit under test</param>
        /// <param name="testcommandsharp">an instance of test command class to request test command action from unit under test</param>
        /// <param name="parametricdata">parametric data about this test execution with the test name as the owner to be send back to test flow</param>
        /// <returns>0 = test passed | negative value = test failed/returns error code for bug logging</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            //usefull code to get method name for tracing
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnResult = 0;//test execution success indicator, 0 = test passed
            string testResult;//for logging purposes
            testcommandclass IsCDMAMasterSubsidyLockedTCC = new testcommandclass();
            try
            {
                // The command is built with code "0035" and one data byte "00"; its response data
                // is read as a hex string below.
                IsCDMAMasterSubsidyLockedTCC.Build("0035", "00");
                // A non-zero result is a transport or command failure and is separate from the
                // lock state, which comes only from the response data.
                returnResult = IsCDMAMasterSubsidyLockedTCC.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnResult != 0)
                {
                    //log the test command response error
                    Logger.LogMessage(LogGroup, methodname, string.Format("IsCDMAMasterSubsidyLocked failed with status {0}", returnResult), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // The device status is only logged; the caller sees one fixed failure code.
                    returnResult = (int)ElvoVioErrorCodes.FtmIsCDMAMasterSubsidyLockedRspFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnResult);
                    return returnResult;
                }

                //only 00 and 01 (as string) are the possible values
                if (IsCDMAMasterSubsidyLockedTCC.TestCommandDataStringHex.Equals("01"))
                {
                    //indicate unit is locked and return right result
                    CurrentPhoneIdentifiers.IsUnitSubsidyLocked = true;
                    Logger.LogMessage(LogGroup, methodname, "Device is Subsidy Locked", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // ResultReading holds the enum value as a double, 5 for locked and 7 for
                    // unlocked; returnResult stays 0, so both states count as a pass.
                    parametricdata.ResultReading = Convert.ToDouble((int)PreConditionEnum.UnitIsLocked);
                }
                else if (IsCDMAMasterSubsidyLockedTCC.TestCommandDataStringHex.Equals("00"))
                {
                    //indicate unit is unlocked and return right result
                    CurrentPhoneIdentifiers.IsUnitSubsidyLocked = false;
                    Logger.LogMessage(LogGroup, methodname, "Device is NOT Subsidy Locked", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = Convert.ToDouble((int)PreConditionEnum.UnitIsNotLocked);
                }
                else
                {
                    //log for the sake of being thorough
                    Logger.LogMessage(LogGroup, methodname, string.Format("unknown lock state test command return fail code {0}", returnResult), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // For unexpected data the lock flag is left unchanged, so it keeps whatever
                    // value it had before.
                    returnResult = (int)ElvoVioErrorCodes.FtmIsCDMAMasterSubsidyLockedRspUnexpectedData;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnResult);
                    return returnResult;
                }

            }
            catch (TestCommandException ex)
            {//this exception may happen when test comand response data length is different than expected
                // A command exception and a general exception give different error codes, so the
                // failure type can still be told apart in reporting.
                parametricdata.ErrorMessage = ex.Message;
                returnResult = (int)ElvoVioErrorCodes.TestCommandExceptionThrown;

                testResult = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, testResult, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {//any unmanaged exception we want to know about
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                testResult = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, testResult, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnResult = (int)ElvoVioErrorCodes.GeneralTestExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // This is 0 for either lock state, or the error code set by a catch block.
            return returnResult;
        }
    }
}
