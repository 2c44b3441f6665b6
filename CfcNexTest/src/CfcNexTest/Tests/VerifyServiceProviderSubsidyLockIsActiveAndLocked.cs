/*
 * Checks that the service-provider subsidy lock is active and locked, using the client calls
 * inherited from ProgramSubsidyLockTest8960Pro. Execute first sets the inherited PERSO_FEATURE to
 * the service-provider feature. It then runs RegisterAClient, OpenAClient,
 * CheckIfSpecificSubsidyLockIsActive and QueryThePassCode in that order and stops at the first
 * failure. A reported status of "UNLOCKED" fails the test, and a failing pass-code query is
 * accepted when the inherited STATUS converts to 4.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;    

namespace CfcNexTest.Tests
{
    [Test(Code = "VRSPAC", Name = "VERIFY_SERVICE_PROVIDER_SUBSIDY_LOCK_ACTIVE", Group = "SUBSIDY_LOCK", Description = "verifies the subsidy lock is activated")]
    public class VerifyServiceProviderSubsidyLockIsActiveAndLocked : ProgramSubsidyLockTest8960Pro
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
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

            // log entry level and exection time informaiton
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            try
            {
                // Formats the enum value as eight upper-case hex digits (5 would give "00000005")
                // and then runs it through ReverseString and ByteSwapString. The later calls in
                // this method read this value.
                PERSO_FEATURE = ByteSwapString(ReverseString(String.Format("{0,8:X8}", Convert.ToInt32(ProgramSubsidyLockTest8960Pro.PERSO_FEATURE_OPTIONS.ServiceProviderFeature))));

                // Each step must return NoError before the next one runs. Returning from the try
                // still runs the finally log.
                retstatus = RegisterAClient(portNumber, ref parametricdata);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                    return retstatus;

                retstatus = OpenAClient(portNumber, ref parametricdata);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                    return retstatus;

                string subsidyLockStatusFromPhone;
                // The 3 is passed through to the inherited check. The lock status comes back as a
                // string through the out parameter.
                retstatus = (int)CheckIfSpecificSubsidyLockIsActive(portNumber, ref parametricdata, out subsidyLockStatusFromPhone, 3);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                    return retstatus;
                // The exact text "UNLOCKED" is treated as the lock not being active. Any other
                // status string continues to the pass-code query.
                if (subsidyLockStatusFromPhone.Equals("UNLOCKED"))
                {
                    retstatus = (int)CfcNexTestErrorCodes.TestResultOutOfRangeError;
                    return retstatus;
                }

                retstatus = QueryThePassCode(portNumber, ref parametricdata);
                // STATUS is read and converted only when the query failed, because && evaluates
                // left to right. Convert.ToInt64 parses decimal text, so non-numeric text throws
                // and the result becomes UnspecifiedProgrammingError. A converted value of 4 turns
                // the failure into NoError, and any other failure code is returned as it is.
                if ((retstatus != (int)CfcNexTestErrorCodes.NoError) && (Convert.ToInt64(ByteSwapString(ReverseString(STATUS))) == 4))
                    retstatus = (int)CfcNexTestErrorCodes.NoError;             
                
            }
            catch (testcommandsharp.TestCommandException exp)
            {
                // save last exception message to the unit data log
                parametricdata.ErrorMessage = exp.Message;
                // retrieve test command return status
                retstatus = (int)CfcNexTestErrorCodes.SerialPortReadError;
                // Command exceptions from any of the inherited steps are reported as
                // SerialPortReadError.
                string logmessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exp.ErrorCode, exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception exp)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logmessage = String.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                
                //set error description
                parametricdata.ErrorMessage = exp.Message;
                
                // Any other exception from the steps or the string conversions gives the generic
                // programming error.
                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return retstatus;
        }
    }
}
