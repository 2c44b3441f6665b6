/*
 * Runs one test that sends the raw command text 802164ea on a port and checks the reply fields
 * against expected values. Execute stores the expected command code, subsystem id and subsystem
 * command code in fields. SendAndEvaluateSolcitedResponse then sends the command and chooses which
 * captured reply to parse. The two parse methods compare fixed-position hex fields of a reply with
 * those stored values. If only the immediate reply was captured, SendAndEvaluateUnSolcitedResponse
 * reads the delayed one on the same QualcommRawCommand. Failures return a CfcNexTestErrorCodes
 * value with text in parametricdata.ErrorMessage, and Execute turns any exception into
 * UnhandledExceptionError.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Reflection;


    using CfcNexTest.DataAccess;

    using QualcommCommands;



    using testcommandsharp;

    /// <summary>
    /// Instance fields are shared state across the methods below, so the parse methods depend on
    /// Execute having set CMD_CODE, SUBSYS_ID and SUBSYS_CMD_CODE before any send or parse runs.
    /// </summary>
    [Test(Code = "SYSLST", Name = "SYNC_SUBSIDY_LOCK_STATE_8992",
        Group = "SUBSIDY_LOCK",
        Description = "sync the subsidy lock is clean up ")]
    public class SyncSubsidyLockFinalStatus8992FTM : BaseTest
    {
        #region Fields
        /// <summary>
        /// Evaluates to the class name, SyncSubsidyLockFinalStatus8992FTM, because the field
        /// initializer runs inside the constructor, whose declaring type is this class; every log
        /// message in the class uses it as the group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Nothing in this class assigns it after initialization, so
        /// SendAndEvaluateUnSolcitedResponse always reports success for the delayed reply, even
        /// when its checks fail.
        /// </summary>
        private bool IgnoreParseUnSolicitedRspErr = true;
        /// <summary>
        /// Expected reply characters 0-1; Execute sets it to 80 before the first send, and both
        /// parse methods and every error message read it.
        /// </summary>
        protected string CMD_CODE = string.Empty;

        /// <summary>
        /// Expected reply characters 2-3, compared after ToUpper on both sides.
        /// </summary>
        protected string SUBSYS_ID = string.Empty;

        /// <summary>
        /// Expected reply characters 4-7, compared case-insensitively, so "64ea" matches a reply
        /// carrying "64EA".
        /// </summary>
        protected string SUBSYS_CMD_CODE = string.Empty;

        /// <summary>
        /// These copies of the last reply's fields (characters 8-15, 16-19 and 20-23) are written
        /// by the send methods before parsing; the parse methods read the reply text again rather
        /// than these fields.
        /// </summary>
        protected string CMD_STATUS = string.Empty;

        protected string CMD_COUNTER = string.Empty;

        protected string RESP_TYPE = string.Empty;

        /// <summary>
        /// Holds reply characters 24-31, and is filled only when a reply is handled as the delayed
        /// one, since the single-reply branch never reads that range.
        /// </summary>
        protected string STATUS = string.Empty;
        #endregion

        #region Properties
        private string LogGroup { get { return this.loggroup; } }

        #endregion

        #region Methods
        /// <summary>
        /// constructor
        /// </summary>
        public SyncSubsidyLockFinalStatus8992FTM()
            : base()
        {
        }

        /// <summary>
        /// Returns 0 on pass or a CfcNexTestErrorCodes value. The command is sent and its reply
        /// checked; if exactly one reply was captured, a second read waits for the delayed reply
        /// and checks it; if two or more were captured, the last was already checked as the delayed
        /// reply and no extra read is made.
        /// </summary>
        public override int Execute(
            string testname,
            int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var LogFunction = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, LogFunction, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // Starts as UnknownError and is overwritten by each step's result, or by
            // UnhandledExceptionError in the catch.
            var ErrorCode = (int)CfcNexTestErrorCodes.UnknownError;

            // One command object serves both the send and the later read, so the size of its
            // ResponseDataList after the send decides whether the delayed read is needed.
            QualcommRawCommand qcomRawCommand = new QualcommRawCommand();
            try
            {
                // These three values must match the parts of the command text passed below,
                // because the reply header is checked against them: 80, 21 and 64ea joined give
                // 802164ea.
                this.CMD_CODE = "80";
                this.SUBSYS_ID = "21";
                this.SUBSYS_CMD_CODE = "64ea";
                ErrorCode = this.SendAndEvaluateSolcitedResponse(
                    portNumber,
                    ref parametricdata,
                    CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
                    CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed,
                    "802164ea",
                    qcomRawCommand);
                // A nonzero result from the send step is returned unchanged; the finally block
                // still logs the exit message.
                if (0 != ErrorCode)
                {
                    return ErrorCode;
                }
                
                // check if any unsolicited responses are pending to be received....
                if ((qcomRawCommand.ResponseDataList.Count - 1) == 0)
                {
                    // Reached only when exactly one reply was captured (Count - 1 == 0). With
                    // Count 0 the send step has already thrown on ResponseDataList[0]. With two or
                    // more replies the delayed one was parsed during the send step, so this block
                    // and its success log are skipped and ErrorCode stays 0.
                    ErrorCode = this.SendAndEvaluateUnSolcitedResponse(
                    portNumber,
                    ref parametricdata,
                    CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed,
                    qcomRawCommand);
                    if (0 != ErrorCode)
                    {
                        return ErrorCode;
                    }
                    Logger.LogMessage(this.LogGroup, LogFunction, string.Format("sync subsidy lock clean up is successful", Array.Empty<object>()), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (Exception e)
            {
                // The helper methods have no catch of their own, so this handles, for example,
                // ArgumentOutOfRangeException from Substring on a reply shorter than the offsets
                // read, or FormatException from Convert.ToInt64 on non-digit text.
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("Exception raised", Array.Empty<object>()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                var Msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, LogFunction, Msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                // Replaces any message a parse method wrote earlier with the exception text.
                parametricdata.ErrorMessage = e.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, LogFunction, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return ErrorCode;
        }

        /// <summary>
        /// Reverses the order of every character; paired with ByteSwapString it flips the byte
        /// order of a hex field.
        /// </summary>
        protected string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Swaps each adjacent pair of characters, so the input must have even length; with an odd
        /// length, charArray[i + 1] indexes past the end on the last pass and throws
        /// IndexOutOfRangeException. Example for the reply type field: "0100" is reversed to
        /// "0010", and the swap gives "0001", so the bytes change order while each byte keeps its
        /// two digits in order.
        /// </summary>
        protected string ByteSwapString(string s)
        {
            char[] charArray = s.ToCharArray();
            char temp;
            for (int i = 0; i < charArray.Length; i += 2)
            {
                temp = charArray[i];
                charArray[i] = charArray[i + 1];
                charArray[i + 1] = temp;
            }
            return new string(charArray);
        }

        /// <summary>
        /// Sends data on the FTM interface, then parses one captured reply. Returns 0,
        /// CurrentSendErrorCode when the transport result is nonzero, or CurrentReceiveErrorCode
        /// from a failed parse. Exceptions pass through to the caller, and the finally block only
        /// logs.
        /// </summary>
        internal int SendAndEvaluateSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentSendErrorCode, CfcNexTestErrorCodes CurrentReceiveErrorCode, string data, QualcommRawCommand qcomRawCommand)
        {
            var Stat = (int)CfcNexTestErrorCodes.UnknownError;
            var LogFunction = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, LogFunction, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                Stat = qcomRawCommand.Execute(data, portNumber, SetProductAttributes.FtmInterfaceType,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A nonzero transport result skips all parsing; the raw value goes to the log
                // before Stat is replaced.
                if (0 != Stat)
                {
                    Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} "
                    , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, Stat), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // Stat is replaced first, so Enum.GetName in the message below gives the name
                    // of the send error code.
                    Stat = (int)CurrentSendErrorCode;
                    parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                        string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} "
                    , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, Stat));
                    return (Stat);
                }

                // With more than one reply, only the last entry is checked, using the
                // delayed-reply rules; for Count 2, that is index 1. Earlier entries, including
                // the immediate reply, are not checked on this path.
                if (qcomRawCommand.ResponseDataList.Count > 1)
                {
                    int UnSolicitedRsp = qcomRawCommand.ResponseDataList.Count - 1;
                    this.CMD_STATUS = qcomRawCommand.ResponseDataList[UnSolicitedRsp].Substring(8, 8);
                    this.CMD_COUNTER = qcomRawCommand.ResponseDataList[UnSolicitedRsp].Substring(16, 4);
                    this.RESP_TYPE = qcomRawCommand.ResponseDataList[UnSolicitedRsp].Substring(20, 4);
                    this.STATUS = qcomRawCommand.ResponseDataList[UnSolicitedRsp].Substring(24, 8);

                    Stat = this.ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[UnSolicitedRsp], ref parametricdata, CurrentReceiveErrorCode);
                }
                else
                {
                    // A single reply is taken as the immediate reply. An empty list makes
                    // ResponseDataList[0] throw ArgumentOutOfRangeException, which reaches the
                    // catch in Execute.
                    this.CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                    this.CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                    this.RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
                    Stat = this.ParseSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);
                }
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, LogFunction, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return Stat;
        }

        /// <summary>
        /// Checks an immediate reply in a fixed order and returns CurrentReceiveErrorCode at the
        /// first failed check, with a message built from the enum name and the compared fields;
        /// returns 0 if every check passes. The reply must be at least 24 characters long, since
        /// characters 20-23 are read.
        /// </summary>
        internal int ParseSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            var Stat = 0;
            var LogFunction = MethodBase.GetCurrentMethod().Name;

            #region MANDATORY Reponse status verification
            // Offsets count characters, two per byte: 0-1 is the command code, 2-3 the subsystem
            // id and 4-7 the subsystem command code. Case is ignored because both sides go through
            // ToUpper.
            if (!this.CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            if (!this.SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            if (!this.SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            // Characters 20-23 hold the response type in reversed byte order. "0000" stays "0000",
            // which converts to 0 and passes as IMMEDIATE_RESPONSE; "0100" becomes "0001", which
            // converts to 1 and fails this check.
            if (Convert.ToInt64(this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE))
            {

                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
                return Stat;
            }

            // Characters 8-15 hold the command status. Convert.ToInt64 reads the text in base 10,
            // so "00000000" gives 0 and passes, and any other digit string fails; characters 16-19
            // are never checked.
            if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} "
                    , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(8, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} "
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
                return Stat;
            }

            #endregion

            return Stat;
        }

        /// <summary>
        /// Uses the same order of checks as ParseSolicitedResponse, but requires the delayed
        /// response type and a zero final status at characters 24-31, so the reply must be at least
        /// 32 characters long.
        /// </summary>
        internal int ParseUnSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
        {
            var Stat = 0;
            var LogFunction = MethodBase.GetCurrentMethod().Name;

            #region MANDATORY Reponse status verification
            // This comparison has no ToUpper, so case counts here; the expected value 80 has no
            // letters, so the outcome is the same.
            if (!this.CMD_CODE.Equals(responseData.Substring(0, 2)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            if (!this.SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            if (!this.SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
                return Stat;
            }

            // Requires type 1: "0100" is reversed to "0010", swapped to "0001", and converts to 1,
            // which matches DELAYED_RESPONSE; "0000" converts to 0 and fails.
            if (Convert.ToInt64(this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.DELAYED_RESPONSE))
            {

                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}"
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, this.ByteSwapString(this.ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
                return Stat;
            }

            if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} "
                    , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(8, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} "
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
                return Stat;
            }

            // The last check: characters 24-31 must read as 0 in base 10, the same way as the
            // command status at characters 8-15.
            if (Convert.ToInt64(responseData.Substring(24, 8)) != 0)
            {
                Logger.LogMessage(this.LogGroup, LogFunction, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} "
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(24, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                Stat = (int)CurrentReceiveErrorCode;
                parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Stat),
                    string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} STATUS= {3} "
                , this.CMD_CODE, this.SUBSYS_ID, this.SUBSYS_CMD_CODE, responseData.Substring(24, 8)));
                return Stat;
            }
            #endregion

            return Stat;
        }

        /// <summary>
        /// Reads the delayed reply into the same command object and checks entry 0 of its
        /// ResponseDataList. An empty list or a reply shorter than 32 characters throws, and the
        /// exception reaches Execute.
        /// </summary>
        internal int SendAndEvaluateUnSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode, QualcommRawCommand qcomRawCommand)
        {
            var Stat = 0;
            var LogFunction = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, LogFunction, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // 15 * 1000 gives a total read timeout of 15000 ms.
                var readTotalTimeoutInMS = 15 * 1000;
                qcomRawCommand.ExecuteAsynchronousRead(portNumber, 128, readTotalTimeoutInMS);
                this.CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
                this.CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
                this.RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
                this.STATUS = qcomRawCommand.ResponseDataList[0].Substring(24, 8);
                Stat = this.ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);
                // Because the flag is true, Stat is forced to 0 whatever the parse returned, so
                // Execute passes even when the delayed reply fails. Any failure text the parse
                // wrote stays in parametricdata.ErrorMessage.
                if (this.IgnoreParseUnSolicitedRspErr)
                {
                    Logger.LogMessage(this.LogGroup, LogFunction, "ignore errors from ParseUnSolicitedResponse", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    Stat = 0;
                }
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, LogFunction, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return Stat;
        }

        #endregion

        #region ENUMS

        /// <summary>
        /// the result that would be delivered
        /// through a response from Card Mode
        /// FTM Mode
        /// </summary>
        protected enum RESP_TYPE_OPTIONS
        {
            /// <summary>
            /// The reply type is compared to this enum through Convert.ToInt64, which gives 0 for
            /// IMMEDIATE_RESPONSE and 1 for DELAYED_RESPONSE.
            /// </summary>
            IMMEDIATE_RESPONSE = 0x00,

            DELAYED_RESPONSE = 0x01
        }

        /// <summary>
        /// Names the status codes 0x00 through 0x1B; the status checks above compare with the
        /// number 0 directly, which equals MMGSDI_SUCCESS.
        /// </summary>
        protected enum STATUS_RESULTS
        {
            MMGSDI_SUCCESS = 0x00000000,

            MMGSDI_INCORRECT_PARAMS = 0x00000001,

            MMGSDI_CMD_QUEUE_FULL = 0x00000002,

            MMGSDI_ERROR = 0x00000003,

            MMGSDI_ACCESS_DENIED = 0x00000004,

            MMGSDI_NOT_FOUND = 0x00000005,

            MMGSDI_INCOMPAT_PIN_STATUS = 0x00000006,

            MMGSDI_INCORRECT_CODE = 0x00000007,

            MMGSDI_CODE_BLOCKED = 0x00000008,

            MMGSDI_INCREASE_IMPOSSIBLE = 0x00000009,

            MMGSDI_NOT_SUPPORTED = 0x0000000A,

            MMGSDI_NOT_INIT = 0x0000000B,

            MMGSDI_SUCCESS_BUT_ILLEGAL_SIM = 0x0000000C,

            MMGSDI_AUTH_ERROR_INCORRECT_MAC = 0x0000000D,

            MMGSDI_AUTH_ERROR_GSM_CNTXT_NOT_SUP = 0x0000000E,

            MMGSDI_SIM_TECHNICAL_PROBLEMS = 0x0000000F,

            MMGSDI_NO_EF_SELECTED = 0x00000010,

            MMGSDI_EF_INCONSISTENT = 0x00000011,

            MMGSDI_ERROR_NO_EVENT_NEEDED = 0x00000012,

            MMGSDI_PIN_NOT_INITIALIZED = 0x00000013,

            MMGSDI_UNKNOWN_INST_CLASS = 0x00000014,

            MMGSDI_WARNING_NO_INFO_GIVEN = 0x00000015,

            MMGSDI_WARNING_POSSIBLE_CORRUPTION = 0x00000016,

            MMGSDI_INCORRECT_LENGTH = 0x00000017,

            MMGSDI_UIM_CMD_TIMEOUT = 0x00000018,

            MMGSDI_CODE_PERM_BLOCKED = 0x00000019,

            MMGSDI_REFRESH_SUCCESS = 0x0000001A,

            MMGSDI_REFRESH_IN_PROGRESS = 0x0000001B,
        }
        #endregion
    }
}
