using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Selects the battery as the phone's power source (BATT, select power source).
    /// </summary>
    public class SwitchSourceToBattery : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.TestCommnandException;
            try
            {
                BATT command = new BATT { BattAction = BATT.Action.SelectPowerSource, BattPowerSource = BATT.PowerSource.Battery };
                command.Build();
                status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("selecting the battery as power source failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TestCommnandException;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.TestCommnandException;
                Logger.LogMessage(LogGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.TestCommnandException;
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
