/*
 * Sends a power-off test command to the device over the network interface, and adds a variant used
 * before an extender box power cycle. PowerOff.Execute sends the command once and maps any failure
 * to PoweroffError_ReceptionError. PowerOffBeforeExtenderBoxPowerCycle first runs
 * DetermineDeviceEnumerationMode and continues only in mass-storage mode. It then connects a
 * network socket, calls PowerOff.Execute through base, and on success waits up to 30 s for the
 * device to be removed. A failing step's code is returned at once, and the later steps are
 * skipped.
 */
using PnPDeviceManagement;
using System;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /* PWROFF */
    [Test(Code = "PWROFF", Name = "POWER_OFF", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "powers off the unit")]
    public class PowerOff : BaseTest
    {
        /// <summary>
        /// This runs in PowerOff's constructor, so the field holds "PowerOff" even for a derived
        /// instance. Log lines written by base.Execute from the derived test are therefore grouped
        /// under PowerOff.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;
            testcommandclass testcommandsharp_temp = new testcommandclass();

            try
            {
                testcommandsharp_temp.Build("001E", "");
                result = testcommandsharp_temp.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // Any non-success return code collapses into one power-off error. The original
                // code is dropped, and ErrorMessage is left unchanged on this path.
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    result = (int)CfcNexTestErrorCodes.PoweroffError_ReceptionError;
                }
                // On success parametricdata is not written at all, so the caller keeps whatever it
                // already held.
                return result;
            }
            catch (TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.PoweroffError_ReceptionError;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after a catch block, since the try block returns directly.
            return result;
        }
    }

    /* PWROFE */
    [Test(Code = "PWROFE", Name = "POWER_OFF_BEFORE_POWER_CYCLE", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "powers off the unit before extender box power cycle")]
    public class PowerOffBeforeExtenderBoxPowerCycle : PowerOff
    {
        /// <summary>
        /// This private field and LogGroup hide the base members rather than override them. The
        /// initializer runs in this class's constructor, so this Execute logs under the derived
        /// class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Preset to Success; the first sub-test overwrites it before any check.
            int result = (int)CfcNexTestErrorCodes.Success;
            testcommandclass testcommandsharp_temp = new testcommandclass();
            // A separate record receives the enumeration-mode reading, so that sub-test's
            // ResultReading and ErrorMessage do not land in the caller's data.
            ParametricDataStruct parametricdata_temp = new ParametricDataStruct();

            try
            {
                //determine devcie ennumeration mode
                DetermineDeviceEnumerationMode determinedeviceenumerationmodetest = new DetermineDeviceEnumerationMode();
                // UpdateFrom(this) is called before any field is set on each sub-test, so the
                // explicit assignments that follow it are the values the sub-test runs with.
                determinedeviceenumerationmodetest.UpdateFrom(this);
                result = determinedeviceenumerationmodetest.Execute(testname, portNumber, testcommandsharp, ref parametricdata_temp);

                // Only the mass-storage enumeration mode goes on to power off; any other mode returns
                // Success and does nothing.
                if (result != (int)CfcNexTestErrorCodes.Success ||
                    (int)parametricdata_temp.ResultReading != (int)DetermineDeviceEnumerationMode.EnumerationMode.MASS_STORAGE)
                {
                    // A failed mode check returns its own error code here. Any mode other than
                    // mass storage returns Success without powering off.
                    return result;
                }

                //connnect to network socket
                ConnectToNetworkSocket connecttonetworksockettest = new ConnectToNetworkSocket();
                connecttonetworksockettest.UpdateFrom(this);
                // Assigned after UpdateFrom so these values replace any interface type or port it
                // carried over.
                connecttonetworksockettest.InterfaceType = INTERFACE_DESCRIPTOR_TYPE.NETWORK;
                connecttonetworksockettest.Port = 11000;  //diag over IP
                // From this step on, sub-tests write into the caller's parametricdata, so their
                // messages and readings are what gets reported.
                result = connecttonetworksockettest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }

                // Runs PowerOff.Execute, which sends the power-off command on its own new command
                // object.
                result = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // The removal wait runs only after a successful power-off; a failing power-off
                // code is returned directly.
                if (result == (int)CfcNexTestErrorCodes.Success)
                {
                    // wait for the device to be removed
                    WaitForDeviceRemoval waitfordeviceremovaltest = new WaitForDeviceRemoval();
                    waitfordeviceremovaltest.UpdateFrom(this);
                    // Allows 30000 ms, that is 30 s, for the device to disappear after the
                    // power-off command.
                    waitfordeviceremovaltest.RemovalTimeoutInMilliSeconds = 30000;
                    result = waitfordeviceremovaltest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
                return result;
            }
            catch (TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Any TestCommandException that reaches this method is reported as a power-off
                // error, whichever step raised it.
                result = (int)CfcNexTestErrorCodes.PoweroffError_ReceptionError;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
