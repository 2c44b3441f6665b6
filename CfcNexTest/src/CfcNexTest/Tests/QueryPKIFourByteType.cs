/*
 * Asks the unit whether the PKI key block named by PkiKeyType is programmed and reports the answer
 * through ResultReading instead of through pass or fail. Execute picks a part code from the
 * current unit type, checks the key type, builds the "006A" request on a local command object and
 * sends it once over the network. The reply's first two characters choose one of two passing
 * readings or an invalid-response failure. Transport errors, invalid input and exceptions each end
 * with a different error code, and every path logs enter and exit.
 */
using PnPDeviceManagement;
using System;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

/* QRYPFB */
namespace CfcNexTest.Tests
{
    /// <summary>
    /// Same request as the verify step, but a reply of "01" is a pass that reports the key as not
    /// programmed, so the reading tells the two states apart.
    /// </summary>
    [Test(Code = "QRYPFB", Name = "QUERY_FOUR_BYTE_PKI", Group = "PKI", CqaGroup = "PKI", Description = "queries if pki datablock is programmed")]
    public class QueryPKIFourByteType : BaseTest
    {
        /// <summary>
        /// Resolved from the declaring type, so log lines are grouped under QueryPKIFourByteType.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// On success ResultReading is PkiKeyProgrammed (1) or PkiKeyNotProgrammed (2); failure
        /// paths leave the reading as it was.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, PkiKeyProgrammed = 1, PkiKeyNotProgrammed = 2, TestSkipped = 3 }

        /// <summary>
        /// With the empty default, the step ends with InvalidInput before any command is sent. A
        /// non-empty value is appended to the payload unchecked.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "pki key type")]
        public string PkiKeyType { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Starts as UnknownError so a path that sets no code is never reported as a pass.
            int result = (int)CfcNexTestErrorCodes.UnknownError;
            // The reply is read from this local object's TestCommandDataStringHex after Execute.
            testcommandclass testcommandsharp_temp = new testcommandclass();
            // Holds the two-character part code first and is then reused for the whole payload.
            string phonepart = string.Empty;

            try
            {
                // Only production and engineering units get a part code; any other type ends the
                // step with UnitNotReceived.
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
                    // Enum.GetName returns null for a value with no named constant, so the message
                    // then shows a blank type name.
                    string message = string.Format("invalid phone part type {0}", Enum.GetName(typeof(CfcNexTest.DataAccess.PhonePartStatus), CurrentPhoneIdentifiers.PhoneType));
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // No command is sent on this path, and ResultReading is not set.
                    result = (int)CfcNexTestErrorCodes.UnitNotReceived;
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                // An empty key type would send a payload with no key field, so the step stops
                // before any command is sent.
                if (string.IsNullOrEmpty(PkiKeyType))
                {
                    string message = string.Format("PkiKeyType is null or empty");
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // The unit type has already passed here, so this is reported only for a valid
                    // unit with no key type.
                    result = (int)CfcNexTestErrorCodes.InvalidInput;
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                // For example, an engineering unit with key type "AB" sends "0902AB".
                phonepart = "09" + phonepart + PkiKeyType;
                // Same command code and payload layout as the verify step, so the two steps send
                // identical requests.
                testcommandsharp_temp.Build("006A", phonepart);
                // Uses the write and read timeouts from the base test.
                result = testcommandsharp_temp.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // The raw transport code is kept only in the log and the message, and the step
                // returns PkiTestFailure.
                if (result != 0)
                {
                    string message = string.Format("verify pki failed with test command return code {0}", result);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.PkiTestFailure;
                    parametricdata.ErrorMessage = message;
                    return result;
                }
                // The replies are told apart only by their first two characters; any data after
                // that is ignored.
                if (testcommandsharp_temp.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("pki key type {0} is programmed", PkiKeyType);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.Success;
                    // Cleared on both success paths, so a pass records no error message.
                    parametricdata.ErrorMessage = string.Empty;
                    // For example, a reply of "00" or "0012" gives reading 1.
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyProgrammed;
                    return result;
                }
                else if (testcommandsharp_temp.TestCommandDataStringHex.StartsWith("01"))
                {
                    string message = string.Format("pki key type {0} is not programmed", PkiKeyType);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // Both branches return Success, so a caller must read ResultReading to tell
                    // the two states apart.
                    result = (int)CfcNexTestErrorCodes.Success;
                    parametricdata.ErrorMessage = string.Empty;
                    // For example, a reply of "01FF" gives reading 2.
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyNotProgrammed;
                    return result;
                }
                else
                {
                    // Any reply starting with neither "00" nor "01" fails the step and puts the
                    // whole reply in the message.
                    string message = string.Format("verify pki data response {0} is invalid", testcommandsharp_temp.TestCommandDataStringHex);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // For example, a reply of "02" or an empty string lands here. A null reply
                    // would instead throw in StartsWith and end in the general catch with
                    // UnknownError.
                    result = (int)CfcNexTestErrorCodes.PkiInvalidResponse;
                    parametricdata.ErrorMessage = message;
                    return result;
                }
            }
            catch (TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Maps to the TestCommandException code, not to a PKI-specific code.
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
                // Any other exception gives UnknownError, and the exception text becomes the
                // recorded message.
                result = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Runs even after a return inside try, so the exit line is logged on every path.
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after a catch block, because every path inside try returns.
            return result;
        }
    }
}
