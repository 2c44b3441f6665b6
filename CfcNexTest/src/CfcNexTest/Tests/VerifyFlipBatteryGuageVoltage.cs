using System;
using System.Reflection;
using System.Security;
using System.Diagnostics;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that reads the flip battery voltage from the device and checks it against the
    /// configured limits. The lower limit is always checked; the upper limit is checked only when
    /// VerifyMaximumBatteryLevel is set.
    /// </summary>
    [Test(Code = "VFBGUV", Name = "VERIFY_FLIP_BATTERY_VOLTAGE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "verifies the flip battery voltage reading in the device")]
    public class VerifyFlipBatteryGuageVoltage : BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup 
        { 
            get 
            { 
                return loggroup; 
            } 
        }
        #endregion private method data's

        #region Test Parameters
        /// <summary>
        /// The limits are compared directly with the parsed reading in millivolts. A reading equal
        /// to either limit passes, because only strict less-than and greater-than comparisons fail.
        /// </summary>
        [TestParameter(DefaultValue = "3944", Description = "minimum allowable battery guage level")]
        public int MinimumBatteryLevel { get; set; }
        [TestParameter(DefaultValue = "4376", Description = "maximum allowable battery guage level")]
        public int MaximumBatteryLevel { get; set; }
        [TestParameter(DefaultValue = "false", Description = "determines if test should verify max allowable battery guage level")]
        public bool VerifyMaximumBatteryLevel{ get; set; }
        #endregion Test Parameters

        #region PreConditionEnum
        
        /// <summary>
        /// Names the pre-condition results a sequence can gate this step on. The numeric values are
        /// kept as they are shown, because other sequences may refer to them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (Such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (Such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        #region Constructor
        public VerifyFlipBatteryGuageVoltage() 
        { 
        }
        #endregion Constructor

        /// <summary>
        /// This method reads the platform flip battery voltage and verifies it against the
        /// boundary limits
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			int returncode = 0; // The return code from running the test  
			testcommandclass comm = new testcommandclass();
			// The limits are copied into the parametric record before the try block. This means
			// they are logged even when the read fails or throws.
			parametricdata.LowSpecification = MinimumBatteryLevel;
			parametricdata.HighSpecification = MaximumBatteryLevel;

			try
			{
				// Marks the record as carrying a numeric ResultReading, which is filled in only
				// after a successful read.
				parametricdata.TestHasVariableResultReading = true;

				comm.Build("0085", "04000F");
				returncode = comm.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
				// A non-zero transport code replaces the returned value with a library error code.
				// The raw code appears only in the log.
				if (returncode != 0)
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("reading of Flip battery charge failed with test command return code {0}", returncode), TraceEventType.Error, AddTimeToLogMessage);
					returncode = (int)CfcNexTestErrorCodes.FlipBatteryChargeReadFailed;
					parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
					return returncode;
				}

				// Now verify 
				int milliVoltsRead = Int32.Parse(comm.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
				// The reply is parsed as unsigned hex digits into a signed int. For example,
				// "0F68" gives 3944 and "1118" gives 4376. An empty reply raises FormatException,
				// and more than eight digits raises OverflowException. Both land in the general
				// catch as InternalFault. Eight digits with the top bit set parse as a negative
				// number, so they fail the minimum check.
				parametricdata.ResultReading = milliVoltsRead;
				if (milliVoltsRead < MinimumBatteryLevel)
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("Flip Battery level of {0} is less than acceptable value of {1}", milliVoltsRead, MinimumBatteryLevel), TraceEventType.Error, AddTimeToLogMessage);
					returncode = (int)CfcNexTestErrorCodes.FlipBatteryChargeBelowAcceptableLevel;
					parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode); ;
				}
                else if (VerifyMaximumBatteryLevel && milliVoltsRead > MaximumBatteryLevel)  // if verification of upper limit is turned on then test
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Flip Battery level of {0} is greater than acceptable value of {1}", milliVoltsRead, MaximumBatteryLevel), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.FlipBatteryChargeAboveAcceptableLevel;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode); ;
                }
			}
			catch (TestCommandException ex)
			{
				parametricdata.ErrorMessage = ex.Message;
				returncode = (int)CfcNexTestErrorCodes.TestExecutionFault;
				string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
				string str = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				returncode = (int)CfcNexTestErrorCodes.InternalFault;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}

			return returncode;
		}
	}
}
