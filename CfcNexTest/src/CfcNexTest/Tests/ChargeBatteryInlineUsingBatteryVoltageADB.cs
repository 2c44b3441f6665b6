/*
 * Charges a phone's battery in steps until both the voltage and the gauge percentage read over ADB
 * reach their configured minimums, or until an overall time budget runs out. Each reading sets the
 * inherited Command to an ADB shell string, runs base.Execute and takes the reply from
 * CommandResponse, so Command must be set before every call. Execute first reads voltage and
 * percentage once and returns at once if both already meet their minimums. Otherwise it checks the
 * extender box firmware, then repeats a cycle: estimate a charge period, sleep for it, and read
 * both values again. The last voltage read is reported in parametricdata.ResultReading, and each
 * failure maps to a CfcNexTestErrorCodes value.
 */
using CfcNexTest.Hardware;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// ChargeBatteryInlineUsingBatteryVoltageADB is used for battery charging, battery voltage and battery gauge must be reported over ADB
    /// </summary>
    [Test(Code = "LNCHARGE", Name = "CHARGE_EVRITRA_BATTERY_INLINE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "charge the battery to a certain level")]
    public class ChargeBatteryInlineUsingBatteryVoltageADB : ADBSHELL
    {
        /// <summary>
        /// Lists the values 0 and 3 under the PreCondition attribute; nothing in this class reads
        /// them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Evaluated once, when the type is initialized; GetCurrentMethod here is the static
        /// initializer, whose DeclaringType is this class, so the log group is the class name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// ADBVoltageReading is string which is ADB command
        /// </summary>
        [TestParameter(DefaultValue = "shell cat /sys/class/power_supply/battery/BatterySenseVoltage", Description = "ADB command for battery voltage reading")]
        public string ADBVoltageReading { get; set; }

        /// <summary>
        /// ADBPercentageReading is string which is ADB command
        /// </summary>
        [TestParameter(DefaultValue = "shell cat /sys/class/power_supply/battery/capacity", Description = "ADB command for battery percentage reading")]
        public string ADBPercentageReading { get; set; }

        /// <summary>
        /// MinimumBatteryGuageLevel is integer
        /// </summary>
        [TestParameter(DefaultValue = "41", Description = "desired minimum battery percentage value")]
        public int MinimumBatteryGuageLevel { get; set; }

        /// <summary>
        /// MinimumVoltageLevelmV is integer
        /// </summary>
        [TestParameter(DefaultValue = "3816", Description = "minimum allowable battery voltage level in mV")]
        public int MinimumVoltageLevelmV { get; set; }

        /// <summary>
        /// BatteryChargeRate is double
        /// </summary>
        [TestParameter(DefaultValue = "3.3", Description = "battery charge rate (mV/minute)")]
        public double BatteryChargeRate { get; set; }

        /// <summary>
        /// OverallTestTimeInMilliSeconds is integer
        /// </summary>
        [TestParameter(DefaultValue = "1800000", Description = "maximum charge time")]
        public int OverallTestTimeInMilliSeconds { get; set; }

        /// <summary>
        /// Performs #BatteryChargeRate on the current phone
        /// </summary>
        /// <param name="testname">test to be executed</param>
        /// <param name="portNumber">port number to target</param>
        /// <param name="testcommandsharp">handle to calling dll</param>
        /// <param name="parametricdata">test parameter data</param>
        /// <returns>CfCNexTest return code (C-NexTestErrorCodes)</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The first base.Execute call overwrites this value; the timeout branch below sets
            // this code again on its own.
            int status = (int)CfcNexTestErrorCodes.BatteryChargeTimeoutFailed;
            // -999 marks a value not read yet; lastbatterymillivolts keeps it until the first
            // charge cycle ends, which is how the loop tells its first cycle from later ones.
            int currentbatterymillivolts = -999;
            int lastbatterymillivolts = -999;
            int chargeperiod = 0;
            int currentBatteryPercentage = -999;
            // Floor for each charge cycle in ms (one minute). It is also used when two successive
            // voltage readings are equal and no rate can be derived.
            int MinimumChargePeriod = 60000;
            // Attempt counter shared by the four read-retry loops; it is reset to 0 before each
            // one.
            int Counter = 0;

            try
            {
                //retreive the Voltage and store it in currentbatterymillivolts
                do
                {
                    // Each pass waits 150 ms, runs the command and waits 100 ms, and an empty
                    // CommandResponse repeats the pass. Passes 1 to 3 can succeed, but on pass 4
                    // Counter > 3 fails the read even if that pass returned data, so at most three
                    // empty replies are tolerated. Any status other than NoError fails at once.
                    Counter++;
                    Thread.Sleep(150);
                    Command = ADBVoltageReading;
                    status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(100);
                    if (status != (int)CfcNexTestErrorCodes.NoError || Counter > 3)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery voltage failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatteryVoltageReadFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                } while (string.IsNullOrEmpty(CommandResponse));
                // A reply longer than four characters is cut to its first four before parsing,
                // e.g. "38165" becomes "3816".
                if (CommandResponse.Length > 4)
                {
                    CommandResponse = CommandResponse.Substring(0, 4);//take 4 digits only, since larger number beyond int 32 will crash
                }
                // Unlike the later reads, a failed parse here only logs. TryParse leaves
                // currentbatterymillivolts at 0, so the already-charged check below fails and
                // charging starts.
                if (!int.TryParse(CommandResponse, out currentbatterymillivolts))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Conversion of battery voltage value [{0}] failed", CommandResponse), TraceEventType.Error, AddTimeToLogMessage);
                }
                Logger.LogMessage(LogGroup, methodName, string.Format("Initial reading a battery voltage of {0}mV", currentbatterymillivolts), TraceEventType.Information, AddTimeToLogMessage);


                Counter = 0;
                do
                {
                    Counter++;
                    Thread.Sleep(150);
                    Command = ADBPercentageReading;
                    status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(100);
                    // Same retry rules as the voltage read, but a failure reports
                    // BatteryGaugeReadFailed.
                    if (status != (int)CfcNexTestErrorCodes.NoError || Counter > 3)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery percentage gauge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatteryGaugeReadFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                } while (string.IsNullOrEmpty(CommandResponse));
                // The gauge reply is parsed as is, with no truncation; a reply that is not an
                // integer ends the test with BatteryGaugeReadFailed.
                if (!int.TryParse(CommandResponse, out currentBatteryPercentage))//first time
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Conversion of battery gauge percentage [{0}] failed", CommandResponse), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.BatteryGaugeReadFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                Logger.LogMessage(LogGroup, methodName, string.Format("Initial reading a battery gauge level of {0}", currentBatteryPercentage), TraceEventType.Information, AddTimeToLogMessage);

                //check if battery is already above or at minimum => no charging occurs
                if (currentBatteryPercentage >= MinimumBatteryGuageLevel && currentbatterymillivolts >= MinimumVoltageLevelmV)
                {
                    // Both conditions must hold. Status here is still NoError from the last gauge
                    // read, so the early return reports success with the initial voltage as the
                    // reading.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Battery Guage level of {0} is greater than minimum value of {1}, Battery Voltage Reading of {2} is greater than minimum value of {3}", currentBatteryPercentage, MinimumBatteryGuageLevel, currentbatterymillivolts, MinimumVoltageLevelmV), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = currentbatterymillivolts;//use recipe settings for detecting level
                    return status;
                }

                //below minimum battery voltage, charge inline
                //stopwatch to monitor token time elapsed during battery charge loop
                var stopwatch = Stopwatch.StartNew();
                // The stopwatch above starts before the firmware check, so that check's time
                // counts toward OverallTestTimeInMilliSeconds. The phone detector is created only
                // if none has been assigned yet.
                if (PhoneDetector == null)
                {
                    PhoneDetector = CfcPhoneDetector.CreatePhoneDetector();
                }
                double extenderboxversion;
                PhoneDetector.GetFirmwareVersionDouble(portNumber, out extenderboxversion);
                // Firmware below 4.00 ends the test with ExtenderBoxVersionFailure before any
                // charging happens.
                if (extenderboxversion < 4.00)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("For port number {0}, extender box version {1} is not supported for this test", portNumber, extenderboxversion), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("extender box used does not support charging");
                    status = (int)CfcNexTestErrorCodes.ExtenderBoxVersionFailure;
                    return status;
                }

                //loop until battery is above or at minimum or test has exceeded the overall test time
                do
                {
                    // On later cycles, lastbatterymillivolts is the voltage from before the
                    // previous sleep and chargeperiod still holds that sleep. The new period
                    // therefore scales the last period by the millivolts still needed over the
                    // millivolts gained.
                    if (-999 != lastbatterymillivolts)//not the first cycle
                    {

                        if ((currentbatterymillivolts - lastbatterymillivolts) != 0)//being sure never divided by zero
                        {
                            // Integer arithmetic, evaluated left to right. Example: last period
                            // 60000 ms, gain 20 mV (3780 to 3800), target 3816 gives 60000 / 20 =
                            // 3000, times 16 = 48000, which the floor below raises to 60000. A
                            // voltage drop, or a voltage already above target, gives a negative
                            // result that is also raised to the floor.
                            chargeperiod = chargeperiod / (currentbatterymillivolts - lastbatterymillivolts) * (MinimumVoltageLevelmV - currentbatterymillivolts);
                        }
                        else
                        {
                            chargeperiod = MinimumChargePeriod;
                        }
                    }
                    else if (0.0 != BatteryChargeRate)//first cycle, and BatteryChargeRate is not zero
                    {
                        // On the first cycle the ms per mV is 60000 / BatteryChargeRate,
                        // multiplied by the mV shortfall. With the default 3.3 mV/min and a 3800
                        // mV start: 18181.8 × 16 = 290909 ms. If BatteryChargeRate is 0,
                        // chargeperiod stays 0 and the floor below applies.
                        chargeperiod = (int)((60000.0 / BatteryChargeRate) * (MinimumVoltageLevelmV - currentbatterymillivolts));
                    }
                    if (MinimumChargePeriod > chargeperiod) //check if charge period is below MinimumChargePeriod, if yes, use MinimumChargePeriod as chargeperiod
                    {
                        chargeperiod = MinimumChargePeriod;
                    }
                    if (1800000 < chargeperiod)
                    {
                        chargeperiod = 1800000; //the maximum charging time per cycle is 30 minutes
                    }
                    // Keeps the sleep within the remaining budget. With the default 1800000 ms
                    // budget and 1000000 ms elapsed, the period is cut to 740000 ms. This clamp
                    // runs after the floor, so late in the run the period can fall below one
                    // minute or go negative.
                    if (OverallTestTimeInMilliSeconds - 60000 - stopwatch.ElapsedMilliseconds < chargeperiod)//60000 ms is time used for retreiving BatterySenseVoltage
                    {
                        chargeperiod = (int)(OverallTestTimeInMilliSeconds - 60000 - stopwatch.ElapsedMilliseconds);//avoid exceeding the overall test time
                    }

                    // The seconds shown are truncated by integer division, e.g. 290909 ms logs as
                    // 290s.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Estimated charge time needed to reach minimum voltage is: {0}s", (chargeperiod / 1000)), TraceEventType.Information, AddTimeToLogMessage);

                    lastbatterymillivolts = currentbatterymillivolts;//such that we know when this is the second cycle next time
                    // UpdateTestProgress is optional; both progress messages show the voltage from
                    // before this cycle's charge.
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}mV, Charging for {1}s Do Not Disconnect...", lastbatterymillivolts, (chargeperiod / 1000)));
                    }

                    // wait charging
                    Logger.LogMessage(LogGroup, methodName, string.Format("Be patient....phone is currently charging for {0}s", (chargeperiod / 1000)), TraceEventType.Information, AddTimeToLogMessage);
                    // Thread.Sleep throws ArgumentOutOfRangeException for any negative value other
                    // than -1, so a budget overrun becomes a 100 ms wait.
                    if (chargeperiod < 0)
                    {
                        chargeperiod = 100;//protect inputting a negative time to sleep,
                    }
                    // The whole charge period is one blocking sleep; no readings are taken until
                    // it ends.
                    Thread.Sleep(chargeperiod);

                    //update message
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}mV, checking battery charge level", lastbatterymillivolts));
                    }

                    //Measure the battery voltage
                    Counter = 0;
                    do
                    {
                        Counter++;
                        Thread.Sleep(150);
                        Command = ADBVoltageReading;
                        status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        Thread.Sleep(100);
                        if (status != (int)CfcNexTestErrorCodes.NoError || Counter > 3)
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("while in battery charging process the reading of battery voltage failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                            status = (int)CfcNexTestErrorCodes.BatteryVoltageReadFailed;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                            return status;
                        }
                    } while (string.IsNullOrEmpty(CommandResponse));
                    if (CommandResponse.Length > 4)
                    {
                        CommandResponse = CommandResponse.Substring(0, 4);//take 4 digits only, since larger number beyond int 32 will crash
                    }
                    // In-loop reads use the same retry and truncation rules as the initial reads,
                    // but here an unparseable voltage ends the test with BatteryVoltageReadFailed.
                    if (!Int32.TryParse(CommandResponse, out currentbatterymillivolts))
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Conversion of battery voltage value [{0}] failed", CommandResponse), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatteryVoltageReadFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                    Logger.LogMessage(LogGroup, methodName, string.Format("Initial reading a battery voltage of {0}mV", currentbatterymillivolts), TraceEventType.Information, AddTimeToLogMessage);

                    //Measure the battery percentage gauge
                    Counter = 0;
                    do
                    {
                        Counter++;
                        Thread.Sleep(150);
                        Command = ADBPercentageReading;
                        status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        Thread.Sleep(100);
                        if (status != (int)CfcNexTestErrorCodes.NoError || Counter > 3)
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("while in battery charging process the reading of battery gauge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                            status = (int)CfcNexTestErrorCodes.BatteryGaugeReadFailed;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                            return status;
                        }
                    } while (string.IsNullOrEmpty(CommandResponse));
                    if (!int.TryParse(CommandResponse, out currentBatteryPercentage))//every loop
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Conversion of battery gauge percentage [{0}] failed", CommandResponse), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatteryGaugeReadFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                    Logger.LogMessage(LogGroup, methodName, string.Format("Currently reading a battery gauge level of {0}%", currentBatteryPercentage), TraceEventType.Information, AddTimeToLogMessage);

                    // Updated every cycle, so after a timeout it holds the voltage from the final
                    // cycle.
                    parametricdata.ResultReading = currentbatterymillivolts;//last reading is the lowest reading for this test, which will be used for detecting levels

                    // A cycle ends the loop early only when both gauge and voltage meet their
                    // minimums; status is then NoError from the last read.
                    if (currentBatteryPercentage >= MinimumBatteryGuageLevel && currentbatterymillivolts >= MinimumVoltageLevelmV)
                    {
                        break; //break while battery has reach minimum target
                    }
                } while (stopwatch.ElapsedMilliseconds < OverallTestTimeInMilliSeconds);

                // Otherwise cycles continue while elapsed time is below
                // OverallTestTimeInMilliSeconds. Time is checked only after a full charge-and-read
                // cycle.
                stopwatch.Stop();

                //overall test timeout check.  May occur on a thermally induced charging leak.  not currently detectable unless we monitor current and voltage continously During the charge cycle
                if (stopwatch.ElapsedMilliseconds > OverallTestTimeInMilliSeconds)
                {
                    // After a timeout, a voltage still below MinimumVoltageLevelmV gives
                    // BatteryChargingVoltageError. If the voltage met its minimum but the gauge
                    // did not, the code stays BatteryChargeTimeoutFailed.
                    status = (int)CfcNexTestErrorCodes.BatteryChargeTimeoutFailed;
                    if (currentbatterymillivolts < MinimumVoltageLevelmV)
                    {
                        status = (int)CfcNexTestErrorCodes.BatteryChargingVoltageError;
                    }
                    Logger.LogMessage(LogGroup, methodName, string.Format("Total Time {0} is greater than Overall allowable test time {1}", stopwatch.ElapsedMilliseconds, OverallTestTimeInMilliSeconds), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }

                // Catches any status left other than NoError after the loop, including the timeout
                // codes set just above; on success the method falls through and returns NoError.
                if (status != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Charge battery inline failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the detector or the ADB layer, is logged with
                // its stack trace and reported as UnexpectedExceptionError, with the exception
                // message as ErrorMessage.
                Logger.LogMessage(LogGroup, methodName, string.Format("ChargeBatteryInline failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                // Runs on every exit path, including the early returns inside try.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
