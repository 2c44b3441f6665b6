/*
 * Charges a phone's battery through an extender board until both its battery gauge and battery
 * voltage reach configured minimums, or until an overall time limit runs out. Execute reads both
 * values with test commands and returns at once if they are already high enough. Otherwise it
 * loops: it estimates a charge period, switches the board to a charging cable, sleeps for that
 * period, and switches back to a factory cable. It then waits for the device through the
 * WaitForAllInterfaceArrival, ConnectToNetworkSocket and FullPowerOnCheckP2K tests, in that order,
 * and reads the values again. The voltage gained per pass sets the length of the next charge
 * period.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Threading;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
	[Test(Code = "CHARGE", Name = "CHARGE_BATTERY_INLINE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "charge the battery to a certain level")]
	public class ChargeBatteryInlineUsingBatteryVoltage : BaseTest
	{
	    /// <summary>
	    /// Set in a static initializer, so GetCurrentMethod returns the type initializer and
	    /// DeclaringType.Name is this class's own name, used as the log group for every message.
	    /// </summary>
	    private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
	    private static string LogGroup
	    {
	        get { return loggroup; }
	    }   
	
	    [PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3
		}
		
	    /// <summary>
	    /// Compared directly with the integer parsed from the gauge command's hex reply, both in
	    /// the early skip check and in the loop's exit condition.
	    /// </summary>
	    [TestParameter(DefaultValue = "41", Description = "desired minimum battery percentage value")]
		public int MinimumBatteryGuageLevel
		{
			get;
			set;
		}

	    /// <summary>
	    /// Target voltage in mV. The charge-time estimates scale the remaining gap to this value.
	    /// </summary>
	    [TestParameter(DefaultValue = "3816", Description = "minimum allowable battery voltage level in mV")]
		public int MinimumVoltageLevelmV
		{
			get;
			set;
		}
		
	    /// <summary>
	    /// Used only on the first pass, when no measured gain exists yet. A value of zero leaves
	    /// the estimate at 0, which the 60000 ms floor then raises.
	    /// </summary>
	    [TestParameter(DefaultValue = "3.3", Description = "battery charge rate (mV/minute)")]
		public double BatteryChargeRate
		{
			get;
			set;
		}
				
	    /// <summary>
	    /// Limits the loop's elapsed time. The charge-period budget also subtracts a 60000 ms
	    /// margin from it.
	    /// </summary>
	    [TestParameter(DefaultValue = "1800000", Description = "maximum charge time")]
		public int OverallTestTimeInMilliSeconds
		{
			get;
			set;
		}

	    /// <summary>
	    /// Sleep before the socket connect on each pass. It is skipped when the value is zero or
	    /// negative.
	    /// </summary>
	    [TestParameter(DefaultValue = "4000", Description = "time to wait before connecting to socket")]
		public int DelayBeforeConnectSocketInMilliSeconds
		{
			get;
			set;
		}

	    /// <summary>
	    /// Passed unchanged to the FullPowerOnCheckP2K sub-test on every pass.
	    /// </summary>
	    [TestParameter(DefaultValue = "120000", Description = "time to wait for device to perform full power on in milliseconds")]
		public long FullPowerOnTimeoutInMilliSeconds
		{
			get;
			set;
		}
		
		public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)CfcNexTestErrorCodes.ERROR_NONE;

            testcommandclass testcmdInternal = new testcommandclass();
            int hardwareStatusCode = (int)CfcNexTestHardwareErrorCodes.ERROR_NONE;
            string hardwareStatusCodeString = String.Empty;
			// Starts as an error-code sentinel and is overwritten by the first successful voltage
			// read before it is ever compared.
			int lastBatteryLevelmV = (int)CfcNexTestErrorCodes.ERROR_UNINITIALIZED_VALUE;
			int lastBatteryGue = (int)CfcNexTest.Hardware.CfcNexTestHardwareErrorCodes.ERROR_OUTPUT_UNINITIALIZED;
			// Despite the type of its initial value, this holds the voltage read at the start of
			// the previous charge period. The sentinel value marks the first pass of the loop.
			int lastOverallTime = (int)CfcNexTest.Hardware.CfcNexTestHardwareErrorCodes.ERROR_OUTPUT_UNINITIALIZED;
			// Holds the charge period from the previous pass. Later passes divide it by the
			// voltage gained, so it must be the value that was actually slept.
			int overallChargeTimeInMilliSeconds = 0;
			// Serves both as the shortest charge period allowed and as the margin kept back from
			// the overall time limit.
			int CABLE_PLUG_MIN_VALUE_IN_MILLISEC = 60000;
			
			double phoneDetectorFirmwareVer;
			
			try
			{
                // This command's reply is a hex string that is parsed as the voltage in mV. A
                // failed command returns early with a voltage error, before any hardware is
                // touched.
                testcmdInternal.Build("0085", "040005");
                returnStatus = testcmdInternal.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("reading of battery voltage failed with test command return code {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)CfcNexTestErrorCodes.ERROR_GET_BATTERY_VOLTAGE;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
					return returnStatus;
                }
                else
                {
					// Get battery voltage
                    lastBatteryLevelmV = int.Parse(testcmdInternal.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Initial reading a battery voltage of {0}mV", lastBatteryLevelmV), TraceEventType.Information, AddTimeToLogMessage);
                }
						
                // Second command, parsed the same way into the gauge level. Its failure is
                // reported with a separate error code.
                testcmdInternal.Build("0085", "040000");
                returnStatus = testcmdInternal.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("reading of battery gauge failed with test command return code {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)CfcNexTestErrorCodes.ERROR_GET_FG_VOLTAGE;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
					return returnStatus;
                }
                else
                {
					// Get battery gauge level
                    lastBatteryGue = int.Parse(testcmdInternal.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Initial reading a battery gauge level of {0}", lastBatteryGue), TraceEventType.Information, AddTimeToLogMessage);
                }
				
				
				// If the battery gauge and battery voltage level are currently at a desired minimum value, skip the test
				if (lastBatteryGue >= MinimumBatteryGuageLevel && lastBatteryLevelmV >= MinimumVoltageLevelmV)
				{
					Logger.LogMessage(LogGroup, MethodName, String.Format(
													"Battery Guage level of {0} is greater than minimum value of {1}, " +
													"Battery Voltage Reading of {2} is greater than minimum value of {3}", 
													lastBatteryGue, MinimumBatteryGuageLevel, lastBatteryLevelmV, MinimumVoltageLevelmV), TraceEventType.Information, AddTimeToLogMessage);

					
					// Update parametric data
					parametricdata.ResultReading = lastBatteryLevelmV;
					// Both minimums are already met, so the method returns ERROR_NONE without
					// charging. The measured voltage is still recorded as the result reading.
					return returnStatus;
				}

                // Started only after the skip check, so the initial reads do not count toward
                // OverallTestTimeInMilliSeconds.
                Stopwatch testDuration = Stopwatch.StartNew();

                // Creates a new instance of the CfcPhoneDetector class
                if (PhoneDetector == null)
				{
					// Created only when the property is not already set. An existing instance is
					// reused.
					PhoneDetector = CfcPhoneDetector.CreatePhoneDetector();
				}


			        
				// The version is checked before any cable switching. Boards reporting below 4.0
				// end the test with ERROR_EXTENDER_BOX_NOT_SUPPORTED.
				PhoneDetector.GetFirmwareVersionDouble(portNumber, out phoneDetectorFirmwareVer);
				if(phoneDetectorFirmwareVer < 4.0)
				{
					Logger.LogMessage(LogGroup, MethodName, String.Format("For port number {0}, extender box version {1} is not supported for this test", portNumber, phoneDetectorFirmwareVer), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = "extender box used does not support charging";
					returnStatus = (int)CfcNexTestErrorCodes.ERROR_EXTENDER_BOX_NOT_SUPPORTED;
					return returnStatus;
				}
				
				// Each pass does the following: estimate, clamp, switch to the charging cable,
				// sleep, switch to the factory cable, reconnect, and reread. The loop exits when
				// both minimums are met or when elapsed time reaches the overall limit. The exit
				// is checked only after a full pass, so a pass can run past the limit.
				do
				{
					// First time through charge time still needs to be calculated
					if ((int)CfcNexTest.Hardware.CfcNexTestHardwareErrorCodes.ERROR_OUTPUT_UNINITIALIZED != lastOverallTime)
					{
						// Update charge time. Happens in CALC loop so need to protect against a divide by 0.
						if ((lastBatteryLevelmV - lastOverallTime) != 0)
						{
							// Update the amount of time the extender board should be charging
							overallChargeTimeInMilliSeconds = overallChargeTimeInMilliSeconds / (lastBatteryLevelmV - lastOverallTime) * (MinimumVoltageLevelmV - (int)lastBatteryLevelmV);
						}
						else
						{
							// The voltage did not change during the last period, so there is no
							// rate to scale. The shortest period is used instead.
							overallChargeTimeInMilliSeconds = CABLE_PLUG_MIN_VALUE_IN_MILLISEC;
						}
					}
					else // First loop, use battery charge rate
					{
						if (BatteryChargeRate != 0.0f)
						{
							// Example: with a rate of 3.3 mV/min, a minimum of 3816 and a reading
							// of 3750, the estimate is 60000/3.3 × 66 ≈ 1,200,000 ms, which is 20
							// minutes.
							overallChargeTimeInMilliSeconds = (int)((60000.0 / BatteryChargeRate)*(MinimumVoltageLevelmV - lastBatteryLevelmV));
						}
					}
					
					// Too short a charge time does not register on the phone.
					if(CABLE_PLUG_MIN_VALUE_IN_MILLISEC > overallChargeTimeInMilliSeconds)
					{
						// Also catches negative estimates from the later-pass formula, which occur
						// when the voltage dropped or is already above the minimum while the gauge
						// lags.
						overallChargeTimeInMilliSeconds = CABLE_PLUG_MIN_VALUE_IN_MILLISEC;
					}
					
					// Total charge time of half hour in milliseconds
					if(1800000 < overallChargeTimeInMilliSeconds)
					{
						// Upper cap of 30 minutes per period, independent of the
						// OverallTestTimeInMilliSeconds parameter.
						overallChargeTimeInMilliSeconds = 1800000;
					}
					
					// Avoid frivolous charge timing
					if (((OverallTestTimeInMilliSeconds-CABLE_PLUG_MIN_VALUE_IN_MILLISEC) - testDuration.ElapsedMilliseconds) < overallChargeTimeInMilliSeconds)
					{
						// Applied after the floor, so the period can end up below 60000 ms.
						// Example: limit 1,800,000 and elapsed 1,500,000 gives a cap of 240,000
						// ms. Elapsed 1,750,000 gives a negative value, which Math.Max turns into
						// 0, so no charging sleep takes place.
						overallChargeTimeInMilliSeconds = Math.Max(0, (int)(OverallTestTimeInMilliSeconds-CABLE_PLUG_MIN_VALUE_IN_MILLISEC - testDuration.ElapsedMilliseconds));
					}
								
                    // Integer division, so the logged seconds are truncated.
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Estimated charge time needed to reach minimum voltage is: {0}s", overallChargeTimeInMilliSeconds/1000), TraceEventType.Information, AddTimeToLogMessage);	
					
					// Save last read value
					lastOverallTime = lastBatteryLevelmV;
					
                    // Checked on every pass. A missing board ends the test with
                    // ERROR_NO_EXTENDER_BOX_FOUND, even in the middle of charging.
                    if (CfcPhoneDetector.IsBoardConnectedFor(portNumber) == true)
                    {
                        if (null != UpdateTestProgress)
                        {
                            UpdateTestProgress(portNumber, String.Format("{0}mV, simulating cable removal in non-charger mode", lastOverallTime));
                        }						
						// The hardware status codes in this sequence are only logged. They do not
						// change returnStatus or stop the test.
						hardwareStatusCode = PhoneDetector.SimulateCableRemoval(portNumber);
						try
						{
							// Any exception while naming or logging the status is caught here, so
							// the cable sequence continues.
							hardwareStatusCodeString = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareStatusCode);
							Logger.LogMessage(LogGroup, MethodName, String.Format("status of non-charger Mode SimulateCableRemoval is {0}, enum name {1}", hardwareStatusCode, hardwareStatusCodeString), TraceEventType.Information, AddTimeToLogMessage);
						}
						catch (Exception)
						{
							Logger.LogMessage(LogGroup, MethodName, String.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", hardwareStatusCodeString), TraceEventType.Error, AddTimeToLogMessage);
						}
						// Ten-second gap between the removal and the charging-cable insertion.
						Thread.Sleep(10000);
                        if (null != UpdateTestProgress)
                        {
                            UpdateTestProgress(portNumber, String.Format("{0}mV, simulating charging cable insertion", lastOverallTime));
                        }
						// Charging-cable insertion with the AUXIN power input, followed by a
						// one-second pause.
						hardwareStatusCode = PhoneDetector.SimulateChargingCableInsertion(portNumber, CfcNexTest.Hardware.ExtenderBoard.USBInputPower.AUXIN);
						try
						{
							hardwareStatusCodeString = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareStatusCode);
							Logger.LogMessage(LogGroup, MethodName, String.Format("status of SimulateChargingCableInsertion is {0}, enum name {1}", hardwareStatusCode, hardwareStatusCodeString), TraceEventType.Information, AddTimeToLogMessage);
						}
						catch (Exception)
						{
							Logger.LogMessage(LogGroup, MethodName, String.Format("SimulateChargingCableInsertion Enum return GetName for {0} threw exception", hardwareStatusCodeString), TraceEventType.Error, AddTimeToLogMessage);
						}
						Thread.Sleep(1000);
						// The sequence for a connected board sets returnStatus to ERROR_NONE,
						// whatever the hardware calls returned.
						returnStatus = (int)CfcNexTestErrorCodes.ERROR_NONE;
                    }
                    else
                    {
						Logger.LogMessage(LogGroup, MethodName, String.Format("no extender box found for port number {0}", portNumber), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("no extender box found for port number {0}", portNumber);
						returnStatus = (int)CfcNexTestErrorCodes.ERROR_NO_EXTENDER_BOX_FOUND;
						return returnStatus;
                    }
					
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, Charging for {1}s Do Not Disconnect...", lastOverallTime, overallChargeTimeInMilliSeconds / 1000));
                    }
                    // Wait for battery voltage to change.
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Be patient....phone is currently charging for {0}s", (overallChargeTimeInMilliSeconds/1000)), TraceEventType.Information, AddTimeToLogMessage);
                    // Blocks this thread for the whole clamped period. A period of 0 returns
                    // almost at once.
                    Thread.Sleep(overallChargeTimeInMilliSeconds);
					
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, simulating cable removal in charger mode", lastOverallTime));
                    }	
					// After charging, the cable is removed again and, after another 10 s, a
					// factory cable is inserted. The device then has to be reached again through
					// the steps that follow.
					hardwareStatusCode = PhoneDetector.SimulateCableRemoval(portNumber);
					try
					{
						hardwareStatusCodeString = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareStatusCode);
						Logger.LogMessage(LogGroup, MethodName, String.Format("status of charger mode SimulateCableRemoval is {0}, enum name {1}", hardwareStatusCode, hardwareStatusCodeString), TraceEventType.Information, AddTimeToLogMessage);
					}
					catch (Exception)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", hardwareStatusCodeString), TraceEventType.Error, AddTimeToLogMessage);
					}
					Thread.Sleep(10000);
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, simulating factory cable insertion", lastOverallTime));
                    }
					hardwareStatusCode = PhoneDetector.SimulateFactoryCableInsertion(portNumber, CfcNexTest.Hardware.ExtenderBoard.USBInputPower.AUXIN);
					try
					{
						hardwareStatusCodeString = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareStatusCode);
						Logger.LogMessage(LogGroup, MethodName, String.Format("status of SimulateFactoryCableInsertion is {0}, enum name {1}", hardwareStatusCode, hardwareStatusCodeString), TraceEventType.Information, AddTimeToLogMessage);
					}
					catch (Exception)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("SimulateFactoryCableInsertion Enum return GetName for {0} threw exception", hardwareStatusCodeString), TraceEventType.Error, AddTimeToLogMessage);
					}
					
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, waiting for device to enumerate", lastOverallTime));
                    }
                    // Run as nested tests. Each one's properties are assigned after
                    // UpdateFrom(this), so these assignments take effect over anything that call
                    // set. Any nonzero status from them ends the test with that status.
                    WaitForAllInterfaceArrival waitForDevice = new WaitForAllInterfaceArrival();
                    waitForDevice.UpdateFrom(this);
                    // Fixed 120 s arrival timeout, not exposed as a parameter of this test.
                    waitForDevice.ArrivalTimeoutInMilliSeconds = 120000;
                    returnStatus = waitForDevice.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("waitfordevice test failed, {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
						return returnStatus;
					}
					
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, opening socket to device", lastOverallTime));
                    }
                    if (0<DelayBeforeConnectSocketInMilliSeconds)
                    {
                        Thread.Sleep(DelayBeforeConnectSocketInMilliSeconds);
                    }
                    ConnectToNetworkSocket connectsocket = new ConnectToNetworkSocket();
                    connectsocket.UpdateFrom(this);
                    // Fixed socket port on the network interface, which is the same interface the
                    // test commands use.
                    connectsocket.Port = 11000;
                    connectsocket.InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
                    returnStatus = connectsocket.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("connectsocket test failed, {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
						return returnStatus;
					}
					
                    if (null != UpdateTestProgress)
                    {
                        UpdateTestProgress(portNumber, String.Format("{0}mV, checking battery charge level", lastOverallTime));
                    }
                    FullPowerOnCheckP2K fullPower = new FullPowerOnCheckP2K();
                    fullPower.UpdateFrom(this);
                    fullPower.FullPowerOnTimeoutInMilliSeconds = FullPowerOnTimeoutInMilliSeconds;
                    // Must succeed before the battery values are read again, because the reads go
                    // over the socket just opened.
                    returnStatus = fullPower.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("full power on check failed, {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
						return returnStatus;
					}
						
					// Get battery voltage
                    testcmdInternal.Build("0085", "040005");
                    // Same voltage read as before the loop, with the same error code on failure.
                    returnStatus = testcmdInternal.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
                    {
                        Logger.LogMessage(LogGroup, MethodName, String.Format("reading of battery voltage failed with test command return code {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.ERROR_GET_BATTERY_VOLTAGE;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
						return returnStatus;
                    }
                    // This new voltage, compared with the value saved in lastOverallTime, drives
                    // the next pass's estimate.
                    lastBatteryLevelmV = int.Parse(testcmdInternal.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, MethodName, String.Format("last reading battery voltage of {0}mV", lastBatteryLevelmV), TraceEventType.Information, AddTimeToLogMessage);
						
                    testcmdInternal.Build("0085", "040000");
                    returnStatus = testcmdInternal.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
                    {
                        Logger.LogMessage(LogGroup, MethodName, String.Format("Reading of battery gauge value failed with status, {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                        // Unlike the initial gauge read, a failure here returns the command's own
                        // status and sets no ErrorMessage.
                        return returnStatus;
                    }
                    // This gauge value and the voltage above feed the loop's exit condition.
                    lastBatteryGue = int.Parse(testcmdInternal.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Currently reading a battery gauge level of {0}%", lastBatteryGue), TraceEventType.Information, AddTimeToLogMessage);
					

					
					// Update parametric data
					parametricdata.ResultReading = lastBatteryLevelmV;
					
				}while(!((lastBatteryGue >= MinimumBatteryGuageLevel && lastBatteryLevelmV >= MinimumVoltageLevelmV) || 
                        (testDuration.ElapsedMilliseconds >= OverallTestTimeInMilliSeconds)));
                // Stop the timer
                testDuration.Stop();
                // Uses a strict comparison. It is checked even if the minimums were met on the
                // last pass, so a pass that finishes after the limit still reports a timeout code.
                if(testDuration.ElapsedMilliseconds > OverallTestTimeInMilliSeconds)
				{
                    returnStatus = (int)CfcNexTestErrorCodes.ERROR_CHARGE_BATTERY_MAX_CHARGE_TIMEOUT;
					// If the voltage is still below its minimum, the more specific code replaces
					// the general timeout code.
					if(lastBatteryLevelmV < MinimumVoltageLevelmV)
					{
						returnStatus =  (int)CfcNexTestErrorCodes.ERROR_CHARGE_BATTERY_MIN_VOLTAGE_NOT_REACHED;
					}
					Logger.LogMessage(LogGroup, MethodName, String.Format("Total Time {0} is greater than Overall allowable test time {1}", testDuration.ElapsedMilliseconds, OverallTestTimeInMilliSeconds), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                }
				// After the loop, returnStatus is either ERROR_NONE from the final reads or a code
				// set by the timeout branch above. So this block only reports a timeout.
				if (returnStatus != (int)CfcNexTestErrorCodes.ERROR_NONE)
				{
					Logger.LogMessage(LogGroup, MethodName, String.Format("Charge battery inline failed with status {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
					return returnStatus;
				}
			}
			catch (TestCommandException tcexcep)
			{
                // Test-command failures land here. Their message becomes the error text, and a
                // dedicated error code is returned.
                parametricdata.ErrorMessage = tcexcep.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERROR_CHARGE_BATTERY_INLINE_TCEXCEPTION;
                Logger.LogMessage(LogGroup, MethodName, String.Format("ChargeBatteryInline failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logExceptionStringTc = String.Format("TestCommandException Message {0}, Stack Trace {1}", tcexcep.Message, tcexcep.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, logExceptionStringTc, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // All other exceptions land here, including FormatException or OverflowException
                // when a reply is not valid hex for an int.
                Logger.LogMessage(LogGroup, MethodName, String.Format("ChargeBatteryInline failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logExceptionString = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, logExceptionString, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = exception.Message;
				returnStatus = (int)CfcNexTestErrorCodes.ERROR_CHARGE_BATTERY_INLINE_EXCEPTION;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try block, so each
                // call logs its exit.
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
			// Reached on success, or after either catch block has set an error code.
			return returnStatus;
		}

	}
}
