/*
 * Reads the SIM card ICCID over the FTM interface and stores it in the unit data. Execute reads
 * the NUMBER_OF_USIM_CARDS value from the download set and skips with success when it is 0.
 * Otherwise it registers and opens a client, then calls ReadICCID, which builds a raw request from
 * inherited command fields and session IDs, sends it and cuts the ICCID out of a response. Execute
 * rejects empty, short or all-zero values. On success it writes the ICCID to the SIM unit data
 * field and to TestTextValue.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace ElvoVio.Tests
{
    [Test(Code = "RUSIMP",
        Name = "READ_USIM_ICCID_FTM_8960PRO",
        Group = "MODEM",
        CqaGroup = "SIM Card",
        Description = "reads the USIM card ICCID value")
    ]
    [UnitDataSet(FieldName = "SIM", IsValueRequired = false, FieldOrValueMissingErrorCode = ElvoVioErrorCodes.UnitDataSetSIMFieldMissing)]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class ReadUSIMICCIDFTM8960Pro : ProgramSubsidyLockTest8960Pro
    {
        /// <summary>
        /// Only pass and skip are declared. The skip path reports through ResultReading =
        /// SKIPPING_TEST while still returning Success.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        /// <summary>
        /// Minimum ICCID length Execute accepts, and also the length of the all-zero string it
        /// rejects. The default is 20, and longer values still pass the length check.
        /// </summary>
        [TestParameter(DefaultValue="20", Description="Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength
        {
            get;
            set;
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            int returnStatus = (int)ElvoVioErrorCodes.GeneralFailure;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                string cfv = string.Empty;
                int simsrequired = 0;

                // cfv receives the download set value for NUMBER_OF_USIM_CARDS as text. It is only
                // used after a Success status; any other status is returned unchanged.
                returnStatus = (int)MivoriaTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "NUMBER_OF_USIM_CARDS",
                    "VERSION", ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                    ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                    ref parametricdata, out cfv);

                if (returnStatus != (int)ElvoVioErrorCodes.Success)
                {
                    return returnStatus;
                }
                // "1" parses to 1 and the test continues; "two" or an empty value fails TryParse
                // and ends with DownloadSetDataNonNumeric.
                if (!int.TryParse(cfv, out simsrequired))
                {
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("Number of sim cards required is not a number"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)ElvoVioErrorCodes.DownloadSetDataNonNumeric;
                    return returnStatus;
                }
                // Zero cards means nothing to read, so the test records SKIPPING_TEST and returns
                // Success without any port traffic. A negative count is not 0 and goes on to the
                // read.
                if (simsrequired == 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("Number of sim cards required is 0, skipping test"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = SKIPPING_TEST;
                    return (int)ElvoVioErrorCodes.Success;
                }

                // Register first, then open. ReadICCID is only reached when both return Success,
                // and the first failing status is returned as is.
                returnStatus = RegisterAClient(portNumber, ref parametricdata);
                if (returnStatus != (int)ElvoVioErrorCodes.Success)
                {
                    return returnStatus;
                }

                returnStatus = OpenAClient(portNumber, ref parametricdata);
                if (returnStatus != (int)ElvoVioErrorCodes.Success)
                {
                    return returnStatus;
                }

                string iccid = string.Empty;
                returnStatus = ReadICCID(portNumber, ref parametricdata, out iccid);
                if (returnStatus != (int)ElvoVioErrorCodes.Success)
                {
                    return returnStatus;
                }
                // With ExpectedSimLength 20: null or "" fails, a 19-character value fails, and
                // "00000000000000000000" fails as all zeros. Any 20-character or longer value
                // other than that passes.
                if (string.IsNullOrEmpty(iccid) || iccid.Length < ExpectedSimLength
                    || iccid.Equals(new string('0', ExpectedSimLength)))
                {
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("SIM card ICCID has invalid format: {0}",
                        iccid), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)ElvoVioErrorCodes.IccidUnknown;
                    return returnStatus;
                }
                //Success path

                returnStatus = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "SIM", iccid, ElvoVioErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                // TestTextValue is set whatever status SetUnitDataSetData returned, and that
                // status becomes the return value of Execute.
                parametricdata.TestTextValue = iccid;

                Logger.LogMessage(LogGroup, thisMethodName, string.Format("iccid read is:{0}", iccid), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                return returnStatus;
            }

            catch (TestCommandException cmdEx)
            {
                // Command-level failures are reported as IccidUnknown rather than
                // GeneralException, so they read as an unreadable ICCID.
                parametricdata.ErrorMessage = cmdEx.Message;
                returnStatus = (int)ElvoVioErrorCodes.IccidUnknown;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", cmdEx.ErrorCode, cmdEx.Message, cmdEx.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached only after one of the catch blocks, because every path in the try returns
            // directly; the finally has already logged the exit line.
            return returnStatus;
        }

        /// <summary>
        /// Sends the ICCID read request and extracts the ICCID text from a response. It returns
        /// Success with iccid filled in, or an error status with iccid left empty.
        /// </summary>
        internal int ReadICCID(int portNumber, ref ParametricDataStruct parametricdata, out string iccid)
        {
            iccid = string.Empty;
            int returnStatus = (int)ElvoVioErrorCodes.GeneralFailure;
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // These inherited fields are overwritten here and concatenated into data, in the order
            // command code, subsystem ID, subsystem command, high and low session IDs, then
            // request body, before the send call below.
            CMD_CODE = "80";
            SUBSYS_ID = "21";
            SUBSYS_CMD_CODE = "0DFA";
            REQUEST_TYPE = "00000000000000000000000005000000000000000000000000001000000000000000000000000000000000000000010000000A000000";
            data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + REQUEST_TYPE;

            // A send or solicited-receive failure returns at once with one of the two
            // ActivateSubsidyLock codes passed here.
            returnStatus = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata, ElvoVioErrorCodes.ActivateSubsidyLockSendFailed,
                                                                                    ElvoVioErrorCodes.ActivateSubsidyLockReceivedFailed);
            if (returnStatus != (int)ElvoVioErrorCodes.Success)
            {
                return returnStatus;
            }

            // indx points at the last response in the list. When it is 0, only one response came
            // back, so a further unsolicited response is awaited.
            int indx = qcomRawCommand.ResponseDataList.Count - 1;
            if (indx == 0)
            {
                returnStatus = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, ElvoVioErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
                if (returnStatus != (int)ElvoVioErrorCodes.Success)
                {
                    return returnStatus;
                }
            }
            // The ICCID is taken from characters 180 to 199 of the response text, so at least 200
            // characters are required. For example, a 240-character response yields Substring(180,
            // 20), which then passes through ByteSwapString.
            if (!string.IsNullOrEmpty(qcomRawCommand.ResponseDataList[indx]) && qcomRawCommand.ResponseDataList[indx].Length >= 200)
            {
                iccid = qcomRawCommand.ResponseDataList[indx].Substring(180, 20);
                iccid = ByteSwapString(iccid);
            }
            else
            {
                // The failure status is set without throwing, so Execute receives
                // ActivateSubsidyLockReceivedFailed with an empty iccid.
                string message = string.Format("FTM command response is empty or does not match expected format: {0}", qcomRawCommand.ResponseDataList[indx]);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                returnStatus = (int)ElvoVioErrorCodes.ActivateSubsidyLockReceivedFailed;
            }

            Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            return returnStatus;
        }
    }

}
