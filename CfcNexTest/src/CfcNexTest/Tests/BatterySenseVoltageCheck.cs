using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the battery sense voltage (BATT gas gauge, voltage now, in mV) a few times, keeps the average in
    /// CurrentPhoneIdentifiers.AvgVoltageValue and checks it against the voltage limits.
    /// </summary>
    public class BatterySenseVoltageCheck : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "3400", Description = "minimum allowable voltage level in mV")]
        public int MinimumVoltageLevelmV { get; set; } = 3400;

        [TestParameter(DefaultValue = "4400", Description = "maximum allowable voltage level in mV")]
        public int MaximumVoltageLevelmV { get; set; } = 4400;

        [TestParameter(DefaultValue = "3", Description = "number of readings averaged")]
        public int NumberOfReadings { get; set; } = 3;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.BatterySenseVoltageCheckFailed;
            try
            {
                BATT command = new BATT { BattAction = BATT.Action.ReadGasGauge, BattDataElement = BATT.DataElement.VoltageNow };
                int sum = 0;
                for (int i = 0; i < NumberOfReadings; i++)
                {
                    command.Build();
                    status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery sense voltage failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatterySenseVoltageCheckFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                    sum += (int)Convert.ToUInt32(command.GetTestCommandDataStringHex(), 16);
                }
                int average = sum / NumberOfReadings;
                CurrentPhoneIdentifiers.AvgVoltageValue = average;
                parametricdata.ResultReading = average;
                parametricdata.LowSpecification = MinimumVoltageLevelmV;
                parametricdata.HighSpecification = MaximumVoltageLevelmV;
                Logger.LogMessage(LogGroup, methodName, string.Format("battery sense voltage is {0}mV", average), TraceEventType.Information, AddTimeToLogMessage);
                if (average < MinimumVoltageLevelmV)
                {
                    status = (int)CfcNexTestErrorCodes.BatterySenseVoltageBelowMinimumValue;
                }
                else if (average > MaximumVoltageLevelmV)
                {
                    status = (int)CfcNexTestErrorCodes.BatterySenseVoltageAboveMaximumValue;
                }
                else
                {
                    status = (int)CfcNexTestErrorCodes.TEST_PASS;
                }
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.BatterySenseVoltageCheckFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.BatterySenseVoltageCheckFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
