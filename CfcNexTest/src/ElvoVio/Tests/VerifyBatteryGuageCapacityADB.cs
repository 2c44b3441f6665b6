/*
 * Reads the battery charge percentage from the phone's power-supply sysfs file over ADB and checks
 * it against a minimum. The limits MinimumBatteryGuageLevel and 100, and the reading itself, are
 * written into parametricdata as a variable-result measurement. If the shell step fails, its code
 * is replaced by the battery-check error code. A low reading gets its own code. In both cases
 * ErrorMessage holds the name of the error code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using Microsoft.VisualBasic;

namespace ElvoVio.Tests
{
    //Battery/Charging
    [Test(Code = "LNVBGUAG", Name = "VERIFY_EVRITRA_BATTERY_GUAGE", Group = "BATTERY", CqaGroup = "Battery/Charging",
        Description = "verifies the battery guage level using ADB")]
    public class VerifyBatteryGuageCapacityADB : ADBSHELL
    {
        private string LogGroup => loggroup;
        string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #region Test Parameters
        /// <summary>
        /// Inclusive lower bound: with the default 50, a reading of 50 passes and 49 fails.
        /// </summary>
        [TestParameter(DefaultValue = "50", Description = "minimum allowable battery guage level")]
        public Int32 MinimumBatteryGuageLevel { get; set; }
        #endregion

        #region Pre-Condition Enum
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        public override Int32 Execute(string testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroupAppend = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logGroupAppend, "enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            Int32 returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;

            // The limits are written before the read, so they are present in parametricdata even
            // when the read or the parse fails.
            parametricdata.LowSpecification = MinimumBatteryGuageLevel;
            parametricdata.HighSpecification = 100;
            
            Command = "shell cat /sys/class/power_supply/battery/capacity";

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                returnCode = (int)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    Logger.LogMessage(LogGroup, logGroupAppend, string.Format("reading of battery charge failed with return code {0}", returnCode), TraceEventType.Error, AddTimeToLogMessage);
                    // The base step's own code is only logged; callers see
                    // BatteryGuageCheckFailed, and ErrorMessage holds the name of that enum
                    // member.
                    returnCode = (Int32)ElvoVioErrorCodes.BatteryGuageCheckFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnCode);
                    return returnCode;
                }

                // Convert.ToInt32 throws on text that is not a whole number, such as an empty
                // response or "85.5". The catch block then reports the exception code, and no
                // reading is stored.
                int batteryChargePercentage = Convert.ToInt32(this.CommandResponse);
                parametricdata.ResultReading = batteryChargePercentage;

                // Strict comparison: with a minimum of 50, a reading of 42 sets
                // BatteryPercentageLessThanMinimum while 50 keeps the success code. The reading is
                // not checked against the upper limit of 100.
                if (batteryChargePercentage < MinimumBatteryGuageLevel)
                {
                    Logger.LogMessage(LogGroup, logGroupAppend, string.Format("Battery level of {0} is less than acceptable value of {1}", batteryChargePercentage, MinimumBatteryGuageLevel), TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (Int32)ElvoVioErrorCodes.BatteryPercentageLessThanMinimum;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnCode);
                }
            }
            catch (Exception exceptionObject)
            {
                Logger.LogMessage(LogGroup, logGroupAppend, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string err_msg = string.Format("Exception Message {0}, Stack Trace {1}", exceptionObject.Message, exceptionObject.StackTrace);
                Logger.LogMessage(LogGroup, logGroupAppend, err_msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exceptionObject.Message;
                returnCode = (int)ElvoVioErrorCodes.DefaultSwvsrexceptionCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logGroupAppend, "exit...",
                                  TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }
}
