/*
 * Reads the flex version string from a Medfield device and compares it, ignoring case, with the
 * FLEXFILE_VERSION value taken from the order info. Execute first fetches the expected value and
 * returns at once if that lookup fails. It then sends one AT query over the network data pipe,
 * requires an "OK" in the reply, and takes the text between the reply's first two double quotes as
 * the phone's version. A mismatch yields FlexVersionVerificationFail, a failed read or a
 * TestCommandException yields FlexVersionReadWriteFail, and any other exception yields
 * ProgrammingException, each with text left in parametricdata.ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

using PnPDeviceManagement;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "VFLVRM",
        Name = "VERIFY_FLEX_VERSION_MEDFIELD",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "verifies the flex version for medfield devices"
        )]
    [OrderInfo(
        TagName = "FLEXFILE_VERSION",
        IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing
        )]
    public class VerifyFlexVersionMedfield : Medfield
    {
        /// <summary>
        /// Evaluated during construction, where the declaring type is this class, so log entries
        /// are grouped under the class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        [global::CfcNexTest.Tests.PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = 0;
            string errorMessage = string.Empty;
            string flexFileVersion = string.Empty;

            IAT iat = new IAT();

            try
            {
                // A nonzero code means the order info lookup failed; it is returned unchanged, so
                // the device is never queried, though the finally block still logs the exit.
                retcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLEXFILE_VERSION", false, CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing, ref parametricdata, out flexFileVersion);
                if (retcode != 0)
                {
                    return retcode;
                }

                string flex_ver = string.Empty;

                // send test command to read flex version
                iat.IAT_Action = global::testcommandsharp.IAT.Action.DataPipe;
                // The phone is expected to answer with the version enclosed in double quotes,
                // which the parsing below relies on.
                iat.Data = "at@gticom:registry.production_info.cust_parms.flex_ver?";
                iat.Build();
                Logger.LogMessage(LogGroup, methodname, string.Format("Sending {0}", iat.Data), TraceEventType.Information, AddTimeToLogMessage);
                retcode = iat.Execute(portNumber,
                     InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                     WriteTimeOutInMilliseconds,
                     ReadTimeOutInMilliseconds);
                string responses = iat.GetTestCommandDataStringAscii();
                // ValidateAtResponse's result is stored in ErrorMessage and an empty string means
                // the reply is valid; it may also change retcode through ref. If Execute already
                // failed, short-circuiting skips validation and leaves ErrorMessage untouched.
                if (retcode == 0 &&
                    string.Empty == (parametricdata.ErrorMessage = ValidateAtResponse(responses, ref retcode, new string[] { "OK" })))
                {
                    // For a reply such as +FLEX: "R12A" followed by OK, index points just past the
                    // first quote and the substring runs to the next quote, giving R12A. With no
                    // quote, the second IndexOf returns -1, Substring throws, and the general
                    // catch reports ProgrammingException.
                    int index = responses.IndexOf('"') + 1;
                    flex_ver = responses.Substring(index, responses.IndexOf('"', index) - index);

                    Logger.LogMessage(LogGroup, methodname, string.Format("flex version in phone: {0}", flex_ver), TraceEventType.Information, AddTimeToLogMessage);

                    // Invariant, case-insensitive comparison, so "r12a" in the phone matches
                    // "R12A" from the business system.
                    if (!flex_ver.Equals(flexFileVersion, StringComparison.InvariantCultureIgnoreCase))
                    {
                        errorMessage = string.Format("business system flex version value {0} does not match phone value {1}", flexFileVersion, flex_ver);
                        Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        retcode = (int)CfcNexTestErrorCodes.FlexVersionVerificationFail;
                        parametricdata.ErrorMessage = errorMessage;
                    }
                }
                else
                {
                    // The logged code is the one from Execute or validation, before it is replaced
                    // below; ErrorMessage is also replaced, so any validation text is lost.
                    Logger.LogMessage(LogGroup, methodname, string.Format("Reading of flex version failed with return code {0}", retcode), TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)(CfcNexTestErrorCodes.FlexVersionReadWriteFail);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            catch (TestCommandException ex)
            {
                // Device communication failures are reported as read failures rather than
                // programming errors.
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)(CfcNexTestErrorCodes.FlexVersionReadWriteFail);
                errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Anything else, including parsing exceptions from the quote extraction, is
                // treated as a programming error.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string excMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, excMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }
    }
}
