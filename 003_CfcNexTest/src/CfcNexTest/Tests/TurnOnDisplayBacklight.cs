using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Turns the main display backlight on (LEDS), which draws current from the power source.
    /// </summary>
    public class TurnOnDisplayBacklight : BaseTest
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
            int status = (int)CfcNexTestErrorCodes.TurnOnDisplayBacklightFailed;
            try
            {
                LEDS command = new LEDS { LED_Type = LEDS.LED.Main_Display_Backlight, LEDSAction = LEDS.Action.Enable };
                command.Build();
                status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("turning on the display backlight failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TurnOnDisplayBacklightFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.TurnOnDisplayBacklightFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.TurnOnDisplayBacklightFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
