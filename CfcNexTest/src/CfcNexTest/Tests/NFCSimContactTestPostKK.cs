/*
 * Sends three test commands in a fixed order over the network interface, labelled test mode, reset
 * and SWP line request, and passes only if all succeed and the last reply starts with "00". It
 * first reads NUMBER_OF_USIM_CARDS from the download set and skips when that is 0. Each command
 * runs only if the one before it succeeded, and a failure maps to that step's own error code
 * rather than the raw status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using QualcommCommands;
using PnPDeviceManagement;

using System.Linq;

using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "NFCTPK", Name = "NFC_CONTACT_TEST_POST_KK", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "verifies nfc sim contact")]
    [DownloadSet(CategoryName="NUMBER_OF_USIM_CARDS", 
       CategoryMissingErrorCode=CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]

    public class NFCSimContactTestPostKK : BaseTest
    {
        /// <summary>
        /// Field initializer runs in the constructor, so this resolves to this class's name for the
        /// log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
	    private static int attempt = 0; 

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns 0 on pass or skip; otherwise the download-set status or a step-specific code
        /// from CfcNexTestErrorCodes.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as a failure code; it is overwritten by the download-set result at once and
            // becomes 0 only at the end of the try.
            int status = (int)CfcNexTestErrorCodes.FailedAtSIMContactTest;
            // A fresh command object is created here and reused for all three requests, with each
            // Build setting up the next request before its Execute.
            testcommandclass MytestcommandNewTestMode = new testcommandclass();
            string sDownloadSetData = string.Empty;
            int number_of_sim_cards_needed = 0;
            try
            {
                // This lookup runs inside the try, so an exception from it is caught and logged
                // like any other.
                status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY",
                    "NUMBER_OF_USIM_CARDS", "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD, ref parametricdata, out sDownloadSetData);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // An unparsable value returns the missing-category code; only exactly 0 skips, so
                // a negative number still runs the commands.
                if (!int.TryParse(sDownloadSetData, out number_of_sim_cards_needed))
                {
                    status = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS;
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Number of sim cards required is not a number  status= {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                if (number_of_sim_cards_needed == 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("No SIM card required, skipping test", new Object[] { }), TraceEventType.Information, AddTimeToLogMessage);
                    // The test returns 0 so a skip is not counted as a failure.
                    parametricdata.ResultReading = (int)PreConditionEnum.TestSkipped;
                    return 0;
                }

                #region send nfc test mode command
                // Command group "0106" with data "0002"; a nonzero return is replaced by the
                // test-mode error code, so the raw status appears only in the log.
                MytestcommandNewTestMode.Build("0106", "0002");  // Request set Test Mode
                status = MytestcommandNewTestMode.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("execute nfc test mode test failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.ExecuteNfcTestModeTestCmdFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                #endregion

                #region send nfc SIM reset
                // Request - Reset
                MytestcommandNewTestMode.Build("0106", "01");
                // Sent only after test mode succeeded; a failure maps to the reset error code.
                status = MytestcommandNewTestMode.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("execute nfc reset test failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.ExecuteNfcResetTestCmdFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                #endregion

                #region Send NFC SIM SWP LINE request command
                //Request the sim swp line from phone
                MytestcommandNewTestMode.Build("0106", "0201");
                // A failed send and a wrong reply both map to the same SWP line error code.
                status = MytestcommandNewTestMode.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("execute nfc swp line test failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.SWPLineSendIncorrectMessage;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // The reply data as a hex string must begin with "00"; any other first two
                // characters fail, and the log shows the full reply.
                if (!MytestcommandNewTestMode.GetTestCommandDataStringHex().StartsWith("00"))
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("execute nfc swp line test failed with test command returned data {0}", MytestcommandNewTestMode.GetTestCommandDataStringHex()), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.SWPLineSendIncorrectMessage;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                #endregion

                // Reached only when all three commands passed.
                status = 0;
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException from any of the three commands maps to the SWP line error
                // code, whichever step threw.
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.SWPLineSendIncorrectMessage; // Test Command Exception
                string exceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised", new Object[] { }), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Other exceptions, including any from the download-set lookup, end with
                // UnableToCheckTDD.
                status = (int)CfcNexTestErrorCodes.UnableToCheckTDD;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after success with 0, or after either catch with its code.
            return status;
        }
    }
}
