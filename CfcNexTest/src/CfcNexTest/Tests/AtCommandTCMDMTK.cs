/*
 * Sends one AT command to the device through a testcommandclass request and stores the reply for
 * subclasses to read. Execute builds the request from the hex string in AtCommand and runs it on
 * the given port over the network interface with the shared write and read timeouts. It then
 * copies the reply into AtCommandResponse as ASCII and into AtCommandResponseHex. Derived tests
 * set AtCommand, call base.Execute and parse AtCommandResponse, so they can send several commands
 * in a row by reassigning AtCommand between calls. A nonzero transport code, a missing OK when
 * IgnoreResponse is false, or an exception each becomes an error code plus
 * parametricdata.ErrorMessage.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// AtCommandTCMD_MTK
    /// </summary>
    [Test(Code = "ATTCMTK", Name = "SEND_AT_COMMAND_BY_TCMD_MTK", Group = "AT",
        CqaGroup = "AT COMMAND", Description = "send at command by tcmd")]
    public class AtCommandTCMDMTK : BaseTest
    {
        /// <summary>
        /// This runs as a field initializer, so GetCurrentMethod returns this class's constructor
        /// and the name is AtCommandTCMDMTK. Subclasses that declare no LogGroup of their own log
        /// under this name.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        protected string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Defaults to true, so any reply that passes the transport step counts as success. Set it
        /// to false to require the substring OK in the ASCII reply.
        /// </summary>
        [TestParameter(DefaultValue="true", Description="ignore if AT command response contains OK")]
        public bool IgnoreResponse
        { get; set; }

        public string AtCommandResponse
        { get; set; } // response ascii string
        public string AtCommandResponseHex
        { get; set; } // response hex string
        public string AtCommand
        { get; set; } //hex string

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct  parametricdata)
        {
            string mname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, mname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int rc = (int)CfcNexTestErrorCodes.xUnknwonErr;

            // A new command object is created on every call, so no request data carries over from
            // an earlier command.
            testcommandclass tcmd = new testcommandclass();

            try
            {
                // AtCommand is read here on each call, so a subclass must assign it before calling
                // base.Execute.
                tcmd.Build("0FF0", AtCommand);
                rc = tcmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                // Any nonzero transport code is replaced by xTcmdExecuteFailed, and the original
                // value survives only in the log line below.
                if (rc != 0)
                {
                    Logger.LogMessage(LogGroup, mname, string.Format("TCMD failed with return code {0}", rc),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.xTcmdExecuteFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                    return rc;
                }
                else
                {
                    Logger.LogMessage(LogGroup, mname, string.Format("at command returned response {0}", tcmd.GetTestCommandDataStringHex()),
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    this.AtCommandResponse = tcmd.GetTestCommandDataStringAscii(0);
                    this.AtCommandResponseHex = tcmd.GetTestCommandDataStringHex();

                    // IndexOf is case-sensitive, so a reply containing only "ok" fails. When this
                    // check passes, rc still holds the 0 returned by tcmd.Execute and that is what
                    // gets returned.
                    if (!this.IgnoreResponse && this.AtCommandResponse.IndexOf("OK") < 0)
                    {
                        Logger.LogMessage(LogGroup, mname, string.Format("At Command failed with response: {0}", this.AtCommandResponse),
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        rc = (int)CfcNexTestErrorCodes.AtCommandFail;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                        return rc;
                    }
                }
            }
            catch (testcommandsharp.TestCommandException e)
            {
                // return test error code
                parametricdata.ErrorMessage = e.Message;
                // This catch must come before the System.Exception catch. A TestCommandException
                // maps to xTcmdExecuteFailed, the same code as a nonzero transport result, while
                // any other exception maps to xGenTestErrorNoRetest.
                rc = (int)CfcNexTestErrorCodes.xTcmdExecuteFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, mname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                // Runs on the early returns too, so every call logs a matching exit line.
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }
    }
}
