/*
 * Reads the subsidy lock state of a unit over a raw command port and turns it into a lock-kind
 * code in parametricdata.ResultReading. Execute sets the three protected header fields and sends
 * their concatenation through SendAndEvaluateSolcitedResponse. When only one response comes back,
 * it waits for the delayed packet with SendAndEvaluateUnSolcitedResponse. Both paths check a
 * response header against those same protected fields in ParseSolicitedResponse or
 * ParseUnSolicitedResponse, so the fields must be set before any send. Execute then walks 4 slots
 * of 11 fixed-width lock records in the last response, and the last record found locked decides
 * the result. Failures are reported as a CfcNexTestErrorCodes value with text in
 * parametricdata.ErrorMessage.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Diagnostics;
using QualcommCommands;
using System.Collections.Generic;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Derived classes inherit the protected header fields and helpers, and may call this Execute
    /// through base and then reinterpret ResultReading.
    /// </summary>
    public class ReadSubsidyLockFinalStatus8992FTM : BaseTest
    {
        /// <summary>
        /// This initializer runs in this class's constructor, so it resolves to this class's name
        /// even inside a derived object. Base-class log lines therefore keep their own group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Expected header values, kept as hex text. Execute assigns the first three before
        /// sending. The parsers compare a response's characters 0–1, 2–3 and 4–7 against them, in
        /// that order.
        /// </summary>
        protected string CMD_CODE = string.Empty;
        protected string SUBSYS_ID = string.Empty;
        protected string SUBSYS_CMD_CODE = string.Empty;
        /// <summary>
        /// These four fields are filled by the send helpers from fixed offsets of the response
        /// being parsed: CMD_STATUS from characters 8–15, CMD_COUNTER from 16–19, RESP_TYPE from
        /// 20–23 and STATUS from 24–31. STATUS is set only on the delayed-reply paths.
        /// </summary>
        protected string CMD_STATUS = string.Empty;
        protected string CMD_COUNTER = string.Empty;
        protected string RESP_TYPE = string.Empty;
        protected string STATUS = string.Empty;

        /// <summary>
        /// Result codes written to parametricdata.ResultReading. The derived check test compares
        /// readings against its own enum with the same numbers, so renumbering here changes what it
        /// sees.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5,
            UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7,
        }

        protected enum STATUS_RESULTS
        {
            MMGSDI_SUCCESS,
            MMGSDI_INCORRECT_PARAMS,
            MMGSDI_CMD_QUEUE_FULL,
            MMGSDI_ERROR,
            MMGSDI_ACCESS_DENIED,
            MMGSDI_NOT_FOUND,
            MMGSDI_INCOMPAT_PIN_STATUS,
            MMGSDI_INCORRECT_CODE,
            MMGSDI_CODE_BLOCKED,
            MMGSDI_INCREASE_IMPOSSIBLE,
            MMGSDI_NOT_SUPPORTED,
            MMGSDI_NOT_INIT,
            MMGSDI_SUCCESS_BUT_ILLEGAL_SIM,
            MMGSDI_AUTH_ERROR_INCORRECT_MAC,
            MMGSDI_AUTH_ERROR_GSM_CNTXT_NOT_SUP,
            MMGSDI_SIM_TECHNICAL_PROBLEMS,
            MMGSDI_NO_EF_SELECTED,
            MMGSDI_EF_INCONSISTENT,
            MMGSDI_ERROR_NO_EVENT_NEEDED,
            MMGSDI_PIN_NOT_INITIALIZED,
            MMGSDI_UNKNOWN_INST_CLASS,
            MMGSDI_WARNING_NO_INFO_GIVEN,
            MMGSDI_WARNING_POSSIBLE_CORRUPTION,
            MMGSDI_INCORRECT_LENGTH,
            MMGSDI_UIM_CMD_TIMEOUT,
            MMGSDI_CODE_PERM_BLOCKED,
            MMGSDI_REFRESH_SUCCESS,
            MMGSDI_REFRESH_IN_PROGRESS,
        }

        /// <summary>
        /// Implicitly numbered 0 and 1. The parsers compare the byte-order-corrected response type
        /// against these values, so their order matters.
        /// </summary>
        protected  enum RESP_TYPE_OPTIONS
        {
            IMMEDIATE_RESPONSE,
            DELAYED_RESPONSE,
        }

        private string LogGroup => loggroup;

        #region public methods

        /// <summary>
        /// On OK, ResultReading holds one PreConditionEnum value from 4 to 7. Failure codes are
        /// returned with parametricdata.ErrorMessage filled in.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            int functionreturnstatus = (int)CfcNexTestErrorCodes.ReadSubsidyLockStateSendFailed;

            // One command object carries the whole exchange. The send fills its ResponseDataList,
            // and the delayed read is done on the same object, so Execute looks at that list
            // afterwards.
            QualcommRawCommand qcomRawCommand = new QualcommRawCommand();

            string current_lock_type = "";
            string lock_value = "";
            Logger.LogMessage(LogGroup, currentMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // These must be assigned before sending, because the send helper logs them and
                // both parsers check the response header against them. The command text sent is
                // their concatenation.
                CMD_CODE = "80";
                SUBSYS_ID = "21";
                SUBSYS_CMD_CODE = "64ea";

                // Returns OK only when the send succeeded and the response passed either the
                // immediate-reply or the delayed-reply header checks. Otherwise it returns the
                // send or receive error code passed in here.
                functionreturnstatus = SendAndEvaluateSolcitedResponse(portNumber,
                                                                       ref parametricdata,
                                                                       CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
                                                                       CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed,
                                                                       CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE, //command
                                                                       qcomRawCommand);

  
                if (functionreturnstatus != (int)CfcNexTestErrorCodes.OK)
                {
                    return functionreturnstatus;
                }


                // With two or more responses, the send helper has already validated the last one
                // as the delayed reply, and it is the one decoded below.
                int last_response_index = qcomRawCommand.ResponseDataList.Count - 1;
                 
                // Only the immediate reply has arrived, so wait for the delayed one.
                // last_response_index is not recomputed and stays 0, matching
                // SendAndEvaluateUnSolcitedResponse, which also takes the delayed packet from
                // index 0 after its read.
                if (last_response_index == 0)
                {
                    functionreturnstatus = SendAndEvaluateUnSolcitedResponse(portNumber,
                                                                             ref parametricdata,
                                                                             CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed,
                                                                             qcomRawCommand);

                    if (functionreturnstatus != (int)CfcNexTestErrorCodes.OK)
                    {
                        return functionreturnstatus;
                    }


                }
                
                //substr(36,968) to extract response data for lock status, 
                //242 characters for each of 4 slots, 22 characters for each of 11 lock types

                if (qcomRawCommand.ResponseDataList[last_response_index].Length < 1004)
                {
                    // This is checked before Substring(36, 968), which needs 36 + 4 × 242 = 1004
                    // characters. Without the check, a shorter string would throw inside Substring
                    // instead of giving this specific error code.
                    Logger.LogMessage(LogGroup, currentMethod, $"response data {qcomRawCommand.ResponseDataList[last_response_index]} is of unsufficient length {qcomRawCommand.ResponseDataList[last_response_index].Length}<1004", TraceEventType.Error, AddTimeToLogMessage);

                    functionreturnstatus = (int)CfcNexTestErrorCodes.ReceivedDataOfInsufficientLength;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus);
                    return functionreturnstatus;
                }

                Logger.LogMessage(LogGroup, currentMethod, $"ftm response used for lock status: {qcomRawCommand.ResponseDataList[last_response_index]}", TraceEventType.Information, AddTimeToLogMessage);

                string lockStatusResp = qcomRawCommand.ResponseDataList[last_response_index].Substring(36, 968);
                // Not locked is the default. It survives only if every one of the 44 lock values
                // reads "00".
                parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;

                // Later records overwrite earlier ones, so with several active locks the last in
                // slot-then-type order wins. For example, type "00" locked in slot 1 and type "05"
                // locked in slot 2 ends as UnitIsLockedForOtherLocks.
                for (int slot_index = 0; slot_index < 4; slot_index++)
                {
                    for (int lock_type_index = 0; lock_type_index < 11; lock_type_index++)
                    {
                        // Each 22-character record starts with a 2-character lock type, followed
                        // by a 2-character lock value; the remaining 18 characters are not read.
                        // For slot_index 1 and lock_type_index 3, the record starts at 242 + 66 =
                        // 308, so the type is characters 308–309 and the value is 310–311.
                        current_lock_type = lockStatusResp.Substring(slot_index * 242 + lock_type_index * 22, 2);
                        lock_value = lockStatusResp.Substring(slot_index * 242 + lock_type_index * 22 + 2, 2);
                        Logger.LogMessage(LogGroup, currentMethod, $"slot {slot_index + 1}, lock type {current_lock_type}, lock value found is {lock_value}", TraceEventType.Information, AddTimeToLogMessage);
                        // "00" means this lock is off and leaves the result unchanged.
                        if (!lock_value.Equals("00"))
                        {
                            if (lock_value.Equals("01"))
                            {
                                // Lock type "00" maps to UnitIsNWSCPLocked (4) and "02" to
                                // UnitIsServiceProviderLocked (6). Every other type, including
                                // "01", maps to UnitIsLockedForOtherLocks (7).
                                switch (current_lock_type)
                                {
                                    case "00":
                                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNWSCPLocked;
                                        break;
                                    case "02":
                                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsServiceProviderLocked;
                                        break;
                                    default:
                                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLockedForOtherLocks;
                                        break;
                                }
                            }
                            else
                            {
                                // A value other than "00" or "01" stops the scan at once.
                                // ResultReading keeps whatever the earlier records set, but the
                                // returned code marks the reading as failed.
                                Logger.LogMessage(LogGroup, currentMethod, $"lock value {lock_value} is neither 00 nor 01", TraceEventType.Error, AddTimeToLogMessage);
                                functionreturnstatus = (int)CfcNexTestErrorCodes.UnknownValueForLockLock;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus);
                                return functionreturnstatus;
                            }

                        }

                    }
                }
            }
            catch (TestCommandException ex)
            {
                // A command failure whose message contains this text is treated as a unit that was
                // never locked: the status becomes OK, ResultReading becomes UnitIsNotLocked, and
                // no ErrorMessage is set. The match is a case-sensitive substring test, so any
                // change in the reported wording sends the failure to the else branch.
                if (ex.Message.Contains("Response ASCII error: Item never programmed"))
                {
                    functionreturnstatus = (int)CfcNexTestErrorCodes.OK;
                  
                    Logger.LogMessage(LogGroup, currentMethod, "testcommand failed because the seem element is not initialized, setting lock state to unlocked", TraceEventType.Warning, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
                }
                else
                {
                    // Any other command failure is reported as OperationFailedCommandReturnsFAIL,
                    // carrying the exception's message.
                    parametricdata.ErrorMessage = ex.Message;
                    functionreturnstatus = (int)CfcNexTestErrorCodes.OperationFailedCommandReturnsFAIL;

                    string message = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                    Logger.LogMessage(LogGroup, currentMethod, message, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including exceptions thrown by the helpers below, which
                // have no catch of their own. The result is reported as UnknownError.
                Logger.LogMessage(LogGroup, currentMethod, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);

                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, currentMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                functionreturnstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }


            return functionreturnstatus;
        }

        /// <summary>
        /// Reverses the whole string, so "0100" becomes "0010". The parsers use it together with
        /// ByteSwapString to read the two-byte response type field.
        /// </summary>
        protected string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Swaps the characters of each adjacent pair, so "0010" becomes "0001". Applied after
        /// ReverseString, the net effect reverses byte order while keeping each byte's two hex
        /// digits, so "0100" gives "0001". The loop reads i + 1, so input must have even length;
        /// every call in this class passes four characters.
        /// </summary>
        protected string ByteSwapString(string s)
        {
            char[] charArray = s.ToCharArray();
            for (int i = 0; i < charArray.Length; i += 2)
            {
                //Swap Located characters
                char temp = charArray[i];
                charArray[i] = charArray[i + 1];
                charArray[i + 1] = temp;
            }
            return new string(charArray);
        }

        /// <summary>
        /// This function will set the steps to send and evaluate solicited responses.
        /// </summary>
        /// <param name="portNumber">port number of the qcom dm diag port</param>
        /// <returns></returns>
        internal int SendAndEvaluateSolcitedResponse(int portNumber,
                                                     ref ParametricDataStruct parametricdata,
                                                     CfcNexTestErrorCodes CurrentSendErrorCode,
                                                     CfcNexTestErrorCodes CurrentReceiveErrorCode,
                                                     string data,
                                                     QualcommRawCommand qcomRawCommand )
        {
            int functionreturnstatus = (int)CfcNexTestErrorCodes.ReadSubsidyLockStateSendFailed;
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // There is no catch here, so anything thrown by the command or by the parsing passes
            // to the caller after the exit log.
            try
            {
               // Sends the hex command text and collects the replies in
               // qcomRawCommand.ResponseDataList.
               functionreturnstatus = qcomRawCommand.Execute(data, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (functionreturnstatus != (int)CfcNexTestErrorCodes.OK)
                {
                    Logger.LogMessage(LogGroup, currentMethod,
                                      $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with value of  {functionreturnstatus} ",
                                     TraceEventType.Error,
                                     AddTimeToLogMessage);

                    // The raw status is logged first and then overwritten. As a result, the "with
                    // value of" part of ErrorMessage shows CurrentSendErrorCode's number, not the
                    // raw status.
                    functionreturnstatus = (int)CurrentSendErrorCode;
                    parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, {$"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with value of  {functionreturnstatus} "}");
                    return functionreturnstatus;
                }

                int last_response_index = qcomRawCommand.ResponseDataList.Count - 1;
                // More than one response means the delayed reply is already present, so the last
                // one is validated by the delayed-reply rules, including STATUS. With a single
                // response, that response is checked as an immediate reply, which has no STATUS
                // check.
                if (qcomRawCommand.ResponseDataList.Count > 1)
                {
                    CMD_STATUS = qcomRawCommand.ResponseDataList[last_response_index].Substring(8, 8);
                    CMD_COUNTER = qcomRawCommand.ResponseDataList[last_response_index].Substring(16, 4);
                    RESP_TYPE = qcomRawCommand.ResponseDataList[last_response_index].Substring(20, 4);
                    STATUS = qcomRawCommand.ResponseDataList[last_response_index].Substring(24, 8);

                    functionreturnstatus = ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[last_response_index], ref parametricdata, CurrentReceiveErrorCode);
                }
                else
                {
                    CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                    CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                    RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
                    functionreturnstatus = ParseSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);
                }
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return functionreturnstatus;
        }

        /// <summary>
        /// this method will parse the solicited response packet and compare it against the expected value.
        /// </summary>
        /// <returns></returns>
        internal int ParseSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            // The checks run in a fixed order, and the first mismatch returns
            // CurrentReceiveErrorCode with the expected and actual header values in ErrorMessage.
            // OK comes back only if all checks pass.
            int functionreturnstatus = (int)CfcNexTestErrorCodes.OK;
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            //decode the received CMD_CODE
            if (!CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }


            //decode the received SUBSYS_ID
            if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }

            //decode the SUBSYS_CMD_CODE
            if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }

            //verify if RESP_TYPE is immediate as expected
            if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) !=  (Int64)RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE)
            {
                // Reached when the byte-order-corrected response type is not 0. For example, a
                // field "0100" decodes to "0001", which is 1, a delayed reply.
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} the RESP_TYPE=  {ByteSwapString(ReverseString(responseData.Substring(20, 4)))} Expected RESP_TYPE= {RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} the RESP_TYPE= {ByteSwapString(ReverseString(responseData.Substring(20, 4)))} Expected RESP_TYPE= {RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE}"}");
                return functionreturnstatus;
            }

         
            //decode the CMD_STATUS
            if (Convert.ToInt64(responseData.Substring(8, 8)) != (int) CfcNexTestErrorCodes.OK) 
            {
                // Convert.ToInt64 reads the eight characters as decimal digits, so the field must
                // read as the number equal to OK. Text with hex letters throws FormatException
                // instead of reaching this branch.
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with CMD_STATUS = {responseData.Substring(8, 8)} ",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with CMD_STATUS =  {responseData.Substring(8, 8)} "}");
                return functionreturnstatus;
            }

          

            return functionreturnstatus;
        }

        /// <summary>
        /// this method will parse an unsolicited response packet and compare it against the expected value.
        /// </summary>
        /// <returns></returns>
        internal int ParseUnSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            // Applies the same header checks as ParseSolicitedResponse, except that the response
            // type must decode to 1 (DELAYED_RESPONSE). A STATUS field at characters 24–31 must
            // also equal OK.
            int functionreturnstatus = (int)CfcNexTestErrorCodes.OK;
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            //decode the received CMD_CODE
            if (!CMD_CODE.Equals(responseData.Substring(0, 2)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }

            //decode the received SUBSYS_ID
            if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }

            //decode the SUBSYS_CMD_CODE
            if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $" EXPECTED CMD_CODE= {CMD_CODE} EXPECTED SUBSYS_ID = {SUBSYS_ID} EXPECTED SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} ACTUAL  CMD_CODE {responseData.Substring(0, 2)} ACTUAL SUBSYS_ID {responseData.Substring(2, 2)} ACTUAL SUBSYS_CMD_CODE {responseData.Substring(4, 4)}"}");
                return functionreturnstatus;
            }

            //verify if RESP_TYPE is delayed as expected
            if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != (Int64)RESP_TYPE_OPTIONS.DELAYED_RESPONSE)
            {
                // Reached when the decoded response type is not 1. For example, an immediate reply
                // with "0000" decodes to 0 and fails here.
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} the RESP_TYPE=  {ByteSwapString(ReverseString(responseData.Substring(20, 4)))} Expected RESP_TYPE= {RESP_TYPE_OPTIONS.DELAYED_RESPONSE}",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} the RESP_TYPE= {ByteSwapString(ReverseString(responseData.Substring(20, 4)))} Expected RESP_TYPE= {RESP_TYPE_OPTIONS.DELAYED_RESPONSE}"}");
                return functionreturnstatus;
            }

            //decode the CMD_STATUS
            if (Convert.ToInt64(responseData.Substring(8, 8)) != (int)CfcNexTestErrorCodes.OK)
            {
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with CMD_STATUS = {responseData.Substring(8, 8)} ",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with CMD_STATUS =  {responseData.Substring(8, 8)} "}");
                return functionreturnstatus;
            }


            if (Convert.ToInt64(responseData.Substring(24, 8)) != (int)CfcNexTestErrorCodes.OK)
            {
                // Only delayed replies get this STATUS check; the immediate-reply parser stops
                // after CMD_STATUS.
                Logger.LogMessage(LogGroup, currentMethod,
                                  $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} with value of  {responseData.Substring(24, 8)} ",
                                 TraceEventType.Error,
                                 AddTimeToLogMessage);

                functionreturnstatus = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format($"{Enum.GetName(typeof(CfcNexTestErrorCodes), functionreturnstatus)}, { $"CMD_CODE= {CMD_CODE} SUBSYS_ID = {SUBSYS_ID} SUBSYS_CMD_CODE {SUBSYS_CMD_CODE} STATUS= {responseData.Substring(24, 8)} "}");
                return functionreturnstatus;
            }

            return functionreturnstatus;
        }



        /// <summary>
        /// This function will set the steps to read and evaluate unsolicited responses.
        /// </summary>
        /// <param name="portNumber">port number of the qcom dm diag port</param>
        /// <returns></returns>
        internal int SendAndEvaluateUnSolcitedResponse(int portNumber,
                                                       ref ParametricDataStruct parametricdata,
                                                       CfcNexTestErrorCodes CurrentReceiveErrorCode,
                                                       QualcommRawCommand qcomRawCommand)
        {
            string currentMethod = MethodInfo.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // There is no catch here, so anything thrown by the read, or by Substring on a packet
            // shorter than 32 characters, reaches Execute's handlers after the exit log.
            try
            {
                // max 15 sec delay time
                qcomRawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);

                // After the read, the delayed packet is taken from index 0. Its header fields are
                // recorded, and then the packet is validated as a delayed reply.
                CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
                STATUS = qcomRawCommand.ResponseDataList[0].Substring(24, 8);

                return ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);


            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }


        }



        #endregion

    }
}
