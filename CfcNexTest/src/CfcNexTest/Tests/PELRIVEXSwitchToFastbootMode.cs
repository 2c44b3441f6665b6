/*
 * Reboots a phone through a dedicated serial interface, so that it restarts in a download or
 * fastboot state. The code first looks up the PELRIVEX factory FTM interface for the given port
 * and reads its serial port name. It then sends one text command through
 * ThirdPartyGenericSerialPort.writeread, with fixed one-second pauses on either side. The phone's
 * reply is logged but not checked, so a completed write and read counts as a pass.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "FIHSFB", Name = "PELRIVEX_SWITCH_TO_FASTBOOT",
        Group = "FASTBOOT",
        CqaGroup = "Power Up",
        Description = "switches the phone to fastboot mode using PELRIVEX commands")]
    public class PELRIVEXSwitchToFastbootMode : BaseTest
    {
        /// <summary>
        /// Only the passed and skipped values are declared for this test, and Execute assigns
        /// neither of them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : Int32
        {
            TestPassed = 0,
            TestSkipped = 3,

        }


        #region internal variables
        /// <summary>
        /// Evaluated in this class's constructor, so log entries carry this class's name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #endregion

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override Int32 Execute(String testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 returnErrorCode = (Int32)CfcNexTestErrorCodes.PASS;

            // Sent as plain text with a trailing carriage return; writeread passes the string to
            // SerialPort.Write unchanged.
            string commandToExecute = "Reboot download\r";
            string deviceDataReceivedFeedback = String.Empty;
            string errMessage = string.Empty;

            try
            {
                // The device manager finds the interface by port number and descriptor type; a
                // missing interface comes back as a null to be tested next.
                PnPDeviceInterface ftmInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE);
                // A missing interface, missing serial configuration or empty port name all give
                // PelrivexFactoryFTMMissing, because writeread needs a port name to open.
                if (ftmInterface == null || ftmInterface.SerialConfiguration == null || String.IsNullOrEmpty(ftmInterface.SerialConfiguration.PortName))
                {
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.PelrivexFactoryFTMMissing;
                    Logger.LogMessage(LogGroup, methodName, "could not obtain handle to PELRIVEX factory FTM interface", TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }

                // This pause and the one after the reply add a fixed two seconds to every run that
                // gets that far.
                Thread.Sleep(1000);

                // A new helper is made for each run; writeread opens the port, clears its input,
                // writes, waits 100 ms, reads what has arrived and closes the port again.
                ThirdPartyGenericSerialPort thirdPartyGenericSerialPort = new ThirdPartyGenericSerialPort();
                thirdPartyGenericSerialPort.UpdateFrom(this);
                Logger.LogMessage(LogGroup, methodName, String.Format("sending: {0}", commandToExecute), TraceEventType.Information, AddTimeToLogMessage);
                returnErrorCode = thirdPartyGenericSerialPort.writeread(ftmInterface.SerialConfiguration.PortName, commandToExecute, out deviceDataReceivedFeedback, out errMessage);

                // The helper's code (Serialportinitializationissues or ErrorDeviceCommunication)
                // is returned as is, and its error text appears only in this log line.
                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("commmand failed with error: {0},{1}", Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode), errMessage), TraceEventType.Error, AddTimeToLogMessage);
                    return returnErrorCode;
                }

                // An empty or unexpected reply is still logged and still passes.
                Logger.LogMessage(LogGroup, methodName, String.Format("data returned: {0}", deviceDataReceivedFeedback), TraceEventType.Information, AddTimeToLogMessage);
                Thread.Sleep(1000);


            }

            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the interface lookup or the helper all become UnknownException
                // with the exception text as the error message.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnErrorCode;
        }
    }
}
