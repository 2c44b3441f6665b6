/*
 * Checks over the diagnostic port that the phone has no SIM card. Execute opens the port, sends
 * one fixed four-byte request through QLIB_SendSync and reads the answer from byte 4 of a ten-byte
 * reply. It then logs the request, the reply and the send result, and returns 0 or a failure code.
 * The finally block closes the port on every path, and convertToHexString only feeds the log
 * lines.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that passes only when the phone reports no SIM card.
    /// </summary>
    [Test(Code = "QMSLCSIM", Name = "QMSL_CHECK_SIM", Group = "", CqaGroup = "", Description = "QMSL CHECK SIM")]
    public class QMSLCheckSim : QMSL
    {
        /// <summary>
        /// Returns loggroup, which holds this class's name, so every log line of the step is
        /// grouped under it.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits with no separator, so {0x4B, 0x05} becomes
        /// "4b05"; an empty array gives an empty string.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach (var d in array)
                strBuilder.AppendFormat("{0:x2}", d);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns 0 only when the send reports 1 and byte 4 is '0'. A failed connect returns
        /// PLSERIALCREATE_DIAGPTR, a thrown exception returns EXCEPTION, and every other failure
        /// returns PLTEST_FAR.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Every path assigns its own code before returning, so this starting value is never
            // what comes back.
            int returncode = (int)Common.Codes.PLTEST_FAR;
            uint subscriberportid = 0;

            try
            {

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
                byte[] requestData = { 0x4B, 0xFA, 0x05, 0x00 };
                // Passed by ref and may be changed by the call, but receiveData is created first
                // with 10 bytes, so reading index 4 below always stays in range.
                short receiveSize = 10;
                byte[] receiveData = new byte[receiveSize];
                ushort isSuccess = (ushort)enQLIB_ErrorTypes.enQLIB_ERR_NO_ERROR;


                // The reply is written into receiveData; a send result of exactly 1 is the only
                // one that leads on to reading the reply.
                isSuccess = QLIB_SendSync(subscriberportid, cmdCode, requestData, ref receiveSize, receiveData, timeOut);
                if (isSuccess == 1)
                {
                    // Byte 4 is an ASCII flag: '0' (0x30) means no SIM and is the only passing
                    // value.
                    if (receiveData[4] == 0x30)
                    {
                        returncode = 0;
                    }
                    else if (receiveData[4] == 0x31)
                    {
                        returncode = (int)Common.Codes.PLTEST_LOADFILE;
                        Logger.LogMessage(LogGroup, methodname, "Detect SIM Card, Sim card present", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    }
                    else
                    {
                        // Any other byte fails too, with the same code but without the presence
                        // log line.
                        returncode = (int)Common.Codes.PLTEST_LOADFILE;
                    }

                }
                else
                {
                    // FATALERROR only appears in the hex message below; the step itself returns
                    // PLTEST_FAR.
                    returncode = (int)Definitions.ReturnValue.FATALERROR;
                }

                // Logged on every path that did not throw, so a failed send still records the
                // request and whatever the buffer holds, all zeros if nothing was written.
                Logger.LogMessage(LogGroup, methodname, string.Format("Detect SIM Card, send request data: {0}", convertToHexString(requestData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("Detect SIM Card, receive data: {0}", convertToHexString(receiveData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("QLIB_SendSync return: {0}", isSuccess), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);


                if (returncode != 0)
                {
                    string mesg = string.Format("Detect SIM Card failed with test command return code {0:x2}", returncode);
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Every failure, including SIM present, leaves as PLTEST_FAR.
                    returncode = (int)Common.Codes.PLTEST_FAR;
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }
            }
            catch (Exception exc)
            {
                // ErrorMessage gets only the exception text; the stack trace goes to the log
                // alone.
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

                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            }

            return returncode;
        }

        /// <summary>
        /// GetCurrentMethod in a field initializer reports the constructor, so DeclaringType is
        /// this class and the group name is "QMSLCheckSim".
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
