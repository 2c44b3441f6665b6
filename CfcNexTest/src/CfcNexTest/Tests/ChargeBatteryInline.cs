using System;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using CfcNexTest.Hardware;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware.ExtenderBoard;
using System.Management;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Charge Battery Inline enables the battery charging and brings the battery to a desired charging level.
    /// </summary>
    /// 
    [Test(Code = "CHARGE", Name = "CHARGE_BATTERY_INLINE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "charge the battery to a certain level")]
    public class ChargeBatteryInline : BaseTest
    {
        #region Properties

        /// <summary>
        /// Static, so every instance and port logs under the same group.
        /// </summary>
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Gets/Sets the minimum battery percentage to be achieved
        /// </summary>
        [TestParameter(DefaultValue = "40", Description = "desired minimum battery percentage value")]
        public int MinimumBatteryGuageLevel { get; set; }

        /// <summary>
        /// Gets/Sets the minimum battery voltage to be achieved
        /// </summary>
        [TestParameter(DefaultValue = "3700", Description = "minimum allowable voltage level in mV")]
        public int MinimumVoltageLevelmV { get; set; }

        /// <summary>
        /// Gets/Sets the error in the battery voltage obtained from diagnostic commands in mV
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "error in readings of voltage level in mV")]
        public int PlatformErrorInVoltageReadingmV { get; set; }

        /// <summary>
        /// Gets/Sets the time to wait before turning power on after powering off
        /// </summary>
        [TestParameter(DefaultValue = "30000", Description = "time to wait before turning power on after powering off")]
        public int DelayAfterPowerOffInMilliSeconds { get; set; }

        /// <summary>
        /// Gets/Sets the polling interval to read charging state
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "how often to read battery voltage level")]
        public int PollingIntervalInMilliSeconds { get; set; }

        /// <summary>
        /// Gets/Sets the battery charge rate.
        /// </summary>
        /// <remarks>
        /// This is intended to be used when capacity is approximately linear with respect to time, otherwise
        /// polling interval will be used for the polling.
        /// </remarks>
        [TestParameter(DefaultValue = "0.0", Description = "gauge % charge rate (%/minute)")]
        public double GaugeChargeRate { get; set; }

        /// <summary>
        /// Gets/Sets the maximum time for the charging
        /// </summary>
        [TestParameter(DefaultValue = "1800000", Description = "when to timeout")]
        public int OverallTestTimeInMilliSeconds { get; set; }

        /// <summary>
        /// Gets/Sets the delay before connecting socket
        /// </summary>
        [TestParameter(DefaultValue = "4000", Description = "time to wait before connecting to socket")]
        public int DelayBeforeConnectSocketInMilliSeconds { get; set; }

        /// <summary>
        /// Gets/Sets the maximum time to wait for the device to finish full power on in ms
        /// </summary>
        [TestParameter(DefaultValue = "200000", Description = "time to wait for device to perform full power on in milliseconds")]
        public long FullPowerOnTimeoutInMilliSeconds { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Execution method for ChargeBatteryInline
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
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            //declare and init my test related params
            int status = (int)CfcNexTestErrorCodes.ChargeBatteryInlineErrorCatchAll;
            // -999 means no earlier reading yet. The estimate code checks for this value to detect
            // the first pass of the loop.
            int batteryGuageReading = -999;
            int lastBatteryGuageReading = -999;

            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();

            int hardwareReturnStatus = (int)CfcNexTestHardwareErrorCodes.CfcNexTestHardwareErrorCatchAll_Execute;
            string cfcNexTestHardwareEnumName = string.Empty;

            //local varibales set for charge level and for charge time
            int batteryVoltageReading = -999; //in mV
            int lastBatteryVoltageReading = -999;
            // Stays 0 until the first pass sets it. Later passes use the previous pass's charge
            // time as the base for rate estimates.
            int chargeTime = 0;
            int minimumBatteryVoltageLevel = MinimumVoltageLevelmV;
            int compositeBatteryVoltageReading = 0;

            // Both estimates keep their last value across passes when their guard conditions fail,
            // so a stale value can still win the comparison below.
            double estimatedGaugeChargeTime = -999.9;
            double estimatedVoltageChargeTime = -999.0;

            //do the test now
            try
            {
                //read the battery sense voltage
                //build test command new
                testCommand.Build("0001", "000C");
                //average several readings
                for (int i = 0; i < 8; i++)
                {
                    // Eight readings 500 ms apart take about 4 s. One failed read aborts the whole
                    // test, with no retry.
                    status = testCommand.Execute(portNumber,
                                                PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                WriteTimeOutInMilliseconds,
                                                ReadTimeOutInMilliseconds);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery sense voltage with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.BatteryReadFailed_VoltageLevels;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }

                    batteryVoltageReading = int.Parse(testCommand.GetTestCommandDataStringHex(),
                                                        NumberStyles.AllowHexSpecifier,
                                                        CultureInfo.InvariantCulture);
                    compositeBatteryVoltageReading += batteryVoltageReading;
                    Thread.Sleep(500);
                }
                //voltage in mV
                batteryVoltageReading = (int)(compositeBatteryVoltageReading / 8) + PlatformErrorInVoltageReadingmV;
                Logger.LogMessage(LogGroup, methodName, string.Format("Initial reading a battery voltage of {0}", batteryVoltageReading), TraceEventType.Information, AddTimeToLogMessage);

                //get the initial gauge value from the MMI Battery Level command
                testCommand.Build("0085", "040000");
                // Gauge level is read through the same command used after each charge cycle, so
                // the before and after values are comparable.
                status = testCommand.Execute(portNumber,
                                             PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                             WriteTimeOutInMilliseconds,
                                             ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery charge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.BatteryReadFailed_it;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status; ;
                }

                batteryGuageReading = int.Parse(testCommand.GetTestCommandDataStringHex(),
                                                        NumberStyles.AllowHexSpecifier,
                                                        CultureInfo.InvariantCulture);
                //log the first reading of the battery level
                Logger.LogMessage(LogGroup, methodName, string.Format("Initial reading a battery gauge level of {0}", batteryGuageReading), TraceEventType.Information, AddTimeToLogMessage);

                //first check to see that the battery charge level is high enough
                if ((batteryGuageReading >= MinimumBatteryGuageLevel) && (batteryVoltageReading >= MinimumVoltageLevelmV))
                {
                    // Logged so the log shows why charging was skipped.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Battery Guage level of {0} is greater than minimum value of {1}, Battery Voltage Reading of {2} is greater than minimum value of {3}", batteryGuageReading, MinimumBatteryGuageLevel, batteryVoltageReading, MinimumVoltageLevelmV), TraceEventType.Information, AddTimeToLogMessage);
                    //save result to param data for reporting
                    parametricdata.ResultReading = batteryGuageReading;
                    return status;
                }

                //check to see if we can charge with the current setup
                Stopwatch clock = Stopwatch.StartNew();

                // The detector is created only on first need and kept for later tests on this
                // instance.
                if (PhoneDetector == null)
                {
                    //try to create an instance of the ExtenderBoard to use in this test
                    PhoneDetector = CfcPhoneDetector.CreatePhoneDetector();
                }

                double versionNumber;
                // The version comes back through an out value. Below 4.0, the test stops before
                // any cable simulation.
                PhoneDetector.GetFirmwareVersionDouble(portNumber, out versionNumber);
                if (versionNumber < 4.0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("For port number {0}, extender box version {1} is not supported for this test",
                                                                    portNumber,
                                                                    versionNumber), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = string.Format("extender box used does not support charging");
                    status = (int)CfcNexTestErrorCodes.ChargeBatteryInlineUnsupported;
                    return status;
                }

                // Each pass charges for chargeTime, re-enumerates the device, and re-reads gauge
                // and voltage. It ends on success, on no progress, on a sub-test failure, or when
                // time runs out.
                do
                {
                    //without a charge rate, charge for the polling interval
                    if (0.0 == GaugeChargeRate)
                    {
                        //using polling interval
                        chargeTime = PollingIntervalInMilliSeconds;
                    }
                    else
                    {
                        //estimate separately the charge time for gauge and for voltage level
                        //take the larger charge time as the charge state to be used and check
                        if (batteryGuageReading - lastBatteryGuageReading != 0 && MinimumBatteryGuageLevel - batteryGuageReading != 0)
                        {
                            if (-999 != lastBatteryGuageReading)
                            {
                            //estimate the charge time for battery gauge based on known charge time globally if
                            //this was the second time in the loop.
                            estimatedGaugeChargeTime = (double)(chargeTime / (batteryGuageReading - lastBatteryGuageReading))
                                                        * (MinimumBatteryGuageLevel - batteryGuageReading);
                            }
                            else
                            {
                            //estimate the charge time for battery gauge based on GaugeChargeRate. This is the first iteration.
                            estimatedGaugeChargeTime = 60000.0 / GaugeChargeRate * (MinimumBatteryGuageLevel - batteryGuageReading);
                            }
                        }

                        //estimate the charge time for the voltage level
                        if (batteryVoltageReading - lastBatteryVoltageReading != 0 && minimumBatteryVoltageLevel - batteryVoltageReading != 0)
                        {
                            if (-999 != lastBatteryVoltageReading)
                            {
                            //estimate the charge time for voltage based on known charge time globally
                            estimatedVoltageChargeTime = (double)(chargeTime / (batteryVoltageReading - lastBatteryVoltageReading))
                                                        * (minimumBatteryVoltageLevel - batteryVoltageReading);
                            }
                            else
                            {
                            //estimate the charge time based on GaugeChargeRate. This is the first iteration.
                            estimatedVoltageChargeTime = estimatedGaugeChargeTime;
                            }
                        }

                        // The longer estimate is used, so one charge period aims to satisfy both
                        // minimums.
                        if (estimatedVoltageChargeTime > estimatedGaugeChargeTime)
                        {
                            chargeTime = (int)estimatedVoltageChargeTime;
                        }
                        else
                        {
                            chargeTime = (int)estimatedGaugeChargeTime;
                        }

                        //set to the polling interval if the computation resulting charge time is <= 0 secs
                        if (0 >= chargeTime)
                        {
                            chargeTime = PollingIntervalInMilliSeconds;
                        }

                        //adjust charging time so that there is enough time left to poll for the last time and even a bit over (60 secs chosen arbitrarily)
                        if (OverallTestTimeInMilliSeconds - 60000 - clock.ElapsedMilliseconds < chargeTime)
                        {
                            chargeTime = (int)Math.Max(0L, OverallTestTimeInMilliSeconds - 60000 - clock.ElapsedMilliseconds);
                        }

                        Logger.LogMessage(LogGroup, methodName, string.Format("Estimated charge time needed to reach minimum voltage is: {0}s, for minimum gauge % is: {1}s", (double)(estimatedVoltageChargeTime / 1000.0), (double)(estimatedGaugeChargeTime / 1000.0)), TraceEventType.Information, AddTimeToLogMessage);
                    }

                    //set the last reading values
                    lastBatteryGuageReading = batteryGuageReading;
                    lastBatteryVoltageReading = batteryVoltageReading;

                    //make the phone charging
                    if (CfcPhoneDetector.IsBoardConnectedFor(portNumber))
                    {
                        if (UpdateTestProgress != null)
                        {
                            UpdateTestProgress(portNumber, string.Format("{0}%, simulating cable removal in non-charger mode", lastBatteryGuageReading));
                        }

                        // Simulate Cable Removal in non-charger mode if cable is already in from previous insertion
                        hardwareReturnStatus = PhoneDetector.SimulateCableRemoval(portNumber);

                        // Only the logging of the status is guarded, so a lookup or format problem
                        // cannot end the charge cycle.
                        try
                        {
                            cfcNexTestHardwareEnumName = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareReturnStatus);
                            Logger.LogMessage(LogGroup, methodName, string.Format("status of non-charger Mode SimulateCableRemoval is {0}, enum name {1}",
                                                                                hardwareReturnStatus,
                                                                                cfcNexTestHardwareEnumName), TraceEventType.Information, AddTimeToLogMessage);
                        }
                        catch (Exception)
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", cfcNexTestHardwareEnumName), TraceEventType.Error, AddTimeToLogMessage);
                        }

                        Thread.Sleep(10000);

                        if (UpdateTestProgress != null)
                        {
                            UpdateTestProgress(portNumber, string.Format("{0}%, simulating charging cable insertion", lastBatteryGuageReading));
                        }

                        // Simulate the Charging Cable Insertion, AUXIN is the required command
                        hardwareReturnStatus = PhoneDetector.SimulateChargingCableInsertion(portNumber, USBInputPower.AUXIN);

                        try
                        {
                            cfcNexTestHardwareEnumName = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareReturnStatus);
                            Logger.LogMessage(LogGroup, methodName, string.Format("status of SimulateChargingCableInsertion is {0}, enum name {1}",
                                                                                hardwareReturnStatus,
                                                                                cfcNexTestHardwareEnumName), TraceEventType.Information, AddTimeToLogMessage);
                        }
                        catch (Exception)
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("SimulateChargingCableInsertion Enum return GetName for {0} threw exception", cfcNexTestHardwareEnumName), TraceEventType.Error, AddTimeToLogMessage);
                        }

                        //wait a little bit for the switching to take effect
                        Thread.Sleep(1000);
                        // Clears any earlier status so that leaving the board branch means the
                        // cable switch was attempted.
                        status = 0;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("no extender box found for port number {0}", portNumber), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("no extender box found for port number {0}", portNumber);
                        status = (int)CfcNexTestErrorCodes.NonExistantBoard;
                        return status;
                    }

                    if (UpdateTestProgress != null)
                    {
                        // Percent values shown in progress messages are from before this cycle.
                        UpdateTestProgress(portNumber, string.Format("{0}%, Charging for {1}s Do Not Disconnect...", lastBatteryGuageReading, chargeTime / 1000));
                    }

                    Logger.LogMessage(LogGroup, methodName, string.Format("Be patient....phone is currently charging...."), TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodName, string.Format("Be patient....phone is currently charging for {0}s", chargeTime / 1000), TraceEventType.Information, AddTimeToLogMessage);
                    // Blocks this thread for the whole charge period, which is up to
                    // OverallTestTimeInMilliSeconds when the estimates are large.
                    Thread.Sleep(chargeTime);

                    //disable charging
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}%, simulating cable removal in charger mode", lastBatteryGuageReading));
                    }

                    // Simulate Cable Removal in charger mode
                    hardwareReturnStatus = PhoneDetector.SimulateCableRemoval(portNumber);

                    try
                    {
                        cfcNexTestHardwareEnumName = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareReturnStatus);
                        Logger.LogMessage(LogGroup, methodName, string.Format("status of charger mode SimulateCableRemoval is {0}, enum name {1}",
                                                                            hardwareReturnStatus,
                                                                            cfcNexTestHardwareEnumName), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("SimulateCableRemoval Enum return GetName for {0} threw exception", cfcNexTestHardwareEnumName), TraceEventType.Error, AddTimeToLogMessage);
                    }

                    Thread.Sleep(10000);

                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}%, simulating factory cable insertion", lastBatteryGuageReading));
                    }

                    // Simulate the Factory Cable Insertion, AUXIN is the required command
                    hardwareReturnStatus = PhoneDetector.SimulateFactoryCableInsertion(portNumber, USBInputPower.AUXIN);

                    try
                    {
                        cfcNexTestHardwareEnumName = Enum.GetName(typeof(CfcNexTestHardwareErrorCodes), hardwareReturnStatus);
                        Logger.LogMessage(LogGroup, methodName, string.Format("status of SimulateFactoryCableInsertion is {0}, enum name {1}",
                                                                            hardwareReturnStatus,
                                                                            cfcNexTestHardwareEnumName), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("SimulateFactoryCableInsertion Enum return GetName for {0} threw exception", cfcNexTestHardwareEnumName), TraceEventType.Error, AddTimeToLogMessage);
                    }

                    //wait for the device to reappear on the USB hub
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}%, waiting for device to enumerate", lastBatteryGuageReading));
                    }

                    // Sub-tests take this test's settings through UpdateFrom and write into the
                    // same parametricdata. A nonzero status is returned as is, without a code from
                    // this test.
                    WaitForAllInterfaceArrival waitForDeviceTest = new WaitForAllInterfaceArrival();
                    waitForDeviceTest.UpdateFrom(this);
                    // Allows 120 s for the device to reappear after the cable swap.
                    waitForDeviceTest.ArrivalTimeoutInMilliSeconds = 120000;
                    status = waitForDeviceTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("waitfordevice test failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        //bail out if this test fails
                        return status;
                    }

                    //open a socket to communicate with the phone again, this is the 'diagnostic' port
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}%, opening socket to device", lastBatteryGuageReading));
                    }

                    // An optional pause before connecting. Zero or a negative value skips it.
                    if (0 < DelayBeforeConnectSocketInMilliSeconds)
                    {
                        Thread.Sleep(DelayBeforeConnectSocketInMilliSeconds);
                    }
                    ConnectToNetworkSocket connectTest = new ConnectToNetworkSocket();
                    connectTest.UpdateFrom(this);
                    //use the default port needed for the CFC test drivers
                    connectTest.Port = 11000;
                    connectTest.InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
                    status = connectTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("connectsocket test failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        //bail out if this test fails
                        return status;
                    }

                    //check the level of charge and make sure its higher
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, string.Format("{0}%, checking battery charge level", lastBatteryGuageReading));
                    }

                    //turn the power LEDs back on and bring back the phone to the diag port
                    FullPowerOnCheckP2K powerLEDOnCheck = new FullPowerOnCheckP2K();
                    powerLEDOnCheck.UpdateFrom(this);
                    powerLEDOnCheck.FullPowerOnTimeoutInMilliSeconds = FullPowerOnTimeoutInMilliSeconds;
                    // Must pass before the gauge read below; a failure here ends the test with the
                    // sub-test's status.
                    status = powerLEDOnCheck.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("full power on check failed, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        //bail out if this test fails
                        return status;
                    }

                    //get the battery gauge level from the diag software 
                    testCommand.Build("0085", "040000");
                    // A failed gauge read here returns the raw command status, unlike the initial
                    // read, which maps it to BatteryReadFailed_it.
                    status = testCommand.Execute(portNumber,
                                                 PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                 WriteTimeOutInMilliseconds,
                                                 ReadTimeOutInMilliseconds);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Reading of battery gauge value failed with status, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        //bail out if this test fails
                        return status;
                    }

                    batteryGuageReading = int.Parse(testCommand.GetTestCommandDataStringHex(),
                                                        NumberStyles.AllowHexSpecifier,
                                                        CultureInfo.InvariantCulture);
                    Logger.LogMessage(LogGroup, methodName, string.Format("Currently reading a battery gauge level of {0}", batteryGuageReading), TraceEventType.Information, AddTimeToLogMessage);

                    //suspend the phone
                    Suspend suspendTest = new Suspend();
                    suspendTest.UpdateFrom(this);
                    status = suspendTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (status != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Unable to suspend device, {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        //bail out if this test fails
                        return status;
                    }

                    //average several readings
                    compositeBatteryVoltageReading = 0;
                    testCommand.Build("0001", "000C");
                    for (int i = 0; i < 8; i++)
                    {
                        status = testCommand.Execute(portNumber,
                                                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                    WriteTimeOutInMilliseconds,
                                                    ReadTimeOutInMilliseconds);
                        if (status != 0)
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("reading of battery sense voltage with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                            status = (int)CfcNexTestErrorCodes.BatteryReadFailed_VoltageLevels;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                            return status;
                        }

                        batteryVoltageReading = int.Parse(testCommand.GetTestCommandDataStringHex(),
                                                            NumberStyles.AllowHexSpecifier,
                                                            CultureInfo.InvariantCulture);
                        compositeBatteryVoltageReading += batteryVoltageReading;
                        Thread.Sleep(500);
                    }
                    //voltage in mV
                    batteryVoltageReading = (int)(compositeBatteryVoltageReading / 8) + PlatformErrorInVoltageReadingmV;
                    Logger.LogMessage(LogGroup, methodName, string.Format("Currently reading a battery voltage of {0}", batteryVoltageReading), TraceEventType.Information, AddTimeToLogMessage);

                    // Fails only when neither gauge nor voltage rose. A rise in either one keeps
                    // the loop going.
                    if ((batteryGuageReading <= lastBatteryGuageReading) && (batteryVoltageReading <= lastBatteryVoltageReading))
                    {
                        clock.Stop();
                        Logger.LogMessage(LogGroup, methodName, string.Format("no change in charge level, failing the test"), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.ChargeBatteryInlineNoIncrement;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }

                    //check to see if the level of charge has increased to, or if the time for the test has expired
                    parametricdata.ResultReading = batteryGuageReading;
                    // The same two-part rule as the initial check. Success leaves status at the 0
                    // from the suspend sub-test.
                    if ((batteryGuageReading >= MinimumBatteryGuageLevel) && (batteryVoltageReading >= MinimumVoltageLevelmV))
                    {
                        break;
                    }
                }
                while (clock.ElapsedMilliseconds < OverallTestTimeInMilliSeconds);
                clock.Stop();
                // This check runs however the loop ended, so a pass that met both minimums but
                // finished after the limit still gets an error code.
                if (clock.ElapsedMilliseconds > OverallTestTimeInMilliSeconds)
                {
                    status = (int)CfcNexTestErrorCodes.ChargeBatteryInlineErrorCatchAll;
                    // The gauge shortfall is reported before the voltage shortfall. If both
                    // minimums were met, the catch-all code remains.
                    if (batteryGuageReading < MinimumBatteryGuageLevel)
                    {
                        status = (int)CfcNexTestErrorCodes.BatteryReadBelowMinimumAllowable;
                    }
                    else if (batteryVoltageReading < MinimumVoltageLevelmV)
                    {
                        status = (int)CfcNexTestErrorCodes.BatteryReadBelowMinimumVoltageAllowable;
                    }
                    Logger.LogMessage(LogGroup, methodName, string.Format("Total Time {0} is greater than Overall allowable test time {1}",
                                                                            clock.ElapsedMilliseconds,
                                                                            OverallTestTimeInMilliSeconds), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }

                // Status is 0 only when the loop broke on success within the time limit.
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Charge battery inline failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command exceptions from any read in the loop end up here, with a code specific
                // to this test.
                status = (int)CfcNexTestErrorCodes.ChargeBatteryInlineTestCommandFailed;
                Logger.LogMessage(LogGroup, methodName, string.Format("ChargeBatteryInline failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("TestCommandException Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("ChargeBatteryInline failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Parse failures and fixture or sub-test exceptions get the generic CatchAll code.
                status = (int)CfcNexTestErrorCodes.CatchAll;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
        #endregion

        #region Private Fields
        public ChargeBatteryInline() { }
        /// <summary>
        /// A static initializer runs in the type constructor, so DeclaringType is this class.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name; //"ChargeBatteryInline";
        #endregion

        #region Enumerations
        /// <summary>
        /// The test outcomes accepted as preconditions: a passed or skipped prerequisite lets
        /// charging run.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0
            , TestSkipped = 3
        };
        #endregion

    }
}
