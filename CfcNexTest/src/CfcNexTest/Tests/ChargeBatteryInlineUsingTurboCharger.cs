/*
 * Charges the device battery inline until both a voltage minimum and a gauge percentage minimum
 * are met, or a time budget runs out. It reads voltage and gauge first and returns at once if both
 * already pass. Otherwise each loop pass estimates a charge time and simulates a charger being
 * connected for that long. It then drives the device back through mass-storage, fastboot and a
 * reboot into network mode, and reads voltage and gauge again. The sub-tests are configured from
 * this test through UpdateFrom and run in a fixed order. Any non-zero status ends the whole test
 * with that status.
 */
using CfcNexTest.Hardware;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using testcommandclass = testcommandsharp.testcommandclass;
using TestCommandException = testcommandsharp.TestCommandException;
using CfcNexTest.Tests;

namespace CfcNexTest.Tests
{
    [Test(Code = "CHARGE", Name = "CHARGE_BATTERY_INLINE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "charge the battery to a certain level")]
    public class ChargeBatteryInlineUsingTurboCharger : BaseTest
    {
        #region FrameworkSetttings 

        /// <summary>
        /// Filled by reflection when the class is first used. In a static field initializer,
        /// GetCurrentMethod is the type initializer, so DeclaringType.Name yields this class's own
        /// name for log grouping.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        #endregion

        #region TestParameters

        /// <summary>
        /// The first two parameters together form the pass condition, and both must be met. With
        /// the defaults, a device at 40% gauge or below 3816 mV keeps charging.
        /// </summary>
        [TestParameter(DefaultValue = "41", Description = "desired minimum battery percentage value")]
        public int MinimumBatteryGuageLevel { get; set; }
        [TestParameter(DefaultValue = "3816", Description = "minimum allowable battery voltage level in mV")]
        public int MinimumVoltageLevelmV { get; set; }
        /// <summary>
        /// Used only to size the first charge interval, while no earlier reading exists to measure
        /// a real rate. A value of 0.0 skips that estimate, so the one-minute floor applies
        /// instead.
        /// </summary>
        [TestParameter(DefaultValue = "3.3", Description = "battery charge rate (mV/minute)")]
        public double BatteryChargeRate { get; set; }
        /// <summary>
        /// Bounds the whole charge loop, measured from just before the extender board check. The
        /// default of 1,800,000 ms is 30 minutes, which matches the fixed per-pass sleep cap in
        /// Execute.
        /// </summary>
        [TestParameter(DefaultValue = "1800000", Description = "maximum charge time")]
        public int OverallTestTimeInMilliSeconds { get; set; }
        [TestParameter(DefaultValue = "4000", Description = "time to wait before connecting to socket")]
        public int DelayBeforeConnectSocketInMilliSeconds { get; set; }
        [TestParameter(DefaultValue = "120000", Description = "time to wait for device to perform full power on in milliseconds")]
        public long FullPowerOnTimeoutInMilliSeconds { get; set; }

        #endregion


        /// <summary>
        /// Returns 0 when the thresholds are met. Otherwise it returns a CfcNexTestErrorCodes value
        /// or the status of the failing sub-test, and it sets parametricdata.ErrorMessage on the
        /// mapped failures. parametricdata.ResultReading holds the latest voltage reading.
        /// </summary>
        public override int Execute(String testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts as a failure code. Each early return and the final return pass on whatever
            // the last step wrote here.
            int status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL;
            int extenderStatus = -1;

            // A separate command object used only for the battery reads. The caller's
            // testcommandsharp is passed untouched to every sub-test.
            testcommandclass bmTestCommand = new testcommandclass();

            string extenderStatusEnum = String.Empty;

            // The value -999 marks "no reading yet". The estimator tests previousvoltageReading
            // against it to tell the first loop pass from later ones.
            int voltageReading = -999;
            int previousvoltageReading = -999;
            int estSleepTimeToReachMinVoltmV = 0;

            int gaugeReading = -999;
            int prevchargelevelreading = -999;

            // One minute. It is the lower bound for every charge interval and the fallback when
            // two readings show no change in voltage.
            int estMinBatteryChargeTimeMs = 1 * 60000;

            // Each of these sub-tests is created once and reused on every loop pass. Property
            // values set on them, such as timeouts, therefore stay in place for later Execute
            // calls on the same instance.
            UTAGClearFactoryBM clearFactoryBm = new UTAGClearFactoryBM();
            SwitchMSDToFastboot switchMSDtoFastBoot = new SwitchMSDToFastboot();
            WaitForDeviceRemoval waitdeviceDeRemoval = new WaitForDeviceRemoval();
            WaitForFastBootInterfaceArrival waitFastbootArrive = new WaitForFastBootInterfaceArrival();
            FastBootOEM fastBootOEM = new FastBootOEM();
            FastBootRebootNoWait fastBootReboot = new FastBootRebootNoWait();
            DetermineDeviceEnumerationMode determineEnummode = new DetermineDeviceEnumerationMode();
            WaitForNetworkInterfaceArrival waitNetworkArrive = new WaitForNetworkInterfaceArrival();

            try
            {
                bmTestCommand.Build("0085", "040005");

                status = bmTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("reading of battery voltage failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL_TO_READ_BATTERY_FROM_DEVICE;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                    return status;
                }

                // The reply is parsed as hex, so "0EE8" becomes 3816 mV. A reply that is not valid
                // hex makes Int32.Parse throw, and the general catch below turns that into
                // TEST_EXCEPTION.
                voltageReading = Int32.Parse(bmTestCommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                Logger.LogMessage(LogGroup, methodName, String.Format("Initial reading a battery voltage of {0}mV", voltageReading), TraceEventType.Information, AddTimeToLogMessage);

                bmTestCommand.Build("0085", "040000");

                status = bmTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("reading of battery gauge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL_TO_READ_BATTERY_CHARGE_PCT;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                    return status;
                }

                gaugeReading = Int32.Parse(bmTestCommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

                Logger.LogMessage(LogGroup, methodName, String.Format("Initial reading a battery gauge level of {0}", gaugeReading), TraceEventType.Information, AddTimeToLogMessage);

                // if gauge level at the minimumBatteryGuage level and voltage level is at its minimum threshold, 
                // badging is deemed complete.
                if (gaugeReading >= MinimumBatteryGuageLevel && voltageReading >= MinimumVoltageLevelmV)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Battery Guage level of {0} is greater than minimum value of {1}, Battery Voltage Reading of {2} is greater than minimum value of {3}",
                        gaugeReading, MinimumBatteryGuageLevel, voltageReading, MinimumVoltageLevelmV), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = voltageReading;
                    // status is 0 at this point because the gauge read just succeeded. An
                    // already-charged device therefore passes without any charging or timer.
                    return status;
                }

                // Started only after the initial reads and the early pass. The time budget
                // therefore covers the extender check and the charge loop alone.
                Stopwatch timer = Stopwatch.StartNew();

                // The detector is created on first use and left in PhoneDetector. The firmware
                // check and all cable simulations below go through it.
                if (PhoneDetector == null)
                {
                    PhoneDetector = CfcPhoneDetector.CreatePhoneDetector();
                }

                // need to be able to trick the device into thinking there is a charger connected. We can test that the extender board is new enough
                // by reading the firmware version and if it is at least 4 then we are OK
                double extenderBoxVersion;

                PhoneDetector.GetFirmwareVersionDouble(portNumber, out extenderBoxVersion);
                if (extenderBoxVersion < 4)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("For port number {0}, extender box version {1} is not supported for this test", portNumber, extenderBoxVersion), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = String.Format("extender box used does not support charging");
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_EXTENDER_BOARD_VERSION_NOT_SUPPORTED;
                    return status;
                }

                do
                {
                    // After the first pass, the previous interval is scaled by the millivolts
                    // still needed over the millivolts gained. For example, a 600,000 ms sleep
                    // that raised voltage by 30 mV, with 60 mV still to go, gives (600000/30)*60 =
                    // 1,200,000 ms. The division is integer. A drop in voltage, or passing the
                    // target, gives a zero or negative value, and the floor below raises it to one
                    // minute.
                    if (-999 != previousvoltageReading)
                    {
                        if ((voltageReading - previousvoltageReading) != 0)
                            estSleepTimeToReachMinVoltmV = (estSleepTimeToReachMinVoltmV / (voltageReading - previousvoltageReading)) * (MinimumVoltageLevelmV - voltageReading);
                        else
                            estSleepTimeToReachMinVoltmV = estMinBatteryChargeTimeMs;
                    }
                    else if (BatteryChargeRate != 0.0)
                        estSleepTimeToReachMinVoltmV = (int)(60000 / BatteryChargeRate * (MinimumVoltageLevelmV - voltageReading));

                    // The estimate is clamped to between one minute and a fixed 30 minutes,
                    // whatever the previous step produced.
                    if (estMinBatteryChargeTimeMs > estSleepTimeToReachMinVoltmV)
                        estSleepTimeToReachMinVoltmV = estMinBatteryChargeTimeMs;
                    if (1800000 < estSleepTimeToReachMinVoltmV)
                        estSleepTimeToReachMinVoltmV = 1800000;

                    // if the ETA to charge is predicted to take longer than the overall allowable test time, then just wait the remaining test time
                    if ((OverallTestTimeInMilliSeconds - 60000 - timer.ElapsedMilliseconds) < estSleepTimeToReachMinVoltmV)
                    {
                        // A minute of the budget is kept back for the post-charge steps. Math.Max
                        // stops the value from going negative, which matters because Thread.Sleep
                        // treats -1 as an infinite wait and throws on other negative values. For
                        // example, with the 1,800,000 ms budget and 1,500,000 ms already used, the
                        // sleep becomes 240,000 ms.
                        estSleepTimeToReachMinVoltmV = (int)Math.Max(0, OverallTestTimeInMilliSeconds - 60000 - timer.ElapsedMilliseconds);
                    }

                    Logger.LogMessage(LogGroup, methodName, String.Format("Estimated charge time needed to reach minimum voltage is: {0}s", estSleepTimeToReachMinVoltmV / 1000), TraceEventType.Information, AddTimeToLogMessage);

                    // These values are saved before the readings are taken again at the end of the
                    // pass. The progress messages during the pass show them, and the next estimate
                    // uses the voltage.
                    previousvoltageReading = voltageReading;
                    prevchargelevelreading = gaugeReading;

                    // The board is checked again on every pass, not only once. If it is gone, the
                    // test ends with the device-removal-timeout code.
                    if (CfcPhoneDetector.IsBoardConnectedFor(portNumber))
                    {
                        UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, simulating cable removal in non-charger mode", previousvoltageReading));

                        clearFactoryBm.UpdateFrom(this);
                        clearFactoryBm.ItemField = "0009";
                        clearFactoryBm.ItemData = "";

                        // A failure here returns the sub-test's status directly, without a message
                        // from this method.
                        status = clearFactoryBm.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        if (status != 0)
                            return status;

                        // The extender status from this call and from the other cable simulations
                        // is only logged. The sequence carries on whatever value comes back.
                        extenderStatus = PhoneDetector.SimulateCableRemoval(portNumber);
                        try
                        {
                            // Enum.GetName returns null for a value the enum does not define, and
                            // String.Format then prints it as empty. The catch is reached only if
                            // GetName itself throws.
                            extenderStatusEnum = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), extenderStatus);
                            Logger.LogMessage(LogGroup, methodName, String.Format("status of non-charger Mode SimulateCableRemoval is {0}, enum name {1}", extenderStatus, extenderStatusEnum), TraceEventType.Information, AddTimeToLogMessage);

                        }
                        catch (Exception)
                        {
                            Logger.LogMessage(LogGroup, methodName, String.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", extenderStatusEnum), TraceEventType.Error, AddTimeToLogMessage);
                        }

                        // Ten seconds with the cable treated as removed before charging cable
                        // insertion is simulated.
                        Thread.Sleep(10000);

                        UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, simulating charging cable insertion", previousvoltageReading));

                        // This is the simulated charger that feeds the battery during the sleep
                        // that follows.
                        extenderStatus = PhoneDetector.SimulateChargingCableInsertion(portNumber, CfcNexTest.Hardware.ExtenderBoard.USBInputPower.AUXIN);

                        try
                        {
                            extenderStatusEnum = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), extenderStatus);
                            Logger.LogMessage(LogGroup, methodName, String.Format("status of SimulateChargingCableInsertion is {0}, enum name {1}", extenderStatus, extenderStatusEnum), TraceEventType.Information, AddTimeToLogMessage);
                        }
                        catch (Exception)
                        {
                            Logger.LogMessage(LogGroup, methodName, String.Format("SimulateChargingCableInsertion Enum return GetName for {0} threw exception", extenderStatusEnum), TraceEventType.Error, AddTimeToLogMessage);
                        }

                        // allows time for an MSD enum
                        Thread.Sleep(1000);
                        // Set to success so that, if nothing later in the pass changes status, the
                        // result reflects the completed charge setup.
                        status = (int)CfcNexTestErrorCodes.TEST_COMMAND_SUCCESS;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("no extender box found for port number {0}", portNumber), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("no extender box found for port number {0}", portNumber);
                        // This is the only exit that the missing extender board can take. The
                        // status name refers to device removal even though the cause is a missing
                        // board.
                        status = (int)CfcNexTestErrorCodes.TEST_COMMAND_DEVICE_REMOVAL_TIMEOUT;
                        return status;
                    }

                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, Charging for {1}s Do Not Disconnect...", previousvoltageReading, (estSleepTimeToReachMinVoltmV / 1000)));
                    Logger.LogMessage(LogGroup, methodName, String.Format("Be patient....phone is currently charging for {0}s", (estSleepTimeToReachMinVoltmV / 1000)), TraceEventType.Information, AddTimeToLogMessage);

                    // sleep for the estimated time it would take the battery to reach their minimum voltage level
                    Thread.Sleep(estSleepTimeToReachMinVoltmV);

                    // Removing the charger after the sleep ends the charging interval. Inserting
                    // the factory cable then has the device enumerate again.
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}%, simulating cable removal in charger mode", prevchargelevelreading));

                    // after charging is now completed, we simulate unplugging the charger
                    extenderStatus = PhoneDetector.SimulateCableRemoval(portNumber);

                    try
                    {
                        extenderStatusEnum = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), extenderStatus);
                        Logger.LogMessage(LogGroup, methodName, String.Format("status of charger mode SimulateCableRemoval is {0}, enum name {1}", extenderStatus, extenderStatusEnum), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", extenderStatusEnum), TraceEventType.Error, AddTimeToLogMessage);
                    }
                    Thread.Sleep(10000);

                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}%, simulating factory cable insertion", prevchargelevelreading));

                    extenderStatus = PhoneDetector.SimulateFactoryCableInsertion(portNumber, CfcNexTest.Hardware.ExtenderBoard.USBInputPower.AUXIN);

                    try
                    {
                        extenderStatusEnum = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), extenderStatus);
                        Logger.LogMessage(LogGroup, methodName, String.Format("status of SimulateFactoryCableInsertion is {0}, enum name {1}", extenderStatus, extenderStatusEnum), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("SimulateFactoryCableInsertion Enum return GetName for {0} threw exception", extenderStatusEnum), TraceEventType.Error, AddTimeToLogMessage);
                    }

                    
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}%, waiting for device to enumerate", prevchargelevelreading));

                    WaitForAllInterfaceArrival waitForAllInterfaceArrival = new WaitForAllInterfaceArrival();
                    waitForAllInterfaceArrival.UpdateFrom(this);
                    // A fresh instance is made on every pass, with a fixed two-minute timeout for
                    // the device to come back after the factory cable insertion.
                    waitForAllInterfaceArrival.ArrivalTimeoutInMilliSeconds = 120000;

                    status = waitForAllInterfaceArrival.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("waitfordevice test failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, wait for MSD interface", previousvoltageReading));

                    determineEnummode.UpdateFrom(this);
                    status = determineEnummode.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // The switch to fastboot below needs the mass-storage enumeration. Any other
                    // mode ends the step with the status from the mode check, or a failure code
                    // when that check returned 0.
                    if (status != 0 || CurrentPhoneIdentifiers.DidPhonePowerUpAsMSD != true)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("determineenummode test failed, {0} or device did not enumerate as MSD", status), TraceEventType.Error, AddTimeToLogMessage);
                        if (status == 0)
                            status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL;
                        return status;
                    }

                    // A three-second pause between the mass-storage check and the fastboot switch.
                    Thread.Sleep(3000);

                    
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, switching MSD to fastboot mode", previousvoltageReading));

                    switchMSDtoFastBoot.UpdateFrom(this);
                    status = switchMSDtoFastBoot.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, wait for device removal", previousvoltageReading));
                    waitdeviceDeRemoval.UpdateFrom(this);
                    // The same instance is reused after the reboot further down, so this 60-second
                    // timeout applies both times.
                    waitdeviceDeRemoval.RemovalTimeoutInMilliSeconds = 60000;

                    status = waitdeviceDeRemoval.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    
                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, wait for fastboot arrival", previousvoltageReading));
                    waitFastbootArrive.UpdateFrom(this);
                    waitFastbootArrive.ArrivalTimeoutInMilliSeconds = 60000;

                    status = waitFastbootArrive.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    UpdateTestProgress?.Invoke(portNumber, String.Format("setting bootmode to factory"));

                    fastBootOEM.UpdateFrom(this);
                    // Fastboot is used only to set the boot mode before rebooting. The device is
                    // then expected to come back up in network mode.
                    fastBootOEM.OemCommand = "config bootmode factory";

                    status = fastBootOEM.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    UpdateTestProgress?.Invoke(portNumber, String.Format("rebooting device"));

                    fastBootReboot.UpdateFrom(this);

                    status = fastBootReboot.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    UpdateTestProgress?.Invoke(portNumber, String.Format("waiting for device to de-enumerate"));

                    // The second use of the removal wait, now after the reboot. It keeps the
                    // settings applied above.
                    status = waitdeviceDeRemoval.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                        return status;

                    UpdateTestProgress?.Invoke(portNumber, String.Format("waiting for device to enumerate"));

                    waitNetworkArrive.UpdateFrom(this);
                    // Two minutes for the network interface to appear after the reboot, before the
                    // socket connect.
                    waitNetworkArrive.ArrivalTimeoutInMilliSeconds = 120000;

                    status = waitNetworkArrive.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("waitfordevice test failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, opening socket to device", previousvoltageReading));

                    // A non-positive delay skips the sleep. This also keeps negative values away
                    // from Thread.Sleep.
                    if (DelayBeforeConnectSocketInMilliSeconds > 0)
                    {
                        Thread.Sleep(DelayBeforeConnectSocketInMilliSeconds);
                    }

                    ConnectToNetworkSocket connectSocket = new ConnectToNetworkSocket();
                    connectSocket.UpdateFrom(this);
                    connectSocket.Port = 11000;
                    connectSocket.InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;

                    status = connectSocket.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("connectsocket test failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    UpdateTestProgress?.Invoke(portNumber, String.Format("{0}mV, checking battery charge level", previousvoltageReading));

                    FullPowerOnCheckP2K fullpowerOncheck = new FullPowerOnCheckP2K();
                    fullpowerOncheck.UpdateFrom(this);
                    // The power-on check takes its timeout from this test's own parameter, not
                    // from a fixed value.
                    fullpowerOncheck.FullPowerOnTimeoutInMilliSeconds = FullPowerOnTimeoutInMilliSeconds;

                    status = fullpowerOncheck.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("full power on check failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }   

                    // These are the same voltage and gauge commands as before the loop, now sent
                    // over the newly opened connection.
                    bmTestCommand.Build("0085", "040005");

                    status = bmTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("reading of battery voltage failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL_TO_READ_BATTERY_FROM_DEVICE;
                        parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                        return status;
                    }

                    voltageReading = Int32.Parse(bmTestCommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, methodName, String.Format("last reading battery voltage of {0}mV", voltageReading), TraceEventType.Information, AddTimeToLogMessage);

                  
                    bmTestCommand.Build("0085", "040000");

                    status = bmTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("Reading of battery gauge value failed with status, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        // Unlike the initial gauge read, this failure returns the raw command
                        // status and sets no error message.
                        return status;
                    }

                    gaugeReading = Int32.Parse(bmTestCommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, methodName, String.Format("Currently reading a battery gauge level of {0}%", gaugeReading), TraceEventType.Information, AddTimeToLogMessage);

                    // ResultReading is updated on every pass. If the loop stops on time, it still
                    // holds the last voltage measured.
                    parametricdata.ResultReading = voltageReading;
                    // Both thresholds must hold to stop early. Otherwise the loop starts another
                    // charge cycle while elapsed time is still under the budget.
                    if (gaugeReading >= MinimumBatteryGuageLevel && voltageReading >= MinimumVoltageLevelmV)
                        break;

                }
                while (timer.ElapsedMilliseconds < OverallTestTimeInMilliSeconds);
                timer.Stop();

                // Runs after the loop ends, by break or by time. The stricter code applies only
                // when voltage, not just the gauge, is still below its minimum.
                if (timer.ElapsedMilliseconds > OverallTestTimeInMilliSeconds)
                {
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_BATTERY_BADGING_TIMEOUT;
                    if (voltageReading < MinimumVoltageLevelmV)
                    {
                        status = (int)CfcNexTestErrorCodes.TEST_COMMAND_BATTERY_BADGING_TIMEOUT_NEED_MORE_POWER_CO;
                    }
                    Logger.LogMessage(LogGroup, methodName, String.Format("Total Time {0} is greater than Overall allowable test time {1}", timer.ElapsedMilliseconds, OverallTestTimeInMilliSeconds), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();

                }

                // status is 0 here after a pass that ended with both reads successful and no
                // timeout. Execution then falls through to the final return.
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Charge battery inline failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                    return status;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Any TestCommandException from a sub-test or battery read ends here. The original
                // message goes into the parametric data, and the status is set to the exception
                // code.
                status = (int)CfcNexTestErrorCodes.TEST_COMMAND_EXCEPTION;
                Logger.LogMessage(LogGroup, methodName, String.Format("ChargeBatteryInline failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                String logMessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("ChargeBatteryInline failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String logMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                // This catches every other exception, including parse failures, and reports
                // TEST_EXCEPTION. The exit log in finally runs on every path, early returns
                // included.
                status = (int)CfcNexTestErrorCodes.TEST_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
