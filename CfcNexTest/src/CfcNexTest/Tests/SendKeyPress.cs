/*
 * Sends a string of dial-pad keys to the phone as one ADB "input keyevent" shell command. Execute
 * turns each character of KeyString into a key token and appends the tokens to the command prefix.
 * It stores the result in the inherited Command and runs it through base.Execute, returning that
 * status, or UnexpectedExceptionError if anything throws.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "LENSKPRS", Name = "EVRITRA_SEND_KEY_PRESS", Group = "", CqaGroup = "", Description = "Send Keypress to phone")]
    public class SendKeyPress : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// The initializer runs as part of the constructor, so DeclaringType is this class and the
        /// log group is its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }


        /// <summary>
        /// KeyString is string which is keypress data
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "String to Dial")]
        public string KeyString { get; set; }

        /// <summary>
        /// Performs #SendKeyPress on the current phone
        /// </summary>
        /// <param name="testname">test to be executed</param>
        /// <param name="portNumber">port number to target</param>
        /// <param name="testcommandsharp">handle to calling dll</param>
        /// <param name="parametricdata">test parameter data</param>
        /// <returns>CfCNexTest return code (C-NexTestErrorCodes)</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            string msg_part = string.Empty;

            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int status = 0;
            try
            {
                Command = "shell input keyevent ";

                // '*' and '#' map to their Android key names. Every other character becomes its
                // numeric value plus 7, which lines digits 0 to 9 up with Android key codes 7 to
                // 16; e.g. "*12#" builds " KEYCODE_STAR 8 9 KEYCODE_POUND". Characters with no
                // numeric value get -1 from Char.GetNumericValue and so the code 6.
                for (int cnt = 0; cnt < KeyString.Length; cnt++)
                {
                    if (KeyString[cnt] == '*')
                    {
                        msg_part += " KEYCODE_STAR";
                    }
                    else if (KeyString[cnt] == '#')
                    {
                        msg_part += " KEYCODE_POUND";
                    }
                    else
                    {
                        // An empty KeyString sends the bare prefix. A null KeyString throws inside
                        // try and returns UnexpectedExceptionError.
                        msg_part += " " + ((int)Char.GetNumericValue(KeyString[cnt]) + 7).ToString();
                    }
                }

                Command = Command + msg_part;//command must be set first because base.Execute tries to execute from Command
                status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(10);
                // A failing ADB status is returned unchanged, without setting ErrorMessage.
                if (status != 0)
                {
                    return status;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg_2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg_2, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }

    }
}
