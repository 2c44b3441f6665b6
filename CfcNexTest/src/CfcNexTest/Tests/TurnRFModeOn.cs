/*
 * Defines four test steps, each marked with a Test attribute and run through Execute with a port
 * number and a ref ParametricDataStruct that receives error text. The RF-on and RF-off steps build
 * command 006C with action 01 or 00 and send it over the port's network interface. Both map a
 * failure to one code that is declared on the RF-on step. The screen step reuses those two steps
 * and two IsDeviceConnected checks in a timed loop, and stops early only when the device is
 * reported disconnected. The ADB step selects the ADB interface and hands the connection itself to
 * its base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Windows.Forms;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Runs as a single step that builds and sends the RF-on command. It returns 0 on success and a
    /// negative code on failure.
    /// </summary>
    [Test(Code="TRFMON",Name="TURN_RF_MODE_ON",Group="ENUMERATION", CqaGroup= "Power Up", Description="turn on RF mode")]
    public class TurnRFModeOn : BaseTest
    {
        /// <summary>
        /// Failure code that TurnRFModeOff and DefyPlusAirplaneModeScreen also use, which is why it
        /// is internal rather than private. Changing it changes what all three steps report.
        /// </summary>
        internal const int ErrRFModeCommandFailed = -7739800;

        /// <summary>
        /// Set once per type. In a static field initializer GetCurrentMethod returns the type
        /// initializer, so DeclaringType.Name yields TurnRFModeOn, and every log line from this
        /// class is grouped under that name.
        /// </summary>
        static private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static private String LogGroup { get { return loggroup; } }

        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Always Execute here. It is used as the function name in each log entry.
            String functioname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functioname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)CfcNexTestErrorCodes.ERR_GENERIC_UNKNOWN;
            testcommandclass testcommand = new testcommandclass();
            try
            {
                String action = "01";   //turn on rf
                // The command is built with code 006C and action 01 before it is sent. Sending
                // uses the port's network interface, bounded by the write and read timeouts from
                // the base class.
                testcommand.Build("006C", action);
                returnStatus = testcommand.Execute(portNumber,PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);        
                // Any non-zero device status counts as failure and is replaced by
                // ErrRFModeCommandFailed, so the device's own status survives only in the log
                // line. The return inside try still passes through finally, so the exit line is
                // logged.
                if (returnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOn failed with status {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = ErrRFModeCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                    return returnStatus;
                }
            }
            catch (TestCommandException tce)
            {
                // A command-layer exception is reported with the same code as a non-zero status,
                // and its text becomes the error message. Any other exception gets ERR_EXCEPTION
                // instead.
                parametricdata.ErrorMessage = tce.Message;
                returnStatus = ErrRFModeCommandFailed;
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOn failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOn failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION;
            }
            finally
            {
                // Runs on every path, including the early return, so each enter line is matched by
                // an exit line.
                Logger.LogMessage(LogGroup, functioname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }            
            return returnStatus;
        }

        /// <summary>
        /// Status values 0 and 3, listed under the PreCondition attribute. All four steps in this
        /// file declare the same pair.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    /// <summary>
    /// Same flow as TurnRFModeOn with action 00. It reuses TurnRFModeOn.ErrRFModeCommandFailed, so
    /// the returned code alone does not tell whether switching on or switching off failed.
    /// </summary>
    [Test(Code="TRFMOF",Name="TURN_RF_MODE_OFF",Group="ENUMERATION", CqaGroup= "Power Up", Description="turn off RF mode")]
    public class TurnRFModeOff : BaseTest
    {
        static private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static private String LogGroup { get { return loggroup; } }

        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functioname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)CfcNexTestErrorCodes.ERR_GENERIC_UNKNOWN;
            testcommandclass testcommand = new testcommandclass();
            try
            {
                // Only the action differs from the RF-on step; the command code 006C is the same.
                String action = "00";   //turn off rf
                testcommand.Build("006C", action);
                returnStatus = testcommand.Execute(portNumber,PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);        
                if (returnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOff failed with status {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    // Same failure code as the on step. The log line above is what marks this
                    // failure as coming from the off step.
                    returnStatus = TurnRFModeOn.ErrRFModeCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                    return returnStatus;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                returnStatus = TurnRFModeOn.ErrRFModeCommandFailed;
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOff failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOff arrival failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functioname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }            
            return returnStatus;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    /// <summary>
    /// Repeats an RF off/on cycle NumberOfLoops times and checks that the device is still connected
    /// before and after each cycle.
    /// </summary>
    [Test(Code="DFPSCR",Name="DEFY_PLUS_SCREEN",Group="SCREEN", CqaGroup= "Power Up", Description="defy plus screen")]
    public class DefyPlusAirplaneModeScreen : BaseTest
    {
        static private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static private String LogGroup { get { return loggroup; } }

        /// <summary>
        /// Default is 200 loops. Each loop sleeps at least 2100 ms, so the default run waits at
        /// least 420 seconds, plus command and check time.
        /// </summary>
        [TestParameter(DefaultValue="200",Description="number of loops to screen")]
        public int NumberOfLoops { get; set; }

        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp,ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functioname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as passed and is reset to passed at the end of every loop, so a run with no
            // disconnect and no exception reports passed.
            int returnStatus = (int)CfcNexTestErrorCodes.ERR_TEST_PASSED;
            // This local copy counts down to control the loop, while numberLoops counts up for the
            // progress text. Because the loop is do-while, a value of zero or less still runs one
            // loop. For example, with 0 the first test is --0 = -1, which ends the loop.
            int numberOfLoops = NumberOfLoops;
            try
            {
                // The helper steps are created once and prepared with UpdateFrom(this) before the
                // loop, then reused on every pass.
                TurnRFModeOff turnrfmodeoff = new TurnRFModeOff();
                turnrfmodeoff.UpdateFrom(this);
                TurnRFModeOn turnrfmodeon = new TurnRFModeOn();
                turnrfmodeon.UpdateFrom(this);
                IsDeviceConnected extrafunctioncnetwork = new IsDeviceConnected();
                extrafunctioncnetwork.UpdateFrom(this);
                IsDeviceConnected extrafunctioncnetwork2 = new IsDeviceConnected();
                extrafunctioncnetwork2.UpdateFrom(this);
                // Scratch result shared by all helper calls. The caller's parametricdata is
                // written only when a disconnect ends the run or an exception is caught here.
                ParametricDataStruct data = new ParametricDataStruct();
                int numberLoops = 0;
                do
                {
                    numberLoops++;
                    // The progress callback is optional. On the third pass of 200, for example, it
                    // receives "Performing loop 3/200".
                    if(UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, String.Format("Performing loop {0}/{1}", numberLoops, NumberOfLoops));
                    }
                    // Each step's status is compared only with ERR_DEVICE_NOT_CONNECTED. Any other
                    // non-zero status is overwritten by the next step and by the reset at the end
                    // of the loop, so only a disconnect ends the run early.
                    returnStatus = extrafunctioncnetwork.Execute(testname, portNumber, testcommandsharp, ref data);
                    if (returnStatus == (int)CfcNexTestErrorCodes.ERR_DEVICE_NOT_CONNECTED)
                    {
                        // On a disconnect the code goes into both ResultReading and ErrorMessage,
                        // and the method returns at once. The finally block still logs the exit
                        // line.
                        parametricdata.ResultReading = returnStatus;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                        return returnStatus;
                    }
                    returnStatus = turnrfmodeoff.Execute(testname, portNumber, testcommandsharp, ref data);
                    if (returnStatus == (int)CfcNexTestErrorCodes.ERR_DEVICE_NOT_CONNECTED)
                    {
                        parametricdata.ResultReading = returnStatus;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                        return returnStatus;
                    }
                    // Short pause between switching RF off and switching it back on.
                    System.Threading.Thread.Sleep(100);
                    returnStatus = turnrfmodeon.Execute(testname, portNumber, testcommandsharp, ref data);
                    if (returnStatus == (int)CfcNexTestErrorCodes.ERR_DEVICE_NOT_CONNECTED)
                    {
                        parametricdata.ResultReading = returnStatus;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                        return returnStatus;
                    }
                    // Longer pause after switching RF on, before the second connection check.
                    System.Threading.Thread.Sleep(2000);
                    // A separate IsDeviceConnected instance performs the check after the cycle.
                    returnStatus = extrafunctioncnetwork2.Execute(testname, portNumber, testcommandsharp, ref data);
                    if (returnStatus == (int)CfcNexTestErrorCodes.ERR_DEVICE_NOT_CONNECTED)
                    {
                        parametricdata.ResultReading = returnStatus;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnStatus);
                        return returnStatus;
                    }
                    returnStatus = (int)CfcNexTestErrorCodes.ERR_TEST_PASSED;
                }while (--numberOfLoops>0);
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // An exception that escapes the loop is reported with the shared RF failure code.
                returnStatus = TurnRFModeOn.ErrRFModeCommandFailed;
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOn failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functioname, String.Format("TurnRFModeOn failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functioname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }            
            return returnStatus;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    /// <summary>
    /// Connects through its base ConnectToDeviceTransport step with the ADB interface selected, and
    /// replaces any failure with its own code.
    /// </summary>
    [Test(Code="CNADBP",Name="CONNECT_TO_ADB_PORT",Group="ENUMERATION", CqaGroup= "Power Up", Description="connect to the adb interface")]
    public class ConnectToAdbPort : ConnectToDeviceTransport
    {
        private const int ErrAdbPortNotConnected = -7739824;

        /// <summary>
        /// Overrides the base timeout to give it a default of 10000 ms (10 s) and a description for
        /// this step.
        /// </summary>
        [TestParameter(DefaultValue = "10000", Description = "time to wait for connection to be successful")]
        public override int TimeoutInMilliseconds { get; set; }

        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp,ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            // LogGroup and InterfaceType are set before base.Execute runs, so they are already in
            // place for that call.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;
            int returnStatus =  base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            // Any result other than passed becomes ErrAdbPortNotConnected, so the base's specific
            // failure code is not returned. A passed result is returned unchanged.
            if(returnStatus != (int)CfcNexTestErrorCodes.ERR_TEST_PASSED)
            {
                returnStatus = ErrAdbPortNotConnected;
            }
            return returnStatus;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
