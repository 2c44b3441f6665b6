/*
 * Puts the device on a port into fastboot flash mode by sending a test command over its network
 * interface, unless the device already enumerates in fastboot mode. Unlike the other fastboot
 * tests, it derives from BaseTest and uses no native fastboot call or hidden window. A nonzero
 * command status or a TestCommandException gives FbSwitchToFlashUnitDidNotTurnSetViaTestCommand,
 * and any other exception gives UnknownException.
 */
using System;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Windows.Forms;
using PnPDeviceManagement;
using System.Collections.Generic;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "SFBFL",
    Name = "SWITCH_TO_FASTBOOT_P2K",
    Group = "FASTBOOT",
    CqaGroup = "Power Up",
    Description = "switches device to fast boot flash mode")]
    public class SwitchToFastBootFlashModeP2K : BaseTest
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// The initializer runs in this class's constructor, so log entries are grouped under
        /// SwitchToFastBootFlashModeP2K.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, sMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int iStatus = 0;

            // A new command object is built here and used for the switch.
            testcommandclass sharpclass = new testcommandclass();

            try
            {
                // The switch is not needed. If device is already in fastboot - skip switch
                DetermineDeviceEnumerationMode detect = new DetermineDeviceEnumerationMode();
                // Returns 0 without sending anything when the device is already in fastboot mode,
                // so a repeated run sends no second command.
                if (detect.IsDevicePoweredUpInFastbootMode(portNumber))
                {
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("device is already in fast boot mode"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    return iStatus;
                }

                // The command is built from the two codes given here and sent with the write and
                // read timeouts inherited from BaseTest.
                sharpclass.Build("000D", "01");
                iStatus = sharpclass.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Any nonzero status is replaced by the switch-failure code, and the raw status
                // appears only in the log.
                if (iStatus != 0)
                {
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("switch to fastboot failed with test command return code {0}", iStatus), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    iStatus = (int)CfcNexTestErrorCodes.FbSwitchToFlashUnitDidNotTurnSetViaTestCommand;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }
            }
            catch (TestCommandException ft5aEx)
            {
                // This catch must stay ahead of the general Exception catch, because C# rejects a
                // catch for a derived type placed after one for its base; the exception's
                // ErrorCode is logged, but the test returns the switch-failure code.
                parametricdata.ErrorMessage = ft5aEx.Message;
                iStatus = (int)CfcNexTestErrorCodes.FbSwitchToFlashUnitDidNotTurnSetViaTestCommand;
                string eMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ft5aEx.ErrorCode, ft5aEx.Message, ft5aEx.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, eMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string eMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, eMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception is reported as UnknownException with ex.Message as the error
                // text.
                iStatus = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // Runs on every path, including the early return for a device that is already in
                // fastboot mode.
                Logger.LogMessage(LogGroup, sMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return iStatus;
        }
        /// <summary>
        /// Both members reuse CfcNexTestErrorCodes values, so they compare directly with the codes
        /// Execute returns.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }
    }
}
