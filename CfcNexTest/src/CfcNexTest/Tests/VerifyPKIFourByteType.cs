/*
 * Asks the device whether a PKI key of a given type is programmed. The command data combines a
 * fixed prefix, a code for the phone's part type and the configured key type. Execute validates
 * the part type and PkiKeyType before sending anything, then classifies the reply. A response
 * starting with "00" is reported as Success with ResultReading set to PkiKeyAlreadyProgrammed; any
 * other response, or a failing return code, becomes a PKI error. Validation failures, command
 * failures and exceptions each map to their own error code and leave a message in ErrorMessage.
 */
using PnPDeviceManagement;
using System;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

/* VRYPFB */

namespace CfcNexTest.Tests
{
    [Test(Code = "VRYPFB", Name = "VERIFY_FOUR_BYTE_PKI", Group = "PKI", CqaGroup = "PKI", Description = "verifies pki datablock is programmed")]
    public class VerifyPKIFourByteType : BaseTest
    {
        /// <summary>
        /// The initializer runs in this class's constructor, so the log group is
        /// "VerifyPKIFourByteType".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, PkiKeyAlreadyProgrammed = 4, SkippingForEngineeringUnit = 5 }

        /// <summary>
        /// The empty default is rejected with InvalidInput, so this parameter must be configured
        /// before the test sends anything. Its text is appended unchanged to the command data.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "pki key type")]
        public string PkiKeyType { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;
            testcommandclass testcommandsharp_temp = new testcommandclass();
            // Reused for two purposes: first it holds the two-character part code, then the full
            // command data string.
            string phonepart = string.Empty;

            try
            {
                // Production maps to "01" and Engineering to "02". Any other part status stops the
                // test with UnitNotReceived before a command is built.
                if (CurrentPhoneIdentifiers.PhoneType == PhonePartStatus.Production)
                {
                    phonepart = "01";
                }
                else if (CurrentPhoneIdentifiers.PhoneType == PhonePartStatus.Engineering)
                {
                    phonepart = "02";
                }
                else
                {
                    string message = string.Format("invalid phone part type {0}", Enum.GetName(typeof(CfcNexTest.DataAccess.PhonePartStatus), CurrentPhoneIdentifiers.PhoneType));
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.UnitNotReceived;
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                // Checked after the part type, so when both are wrong the part type error is the
                // one reported.
                if (string.IsNullOrEmpty(PkiKeyType))
                {
                    string message = string.Format("PkiKeyType is null or empty");
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.InvalidInput;
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                // For example, a production unit with PkiKeyType "1234" gives "09" + "01" + "1234"
                // = "09011234".
                phonepart = "09" + phonepart + PkiKeyType;
                testcommandsharp_temp.Build("006A", phonepart);
                result = testcommandsharp_temp.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // Any nonzero return code is reported as PkiTestFailure, and the raw code is kept
                // only in the message text.
                if (result != 0)
                {
                    string message = string.Format("verify pki failed with test command return code {0}", result);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.PkiTestFailure;
                    parametricdata.ErrorMessage = message;
                    return result;
                }
                // Only the first two characters of the response are checked; the rest is ignored.
                if (testcommandsharp_temp.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("pki key type {0} is programmed", PkiKeyType);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.Success;
                    parametricdata.ErrorMessage = string.Empty;
                    // Sets the reading to 4.0, the numeric value of PkiKeyAlreadyProgrammed. This
                    // is the only path that writes ResultReading.
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyAlreadyProgrammed;
                    return result;
                }
                else
                {
                    // Covers every successful reply not starting with "00", including an empty
                    // one, which is logged and reported as PkiInvalidResponse.
                    string message = string.Format("verify pki data response {0} is invalid", testcommandsharp_temp.TestCommandDataStringHex);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.PkiInvalidResponse;
                    parametricdata.ErrorMessage = message;
                    return result;
                }
            }
            catch (TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Command-layer exceptions map to the TestCommandException error code, kept
                // separate from the UnknownError used for all other exceptions.
                result = (int)CfcNexTestErrorCodes.TestCommandException;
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

            // Only the catch paths reach this return, since every path through the try block
            // returns directly.
            return result;
        }
    }
}
