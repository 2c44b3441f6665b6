/*
 * Sends a reboot request over the diagnostic port. The step passes once the port opens and the
 * send returns without throwing. Execute opens the port, sends one fixed request through
 * QLIB_SendSync, logs the request and the send result, and the finally block closes the port on
 * every exit. Its only outcomes are 0, PLSERIALCREATE_DIAGPTR after a failed connect, or
 * EXCEPTION.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that sends a reboot command over the diagnostic port.
    /// </summary>
    [Test(Code = "QMSLREBOOT", Name = "QMSL_REBOOT", Group = "", CqaGroup = "", Description = "QMSL REBOOT")]
    public class QMSLReboot : QMSL
    {
        /// <summary>
        /// Returns loggroup, the class name, used as the log group for each line of this step.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Two lowercase hex digits per byte with no separator, so the four request bytes log as
        /// eight characters.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach (var d in array)
                strBuilder.AppendFormat("{0:x2}", d);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns 0 when the send call comes back without throwing, PLSERIALCREATE_DIAGPTR when
        /// the port cannot be opened, and EXCEPTION when anything throws.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Starts at 0, so the step counts as passed unless a later line sets a failure code.
            int returncode = 0;
            uint subscriberportid = 0;

            try
            {

                // subscriberportid starts at 0, so the finally block still has a value to pass if
                // ConnectDiagPort throws.
                subscriberportid = ConnectDiagPort(portNumber);

                if (subscriberportid == Definitions.INVALID_OUT_PORT)
                {
                    returncode = (int)Common.Codes.PLSERIALCREATE_DIAGPTR;
                    string mesg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

                uint timeOut = 2000;
                short cmdCode = (short)testcommands.QMSL_DIAG_RETRIEVE_INFO_F;
                // Same request prefix as the other steps; the last byte selects reboot.
                byte[] requestData = { 0x4B, 0xFA, 0x10, 0x02 };
                short receiveSize = 10;
                byte[] receiveData = new byte[receiveSize];
                ushort isSuccess = (ushort)enQLIB_ErrorTypes.enQLIB_ERR_NO_ERROR;

                // The result is logged but never checked.
                isSuccess = QLIB_SendSync(subscriberportid, cmdCode, requestData, ref receiveSize, receiveData, timeOut);
                // The step passes whatever the send returned.
                returncode = 0;

                // No reply data is logged here.
                Logger.LogMessage(LogGroup, methodname, string.Format("reboot phone, send request data: {0}", convertToHexString(requestData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // isSuccess is shown only here; its value has no effect on the returned code.
                Logger.LogMessage(LogGroup, methodname, string.Format("QLIB_SendSync return: {0}", isSuccess), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Only a thrown exception can make this step fail after a successful connect,
                // since returncode is set to 0 just above.
                if (returncode != 0)
                {
                    string mesg = string.Format("reboot phone failed with test command return code {0:x2}", returncode);
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)Common.Codes.PLTEST_FAR;
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

            }
            catch (Exception exc)
            {
                // ErrorMessage receives only the exception text; the stack trace is written to the
                // log only.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                returncode = (int)Definitions.ReturnValue.EXCEPTION;

            }
            finally
            {

                // Runs on every exit, including a failed connect.
                DisconnectDiagPort(subscriberportid);

                // Logged after the disconnect on every exit, so "exit..." always follows the port
                // release.
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            }

            return returncode;
        }

        /// <summary>
        /// GetCurrentMethod in a field initializer reports the constructor, so the group name
        /// resolves to "QMSLReboot".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
