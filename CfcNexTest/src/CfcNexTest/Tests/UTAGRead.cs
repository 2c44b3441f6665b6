/*
 * Reads one UTAG item from the phone with a test command over the network interface and exposes
 * the result through public properties. ItemField is supplied by the caller and is appended to the
 * request; ItemLength and ItemData are filled from the reply. Derived tests call Execute and then
 * check these properties. A generic-failure reply is not treated as an error: ItemData is set to
 * the marker "(null)" and 0 is returned, so a phone with no value set can be told apart from a
 * failed read.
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
    /// ItemField is virtual so that subclasses can re-declare it with their own parameter
    /// attributes while this Execute keeps reading the same value.
    /// </summary>
    public class UTAGRead : BaseTest
    {
        #region Parameters

        //#Parameters

        /// <summary>
        /// the item length returned
        /// </summary>
        public string ItemLength { get; set; }
        /// <summary>
        /// the actual utag item field
        /// </summary>
        public virtual string ItemField { get; set; }
        /// <summary>
        /// the return utag item data 
        /// </summary>
        public string ItemData { get; set; }

        #endregion

        #region internal variables
        /// <summary>
        /// Each class in the chain keeps its own private log group, so when a subclass calls
        /// base.Execute, this method's entries are still logged under this class's name.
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
            // Built fresh on each call, so the reply read below comes only from this run's
            // command.
            testcommandsharp.testcommandclass tcCommand = new testcommandsharp.testcommandclass();


            try
            {
                // @# Initialize output parameters


                ItemLength = string.Empty;
                // Both outputs are cleared before any I/O, so after a failed read they hold empty
                // strings and not values from an earlier run on the same instance.
                ItemData = string.Empty;


                Logger.LogMessage(LogGroup, methodName, String.Format("Read UTAG, ItemField {0}", ItemField), TraceEventType.Information, AddTimeToLogMessage);

                // The payload is the byte "00" followed by ItemField, used unchanged; UTAGWrite
                // sends the same command code with "01" in its place.
                tcCommand.Build("0108", "00" + ItemField);
                returnErrorCode = tcCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-PASS code from the command layer becomes ReadUTAGFailure and returns
                // before the properties are filled, so they stay empty.
                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Read UTAG failed with test command return code {0}", returnErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.ReadUTAGFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }

                Logger.LogMessage(LogGroup, methodName, String.Format("Read UTAG test command response is {0}", tcCommand.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);

                // Both outputs are taken from the reply data with the same argument 2: ItemLength
                // as hex text and ItemData as ASCII text.
                ItemLength = tcCommand.GetTestCommandDataStringHex(2, 2).ToString();
                ItemData = tcCommand.GetTestCommandDataStringAscii(2);
            }
            catch (TestCommandException testCommandOrValidationException)
            {
                // This reply code means no value is stored for the item; the "(null)" marker set
                // here is what UTAGVerifyFromUnitDataSet checks for.
                if (testCommandOrValidationException.ResponseCode == TestCommandResponseCode.GenericFailureASCIIDataFollows)
                {
                    ItemData = "(null)";
                    Logger.LogMessage(LogGroup, methodName, "ReadUTAG received generic failure code, treating as no utag set condition", TraceEventType.Information, AddTimeToLogMessage);
                    // The literal 0 is returned, and no parametric error message is set.
                    returnErrorCode = 0;
                }
                else
                {
                    parametricdata.ErrorMessage = testCommandOrValidationException.Message;
                    // Any other test-command error is a read failure, with the exception text as
                    // the error message.
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.ReadUTAGFailure;

                    string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCommandOrValidationException.ErrorCode, testCommandOrValidationException.Message, testCommandOrValidationException.StackTrace);
                    Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                }

            }
            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Unexpected exceptions leave ItemData empty, or partly filled if the ASCII step
                // threw, and return UnknownException.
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
