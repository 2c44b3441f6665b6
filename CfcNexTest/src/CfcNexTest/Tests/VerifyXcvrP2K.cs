/*
 * Checks the transceiver model stored in the device's factory data against the models the order
 * allows. Execute builds the list of accepted values from two order lookups, then reads the
 * factory block at the configured location over the network interface and parses it. It then takes
 * the model entry from the parsed block and compares it with the list. The model that was read is
 * kept in TransceiverModel and copied to CurrentPhoneIdentifiers in the finally block, so later
 * steps see it on every path, including the early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using testcommandsharp;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Passes when the model number stored in the factory data equals, ignoring case, the order's
    /// XCVR_MODEL or any entry in the comma-separated ALLOWABLE_XCVR_MODEL.
    /// </summary>
    [Test(Code = "VXCVP2",
        Name = "VERIFY_XCVR_P2K",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Verify Transceiver using P2K command")]
    [OrderInfo(TagName = "ALLOWABLE_XCVR_MODEL",
        IsValueRequired = false,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing)]
    [OrderInfo(TagName = "XCVR_MODEL",
        IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing)]
    public class VerifyXcvrP2K : BaseTest
    {
        /// <summary>
        /// Holds the declaring type's name, taken by reflection once when the class is initialized;
        /// it tags every log line this test writes.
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
            TestSkipped = 3,
        }
        /// <summary>
        /// Holds the model number taken from the factory data during the most recent call to
        /// Execute.
        /// </summary>
        public string TransceiverModel { get; set; }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.BaseErrorCode;
            Rdelem command = new Rdelem();
            CFactoryInfo factoryInfo = new CFactoryInfo();
            // Reset at the start of each run, so a model from an earlier run cannot reach
            // CurrentPhoneIdentifiers when this run fails before reading the device.
            TransceiverModel = String.Empty;
            string transceiverModel = String.Empty;
            string allowableModelNumber = "ALLOWABLE_XCVR_MODEL";
            try
            {
                // ALLOWABLE_XCVR_MODEL is optional. When it is empty the list starts empty and
                // only XCVR_MODEL is accepted.
                retcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, allowableModelNumber, true, CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing, ref parametricdata, out transceiverModel);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }

                List<string> acceptableValues = new List<string>();
                if (!String.IsNullOrEmpty(transceiverModel))
                {
                    // Entries are split on commas without trimming, so "A, B" yields " B", which
                    // will not match "B".
                    acceptableValues = transceiverModel.Split(',').ToList<string>();
                }

                // Cleared so that a value left from the allowable lookup cannot be added again if
                // the second lookup produces nothing.
                transceiverModel = String.Empty;
                // A failure here returns before the device is touched, but the finally block still
                // runs and sets the stored model to empty.
                retcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "XCVR_MODEL", true, CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing, ref parametricdata, out transceiverModel);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }
                // Example: ALLOWABLE_XCVR_MODEL "A1,B2" and XCVR_MODEL "C3" give the list [A1, B2,
                // C3].
                if (!String.IsNullOrEmpty(transceiverModel))
                {
                    // If both order values are empty the list stays empty, and every device value
                    // fails the check.
                    acceptableValues.Add(transceiverModel);
                }

                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Only the hex location is sent, which is the same location ProgramXcvrP2K writes
                // to, so this test reads back the block that test programs.
                command.Build(SetProductAttributes.FactorySeemLocationInHex);
                retcode = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retcode == (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    // The block must be parsed before GetDataAsString can take the entry at
                    // nModelNumberIndex from it.
                    factoryInfo.ConvertToString(command.GetTestCommandDataStringAscii(1));
                    TransceiverModel = factoryInfo.GetDataAsString(factoryInfo.nModelNumberIndex);
                    // Continuing the example, a device value of "b2" matches "B2" and passes. An
                    // empty list makes Exists false, so the check fails.
                    if (acceptableValues.Exists(x => x.Equals(TransceiverModel, StringComparison.OrdinalIgnoreCase)))
                    {
                        retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError;
                    }
                    else
                    {
                        // With the example list and a device value of "D4", the message lists
                        // A1,B2,C3 and names D4 as the phone value.
                        string errMsg = String.Format("business system XCVR_MODEL or ALLOWABLE_XCVR_MODEL values {0} does not contain phone value {1}", string.Join(",", acceptableValues.ToArray()), TransceiverModel);
                        Logger.LogMessage(LogGroup, methodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        retcode = (int)CfcNexTestErrorCodes.OrderInfoXcvrModelVerifyFailure;
                        parametricdata.ErrorMessage = errMsg;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", retcode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Any read failure is reported as P2KCommandFailure3, and the device's own
                    // code appears only in the log.
                    retcode = (int)CfcNexTestErrorCodes.P2KCommandFailure3;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                // A command exception gets the same P2KCommandFailure3 code as a failed read. Here
                // the error message carries the exception text, not the enum name.
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.P2KCommandFailure3;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception maps to GenericErrorCode, so it can be told apart from
                // command failures.
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;
            }
            finally
            {
                // Always runs, so the model identifier is set to empty if the read failed or threw
                // before the model was taken.
                CurrentPhoneIdentifiers.PhoneTransceiverModel = TransceiverModel;
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Every path that reaches this line has assigned retcode, so the initial BaseErrorCode
            // is never returned; only a match returns CfcNexTestNoError.
            return retcode;
        }
    }
}
