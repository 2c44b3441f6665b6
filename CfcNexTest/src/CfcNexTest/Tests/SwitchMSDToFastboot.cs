using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Switches a phone that came up as mass storage to fastboot: the boot mode UTAG is set to "bootloader" and
    /// the phone is restarted (RESTART, 0022), so that it comes back on the fastboot interface.
    /// </summary>
    public class SwitchMSDToFastboot : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "bootloader", Description = "boot mode the phone restarts into")]
        public string BootMode { get; set; } = "bootloader";

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.FastbootRebootBootloaderFailed;
            try
            {
                UTAG utag = new UTAG { UTAGAction = UTAG.Action.WriteAccess, UTAGItemField = UTAG.ItemField.bootmode, DataField = BootMode };
                utag.Build();
                status = utag.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status == 0)
                {
                    testcommandclass restart = new testcommandclass();
                    restart.Build("0022", "");
                    status = restart.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                }
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("switching to fastboot failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FastbootRebootBootloaderFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.FastbootRebootBootloaderFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.FastbootRebootBootloaderFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
