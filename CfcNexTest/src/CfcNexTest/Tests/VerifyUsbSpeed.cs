/*
 * Checks that each USB interface type reported by the device on the test port runs at a speed
 * whose text contains the expected value. Execute gets the device from the shared manager, walks
 * its InterfaceDescriptorTypes, looks each one up with FindInterface and compares its DeviceSpeed
 * with UsbExpectedSpeed. Each failure case (no device, no type list, a missing interface or a
 * wrong speed) sets its own error code and ErrorMessage. The finally block copies the final code
 * into ResultReading on every path.
 */
using PnPDeviceManagement;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test that checks every USB interface the device reports against the expected speed text.
    /// </summary>
    [Test(Code = "VUSBSP", Name = "VERIFY_DEVICE_USB_SPEED", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "verify the speed at which the device is communicating")]
    public class VerifyUsbSpeed : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }

        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// A null value makes ToUpper throw inside the loop, which ends the test with
        /// UnknownErrorCode.
        /// </summary>
        [TestParameter(DefaultValue = "HIGH", Description = "USB expected speed")]
        public string UsbExpectedSpeed { get; set; }

        /// <summary>
        /// Any interface that fails sets a non-zero code, and a later passing interface never
        /// clears it. If several interfaces fail, the code from the last one checked is returned.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Stays 0 unless a failure branch below sets it, so a non-null but empty type array
            // leaves the result at 0.
            int retvalue = 0;

            try
            {
                // MyManager is reached through the type, not the parameter; the global:: prefix is
                // needed because the parameter named testcommandsharp hides the namespace of the
                // same name.
                var portdevice = global::testcommandsharp.testcommandclass.MyManager.GetDevice(portNumber);
                if (portdevice != null)
                {
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes =
                            portdevice.InterfaceDescriptorTypes;

                    // A null array and an empty one differ: null gets NoValidEnumerationModeFound,
                    // while empty skips the loop and keeps 0.
                    if (InterfaceDescriptorTypes != null)
                    {
                        foreach (var interfacetype in InterfaceDescriptorTypes)
                        {
                            // One lookup per reported type; a null result falls to the
                            // no-interface branch below.
                            var itempntdevicefinterface = portdevice.FindInterface(interfacetype);

                            if (itempntdevicefinterface != null)
                            {
                                // Both sides are upper-cased and matched as a substring, so the
                                // expected text "HIGH" passes for any reported speed that contains
                                // it, in any case.
                                if (itempntdevicefinterface.DeviceSpeed.ToUpper().Contains(UsbExpectedSpeed.ToUpper()))
                                {
                                    Logger.LogMessage(LogGroup, methodName, $"Device speed is <{itempntdevicefinterface.DeviceSpeed.ToUpper()}> and match the expected speed <{UsbExpectedSpeed.ToUpper()}> for interface type <{interfacetype}> on port <{portNumber}>", TraceEventType.Information, AddTimeToLogMessage);
                                }
                                else
                                {
                                    // Each failing interface overwrites ErrorMessage, so only the
                                    // text of the last failure is kept.
                                    string strErrorMessage = $"The device speed <{itempntdevicefinterface.DeviceSpeed.ToUpper()}> does not match expected speed <{UsbExpectedSpeed.ToUpper()}> for interface type <{interfacetype}> on port <{portNumber}>";

                                    Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                                    parametricdata.ErrorMessage = strErrorMessage;
                                    // For example, with types A and B where A has the wrong speed
                                    // and B has no interface, the test returns
                                    // NoValidInterfaceFound with B's message.
                                    retvalue = (int)CfcNexTestErrorCodes.DeviceSpeedNotAsExpected;
                                }
                            }
                            else
                            {
                                string strErrorMessage = $"No valid interface can be found for interface type <{interfacetype}>";

                                Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                                parametricdata.ErrorMessage = strErrorMessage;
                                // A missing interface for one type fails the test, but the loop
                                // still checks the other types.
                                retvalue = (int)CfcNexTestErrorCodes.NoValidInterfaceFound;
                            }
                        }
                    }
                    else
                    {
                        string strErrorMessage = $"No interface type can be found for the device on port <{portNumber}>";

                        Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = strErrorMessage;
                        retvalue = (int)CfcNexTestErrorCodes.NoValidEnumerationModeFound;
                    }
                }
                else
                {
                    string strErrorMessage = $"No device can be found on port <{portNumber}>";

                    Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = strErrorMessage;
                    // Reached when the manager has no device on this port.
                    retvalue = (int)CfcNexTestErrorCodes.UsbInterfaceNotFound;
                }
            }
            catch (Exception ex)
            {
                // An exception from any call, such as ToUpper on a null DeviceSpeed, stops the
                // loop at once and replaces any code already set with UnknownErrorCode.
                Logger.LogMessage(LogGroup, methodName, $"VerifyUsbSpeed failed, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                retvalue = (int)CfcNexTestErrorCodes.UnknownErrorCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

                // Runs on every path, including exceptions, so the returned code always reaches
                // the parametric record too.
                parametricdata.ResultReading = retvalue;
            }

            return retvalue;
        }
    }
}
