/*
 * Measures how far the battery voltage drops between a reading taken before the source is switched
 * to battery and one taken after, and grades that drop against a configured band. It turns the
 * backlight on, runs BatterySenseVoltageCheck, switches the source to battery, waits, runs the
 * check again, and subtracts the second reading from the first. Both readings come back through
 * the shared CurrentPhoneIdentifiers.AvgVoltageValue rather than through the check's return value,
 * so each value must be read right after its check. The kill-switch, accessory-source and
 * display-off steps then run before any status is returned from the try block.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "ADCDEL",
        Name = "ADC_DELTA_TEST_8960",
        Group = "BATTERY",
        CqaGroup = "Battery/Charging",
        Description = "detects whether battery is present")]
    public class ADCDeltaTest8960 : BaseTest
    {
        /// <summary>
        /// In a static field initializer GetCurrentMethod returns the type's static constructor, so
        /// DeclaringType.Name is this class's name; it tags every log line from this test.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Its members take their values straight from TestOutcome, one for passed and one for
        /// skipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TestOutcome.TEST_PASSED,
            TestSkipped = TestOutcome.TEST_SKIPPED,
        }

        #region TestParameterProperties

        /// <summary>
        /// Lower bound of the first-minus-second difference, also copied to LowSpecification so the
        /// parametric record carries the band. A negative difference, where the second reading is
        /// higher, is below any positive minimum.
        /// </summary>
        [TestParameter(DefaultValue = "9", Description = "minimum allowable internal battery voltage delta")]
        public int MinimumInternalBatteryVoltageDelta
        {
            set;
            get;
        }

        /// <summary>
        /// Upper bound of the same difference; with the defaults 9 and 50 a drop of 20 passes and a
        /// drop of 60 fails as high.
        /// </summary>
        [TestParameter(DefaultValue = "50", Description = "maximum allowable internal battery voltage delta")]
        public int MaximumInternalBatteryVoltageDelta
        {
            set;
            get;
        }
        
        /// <summary>
        /// Passed to both BatterySenseVoltageCheck runs as their lower voltage limit; this test
        /// never compares a reading against it itself.
        /// </summary>
        [TestParameter(DefaultValue = "3700", Description = "minimum allowable voltage level in mV")]
        public int MinimumVoltageLevelmV
        {
            set;
            get;
        }
        
        [TestParameter(DefaultValue = "4700", Description = "maximum allowable voltage level in mV")]
        public int MaximumVoltageLevelmV
        {
            set;
            get;
        }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string fnname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, fnname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.TEST_FAIL_UNABLE_DETERMINE_BATTERY_LEVEL;

            // ERROR_INITIALIZED_OUTPUT marks "no reading yet"; the checks below compare against it
            // to tell which reading did not arrive.
            int voltageFirstReading = ERROR_INITIALIZED_OUTPUT;
            int voltageSecondReading = ERROR_INITIALIZED_OUTPUT;
            int voltageDelta = ERROR_INITIALIZED_OUTPUT;
            parametricdata.LowSpecification = MinimumInternalBatteryVoltageDelta;
            parametricdata.HighSpecification = MaximumInternalBatteryVoltageDelta;
            testcommandclass testcommand = new testcommandclass();
            try
            {
                status = new TurnOnDisplayBacklight().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    BatterySenseVoltageCheck batSenseVoltageCheck = new BatterySenseVoltageCheck();
                    batSenseVoltageCheck.UpdateFrom(this);
                    // The limit assignments come after UpdateFrom(this), so they are what the
                    // check runs with, whatever UpdateFrom sets.
                    batSenseVoltageCheck.MaximumVoltageLevelmV = MaximumVoltageLevelmV;
                    batSenseVoltageCheck.MinimumVoltageLevelmV = MinimumVoltageLevelmV;
                    batSenseVoltageCheck.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // The check's return code is ignored; the reading is whatever the check leaves
                    // in the shared AvgVoltageValue.
                    voltageFirstReading = CurrentPhoneIdentifiers.AvgVoltageValue;
                    Logger.LogMessage(LogGroup, fnname, string.Format("First voltage reading is {0}", voltageFirstReading), TraceEventType.Information, AddTimeToLogMessage);
                }
                // Also true when the backlight step failed and no reading was taken, so that case
                // is reported as READING1 too, with 9991 as the result reading.
                if (voltageFirstReading == ERROR_INITIALIZED_OUTPUT)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_FAIL_INVALID_VOLTAGE_READING1;
                    parametricdata.ResultReading = 9991;
                }
                // Status can only be TEST_PASS here when the backlight passed and a first reading
                // arrived; otherwise the source switch and second reading are skipped.
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    status = new SwitchSourceToBattery().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
                // The 3 second wait runs on every path, even after a failure.
                Thread.Sleep(3000);
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    BatterySenseVoltageCheck batSenseVoltageCheck = new BatterySenseVoltageCheck();
                    batSenseVoltageCheck.UpdateFrom(this);
                    batSenseVoltageCheck.MaximumVoltageLevelmV = MaximumVoltageLevelmV;
                    batSenseVoltageCheck.MinimumVoltageLevelmV = MinimumVoltageLevelmV;
                    batSenseVoltageCheck.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    voltageSecondReading = CurrentPhoneIdentifiers.AvgVoltageValue;
                    Logger.LogMessage(LogGroup, fnname, string.Format("Second voltage reading is {0}", voltageSecondReading), TraceEventType.Information, AddTimeToLogMessage);
                }
                // The first-reading guard keeps a READING1 failure from being overwritten; 9992 is
                // recorded only when the first reading exists and the second does not.
                if (voltageFirstReading != ERROR_INITIALIZED_OUTPUT && voltageSecondReading == ERROR_INITIALIZED_OUTPUT)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_FAIL_INVALID_VOLTAGE_READING2;
                    parametricdata.ResultReading = 9992;
                }
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    // Example: 4200 mV then 4180 mV give a delta of 20, inside the default 9 to 50
                    // band, so TEST_PASS stands; 4200 then 4195 give 5 and fail low.
                    voltageDelta = voltageFirstReading - voltageSecondReading;
                    parametricdata.ResultReading = voltageDelta;
                    if (voltageDelta < MinimumInternalBatteryVoltageDelta)
                    {
                        status = (int)CfcNexTestErrorCodes.TEST_FAIL_VOLTAGE_DELTA_LOW;
                    }
                    else if (voltageDelta > MaximumInternalBatteryVoltageDelta)
                    {
                        status = (int)CfcNexTestErrorCodes.TEST_FAIL_VOLTAGE_DELTA_HIGH;
                    }
                }
                // These three steps run whatever the status, but only if nothing threw earlier;
                // their return codes are not checked, so the status graded above stands.
                new EnableFactoryKillSwitch().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                new SwitchSourceToAccessory().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                new DisableMainDisplay().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, fnname, string.Format("ADCDeltaTest failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    // The error message is the enum member name of the status, for example
                    // TEST_FAIL_VOLTAGE_DELTA_LOW.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // Every TestCommandException, from whichever step threw it, is reported under the
                // backlight failure code, with the exception text as the error message.
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_DISPLAY_BACKLIGHT;
                Logger.LogMessage(LogGroup, fnname, string.Format("ADCDeltaTest failed, TestCommandException raised", Array.Empty<object>()), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionmsg = string.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, fnname, exceptionmsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, fnname, string.Format("ADCDeltaTest arrival failed, Exception raised", Array.Empty<object>()), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionmsg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, fnname, exceptionmsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any other exception becomes a general failure, returned after the finally block
                // logs the exit.
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_GENERAL_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, fnname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached with TEST_PASS on success, or with a code set in one of the catch blocks.
            return status;
        }
    }
}
