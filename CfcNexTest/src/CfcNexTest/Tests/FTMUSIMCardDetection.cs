/*
 * Counts inserted USIM cards through one FTM detect command and compares the count with the
 * NUMBER_OF_USIM_CARDS value from the download set. Execute first reads and parses the expected
 * count, then runs FtmUSimDetect on the port's FTM interface. It then counts the slots whose
 * card_inserted flag is 1. A non-zero cmd_status from the phone is returned as the test result
 * itself.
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
    [Test(Code = "FUSMCD", Name = "FTM_USIM_Card_Detection",
        Group = "MODEM", CqaGroup = "SIM Card",
        Description = "")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class FTMUSIMCardDetection : BaseTest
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
        /// The constructor is the current method in a field initializer, so this yields the class
        /// name, which is used as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string LogMethod = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, LogMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnValue = 0;

            // A single detect command object is created per run, and its result fields
            // (cmd_status, num_slots, slots_info) are read after Execute.
            FtmUSimDetect ftmUsimDetect = new FtmUSimDetect();

            string value = string.Empty;

            int numberOfCards = 0;
            int numberOfCardsExpected = 0;

            try
            {
                // Any status other than Passed from the download set lookup is returned unchanged,
                // and no FTM command is sent.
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

                // A non-integer category value fails the test before any phone communication.
                if (!int.TryParse(value, out numberOfCardsExpected))
                {
                    returnValue = (int)CfcNexTestErrorCodes.NumberofSimCardssIsNotANumber;
                    Logger.LogMessage(LogGroup, LogMethod,
                        string.Format("Number of sim cards required is not a number  status= {0}", returnValue),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return returnValue;
                }


                // The FTM interface type and the read and write timeouts come from the shared
                // product attributes and base test settings.
                returnValue = ftmUsimDetect.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return fail code {0}", returnValue), TraceEventType.Error, AddTimeToLogMessage);

                    // Whatever failure the transport reports is replaced by one fixed code, and
                    // the error message is that code's enum name.
                    returnValue = (int)CfcNexTestErrorCodes.FTMUSimDetectTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
                    return returnValue;
                }

                if (ftmUsimDetect.cmd_status == 0)
                {
                    // Only slots with card_inserted equal to 1 are counted. For example, slots
                    // reporting 1, 0 and 1 give two cards.
                    for (int i = 0; i < ftmUsimDetect.num_slots; i++)
                    {
                        if (ftmUsimDetect.slots_info[i].card_inserted != 0 && ftmUsimDetect.slots_info[i].card_inserted == 1)
                            numberOfCards++;
                    }

                    Logger.LogMessage(LogGroup, LogMethod, string.Format("found {0} card(s), {1} card(s) expected", numberOfCards, numberOfCardsExpected),
                            TraceEventType.Information, AddTimeToLogMessage);

                    // The count must match exactly, so with one card expected, finding two cards
                    // fails just as finding none does.
                    if (numberOfCards == numberOfCardsExpected)
                        returnValue = (int)CfcNexTestErrorCodes.Passed;
                    else
                        returnValue = (int)CfcNexTestErrorCodes.FTMUSimDetectCardCountFailed;
                }
                else
                {
                    // The phone's own status value becomes the return code unchanged, rather than
                    // being mapped to a CfcNexTestErrorCodes member.
                    returnValue = (int)ftmUsimDetect.cmd_status;
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("ftm test command return fail code {0}", ftmUsimDetect.cmd_status.ToString()), TraceEventType.Error, AddTimeToLogMessage);
                }

                return returnValue;
            }
            catch (TestCommandException tcex)
            {
                // The TestCommandException message is kept as the error text, and the result is
                // the generic FTM detect failure code.
                parametricdata.ErrorMessage = tcex.Message;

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
