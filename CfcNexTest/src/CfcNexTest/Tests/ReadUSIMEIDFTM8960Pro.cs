/*
 * Reads the SIM card's EID through raw hex modem commands and stores it in the unit's SIM data
 * field. Execute reads the USIM card count from the download set and skips the test when that
 * count is zero. Otherwise it registers a client, opens a USIM session and reads the EID, stopping
 * at the first non-zero error code. The helpers share inherited fields rather than parameters:
 * each one builds a hex packet into data from CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE and the client
 * ID fields, sends it, and reads fixed character offsets of the last entry in
 * qcomRawCommand.ResponseDataList. The session ID parsed from the open response is kept in
 * SESSION_ID_HIGH and SESSION_ID_LOW instead of being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// The class attributes declare that the SIM unit data field may have no value, and that the
    /// download set must contain a NUMBER_OF_USIM_CARDS category. Execute reads that category and
    /// writes the SIM field.
    /// </summary>
    [Test(Code = "RUSIMP",
       Name = "READ_USIM_EID_FTM_8960PRO",
       Group = "MODEM",
       CqaGroup = "SIM Card",
       Description = "reads the USIM card EID value")]
    [UnitDataSet(FieldName = "SIM", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetSIMFieldMissing)]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class ReadUSIMEIDFTM8960Pro : ProgramSubsidyLockTest8960Pro
    {
        
        #region Private Members
        /// <summary>
        /// Resolved by reflection to the declaring type's name, so every log message from this
        /// class is grouped under ReadUSIMEIDFTM8960Pro.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #endregion

        #region Private Properties
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        #endregion

        #region Test Interface
        /// <summary>
        /// Used twice in Execute: as the minimum accepted EID length and as the length of the
        /// all-zero string that is rejected. With the default of 20, a 19-character EID fails.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card EID")]
        public int ExpectedEidLength { get; set; }
        /// <summary>
        /// TestPassed shares its value with ErrorCodes.NO_ERROR, so a successful Execute return
        /// lines up with TestPassed.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = ErrorCodes.NO_ERROR,
            TestSkipped = 3,
        };
        public override Int32 Execute(String testname,
                                       Int32 portNumber,
                                       testcommandsharp.testcommandclass testcommandsharp,
                                       ref ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            // Starts as UnknownError. On the success path it is overwritten by the result of
            // SetUnitDataSetData, and that result is what gets returned.
            int errcode = (int)CfcNexTestErrorCodes.UnknownError;

            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                string number_of_usim_cards_str = string.Empty;
                int number_of_usim_cards = 0;
                // Looks up NUMBER_OF_USIM_CARDS in the unit's download set. Any lookup error code
                // is returned as is, before the modem is touched.
                errcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "NUMBER_OF_USIM_CARDS", "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD, ref parametricdata, out number_of_usim_cards_str);
                if (errcode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errcode;

                if (!Int32.TryParse(number_of_usim_cards_str, out number_of_usim_cards))
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                               string.Format("Number of sim cards required is not a number"),
                                               TraceEventType.Error,
                                               AddTimeToLogMessage);
                    errcode = (int)CfcNexTestErrorCodes.DownloadsetParameter_NUMBER_OF_USIM_CARDS_isNotANumber;
                    return errcode;
                }

                // A count of zero ends the test as skipped with NO_ERROR, and no modem commands
                // are sent. A negative count is not caught here, so the test goes on to read the
                // EID.
                if (number_of_usim_cards == 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                               string.Format("Number of sim cards required is 0, skipping test"),
                                               TraceEventType.Information,
                                               AddTimeToLogMessage);
                    parametricdata.ResultReading = BaseTest.SKIPPING_TEST;
                    return ErrorCodes.NO_ERROR;
                }

                // The order matters: the session request and the EID requests embed CLIENT_ID_LOW
                // and CLIENT_ID_HIGH, and the EID is read only after a session has been opened.
                errcode = RegisterAClient(portNumber, ref parametricdata);
                if (errcode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errcode;

                errcode = OpenAUSIMClientSession(portNumber, ref parametricdata);
                if (errcode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errcode;

                string eid_value = string.Empty;
                errcode = ReadEID(portNumber, ref parametricdata, out eid_value);
                if (errcode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errcode;

                // Rejects an empty EID, one shorter than ExpectedEidLength, or one equal to
                // exactly ExpectedEidLength zeros. With the default of 20, "0000000000000000000"
                // (19 chars) fails on length, and twenty '0's fail on the zero check. A longer
                // string is accepted.
                if (string.IsNullOrEmpty(eid_value) || eid_value.Length < ExpectedEidLength || eid_value.Equals(new string('0', ExpectedEidLength)))
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                string.Format("SIM card EID has invalid format: {0}", eid_value),
                                                TraceEventType.Error,
                                                AddTimeToLogMessage);
                    errcode = -7739427;
                    return errcode;
                }

                // Saves the EID into the unit's SIM field. The status of this call becomes the
                // value Execute returns.
                errcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "SIM", eid_value, CfcNexTestErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                parametricdata.TestTextValue = eid_value;
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                           string.Format("eid read is:{0}", eid_value),
                                           TraceEventType.Information,
                                           AddTimeToLogMessage);
            }
            catch (testcommandsharp.TestCommandException tce_exc)
            {
                // A command-layer failure records its message in parametricdata and returns the
                // same fixed code as an EID with an invalid format.
                parametricdata.ErrorMessage = tce_exc.Message;
                errcode = -7739427;
                string exceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce_exc.ErrorCode, tce_exc.Message, tce_exc.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exc)
            {
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                           string.Format("Exception raised"),
                                           TraceEventType.Error,
                                           AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                // Any other exception is logged with its stack trace and mapped to
                // UnhandledExceptionError.
                errcode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so each "enter..."
                // has a matching "exit..." in the log.
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return errcode;

        }
        #endregion

        /// <summary>
        /// Sends the open-session request and keeps the session ID from the response. The packet is
        /// written to the inherited data field just before SendAndEvaluateSolcitedResponse, which
        /// takes no packet argument.
        /// </summary>
        internal int OpenAUSIMClientSession(Int32 portNumber, ref ParametricDataStruct parametricdata)
        {
            int errorCode = (int)CfcNexTestErrorCodes.NO_ERROR;
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            #region Open a client session
            CMD_CODE = "80";
            SUBSYS_ID = "21";
            SUBSYS_CMD_CODE = "02FA";
            //configure USIM slot 1
            SESSION_TYPE = ByteSwapString(ReverseString(string.Format("{0,8:X8}", Convert.ToInt32(SESSION_TYPE_OPTIONS.MMGSDI_NON_PROV_SESSION_SLOT_1)) ));
            string CLIENT_OPEN_REQ_TYPE = "000000000000000010000000D2760001180002FF34107789C0020A01";
            data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + CLIENT_ID_LOW + CLIENT_ID_HIGH + SESSION_TYPE + CLIENT_OPEN_REQ_TYPE;
            errorCode = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.OpenAClientSendFailed, CfcNexTestErrorCodes.OpenAClientReceivedFailed);
            if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR) return errorCode;
            // If the list holds only one response, the reply is taken to be delayed, and an
            // unsolicited response is read before parsing.
            int lastResponseIndex = qcomRawCommand.ResponseDataList.Count - 1;
            if (lastResponseIndex == 0) 
            {
                errorCode = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.OpenAClientDelayedReceivedFailed);
                if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR)
                {//set session id to default for teardown
                    SESSION_ID_HIGH = string.Empty;
                    SESSION_ID_LOW = string.Empty;
                    return errorCode;
                }
            }
            // Needs at least 48 characters, because the session ID is read from characters 32 to
            // 47.
            if (qcomRawCommand.ResponseDataList[lastResponseIndex].Length < 48)
            {
                errorCode = (int)CfcNexTestErrorCodes.ResponseDataDoesNotMatchExpectedResponse;
                return errorCode;
            }
            // Chars 32-39 become SESSION_ID_HIGH and chars 40-47 become SESSION_ID_LOW, both kept
            // as hex text.
            SESSION_ID_HIGH = qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(32, 8);
            SESSION_ID_LOW = qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(40, 8);
            BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                       "exit...",
                                       TraceEventType.Information,
                                       AddTimeToLogMessage);
            #endregion Open a client session 
            return errorCode;
        }
        
        /// <summary>
        /// Sends two requests on the same subsystem command, differing only in REQUEST_TYPE. The
        /// payload of the first is only logged, and the EID comes from the second. eid stays empty
        /// unless the second response parses and carries more than four bytes.
        /// </summary>
        internal int ReadEID(Int32 portNumber, ref ParametricDataStruct parametricdata, out string eid)
        {
            // Set before any early return so that the out parameter is always assigned. Execute
            // treats an empty value as an invalid EID.
            eid = string.Empty;
            int errorCode = (int)CfcNexTestErrorCodes.NO_ERROR;
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            CMD_CODE = "80";
            SUBSYS_ID = "21";
            SUBSYS_CMD_CODE = "46FA";
            REQUEST_TYPE = "010000000500000000A0000100";
            data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + CLIENT_ID_LOW + CLIENT_ID_HIGH + REQUEST_TYPE;
            errorCode = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed, CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed);
            if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR) return errorCode;
            int lastResponseIndex = qcomRawCommand.ResponseDataList.Count - 1;
            if (lastResponseIndex == 0) 
            {
                errorCode = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
                if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errorCode;
            }
            int length = 0;
            // Chars 56-63 hold a byte count in hex, rearranged by ReverseString and ByteSwapString
            // before parsing. The payload starts at char 64 with two hex chars per byte, so a
            // count of 12 needs a response of at least 64 + 24 = 88 characters.
            if (Int32.TryParse(ByteSwapString(ReverseString(qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(56, 8))), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out length) == true &&
                !string.IsNullOrEmpty(qcomRawCommand.ResponseDataList[lastResponseIndex]) && 
                qcomRawCommand.ResponseDataList[lastResponseIndex].Length >= 64 + 2 * length)
            {
                // Only for logging; this payload does not affect the EID.
                string command_string = qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(64, 2 * length);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                            string.Format("data returned from first command: {0}", command_string),
                                            TraceEventType.Information,
                                            AddTimeToLogMessage);
            }
            else
            {
                string exceptionMessage = string.Format("FTM command response is empty or does not match expected format: {0}", qcomRawCommand.ResponseDataList[lastResponseIndex]);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                errorCode = (int)CfcNexTestErrorCodes.ResponseDataDoesNotMatchExpectedResponse;
            }

            CMD_CODE = "80";
            SUBSYS_ID = "21";
            SUBSYS_CMD_CODE = "46FA";
            // Differs from the first request only in its REQUEST_TYPE. The same send,
            // delayed-response and parse steps follow.
            REQUEST_TYPE = "0100000005000000B276000100";
            data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + CLIENT_ID_LOW + CLIENT_ID_HIGH + REQUEST_TYPE;
            errorCode = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed, CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed);
            if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR) return errorCode;
            lastResponseIndex = qcomRawCommand.ResponseDataList.Count - 1;
            if (lastResponseIndex == 0) 
            {
                errorCode = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
                if (errorCode != (int)CfcNexTestErrorCodes.NO_ERROR)
                    return errorCode;
            }

            length = 0;
            // Same offsets as for the first response: count at chars 56-63, payload from char 64.
            if (Int32.TryParse(ByteSwapString(ReverseString(qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(56, 8))), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out length) == true &&
                !string.IsNullOrEmpty(qcomRawCommand.ResponseDataList[lastResponseIndex]) && 
                qcomRawCommand.ResponseDataList[lastResponseIndex].Length >= 64 + 2 * length)
            {
                string command_string = qcomRawCommand.ResponseDataList[lastResponseIndex].Substring(64, 2 * length);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                            string.Format("data returned from second command: {0}", command_string),
                                            TraceEventType.Information,
                                            AddTimeToLogMessage);
                // Drops the last four hex characters (two bytes) of the payload. A count of 12
                // gives 24 characters and leaves a 20-character EID, matching the default
                // ExpectedEidLength. A count of four or less leaves eid empty.
                if (length > 4)
                {
                    eid = command_string.Substring(0, command_string.Length - 4);
                }
            }
            else
            {
                string exceptionMessage = string.Format("FTM command response is empty or does not match expected format: {0}", qcomRawCommand.ResponseDataList[lastResponseIndex]);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                // The response text is logged in full so that a malformed reply can be inspected.
                // The returned code tells the caller nothing about which offset failed.
                errorCode = (int)CfcNexTestErrorCodes.ResponseDataDoesNotMatchExpectedResponse;
            }

            BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                       "exit...",
                                       TraceEventType.Information,
                                       AddTimeToLogMessage);
            return errorCode;
        }
    }
}
