/*
 * Passes only when the device is reported as not subsidy locked. It runs IsSubsidyLockFtm after
 * UpdateFrom(this), then reads the shared CurrentPhoneIdentifiers.IsUnitSubsidyLocked flag once
 * that query has returned 0. A non-zero query result and a locked flag both give
 * UNIT_NOT_LOCK_VERIFICATION_STATUS_FAILURE and differ only in the error message. On success the
 * method returns the query's 0.
 */
using System;
using System.Collections.Generic;
using System.Management;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    [Test(Code = "VUNLCK", Name = "VERIFY_DEVICE_IS_NOT_SUBSIDY_LOCKED", Group = "SUBSIDY_LOCK", Description = "verifies if device is subsidy locked")]
    public class VerifyIsNotSubsidyLockedFTM : BaseTest
    {
        /// <summary>
        /// Resolves to this class's name, because the field initializer runs in the constructor.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String ProcessName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, ProcessName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returncode = 0;


            try
            {
                IsSubsidyLockFtm issubsidylockftm = new IsSubsidyLockFtm();
                issubsidylockftm.UpdateFrom(this);
                returncode = issubsidylockftm.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Any non-zero code from the query is logged and then replaced. Callers see only
                // UNIT_NOT_LOCK_VERIFICATION_STATUS_FAILURE, with its enum name as the message.
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("is unit lock request ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.UNIT_NOT_LOCK_VERIFICATION_STATUS_FAILURE;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
                else
                {
                    // The flag is read only after the query returned 0, so the decision rests on
                    // the value CurrentPhoneIdentifiers holds at that moment.
                    if (CurrentPhoneIdentifiers.IsUnitSubsidyLocked)
                    {
                        String strErrorMessage = String.Format("Device is Subsidy Locked");
                        Logger.LogMessage(LogGroup, ProcessName, strErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // Here the message is plain text rather than the enum name used for a
                        // query failure, which is what tells the two failure causes apart.
                        parametricdata.ErrorMessage = strErrorMessage;

                        return (Int32)CfcNexTestErrorCodes.UNIT_NOT_LOCK_VERIFICATION_STATUS_FAILURE;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, ProcessName, "Device is NOT Subsidy Locked", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    }
                }

            }
            catch (TestCommandException testcommandexception)
            {
                parametricdata.ErrorMessage = testcommandexception.Message;
                // A device command exception raised out of the query gives the same code as a
                // failed verification, with the exception text as the message.
                returncode = (Int32)CfcNexTestErrorCodes.UNIT_NOT_LOCK_VERIFICATION_STATUS_FAILURE;

                String errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage); ;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, ProcessName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                String exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, exceptionMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;
                returncode = (Int32)CfcNexTestErrorCodes.ToBeDefined;
            }
            finally
            {
                Logger.LogMessage(LogGroup, ProcessName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // On the passing path returncode still holds the query's 0, so 0 is returned.
            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
