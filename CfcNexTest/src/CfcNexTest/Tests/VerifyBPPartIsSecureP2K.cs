/*
 * Checks that the board's BP part is secure by sending one test command and judging the reply by
 * its ending. Execute builds the command from two fixed hex strings on its own testcommandclass
 * and sends it over the network interface. A reply ending in 00 fails, and any other reply passes.
 * Transport failures, test-command exceptions and other exceptions each map to a failure code, and
 * enter and exit are logged around the whole check.
 */
using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VFBPPS",
    Name = "VERIFY_BP_PART_IS_SECURE",
    Group = "SECURITY",
    CqaGroup = "Security",
    Description = "verify that the BP part on the board is secure/fused")]    
    public class VerifyBPPartIsSecureP2K : BaseTest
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
                
                localtestcommandsharp.Build("0C2E", "0001");
                // This uses the NETWORK interface descriptor, not the FTM interface type that the
                // raw-command tests in this folder use.
                status = localtestcommandsharp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-OK status is logged and then replaced by VFX0006E; the early return still
                // passes through finally, so exit is logged.
                if (status != (int)CfcNexTestErrorCodes.OK)
                {
                    Logger.LogMessage(LogGroup, step, String.Format("BP part status test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.VFX0006E_COV_List_CommandExecutionFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                else
                {
                    Logger.LogMessage(LogGroup, step, String.Format("BP Part status test command response is {0}", localtestcommandsharp.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
                    // Only the last two characters count: a reply of "0100" ends in 00 and fails,
                    // while "0001" passes. In every case that does not end in 00, status stays OK.
                    if (localtestcommandsharp.GetTestCommandDataStringHex().EndsWith("00"))
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("BP Part status test command response is {0}", localtestcommandsharp.GetTestCommandDataStringHex()), TraceEventType.Error, AddTimeToLogMessage);
                        // There is no early return here, so VFX0006F reaches the final return
                        // after finally logs exit; ErrorMessage gets a fixed text instead of the
                        // enum name.
                        status = (int)CfcNexTestErrorCodes.VFX0006F_response_is_invalid;
                        parametricdata.ErrorMessage = String.Format("phone has wrong BP part on board");                        
                    }
                }
            }
            catch (TestCommandException dse)
            {
                // Command-layer exceptions get the same code as a non-OK status, but ErrorMessage
                // keeps the exception text.
                parametricdata.ErrorMessage = dse.Message;
                status = (int)CfcNexTestErrorCodes.VFX0006E_COV_List_CommandExecutionFail;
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
                status = (int)CfcNexTestErrorCodes.VFX0006D_Default_Exception_Value;
            }
            finally
            {
                Logger.LogMessage(LogGroup, step, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }

}
