/*
 * Sends one device command over the network interface to ask whether a SIM card is present, and
 * turns the outcome into a test return code. Execute builds command 003C with payload 0200 and
 * sends it on the given port using the base class timeouts. A reply of 01 counts as present. A
 * transport failure maps to FailedToDetectSimCard, any other reply maps to SimCardDetectedIsNo,
 * and exceptions map to FailedToDetectSimCard or SoftwareBugRaisedException. Entry and exit are
 * logged, the exit line from the finally block so that it also appears on early returns.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Windows.Forms;

using CfcNexTest;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    [Test(Code = "DSIMCD", Name = "DETECT_SIM_CARD", Group = "MSD", CqaGroup = "SIM Card", Description = "detects whether SIM card is present")]
    public class DetectSimCard : BaseTest
    {
        private static string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set in the static constructor, whose declaring type is this class, so every log line is
        /// grouped under DetectSimCard.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Uses its own command object rather than the one passed in. On the transport-failure and
        /// exception paths parametricdata receives the error code name or the exception text.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)CfcNexTestErrorCodes.ReadDatFileIntoMMCFailed;

            testcommandsharp.testcommandclass testcmd = new testcommandsharp.testcommandclass();

            try
            {
                // detect sim card
                testcmd.Build("003C", "0200");

                // When the command succeeds, returncode stays RETURN_CODE_SUCCESS, and that is the
                // value returned if the reply check below passes.
                returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("DetectSimCard failed with status {0}", returncode),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.FailedToDetectSimCard;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FailedToDetectSimCard);
                    return returncode;
                }
                // The reply is compared as an exact hex string, so 01 passes while 00, 0001 or an
                // empty reply all end with SimCardDetectedIsNo; this path does not write
                // ErrorMessage.
                if (!testcmd.TestCommandDataStringHex.Equals("01"))
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("DetectSimCard failed with response {0}", testcmd.TestCommandDataStringHex),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // sim card not detected, fail
                    returncode = (int)CfcNexTestErrorCodes.SimCardDetectedIsNo;
                }
                
            }
            catch (testcommandsharp.TestCommandException tce)
            {
                // Command-layer exceptions are reported as a detection failure and keep the
                // exception text as the error message; every other exception goes to the catch
                // below.
                parametricdata.ErrorMessage = tce.Message;
                returncode = (int)CfcNexTestErrorCodes.FailedToDetectSimCard;
                Logger.LogMessage(LogGroup, functionname, string.Format("DetectSimCard failed, TestCommandException raised"),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                string errorMessage = string.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionname, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("DetectSimCard arrival failed, Exception raised"),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, functionname, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int)CfcNexTestErrorCodes.SoftwareBugRaisedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
