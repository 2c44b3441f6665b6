/*
 * Runs a modem test that reads a flash package XML, finds the subsidy lock command file it names,
 * checks that file against the MD5 in the XML, fills each `<KD-n>` placeholder with the unit's
 * VZW_SUBSIDY_KD value, and sends every command line to the phone. Execute drives the whole path:
 * it resolves and copies the XML, validates and rewrites the command lines in memory, and then,
 * for each line, sets the shared header fields CMD_CODE, SUBSYS_ID and SUBSYS_CMD_CODE before
 * calling SendAndEvaluateSolcitedResponse. That method sends the line and passes the reply to
 * ParseSolicitedResponse or ParseUnSolicitedResponse, which compare the reply header against those
 * shared fields. When only one reply arrives, SendAndEvaluateUnSolcitedResponse reads the delayed
 * reply. The outcome is returned as an error code, plus a ResultReading taken from
 * PreConditionEnum that tells which kind of lock was applied.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Both order-info tags are declared required. Execute itself reads FLASHFILE_NAME through
    /// GetOrderInfoData and fails on it, but reads FLASHFILE_PATH with TryGetValue and falls back
    /// to the bare name when the path is empty.
    /// </summary>
    [Test(Code = "PSUNGP", Name = "PROGRAM_SUBSIDY_NVM_GPS", Group = "MODEM", CqaGroup = "Power Up", Description = "sends a series of subsidy lock commands from a file")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]

    public class ProgramSubsidyNvmFileUsingGPSGenLockcodeFTM : BaseTest
    {

        /// <summary>
        /// A field initializer runs inside this class's constructor, so
        /// GetCurrentMethod().DeclaringType is always this class. Derived types therefore log under
        /// this class's name, not their own.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Header of the command currently being sent, as hex text. Execute sets the first three
        /// fields from each command line before sending it, and both parsers compare the reply
        /// against them and quote them in error messages.
        /// </summary>
        protected string CMD_CODE = string.Empty;
        protected string SUBSYS_ID = string.Empty;
        protected string SUBSYS_CMD_CODE = string.Empty;
        /// <summary>
        /// These four fields are filled from the last reply parsed, using fixed character offsets:
        /// CMD_STATUS at 8–15, CMD_COUNTER at 16–19, RESP_TYPE at 20–23 and STATUS at 24–31.
        /// </summary>
        protected string CMD_STATUS = string.Empty;
        protected string CMD_COUNTER = string.Empty;
        protected string RESP_TYPE = string.Empty;
        protected string STATUS = string.Empty;

        /// <summary>
        /// When true, a missing name or MD5 attribute in the XML fails the test. When false, a
        /// missing name makes Execute record FileMissing instead of sending anything.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
        public bool IsSubsdiyNVMFileMandatory { get; set; }

        /// <summary>
        /// Stored by Execute so that the copy-helper callback, whose delegate carries only a
        /// message, can report progress against the right port.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Passed to CopyFileHelper as its display delegate. Progress is dropped silently when no
        /// UpdateTestProgress handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        /// <summary>
        /// Reverses the characters of the string. Combined with ByteSwapString, it reverses the
        /// byte order of a hex string.
        /// </summary>
        protected string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Swaps each adjacent pair of characters, so "ABCD" becomes "BADC". The input must have
        /// even length; an odd-length string throws IndexOutOfRangeException when it reaches the
        /// last character, because there is no partner for it at i + 1.
        /// </summary>
        protected string ByteSwapString(string s)
        {
            char[] chArray = s.ToCharArray();

            for (int i = 0; i < chArray.Length; i += 2)
            {
                char temp = chArray[i];
                chArray[i] = chArray[i + 1];
                chArray[i + 1] = temp;
            }
            return new string(chArray);
        }

        /// <summary>
        /// These numbers are written, cast to double, into parametricdata.ResultReading. Readers
        /// see only the number, so the explicit values must stay fixed.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            FileMissing = 4,
            FilePresent = 5,
            UnitIsNotLocked = 6,
            UnitIsNWSCPLocked = 7,
            UnitIsServiceProviderLocked = 8,
            UnitIsLockedForOtherLocks = 9
        }

        /// <summary>
        /// Only MMGSDI_SUCCESS (0) is compared against in this class. The members carry implicit
        /// values counted from 0 in declaration order, so inserting or reordering members changes
        /// every value after the change.
        /// </summary>
        protected enum STATUS_RESULTS : int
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
            MMGSDI_REFRESH_IN_PROGRESS
        }

        /// <summary>
        /// The implicit values are IMMEDIATE_RESPONSE = 0 and DELAYED_RESPONSE = 1. The parsers
        /// compare the decoded RESP_TYPE field against these numbers.
        /// </summary>
        protected enum RESP_TYPE_OPTIONS : int
        {
            IMMEDIATE_RESPONSE,
            DELAYED_RESPONSE
        }

        /// <summary>
        /// Sends one command line and checks its reply. If the raw command returns several
        /// responses, the last one is treated as the delayed reply and checked by
        /// ParseUnSolicitedResponse. Otherwise the first response is checked as the immediate
        /// reply. Exceptions, such as an empty response list or a short reply string, are not
        /// caught here; after the exit log they propagate to Execute's catch.
        /// </summary>
        internal Int32 SendAndEvaluateSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentSendErrorCode, CfcNexTestErrorCodes CurrentReceiveErrorCode, string data, QualcommRawCommand qcomRawCommand)
        {
            // TestNotRun is only the starting value. Every path that returns normally overwrites
            // it.
            Int32 ret = (int)CfcNexTestErrorCodes.TestNotRun;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int index;

            try
            {
                // A non-zero result means the send itself failed. In that case no response is
                // inspected.
                ret = qcomRawCommand.Execute(data, portNumber,
                SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    // The log records the raw Execute result. The ErrorMessage below is built
                    // after ret has been replaced, so it shows the mapped send error code instead.
                    Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CurrentSendErrorCode;
                    parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret)
                        , string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ret));

                    return ret;
                }

                // With more than one response, the last entry is taken as the delayed reply and
                // the earlier immediate ones are not checked. Execute relies on this count again
                // to decide whether it still needs to wait for a delayed reply.
                if (qcomRawCommand.ResponseDataList.Count() > 1)
                {
                    index = qcomRawCommand.ResponseDataList.Count() - 1;
                    // Offsets are in hex characters, two per byte: status at 8–15 (4 bytes),
                    // counter at 16–19, response type at 20–23 and a second status at 24–31. The
                    // reply must therefore be at least 32 characters long, or Substring throws.
                    CMD_STATUS = qcomRawCommand.ResponseDataList[index].Substring(8, 8);
                    CMD_COUNTER = qcomRawCommand.ResponseDataList[index].Substring(16, 4);
                    RESP_TYPE = qcomRawCommand.ResponseDataList[index].Substring(20, 4);
                    STATUS = qcomRawCommand.ResponseDataList[index].Substring(24, 8);

                    ret = ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[index], ref parametricdata, CurrentReceiveErrorCode);
                    return ret;
                }

                // The single-reply path does not set STATUS, so it keeps the value from an earlier
                // reply.
                CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);

                ret = ParseSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);


            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }

        /// <summary>
        /// Checks an immediate reply. The first two hex characters must match CMD_CODE, the next
        /// two SUBSYS_ID, and the next four SUBSYS_CMD_CODE, all compared without regard to case.
        /// The decoded response type must then be IMMEDIATE_RESPONSE, and the status must be zero.
        /// The first check that fails sets ErrorMessage and returns the caller's receive error
        /// code; NoError is returned only when every check passes.
        /// </summary>
        internal Int32 ParseSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            Int32 ret = (int)CfcNexTestErrorCodes.NoError;
            string methodname = MethodBase.GetCurrentMethod().Name;

            // For a reply beginning "802162EA", the expected CMD_CODE is "80", SUBSYS_ID is "21"
            // and SUBSYS_CMD_CODE is "62EA", as Execute split them from the command line.
            if (!CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));

                return ret;
            }
            if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));

                return ret;
            }

            if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));

                return ret;
            }
            // The two-byte type field arrives low byte first. Reversing it and then swapping the
            // pairs restores the byte order: "0100" becomes "0010" and then "0001".
            // Convert.ToInt64 then reads that as decimal 1. An immediate reply must decode to 0,
            // which comes from "0000".
            if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}", 
                         CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
                return ret;
            }

            // Convert.ToInt64 parses the eight characters as a decimal number, so "00000000" gives
            // 0 and passes. Any hex letter in the field throws FormatException, which Execute's
            // catch turns into TestThrewException.
            if (Convert.ToInt64(responseData.Substring(8, 8)) != (Int64)STATUS_RESULTS.MMGSDI_SUCCESS)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret),
                        string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ",
                CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));

                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Checks a delayed reply. It makes the same header and status checks as
        /// ParseSolicitedResponse, but requires the response type to decode to DELAYED_RESPONSE
        /// (raw "0100" decodes to 1). It also requires the second status field at characters 24–31
        /// to be zero.
        /// </summary>
        internal Int32 ParseUnSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            Int32 ret = (int)CfcNexTestErrorCodes.NoError;
            string methodname = MethodBase.GetCurrentMethod().Name;

            // Like the solicited parser, this compare ignores case, so the command code matches
            // whether the command file line or the reply uses upper- or lower-case hex.
            if (!CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
                    responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return ret;
            }
            if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
                        responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return ret;
            }

            if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
                        responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
                        CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return ret;
            }
            // A raw field of "0100" reverses to "0010", swaps to "0001" and parses as 1, which
            // equals DELAYED_RESPONSE.
            if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.DELAYED_RESPONSE))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}",
                         CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
                return ret;
            }

            if (Convert.ToInt64(responseData.Substring(8, 8)) != (Int64)STATUS_RESULTS.MMGSDI_SUCCESS)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret),
                        string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ",
                CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));

                return ret;
            }
            // The second status field is parsed as decimal in the same way as the first. Any
            // non-zero value fails the command with the caller's receive error code.
            if (Convert.ToInt64(responseData.Substring(24, 8)) !=
                (Int64)STATUS_RESULTS.MMGSDI_SUCCESS)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)), TraceEventType.Error, AddTimeToLogMessage);
                // This exact string adds only an extra log line pointing the operator to a
                // datablock test. The returned error code is the same as for any other non-zero
                // status.
                if (responseData.Substring(24, 8).Equals("06000000"))
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Device is already subsidy locked, run datablock test to unlock"), TraceEventType.Error, AddTimeToLogMessage);
                }
                ret = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), ret),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} STATUS= {3} ",
                    CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)));
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Used when a command has produced only its immediate reply. It reads on the port with the
        /// fixed arguments 0x80 and 15000, then parses the first response as a delayed reply. As in
        /// the solicited path, a missing or short response throws, and the exception reaches
        /// Execute's catch.
        /// </summary>
        internal Int32 SendAndEvaluateUnSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode,
                         QualcommRawCommand qcomRawCommand)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {

                qcomRawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);
                CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
                STATUS = qcomRawCommand.ResponseDataList[0].Substring(24, 8);

                return ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// Results are cached by file contents, so the same file is hashed only once for the life
        /// of the process. Lookups and inserts both take the lock.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        private static readonly object _genericlock = new object();
        /// <summary>
        /// Hashes the string after encoding it with Encoding.Default, which is the system code page
        /// on .NET Framework and UTF-8 on .NET Core. The same text can therefore hash differently
        /// on other hosts. The result is uppercase hex with BitConverter's dashes removed, so
        /// "0A-1B" becomes "0A1B". Hashing runs outside the lock, so two threads may hash the same
        /// text at once. The recheck before Add keeps only the first result, and both threads
        /// return the same value.
        /// </summary>
        public static string ComputeMd5Hash(string contents)
        {
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(contents))
                    return computedmd5hash[contents];
            }
            var md5 = System.Security.Cryptography.MD5.Create();
            byte[] contentBytes = System.Text.Encoding.Default.GetBytes(contents);
            string md5hash = BitConverter.ToString(md5.ComputeHash(contentBytes)).Replace("-", "");
            try
            {
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(contents))
                        computedmd5hash.Add(contents, md5hash);
                }
            }
            catch (Exception)
            {

            }
            return md5hash;
        }


        /// <summary>
        /// Runs the whole test for one port. It returns NoError or the first failing error code,
        /// writes a description of the failure into parametricdata.ErrorMessage, and records the
        /// lock outcome in ResultReading. Any exception thrown along the way, including from the
        /// helpers, ends in the catch below as TestThrewException.
        /// </summary>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            Int32 ret = (int)CfcNexTestErrorCodes.NoError;
            string key;
            string value;

            string secondpart = string.Empty;
            string idnLockCode = string.Empty;
            string solcitedresponse = string.Empty;
            // Stays at -1 unless a `<KD-n>` placeholder is parsed.
            int kdlength = -1;
            QualcommRawCommand qcomRawCommand = new QualcommRawCommand();
            try
            {
                PortNumber = portNumber;
                // The order-info value found is the XML file name, returned in key. A later join
                // with FLASHFILE_PATH builds the full source path from it.
                ret = (Int32)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing,
                   ref parametricdata, out key);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    return ret;
                }

                // The key comes back in value as hex text. Its length in characters divided by two
                // must equal the byte count each `<KD-n>` placeholder asks for.
                ret = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "VZW_SUBSIDY_KD", CfcNexTestErrorCodes.UnitDataSetVzwSubsidyKdMissing,
                   ref parametricdata, out value);

                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    string message1 = string.Format("unit data set missing field: VZW_SUBSIDY_KD");
                    Logger.LogMessage(LogGroup, methodname, message1, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message1;
                    return ret;
                }

                string path = string.Empty;
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out path);
                string fullpath = key;

                // Without a path, the file name alone is handed to the copy helper.
                if (!string.IsNullOrEmpty(path))
                    fullpath = path + "\\" + key;
                string tfilepath = string.Empty;
                string localpath = string.Empty;
                string errmessage = string.Empty;

                // Either a failed copy or a missing copied file triggers a second attempt, which
                // looks for flashfile.xml in the same folder.
                if (!CopyFileHelper.CopyFileFrom(fullpath, Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper)
                   , out tfilepath, out localpath) ||
                   !File.Exists(tfilepath))
                {
                    string message1 = string.Format("XML file {0} does not exist, checking default filename {1}", tfilepath,
                        "flashfile.xml");
                    Logger.LogMessage(LogGroup, methodname, message1, TraceEventType.Error, AddTimeToLogMessage);
                    // Removing the last segment leaves the folder without a trailing backslash:
                    // "C:\pkg\a.xml" has its last backslash at index 6, so the result is "C:\pkg",
                    // and the next line makes it "C:\pkg\flashfile.xml". tfilepath must contain a
                    // backslash; otherwise LastIndexOf returns -1, Substring throws, and the catch
                    // reports TestThrewException.
                    tfilepath = tfilepath.Substring(0, tfilepath.Length - (tfilepath.Length - tfilepath.LastIndexOf("\\")));
                    tfilepath += "\\flashfile.xml";
                    if (!File.Exists(tfilepath))
                    {
                        ret = (Int32)CfcNexTestErrorCodes.SubsidyNvmPackageDoesNotExist;
                        message1 = string.Format("Flash file {0} does not exist", tfilepath);
                        Logger.LogMessage(LogGroup, methodname, message1, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message1;
                        return ret;
                    }
                }

                // The folder is recomputed from the file actually loaded, so the command file
                // named in the XML is read from beside whichever XML was used, the copy or the
                // fallback.
                localpath = tfilepath.Substring(0, tfilepath.Length - (tfilepath.Length - tfilepath.LastIndexOf("\\")));
                XDocument xdoc = XDocument.Load(tfilepath);
                // XPathEvaluate returns an object. For an attribute path, that object is a
                // sequence of XAttribute, so FirstOrDefault below yields the first match or null.
                var boolsubsidy = xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@name");
                var booldefaultlockcode = xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5");
                var attrboolsubsidy = ((IEnumerable)boolsubsidy).Cast<XAttribute>().FirstOrDefault();
                if (attrboolsubsidy == null || string.IsNullOrEmpty(attrboolsubsidy.Value))
                {
                    // When the attribute is optional, execution continues and the missing name is
                    // handled later by the FileMissing branch.
                    if (IsSubsdiyNVMFileMandatory == true)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name", tfilepath), TraceEventType.Error, AddTimeToLogMessage);

                        ret = (int)CfcNexTestErrorCodes.SubsidyNvmNameAttributeMissingInXml;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }
                var attrbooldefaultlockcode = ((IEnumerable)booldefaultlockcode).Cast<XAttribute>().FirstOrDefault();
                if (attrbooldefaultlockcode == null || string.IsNullOrEmpty(attrbooldefaultlockcode.Value))
                {
                    if (IsSubsdiyNVMFileMandatory == true)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5", tfilepath), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyNvmNameAttributeMissingInXml;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }

                // The MD5 check runs only when the attribute is present. It reads the file named
                // by the name attribute, so that attribute must also be present for the check to
                // work.
                if (attrbooldefaultlockcode != null && !string.IsNullOrEmpty(attrbooldefaultlockcode.Value))
                {
                    // The hash covers the text that ComputeMd5Hash re-encodes, not the raw file
                    // bytes. ReadAllText also drops any byte-order mark. The hash therefore equals
                    // the file's own MD5 only when this round trip reproduces the file's bytes, as
                    // it does for a plain ASCII file.
                    string calculatedmd5 = ComputeMd5Hash(File.ReadAllText(localpath + "\\" + attrboolsubsidy.Value));
                    // Both sides are lowercased because ComputeMd5Hash returns uppercase hex while
                    // the XML may use either case.
                    if (!calculatedmd5.ToLower().Equals(attrbooldefaultlockcode.Value.ToLower()))
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("Fastboot MD5 {0} does not match calculated MD5 {1}", attrbooldefaultlockcode.Value.ToLower(), calculatedmd5.ToLower()), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyNvmMfileHashMissmatch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }

                if (attrboolsubsidy != null && !string.IsNullOrEmpty(attrboolsubsidy.Value))
                {
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", attrboolsubsidy.Value);
                    var subsidylines = File.ReadAllLines(localpath + "\\" + attrboolsubsidy.Value);

                    // An empty command file is a pass. It records UnitIsNotLocked and the "empty
                    // file" component version, and sends no commands.
                    if (subsidylines == null || subsidylines.Count() == 0)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("SubsidyNvm file {0} is empty, no subsidy lock required", localpath + "\\" + attrboolsubsidy.Value), TraceEventType.Information, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.NoError;
                        parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked;
                        CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "empty file");
                        return ret;
                    }
                    // This value stays in place if a later check or send fails. Only a run where
                    // every command succeeds replaces it with a lock type.
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked;
                    // Each source line, including empty ones, is copied to the same position. As a
                    // result, updatedlines always ends up fully populated and in the same order as
                    // the file.
                    string[] updatedlines = new string[subsidylines.Length];
                    Int32 updatedlineindex = 0;
                    string subsidyline = string.Empty;
                    foreach (string subsidy in subsidylines)
                    {
                        subsidyline = subsidy;
                        // Empty lines are kept here and skipped when sending. A line of spaces is
                        // not empty, so it is treated as a command.
                        if (string.IsNullOrEmpty(subsidy))   //if empty line continue
                        {
                            updatedlines[updatedlineindex++] = subsidy;
                            continue;
                        }
                        // The CK and HCK placeholders have no value source in this test. A file
                        // containing either one fails before any command is sent.
                        Int32 index = subsidy.ToUpper().IndexOf("<CK-");
                        if (index != -1)//not supported by nextest
                        {
                            parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} contains <CK-, not supported by NexTest", localpath + "\\" + attrboolsubsidy.Value);
                            Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                            return ret;
                        }
                        index = subsidy.ToUpper().IndexOf("<HCK-");
                        if (index != -1)//not supported by nextest
                        {
                            parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} contains <HCK-, not supported by NexTest", localpath + "\\" + attrboolsubsidy.Value);
                            Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                            return ret;
                        }

                        // A line such as "...<KD-16>..." needs a 16-byte key. Characters index+1
                        // and index+2 give idnLockCode "KD", and the text between "<KD-" and ">"
                        // gives "16". The check below then requires value to be 32 characters
                        // long.
                        index = subsidy.ToUpper().IndexOf("<KD-");
                        int index2 = -1;
                        if (index != -1)
                        {
                            index2 = subsidy.ToUpper().IndexOf(">", index);
                            if (index2 == -1)
                            {
                                parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} is missing > for <KD-", localpath + "\\" + attrboolsubsidy.Value);
                                Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                                ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                                return ret;
                            }
                            // idnLockCode persists across lines. Once it is set, later lines may
                            // set solcitedresponse, and its presence after the loop proves that
                            // the file contained a KD placeholder.
                            idnLockCode = subsidy.Substring(index + 1, 2);
                            secondpart = subsidy.Substring(index + 4, index2 - (index + 4));
                            try
                            {
                                // int.Parse rejects non-numeric text such as "<KD-x>". Such a line
                                // fails with SubsidyLockCommandFilePathIssue instead of reaching
                                // the catch.
                                kdlength = int.Parse(secondpart);
                            }
                            catch (Exception kdconv)
                            {
                                Logger.LogMessage(LogGroup, methodname, string.Format("parsing error {0}", kdconv.Message), TraceEventType.Error, AddTimeToLogMessage);
                                ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                                parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} has invalid length for KD", localpath + "\\" + attrboolsubsidy.Value);
                                return ret;
                            }
                            if ((value.Length / 2) != kdlength)
                            {
                                Logger.LogMessage(LogGroup, methodname, string.Format("VZW_SUBSIDY_KD key length {0} mis-match NVM command requested {1}", value.Length / 2, kdlength), TraceEventType.Error, AddTimeToLogMessage);
                                ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                                parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} has invalid length for KD", localpath + "\\" + attrboolsubsidy.Value);
                                return ret;
                            }
                            // The whole line is uppercased before the placeholder is replaced, and
                            // value is inserted unchanged. Replace swaps every identical
                            // placeholder on the line, although only the first one's length was
                            // checked.
                            subsidyline = subsidy.ToUpper().Replace("<KD-" + secondpart + ">", value);
                        }
                        else if (!string.IsNullOrEmpty(idnLockCode) &&
                            idnLockCode.ToUpper().Equals("KD") &&
                            subsidy.ToUpper().StartsWith("802162EA") &&
                            subsidy.ToUpper().Contains("802162EA"))
                        {
                            // The else branch means the KD line itself is never examined here.
                            // Only later lines starting with "802162EA" are, and the last such
                            // line wins. Characters 10–11 are the sixth byte: for "802162EA0102…"
                            // the result is "02", which maps to UnitIsServiceProviderLocked below.
                            solcitedresponse = subsidy.Substring(10, 2);
                        }
                        updatedlines[updatedlineindex++] = subsidyline;


                    }
                    // The file must contain at least one `<KD-n>` placeholder. Without one,
                    // nothing is sent.
                    if (string.IsNullOrEmpty(idnLockCode))
                    {
                        parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} does not contains VZW_SUBSIDY_KD type", localpath + "\\" + attrboolsubsidy.Value);
                        Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockCommandFilePathIssue;
                        return ret;
                    }

                    Logger.LogMessage(LogGroup, methodname, string.Format("Send VZW KD Subsidy Lock commands"), TraceEventType.Information, AddTimeToLogMessage);
                    subsidyline = string.Empty;
                    foreach (string line in updatedlines)
                    {
                        // The assignment inside the condition also makes subsidyline the current
                        // line used below.
                        if (string.IsNullOrEmpty(subsidyline = line))
                            continue;
                        // The header is taken from the fixed start of the line: "802162EA…" gives
                        // "80", "21" and "62EA". These fields must be set before sending, because
                        // the parsers compare the reply against them.
                        CMD_CODE = subsidyline.Substring(0, 2);
                        SUBSYS_ID = subsidyline.Substring(2, 2);
                        SUBSYS_CMD_CODE = subsidyline.Substring(4, 4);

                        ret = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata,
                                                              CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
                                                              CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed, subsidyline, qcomRawCommand);
                        if (ret != (int)CfcNexTestErrorCodes.NoError)
                        {
                            return ret;
                        }


                        // Exactly one response means only the immediate reply arrived, so the
                        // delayed reply is read separately. With two or more responses,
                        // SendAndEvaluateSolcitedResponse has already checked the last one as the
                        // delayed reply.
                        if (qcomRawCommand.ResponseDataList.Count() - 1 == 0)
                        {
                            ret = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, 
                                CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed, qcomRawCommand);
                            if (ret != (int)CfcNexTestErrorCodes.NoError)
                            {
                                return ret;
                            }
                        }
                    }

                    // solcitedresponse starts as string.Empty rather than null, so this branch
                    // always runs. When no "802162EA" line followed the KD line, the empty string
                    // falls to the default case and the result is UnitIsLockedForOtherLocks.
                    if (solcitedresponse!=null)
                    {
                        switch (solcitedresponse)
                        {
                            case "00":
                                parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNWSCPLocked;
                                break;
                            case "02":
                                parametricdata.ResultReading = (double)PreConditionEnum.UnitIsServiceProviderLocked;
                                break;
                            default:
                                parametricdata.ResultReading = (double)PreConditionEnum.UnitIsLockedForOtherLocks;
                                break;
                        }
                    }
                    
                }
                else
                {
                    // This is reached only when the name attribute is absent and
                    // IsSubsdiyNVMFileMandatory is false. It is still a pass, with FileMissing
                    // recorded.
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "not defined");
                    parametricdata.ResultReading = (double)PreConditionEnum.FileMissing;
                    Logger.LogMessage(LogGroup, methodname, string.Format("SUBSIDY_NVM_FROM_XML is not defined"), TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown anywhere in the run is logged here together with its stack
                // trace. Only ex.Message goes into ErrorMessage, and ret is set to
                // TestThrewException.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.TestThrewException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }

    }
}
