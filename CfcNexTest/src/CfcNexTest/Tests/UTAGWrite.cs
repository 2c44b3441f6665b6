/*
 * Writes one UTAG item to the phone with a test command over the network interface. The request is
 * built from ItemField, ItemLength and ItemData, which the caller sets in advance. The code does
 * not check, convert or length-check these values. A command failure and a test-command exception
 * both give WriteUTAGFailure, and any other exception gives UnknownException.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using PnPDeviceManagement;
using testcommandsharp;
using System.Collections.Generic;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// UTAG 
    /// </summary>
    public class UTAGWrite : BaseTest
    {
        #region Parameters

        //#Parameters

        public string ItemLength { get; set; }
        /// <summary>
        /// Virtual so that subclasses can re-declare it with their own parameter attributes, as
        /// UTAGVerifyFromUnitDataSet does with UTAGRead's ItemField.
        /// </summary>
        public virtual string ItemField { get; set; }
        public string ItemData { get; set; }

        #endregion

        #region internal variables

        /// <summary>
        /// Set in this class's constructor, so log entries use this class's name even when a
        /// subclass runs this Execute.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region internal properties

        private string LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        /// <summary>
        /// exposed method
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(String testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 returnErrorCode = (Int32)CfcNexTestErrorCodes.PASS;
            // A new command object is built for each run.
            testcommandsharp.testcommandclass tcCommand = new testcommandsharp.testcommandclass();


            try
            {


                // All three inputs are logged before sending, which shows exactly what went into
                // the request.
                Logger.LogMessage(LogGroup, methodName, String.Format("Write UTAG, ItemField {0}, ItemData {1}, ItemLength {2}", ItemField, ItemData, ItemLength ), TraceEventType.Information, AddTimeToLogMessage);

                // The payload is "01" followed by ItemField, ItemLength and ItemData in that
                // order, with no separators; the caller must supply them already in the format the
                // phone expects, and a null property adds nothing to the string.
                tcCommand.Build("0108", "01" + ItemField + ItemLength + ItemData);
                returnErrorCode = tcCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-PASS code from the command layer becomes WriteUTAGFailure, with the enum
                // name as the error message.
                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Write UTAG failed with test command return code {0}", returnErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.WriteUTAGFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }

                // The reply is logged but not parsed, so any reply that arrives with a PASS code
                // counts as a successful write.
                Logger.LogMessage(LogGroup, methodName, String.Format("Write UTAG test command response is {0}", tcCommand.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (TestCommandException testCommandOrValidationException)
            {
                parametricdata.ErrorMessage = testCommandOrValidationException.Message;
                // A test-command exception gets the same code as a non-PASS return, but its own
                // exception text as the error message.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.WriteUTAGFailure;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCommandOrValidationException.ErrorCode, testCommandOrValidationException.Message, testCommandOrValidationException.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception, for example from building the command, ends here as
                // UnknownException.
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
