/*
 * Reads the gsm.network.type property over adb shell and classifies the handset as camped (reading
 * 4) or not camped (reading 5). The response is parsed as the integer after its first colon. An
 * integer from 0 to 3, an empty response or a response without a colon all read 5, and any other
 * integer reads 4. A failing adb command returns its own code with no reading set.
 * FailTestIfCampedOnLTENetwork turns a reading of 4 into the CAMPEDONLTENETWORK error.
 */
using System;
using testcommandsharp;
using CfcNexTest.DataAccess;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Reflection;
using CfcNexTest.Tests;
using System.Collections.Generic;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "QNCADS", Name = "QUERY_NETWORK_ADB_SHELL", Group = "", CqaGroup = "", Description = "Queries network camped via adb shell")]
    public class QueryNetworkCampedUsingADBSHELL : BaseTest
    {
        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            DeviceCampedOnLTENetwork = 4,
            DeviceNotCampedOnLTENetwork = 5,
        }

        /// <summary>
        /// Used as both the write and the read timeout of the single shell command.
        /// </summary>
        [TestParameter(DefaultValue = "10000", Description = "timeout in ms")]
        public int Timeout { get; set; }

        [TestParameter(DefaultValue = "false", Description = "determines if test fails")]
        public bool FailTestIfCampedOnLTENetwork { get; set; }

        public string CommandResponse { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string myMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, myMethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);
            int ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
            try
            {
                CommandResponse = string.Empty;
                ADB adbcommand = new ADB();
                adbcommand.Command = "shell getprop gsm.network.type";
                ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                // Copied even when the command fails, so the caller can read whatever came back.
                CommandResponse = adbcommand.CommandResponse;
                if (ErrorCode == 0)
                {
                    Logger.LogMessage(LogGroup, myMethodName, string.Format("Command Response {0}", CommandResponse), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    if (string.IsNullOrEmpty(CommandResponse))
                        parametricdata.ResultReading = (float)PreConditionEnum.DeviceNotCampedOnLTENetwork;
                    else
                    {
                        // The raw response goes to ErrorMessage on success too, so it is reported
                        // along with the reading.
                        parametricdata.ErrorMessage = CommandResponse;
                        int idx = CommandResponse.IndexOf(":");
                        if (idx != -1)
                        {
                            // Example: a response of x: 13 gives idx 1 and substring " 13",
                            // trimmed to 13, which reads 4, while x: 2 reads 5. Text after the
                            // colon that is not an integer makes int.Parse throw FormatException,
                            // caught below as UNKNOWNERROR.
                            int val = int.Parse(CommandResponse.Substring(idx + 1).Trim());
                            Logger.LogMessage(LogGroup, myMethodName, string.Format("int value of response is {0}", val), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            if (val >= 0 && val <= 3)
                                parametricdata.ResultReading = (float)PreConditionEnum.DeviceNotCampedOnLTENetwork;
                            else
                                parametricdata.ResultReading = (float)PreConditionEnum.DeviceCampedOnLTENetwork;
                        }
                        else
                            parametricdata.ResultReading = (float)PreConditionEnum.DeviceNotCampedOnLTENetwork;
                    }

                    // Checked only after a successful command; with the flag false, a camped
                    // handset still passes with zero.
                    if (this.FailTestIfCampedOnLTENetwork)
                    {
                        if (parametricdata.ResultReading == (float)PreConditionEnum.DeviceCampedOnLTENetwork)
                            ErrorCode = (int)CfcNexTestErrorCodes.CAMPEDONLTENETWORK;
                    }

                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command-layer exceptions map to CHECKCOMMANDFAILED, and other exceptions to
                // UNKNOWNERROR below.
                ErrorCode = (int)CfcNexTestErrorCodes.CHECKCOMMANDFAILED;
                string logmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string logmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UNKNOWNERROR;
            }
            finally
            {
                Logger.LogMessage(LogGroup, myMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            return ErrorCode;
        }
    }
}
