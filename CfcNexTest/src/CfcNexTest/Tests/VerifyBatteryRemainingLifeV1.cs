/*
 * Reads the battery's remaining life with a test command over the network interface and checks it
 * against MinimumBatteryRemainingLife. The response data is parsed as hexadecimal and recorded as
 * the result reading, with MinimumBatteryRemainingLife and 100 stored as the low and high
 * specification. A reading below the minimum but above zero fails with
 * BatteryRemainingLifeOutOfCertSpec. A reading of zero is logged as not computed and passes, as
 * does any reading at or above the minimum. Command failures and exceptions return error codes,
 * and the finally block logs the exit after each return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify the battery remaining life for the new devices
    /// </summary>
    [Test(Code = "VBREL1", Name="VERIFY_BATTERY_REMAINING_LIFE_V1", Group="BATTERY", CqaGroup="Battery/Charging", Description = "verifies the battery remaining life for the new devices")]
    public class VerifyBatteryRemainingLifeV1 : BaseTest
    {
		private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Field initializers run inside the constructor, so DeclaringType.Name gives this class's
        /// name as the log group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

		[PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TEST_PASSED,
            TestSkipped = TEST_SKIPPED
        }

		/// <summary>
		/// With the default of 80, a reading of exactly 80 passes, because only readings strictly
		/// lower than the minimum fail.
		/// </summary>
		[TestParameter(DefaultValue = "80", Description = "minimum allowable battery remaining life")]
        public  int MinimumBatteryRemainingLife { get; set; }

		/// <summary>
		/// entry point for the test
		/// </summary>
		/// <param name="testname">name of test</param>
		/// <param name="portNumber">device port number</param>
		/// <param name="testcommandsharp">testcommandsharp object</param>
		/// <param name="parametricdata">returned test status</param>
		/// <returns>test pass/fail/skip</returns>

		public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string MethodName = MethodInfo.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int testResult = SUCCESS;

            testcommandclass tcscmd = new testcommandclass();
            // Sets the specification limits before the command is sent, so they are reported on
            // every exit path, including failures.
            parametricdata.LowSpecification = MinimumBatteryRemainingLife;
            parametricdata.HighSpecification = 100;

            try
            {
                parametricdata.TestHasVariableResultReading = true;

                tcscmd.Build("0085", "040003");
                testResult = tcscmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (testResult != SUCCESS)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Reading of battery remaining life failed with test command return code {0}", testResult), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // ResultReading keeps the raw command return code, while the method returns
                    // the battery-specific error code.
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.BatteryRemainingLifeTestCommandUnsuccessful;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }

                // The response data is a hex string: "50" parses to 80 and passes with the default
                // minimum, while "4F" gives 79 and fails. Text that is not valid hex throws and
                // ends in the general catch as UnknownError.
                int battlife = int.Parse(tcscmd.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = battlife;
                Logger.LogMessage(LogGroup, MethodName, String.Format("Battery remaining life is {0}", battlife), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // The battlife > 0 guard keeps a zero reading out of the failure branch.
                if (battlife < MinimumBatteryRemainingLife && battlife > 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Battery remaining life of {0} is less than acceptable value of {1}", battlife, MinimumBatteryRemainingLife), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    testResult = (int)CfcNexTestErrorCodes.BatteryRemainingLifeOutOfCertSpec;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }
                // Zero means not computed and still returns SUCCESS; both branches return the same
                // value and differ only in logging.
                if (battlife == 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, "Battery remaining life is not computed", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    return testResult;
                }
                else
                    return testResult;
            }
            catch (TestCommandException ex)
            {
                // This handler sits ahead of the general one so the command's ErrorCode reaches
                // the log; both handlers record UnknownError as the reading and also return it.
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.UnknownError;
                parametricdata.ResultReading = testResult;
                string exceptionInfo = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionInfo , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return testResult;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string exceptionInfo = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.UnknownError;
                parametricdata.ResultReading = testResult;
                return testResult;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
		}
    }
}
