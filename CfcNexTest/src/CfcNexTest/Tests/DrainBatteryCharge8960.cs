/*
 * Lowers the battery voltage to a target by switching to battery power with the backlight on and
 * polling the voltage until it reaches the target or a time budget runs out. A first reading
 * decides whether draining is needed at all; only readings at or above the drop-from level go on.
 * Each reading runs BatterySenseVoltageCheck and then reads
 * CurrentPhoneIdentifiers.AvgVoltageValue, which is reset to the no-reading marker first so a
 * stale value cannot pass for a new one. After the loop, the kill-switch, accessory-source and
 * display-off steps run before the graded status is returned.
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
        Code = "DBATCH",
        Name = "DRAIN_BATT_CHARGE_8960",
        Group = "BATTERY",
        CqaGroup = "Battery/Charging",
        Description = "drains the battery if above certain level")]
    public class DrainBatteryCharge8960 : BaseTest
    {
        /// <summary>
        /// In a static initializer GetCurrentMethod gives the static constructor, whose
        /// DeclaringType.Name is this class's name, used as the log group.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region TestParameterProperties
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TestOutcome.TEST_PASSED,
            TestSkipped = TestOutcome.TEST_SKIPPED,
        }

        /// <summary>
        /// Target: polling stops once a reading is at or below this value, and that reading then
        /// passes.
        /// </summary>
        [TestParameter(DefaultValue = "4240", Description = "voltage level in mV to drop to")]
        public int VoltageLevelmVToDropTo
        {
            set;
            get;
        }

        /// <summary>
        /// A first reading strictly below this passes at once. With the defaults, 4240 passes
        /// without draining, while 4241 starts the drain, which must then reach 4240 or less.
        /// </summary>
        [TestParameter(DefaultValue = "4241", Description = "battery voltage level in mV to drop from")]
        public int VoltageLevelmVToDropFrom
        {
            set;
            get;
        }

        /// <summary>
        /// Wait before every reading in the loop, including the first one; the default is two
        /// minutes.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "how often to read battery voltage level")]
        public int PollingIntervalInMilliSeconds
        {
            set;
            get;
        }

        /// <summary>
        /// Budget for the polling loop only; with the default 20 minutes and 2-minute polls, the
        /// loop takes about ten readings before the time check stops it.
        /// </summary>
        [TestParameter(DefaultValue = "1200000", Description = "when to timeout")]
        public int OverallTestTimeInMilliSeconds
        {
            set;
            get;
        }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string fnname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, fnname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.TEST_FAIL_DRAIN_BATTERY_CHARGE;

            int voltageFirstReading = ERROR_INITIALIZED_OUTPUT;
            int voltageLoopReadings = ERROR_INITIALIZED_OUTPUT;
            testcommandclass testcommand = new testcommandclass();
            try
            {
                // Cleared to the marker so that, if the check stores nothing, the comparison below
                // sees a missing reading rather than one left by an earlier test.
                CurrentPhoneIdentifiers.AvgVoltageValue = ERROR_INITIALIZED_OUTPUT;
                BatterySenseVoltageCheck batSenseVoltageCheck = new BatterySenseVoltageCheck();
                batSenseVoltageCheck.UpdateFrom(this);
                batSenseVoltageCheck.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                voltageFirstReading = CurrentPhoneIdentifiers.AvgVoltageValue;
                Logger.LogMessage(LogGroup, fnname, string.Format("First voltage reading is {0}", voltageFirstReading), TraceEventType.Information, AddTimeToLogMessage);

                // A missing first reading ends the test before the source is switched.
                if (voltageFirstReading == ERROR_INITIALIZED_OUTPUT)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_FAIL_INVALID_VOLTAGE_READING1;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // if already under the voltage level we want to drain from, then no need to run test
                if (voltageFirstReading < VoltageLevelmVToDropFrom)
                {
                    // The first reading is recorded as the result for a pass that needed no drain.
                    parametricdata.ResultReading = voltageFirstReading;
                    status = (int)CfcNexTestErrorCodes.TEST_PASS;
                    return status;
                }
                SwitchSourceToBattery switchSourceToBattery = new SwitchSourceToBattery();
                switchSourceToBattery.UpdateFrom(this);
                // The switch's own failure code is logged first and then replaced with the
                // drain-specific code.
                status = switchSourceToBattery.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, fnname, string.Format("SwitchSourceToBattery failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_FAIL_SWITCH_SOURCE_TO_BATTERY_IN_DRAIN_TEST;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                // Waits 3 seconds after switching to battery before turning the backlight on.
                Thread.Sleep(3000);
                TurnOnDisplayBacklight turnOnDisplayBacklight = new TurnOnDisplayBacklight();
                turnOnDisplayBacklight.UpdateFrom(this);
                // Unlike the switch, a backlight failure is returned with the backlight step's own
                // status code.
                status = turnOnDisplayBacklight.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, fnname, string.Format("TurnOnDisplayBacklight failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                BatterySenseVoltageCheck batSenseVoltageCheck1 = new BatterySenseVoltageCheck();
                batSenseVoltageCheck1.UpdateFrom(this);
                // Started right before the loop, so OverallTestTimeInMilliSeconds bounds only the
                // polling phase, not the steps above.
                Stopwatch sw = Stopwatch.StartNew();
                // As a do-while, the loop always sleeps and reads at least once, even with a zero
                // budget.
                do
                {
                    Thread.Sleep(PollingIntervalInMilliSeconds);
                    // Reset before each read so each pass sees only its own reading.
                    CurrentPhoneIdentifiers.AvgVoltageValue = ERROR_INITIALIZED_OUTPUT;
                    batSenseVoltageCheck1.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    voltageLoopReadings = CurrentPhoneIdentifiers.AvgVoltageValue;
                    Logger.LogMessage(LogGroup, fnname, string.Format("Voltage reading with Backlight Turned On is {0}", voltageLoopReadings), TraceEventType.Information, AddTimeToLogMessage);
                } while (
                    voltageLoopReadings > VoltageLevelmVToDropTo &&
                    sw.ElapsedMilliseconds < OverallTestTimeInMilliSeconds);
                // Stopping freezes ElapsedMilliseconds, so the timeout test and its log message
                // below use the same value.
                sw.Stop();

                // The last reading taken is the result, whether or not it met the target.
                parametricdata.ResultReading = voltageLoopReadings;
                // Reaching the target wins over the timeout: a reading at or below target passes
                // even if the budget ran out during the last sleep.
                if (voltageLoopReadings <= VoltageLevelmVToDropTo)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_PASS;
                    // Clears any error text the earlier steps may have left in the parametric
                    // data.
                    parametricdata.ErrorMessage = string.Empty;
                }
                else if (sw.ElapsedMilliseconds > OverallTestTimeInMilliSeconds)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_FAIL_UNABLE_TO_DRAIN_BATTERY_TO_ALLOWABLE_THRESHOLD;
                    Logger.LogMessage(LogGroup, fnname, string.Format("Total Time {0} is greater than Overall allowable test time {1}",
                        sw.ElapsedMilliseconds, OverallTestTimeInMilliSeconds), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
                // These run on every path that reaches here, pass or fail; their return codes are
                // ignored, so the status graded above stands.
                new EnableFactoryKillSwitch().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                new SwitchSourceToAccessory().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                new DisableMainDisplay().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, fnname, string.Format("DranBatteryCharge8960 failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException from any step is reported as the general drain failure,
                // with the exception text as the message.
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_DRAIN_BATTERY_CHARGE;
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
                // Other exceptions become a general failure, returned after the finally block logs
                // the exit.
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_GENERAL_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, fnname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Returns the status from the grading above, or the code set by a catch block.
            return status;
        }
    }
}
