/*
 * Configures the device's GPADC through four diagnostic commands and checks the battery thermistor
 * reading returned by the last one against an inclusive range. Each command runs only if the one
 * before it returned 0. Any nonzero return ends the test with BatteryReadFailed. Otherwise the
 * final response is parsed as hex, reported as the result and compared with the minimum and
 * maximum parameters. Exceptions are turned into status codes rather than passed to the caller.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using CfcNexTest.Hardware;
using CfcNexTest.DataAccess;


#endregion

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verifies the battery charge in the device, test passes if the battery thermistor value is within the accepted range
    /// </summary>
    /// 
    [Test(Code = "VBTCMP", Name = "VERIFY_BATTERY_THERMISTOR_COMPANION", Group = "BATTERY", CqaGroup="Battery/Charging", Description = "verifies the battery charge in the device")]
    public class VerifyBatteryThermistorCompanion : BaseTest
    {
        #region Properties

        /// <summary>
        /// Reads the instance field set at construction, so every log line from this test carries
        /// the class name.
        /// </summary>
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Gets/Sets the Diagnostic command minimum allowable battery thermistor
        /// measurement value used in the test.
        /// </summary>
        [TestParameter(DefaultValue = "139", Description = "minimum allowable battery thermistor level")]
        public int MinimumBatteryThermistorLevel { get; set; }

        /// <summary>
        /// Gets/Sets the Diagnostic command maximum allowable battery thermistor
        /// measurement value used in the test.
        /// </summary>
        [TestParameter(DefaultValue = "310", Description = "maximum allowable battery thermistor level")]
        public int MaximumBatteryThermistorLevel { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Carries the PreCondition attribute and pairs the names TestPassed and TestSkipped with
        /// the codes 0 and 3.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0
            , TestSkipped = 3
        };

        /// <summary>
        /// Execution method for VerifyBatteryThermistorCompanion
        /// </summary>
        /// <param name="testname">A brief reason for the execution</param>
        /// <param name="portNumber">Port number of the device</param>
        /// <param name="testcommandsharp">Reference to the testcommandsharp object</param>
        /// <param name="parametricdata>Contains information from the test module to be sent to the backend driver</param>
        /// <returns>0 if successfull</returns>
        /// 
        public override int Execute(string testname,
                                     int portNumber,
                                     testcommandsharp.testcommandclass testcommandsharp,
                                     ref ParametricDataStruct parametricdata)
        {
            // The method name is resolved at run time, so log lines follow the method if it is
            // renamed.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            //declare and init my test related params
            int status = 0;
            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();
            //set up the parametric data for return
            parametricdata.LowSpecification = MinimumBatteryThermistorLevel;
            parametricdata.HighSpecification = MaximumBatteryThermistorLevel;

            //do the test now
            try
            {
                // This is set before any command is sent, so it is already in place on every
                // failure path below.
                parametricdata.TestHasVariableResultReading = true;


                //ensure GPADC enabled: TEMP_INTERVAL_MS = 2 seconds (TEMP_INTERVAL_MS * TORLALIO_GPADC_TEMP_GEMERATION_SCALE)
                testCommand.Build("0021", "000001030100400040");
                // The shared testCommand object is rebuilt before each step, so only the response
                // of the last executed command is still available when the reading is parsed.
                status = testCommand.Execute(portNumber,
                                                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                    WriteTimeOutInMilliseconds,
                                                    ReadTimeOutInMilliseconds);
                // The same guard is repeated at each step, so the first nonzero return code skips
                // every later command and is the code logged below.
                if (status == 0)
                {
                    //ensure GPADC enabled: KRIO_MAIN_BATT_THERM = 3
                    testCommand.Build("0021", "0000010300FFFF1003");
                    status = testCommand.Execute(portNumber,
                                                        PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                        WriteTimeOutInMilliseconds,
                                                        ReadTimeOutInMilliseconds);
                }
                if (status == 0)
                {
                    //ensure GPADC enabled: ADC Smoothing
                    testCommand.Build("0021", "000001030151735173");
                    status = testCommand.Execute(portNumber,
                                                        PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                        WriteTimeOutInMilliseconds,
                                                        ReadTimeOutInMilliseconds);
                }
                //ensure GPADC enabled: 0x00 - Configure
                if (status == 0)
                {
                    // The data returned by this fourth command is the thermistor value parsed
                    // below. The three earlier responses are not read.
                    testCommand.Build("0021", "0000000302FFFF");
                    status = testCommand.Execute(portNumber,
                                                        PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                        WriteTimeOutInMilliseconds,
                                                        ReadTimeOutInMilliseconds);
                }

                // Any failure in the chain lands here. The raw return code goes only to the log,
                // while status and ErrorMessage carry the BatteryReadFailed enum name.
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery charge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.BatteryReadFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // The hex digits are parsed with the invariant culture. For example, "0100" gives
                // 256, which lies inside the default 139–310 range. Text that is not hex throws
                // FormatException and is handled as CatchAll. Eight digits with the top bit set
                // parse as negative, so "FFFFFFFF" becomes -1 and fails the minimum check.
                int BatteryThermistorLevel =
                int.Parse(testCommand.GetTestCommandDataStringHex(),
                                    NumberStyles.AllowHexSpecifier,
                                    CultureInfo.InvariantCulture);

                //save result to param data for reporting
                parametricdata.ResultReading = BatteryThermistorLevel;
                // Both limits are inclusive. With the defaults, 139 and 310 pass with status 0,
                // 138 fails as below minimum and 311 fails as above maximum. ErrorMessage is not
                // set for these outcomes; only the status code and ResultReading show the failure.
                if (BatteryThermistorLevel < MinimumBatteryThermistorLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BatteryReadBelowMinimumAllowable;
                }
                else if (BatteryThermistorLevel > MaximumBatteryThermistorLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BatteryReadAboveMaximumAllowable;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                //set error string to exception message                
                parametricdata.ErrorMessage = ex.Message;
                // This is the same code a nonzero return produces at the earlier check. Here,
                // however, ErrorMessage holds the exception text instead of the enum name, and the
                // exception's ErrorCode appears only in the log.
                status = (int)CfcNexTestErrorCodes.BatteryReadFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Every other exception, including hex parse failures from the reading, ends up
                // here as CatchAll.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.CatchAll;
            }
            finally
            {
                // The exit message is logged on every path, including the early return for a
                // failed command.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }
        #endregion
        #region Private Fields
        /// <summary>
        /// The initializer runs while the object is being constructed, so the current method's
        /// declaring type is this class and its name becomes the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;//"VerifyBatteryThermistorCompanion";
        #endregion
    }
}
