/*
 * Counts USIM applications reported by the UIM subsystem and compares that count with the
 * NUMBER_OF_USIM_CARDS value from the download set. Execute reads and parses the expected count,
 * then registers a UIM client with ClientReference 0. It passes the returned high and low client
 * ids to the detect command and counts the apps whose cached_status is 1. Afterwards it
 * deregisters the same ids. The order register, detect, deregister matters because detect and
 * deregister both use the ids that registration produces.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "FUIMCD", Name = "FTM_UIMSIM_Card_Detection",
        Group = "MODEM", CqaGroup = "SIM Card",
        Description = "")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class FTMUimSimCardDetection : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,

            TestSkipped = 3
        }

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// In a field initializer the current method is the constructor, so this gives the class
        /// name for logging.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string LogMethod = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, LogMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnValue = 0;

            string value = string.Empty;

            int numberOfCards = 0;
            int numberOfCardsExpected = 0;

            // Both ids start at uint.MaxValue and are overwritten from the register command's
            // response before detect or deregister use them.
            uint clientIdHigh = uint.MaxValue;
            uint clientIdLow = uint.MaxValue;

            // All three command objects are created up front, so the same client ids can be copied
            // from the register response into the other two.
            UimRegisterClientId uimRegisterClientId = new UimRegisterClientId();
            UimUSimDetect uimUsimDetect = new UimUSimDetect();
            UimDeRegisterClientId uimDeRegisterClientId = new UimDeRegisterClientId();

            try
            {
                // Any failing status from the download set lookup is returned as is, before any
                // UIM command is sent.
                returnValue = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "NUMBER_OF_USIM_CARDS", "VERSION",
                         CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                         CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                         ref parametricdata, out value);

                if (returnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", returnValue),
                        TraceEventType.Error, AddTimeToLogMessage);

                    return returnValue;
                }

                // A category value that is not an integer ends the test before the UIM client is
                // registered.
                if (!int.TryParse(value, out numberOfCardsExpected))
                {
                    returnValue = (int)CfcNexTestErrorCodes.NumberofSimCardssIsNotANumber;
                    Logger.LogMessage(LogGroup, LogMethod,
                        string.Format("Number of sim cards required is not a number  status= {0}", returnValue),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return returnValue;
                }

                //uim register
                uimRegisterClientId.ClientReference = 0;
                // The integer returned by Execute is only logged. Whether registration succeeded
                // is judged from CmdStatus below.
                int register = uimRegisterClientId.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // These ids identify the registered client and are copied into both the detect
                // request and the deregister request.
                clientIdHigh = uimRegisterClientId.ClientIdHigh;
                clientIdLow = uimRegisterClientId.ClientIdLow;

                Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return register status as {0}", register), TraceEventType.Information, AddTimeToLogMessage);

                // A non-zero register status ends the test with a fixed code, before detect or
                // deregister runs.
                if ((int)uimRegisterClientId.CmdStatus != 0)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return fail code {0}", (int)uimRegisterClientId.CmdStatus), TraceEventType.Error, AddTimeToLogMessage);

                    returnValue = (int)CfcNexTestErrorCodes.UimRegisterClientIdTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
                    return returnValue;
                }

                // Detect has to carry the ids from registration. The return value of its Execute
                // is not checked, so only the status fields decide the outcome.
                uimUsimDetect.ClientIdHigh = clientIdHigh;
                uimUsimDetect.ClientIdLow = clientIdLow;
                uimUsimDetect.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // CmdStatus and NumberOfApps are read here only for the log line. The branch below
                // tests the cmd_status member.
                uint returnStatus = (uint)uimUsimDetect.CmdStatus;
                uint numberOfApps = uimUsimDetect.NumberOfApps;

                Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return simdetect status as {0}, number of apps {1}", returnStatus, numberOfApps), TraceEventType.Information, AddTimeToLogMessage);

                if (uimUsimDetect.cmd_status == 0)
                {
                    // Counts apps whose cached_status is exactly 1. For example, three apps with
                    // statuses 1, 2 and 1 give a count of two.
                    for (int i = 0; i < uimUsimDetect.NumberOfApps; i++)
                    {
                        if (uimUsimDetect.apps_info[i].cached_status != 0 && uimUsimDetect.apps_info[i].cached_status == 1)
                            numberOfCards++;
                    }

                    Logger.LogMessage(LogGroup, LogMethod, string.Format("found {0} card(s), {1} card(s) expected", numberOfCards, numberOfCardsExpected),
                            TraceEventType.Information, AddTimeToLogMessage);

                    if (numberOfCards == numberOfCardsExpected)
                        returnValue = (int)CfcNexTestErrorCodes.Passed;
                    else
                        returnValue = (int)CfcNexTestErrorCodes.FTMUSimDetectCardCountFailed;
                }
                else
                {
                    // A non-zero detect status becomes the return value as a raw number.
                    // Deregistration still runs afterwards.
                    returnValue = (int)uimUsimDetect.cmd_status;
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return fail code {0}", uimUsimDetect.cmd_status.ToString()), TraceEventType.Error, AddTimeToLogMessage);
                }

                //uim de-register
                uimDeRegisterClientId.ClientIdHigh = clientIdHigh;
                // Deregistration runs on both the counted result and the raw-status result. A
                // non-zero deregister status overrides either of them with its own failure code.
                uimDeRegisterClientId.ClientIdLow = clientIdLow;
                uimDeRegisterClientId.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if ((int)uimDeRegisterClientId.CmdStatus != 0)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command deregister uim return fail code {0}", (int)uimDeRegisterClientId.CmdStatus), TraceEventType.Error, AddTimeToLogMessage);

                    returnValue = (int)CfcNexTestErrorCodes.UimDeRegisterClientIdTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
                    return returnValue;
                }

                return returnValue;
            }
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;

                // Any TestCommandException from the three UIM commands ends up with the same FTM
                // detect failure code.
                returnValue = (int)CfcNexTestErrorCodes.FTMUSimDetectTestCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, LogMethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);

                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                returnValue = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, LogMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnValue;
        }
    }
}
