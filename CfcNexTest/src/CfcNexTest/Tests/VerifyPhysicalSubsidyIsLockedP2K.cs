/*
 * Checks that the device reports itself subsidy locked by sending one test command and reading the
 * end of the reply. Execute builds the command from two fixed hex strings on its own
 * testcommandclass and sends it over the network interface. The test passes only when the reply
 * ends in 01. A non-OK status gives VFX0007L, a wrong reply VFX0007A, a test-command exception
 * VFX0007S and any other exception VFX0007D, and enter and exit are logged around the whole check.
 */
using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VPSLP2",
    Name = "VERIFY_PHYSICAL_SUBSIDY_LOCKED",
    Group = "SECURITY",
    CqaGroup = "Security",
    Description = "verify if the subsidy lock status is locked")]
    public class VerifyPhysicalSubsidyIsLockedP2K : BaseTest
    {
        /// <summary>
        /// These are the only precondition values this test declares; Execute itself returns
        /// CfcNexTestErrorCodes values.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Runs as a field initializer, inside the constructor, so the declaring type is this class
        /// and log entries are grouped under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string step;
            int status = (int)CfcNexTestErrorCodes.OK;
            testcommandclass localtestcommandsharp = new testcommandclass();

            // Evaluates to "Execute", which is the step label for every log entry below.
            step = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, step, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // This is the same command that VerifyPhysicalSubsidyIsUnlockedP2K sends; the two
                // tests differ only in which ending they accept.
                localtestcommandsharp.Build("0035", "00");
                status = localtestcommandsharp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-OK status is logged and then replaced by VFX0007L; the early return still
                // passes through finally, so exit is logged.
                if (status != (int)CfcNexTestErrorCodes.OK)
                {
                    Logger.LogMessage(LogGroup, step, String.Format("subsidy lock test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.VFX0007L_COV_List_CommandExecutionFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                else
                {
                    Logger.LogMessage(LogGroup, step, String.Format("subsidy lock status test command response is {0}", localtestcommandsharp.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);                   
                    // Only the last two characters count: "0001" passes, while "0000" or "0002"
                    // fails, so any ending except 01 is treated as not locked.
                    if (!localtestcommandsharp.GetTestCommandDataStringHex().EndsWith("01"))//01 = locked
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("subsidy lock status test command response is {0}", localtestcommandsharp.GetTestCommandDataStringHex()), TraceEventType.Error, AddTimeToLogMessage);
                        // There is no early return here, so VFX0007A reaches the final return
                        // after finally logs exit; ErrorMessage gets a fixed text.
                        status = (int)CfcNexTestErrorCodes.VFX0007A_response_is_invalid;
                        parametricdata.ErrorMessage = String.Format("phone is not subsidy locked");                        
                    }
                }
            }
            catch (TestCommandException dse)
            {
                parametricdata.ErrorMessage = dse.Message;
                // A command-layer exception gives VFX0007S, which differs from the VFX0007L used
                // for a non-OK status; ErrorMessage keeps the exception text.
                status = (int)CfcNexTestErrorCodes.VFX0007S_TestCommandClass_ExecutionFail;
                string msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", dse.ErrorCode, dse.Message, dse.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, step, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception yields this test's default code.
                status = (int)CfcNexTestErrorCodes.VFX0007D_Default_Exception_Value;
            }
            finally
            {
                Logger.LogMessage(LogGroup, step, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }

}
