/*
 * Finds the phone's FTM serial interface through the device manager, sends one text command over
 * it, and stores the customer SW ID from the reply in CurrentPhoneIdentifiers for later tests.
 * Control runs one way: a missing interface ends the test at once, a serial failure returns the
 * helper's code, and otherwise the reply is searched for a marker. A one-second pause comes before
 * the port is used and again after the reply. Any exception, including one raised while parsing,
 * becomes UnknownException.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the customer SW ID over FTM and stores 10 characters of it as PhoneTransceiverModel
    /// for later tests.
    /// </summary>
    [Test(Code = "FIHRTR", Name = "PELRIVEX_READ_PHONE_TRANCEIVER",
        Group = "FASTBOOT",
        CqaGroup = "Power Up",
        Description = "reads out the phone tranceiver in PELRIVEX FTM mode")]
    public class PELRIVEXReadPhoneTranceiver : BaseTest
    {
        /// <summary>
        /// Only pass and skip are declared here, and Execute never sets ResultReading, so a later
        /// test cannot branch on a reading from this one.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : Int32
        {
            TestPassed = 0,
            TestSkipped = 3,

        }

        #region internal variables
        /// <summary>
        /// Initialised when the instance is created to the declaring type's name, which tags every
        /// log message from this test.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #endregion

        private string LogGroup
        {
            get { return loggroup; }
        }


        /// <summary>
        /// Returns a CfcNexTestErrorCodes value as Int32. testname and the testcommandsharp
        /// argument are not used, and portNumber only selects the FTM interface.
        /// </summary>
        public override Int32 Execute(String testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 returnErrorCode = (Int32)CfcNexTestErrorCodes.PASS;

            // The carriage return ends the command for the FTM shell.
            string commandToExecute = "CustomerSWID get\r";
            string deviceDataReceivedFeedback = String.Empty;
            string errMessage = string.Empty;

            try
            {
                PnPDeviceInterface ftmInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE);
                // Any one of the three missing pieces ends the test before any serial I/O, with
                // the same PelrivexFactoryFTMMissing code.
                if (ftmInterface == null || ftmInterface.SerialConfiguration == null || String.IsNullOrEmpty(ftmInterface.SerialConfiguration.PortName))
                {
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.PelrivexFactoryFTMMissing;
                    Logger.LogMessage(LogGroup, methodName, "could not obtain handle to PELRIVEX factory FTM interface", TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }

                // Waits one second before the serial helper is created and the command is written.
                Thread.Sleep(1000);


                ThirdPartyGenericSerialPort thirdPartyGenericSerialPort = new ThirdPartyGenericSerialPort();
                thirdPartyGenericSerialPort.UpdateFrom(this);
                Logger.LogMessage(LogGroup, methodName, String.Format("sending: {0}", commandToExecute), TraceEventType.Information, AddTimeToLogMessage);
                // writeread gives a CfcNexTestErrorCodes value, checked against PASS, and returns
                // the device reply through deviceDataReceivedFeedback.
                returnErrorCode = thirdPartyGenericSerialPort.writeread(ftmInterface.SerialConfiguration.PortName, commandToExecute, out deviceDataReceivedFeedback, out errMessage);

                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("commmand failed with error: {0},{1}", Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode), errMessage), TraceEventType.Error, AddTimeToLogMessage);
                    // The helper's code is passed back unchanged. On this path
                    // parametricdata.ErrorMessage is not set, and errMessage appears only in the
                    // log.
                    return returnErrorCode;
                }

                Logger.LogMessage(LogGroup, methodName, String.Format("data returned: {0}", deviceDataReceivedFeedback), TraceEventType.Information, AddTimeToLogMessage);
                // Waits another second after the reply arrives, before the reply is parsed.
                Thread.Sleep(1000);

                // The value is taken from just after this marker. The marker match ignores case.
                string discriminant = "customerSWID=";
                if (!String.IsNullOrEmpty(deviceDataReceivedFeedback))
                {
                    // A result above -1 means the marker occurs somewhere in the reply. The
                    // extraction below repeats the same search with the same comparison, so it
                    // starts at the same first occurrence.
                    if (deviceDataReceivedFeedback.IndexOf(discriminant, 0, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        // Takes exactly 10 characters after the marker. For example,
                        // "customerSWID=ABCD123456\r" gives "ABCD123456". Fewer than 10 characters
                        // after the marker makes Substring throw, and that is reported as
                        // UnknownException.
                        CurrentPhoneIdentifiers.PhoneTransceiverModel = deviceDataReceivedFeedback.Substring(deviceDataReceivedFeedback.IndexOf(discriminant, 0, StringComparison.InvariantCultureIgnoreCase) + discriminant.Length, 10);
                        // PhoneTransceiverModel is written only on this path. On every failure
                        // path it keeps whatever value it held before.
                        Logger.LogMessage(LogGroup, methodName, String.Format("phone xvcr: {0}", CurrentPhoneIdentifiers.PhoneTransceiverModel), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    else
                    {
                        // The reply came back but did not contain the marker.
                        returnErrorCode = (Int32)CfcNexTestErrorCodes.PelrivexFactoryFTMExecutionFailed;
                    }
                }
                else
                {
                    // An empty reply is treated as an FTM execution failure, not as a serial
                    // error.
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.PelrivexFactoryFTMExecutionFailed;
                }


            }

            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // This also catches the Substring failure on a short value, and ErrorMessage then
                // holds that exception's message.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try block.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached with PASS, PelrivexFactoryFTMExecutionFailed or UnknownException. The early
            // returns have already left the method.
            return returnErrorCode;
        }
    }
}
