/*
 * Sends a test command that is given as one raw hex string and can check the reply against an
 * expected string. The command text and the expected reply come from two properties that carry the
 * TestParameter attribute. Execute splits the command into its four-character type and its data,
 * runs it on the network interface, and returns as soon as a failure is seen. Failures are written
 * to parametricdata.ErrorMessage as readable text rather than as an enum name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "SRWP2K", Name = "SEND_RAW_P2K_COMMAND", Group = "P2K", CqaGroup = "P2K", Description = "Executes a raw P2K Command")]
    public class SendRawP2KCommand : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Hex text with the command type in the first four characters and the data after them. It
        /// must be at least four characters long, and a null value or a shorter one makes Substring
        /// throw, so the test fails with UnspecifiedProgrammingError.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Raw P2K Command to Send")]
        public String RawP2KCommand { get; set; }

        /// <summary>
        /// Left empty, it skips the reply check. Otherwise the whole reply must equal it, ignoring
        /// letter case.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Raw P2K Response to Validate (leave empty if not needed)")]
        public String RawP2KResponse { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // log entry level and exection time informaiton
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            // Starts as a failure code, but the result of Execute always replaces it before any
            // return.
            int result = (int)CfcNexTestErrorCodes.PhoneProgrammingError;
            string msg = string.Empty;
            testcommandsharp.testcommandclass cmd = new testcommandsharp.testcommandclass();
            try
            {
                // For example, "01060002" becomes type "0106" and data "0002". Both parts are
                // upper-cased, so lower-case input is accepted.
                string cmdType = RawP2KCommand.Substring(0,4).ToUpperInvariant();
                string cmdData = RawP2KCommand.Substring(4).ToUpperInvariant();
                cmd.Build(cmdType, cmdData);

                // An exception inside the command call is sent to one of the catch blocks instead
                // of reaching the status check below.
                result = cmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    msg = string.Format("Raw P2K command failed, return status: {0}", result);
                    BaseTest.Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    // Returning inside the try still runs the finally block, so "exit..." is
                    // logged.
                    return result;
                }

                // Verify Response String
                if (!string.IsNullOrEmpty(RawP2KResponse))
                {
                    // Both sides are upper-cased before an exact full-length comparison. A reply
                    // with extra or missing bytes fails even if it starts with the expected text.
                    if (!cmd.TestCommandDataStringHex.ToUpperInvariant().Equals(RawP2KResponse.ToUpperInvariant()))
                    {
                        result = (int)CfcNexTestErrorCodes.PhoneResponseMismatchError;
                        msg = string.Format("Response data does not match expected response: {0}", RawP2KResponse);
                        BaseTest.Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return result;
                    }
                    else
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("response matches expected string"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    }
                }
            }
            catch (testcommandsharp.TestCommandException exp)
            {
                // save last exception message to the unit data log
                parametricdata.ErrorMessage = exp.Message;
                // retrieve test command return status
                result = (int)CfcNexTestErrorCodes.PhoneProgrammingError;
                // Every command exception is reported as PhoneProgrammingError, no matter what the
                // exception's own ErrorCode is.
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
                
                // This also catches the Substring errors that come from a missing or too-short
                // RawP2KCommand.
                result = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // Reached with NoError when the command succeeded and the reply either matched or was
            // not checked.
            return result;
        }
    }
}
