/*
 * Runs a modem test that reads a subsidy-lock command file named in a flashing XML package, fills
 * each <CK-n> placeholder with a newly generated key, stores those keys in the unit data or a
 * remote store, and then sends every command line to the modem over the FTM interface. Execute
 * drives the whole path. It finds the XML, checks the command file against the MD5 attribute, and
 * builds the rewritten lines. It then hands the keys to UpLoadThePassCode before any line is sent,
 * and sends the lines one at a time. Before each send, Execute stores the expected command code,
 * subsystem id and subcommand in instance fields, and the send-and-evaluate methods compare the
 * modem's reply against them, so these fields must be set first. Each reply is checked as an
 * immediate acknowledgement and, where one is expected, as a delayed reply; the first mismatch
 * returns the caller-supplied error code and fills the parametric error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CfcNexTest.DataAccess;
using EllaNo;
using IMoto;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Security.Cryptography;


using CfcNexTest.Data;

namespace CfcNexTest.Tests
{
	/// <summary>
	/// test sends a set of subsidy lock commands stored in an file to the modem
	/// </summary>
	[Test(Code = "PSUNNC", Name = "PROGRAM_SUBSIDY_NVM_NXT", Group = "MODEM", CqaGroup = "Power Up", Description = "sends a series of subsidy lock commands from a file")]
	[OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
	[OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]

	public class ProgramSubsidyNvmFileUsingNexTestGenLockcodeFTM : BaseTest
    {

		#region Install_SetUp_TearDown
		/// <summary>
		/// Class name, obtained by reflection, used as the log group for every message this class
		/// writes.
		/// </summary>
		private string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		/// <summary>
		/// Expected header of the command being sent. Execute sets these from each line before
		/// sending it, and the parse methods compare replies against them and put them in every
		/// error text.
		/// </summary>
		protected string CMD_CODE = string.Empty;
		protected string SUBSYS_ID = string.Empty;
		protected string SUBSYS_CMD_CODE = string.Empty;
		/// <summary>
		/// Fields of the most recent reply, copied from fixed character offsets by the two
		/// send-and-evaluate methods before the reply is parsed.
		/// </summary>
		protected string CMD_STATUS = string.Empty;
		protected string CMD_COUNTER = string.Empty;
		protected string RESP_TYPE = string.Empty;
		protected string STATUS = string.Empty;

		/// <summary>
		/// Static cache from file text to its MD5 hex string. It is shared by all instances and
		/// guarded by _genericlock.
		/// </summary>
		private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
		/// <summary>
		/// Guards every read and write of computedmd5hash; the hashing itself runs outside this
		/// lock.
		/// </summary>
		private static readonly object _genericlock = new object();

		#endregion

		#region Enums

		/// <summary>
		/// Execute writes these values to parametricdata.ResultReading. It uses FileMissing when
		/// the package names no command file, UnitIsNotLocked for an empty file or before any line
		/// is sent, and one of the three lock values after each line the modem accepts.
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
			UnitIsLockedForOtherLocks = 9,
		}

		/// <summary>
		/// Decoded response-type values. ParseSolicitedResponse requires IMMEDIATE_RESPONSE in the
		/// reply's response-type field, and ParseUnSolicitedResponse requires DELAYED_RESPONSE.
		/// </summary>
		protected enum RESP_TYPE_OPTIONS : int
		{
			IMMEDIATE_RESPONSE = 0,
			DELAYED_RESPONSE = 1,
		}

		protected enum STATUS_RESULTS : int
		{
			MMGSDI_SUCCESS = 0,
			MMGSDI_INCORRECT_PARAMS = 1,
			MMGSDI_CMD_QUEUE_FULL = 2,
			MMGSDI_ERROR = 3,
			MMGSDI_ACCESS_DENIED = 4,
			MMGSDI_NOT_FOUND = 5,
			MMGSDI_INCOMPAT_PIN_STATUS = 6,
			MMGSDI_INCORRECT_CODE = 7,
			MMGSDI_CODE_BLOCKED = 8,
			MMGSDI_INCREASE_IMPOSSIBLE = 9,
			MMGSDI_NOT_SUPPORTED = 10,
			MMGSDI_NOT_INIT = 11,
			MMGSDI_SUCCESS_BUT_ILLEGAL_SIM = 12,
			MMGSDI_AUTH_ERROR_INCORRECT_MAC = 13,
			MMGSDI_AUTH_ERROR_GSM_CNTXT_NOT_SUP = 14,
			MMGSDI_SIM_TECHNICAL_PROBLEMS = 15,
			MMGSDI_NO_EF_SELECTED = 16,
			MMGSDI_EF_INCONSISTENT = 17,
			MMGSDI_ERROR_NO_EVENT_NEEDED = 18,
			MMGSDI_PIN_NOT_INITIALIZED = 19,
			MMGSDI_UNKNOWN_INST_CLASS = 20,
			MMGSDI_WARNING_NO_INFO_GIVEN = 21,
			MMGSDI_WARNING_POSSIBLE_CORRUPTION = 22,
			MMGSDI_INCORRECT_LENGTH = 23,
			MMGSDI_UIM_CMD_TIMEOUT = 24,
			MMGSDI_CODE_PERM_BLOCKED = 25,
			MMGSDI_REFRESH_SUCCESS = 26,
			MMGSDI_REFRESH_IN_PROGRESS = 27,
		}

		#endregion

		#region Properties

		/// <summary>
		/// When false, a package without the subsidy-lock name attribute is not an error and ends
		/// with the FileMissing reading. A package without the MD5 attribute then simply skips the
		/// hash check.
		/// </summary>
		[TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
		public bool IsSubsdiyNVMFileMandatory { get; set; }

		/// <summary>
		/// Set at the start of Execute so that progress messages from the file copy carry the right
		/// port.
		/// </summary>
		private int PortNumber { get; set; }

		#endregion
		#region Operations

		/// <summary>
		/// send the delegate to display message on ui
		/// </summary>
		/// <param name="message"></param>
		private void DisplyMessageFromCopyFileHelper(string message)
		{
			// Forwards progress text from the file copy; with no handler attached, the message is
			// dropped.
			if (this.UpdateTestProgress != null)
			{
				this.UpdateTestProgress((int)this.PortNumber, message);
			}

		}

		/// <summary>
		/// Reverses the string in C#
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		protected string ReverseString(string s)
		{
			// Reverses character by character, e.g. "1234" becomes "4321". Used together with
			// ByteSwapString to reverse the byte order of a hex field.
			var charArray = s.ToCharArray();
			Array.Reverse(charArray);
			return new string(charArray);
		}


		/// <summary>
		/// swap the string in C#
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		protected string ByteSwapString(string s)
		{
			// Swaps each adjacent pair, e.g. "4321" becomes "3412". The input must have even
			// length, or the last pass reads past the end and throws; the only callers pass
			// four-character fields.
			var charArray = s.ToCharArray();

			for (int i = 0; i < charArray.Length; i = i + 2)
			{
				var temp = charArray[i];
				charArray[i] = charArray[i + 1];
				charArray[i + 1] = temp;
			}

			return new string(charArray);

		}
		/// <summary>
		/// Sends one command line and checks its first reply. Returns 0 on success,
		/// CurrentSendErrorCode when the transport call fails, or the parse result, which is
		/// CurrentReceiveErrorCode on the first mismatch.
		/// </summary>
		internal int SendAndEvaluateSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentSendErrorCode, CfcNexTestErrorCodes CurrentReceiveErrorCode, string data, QualcommCommands.QualcommRawCommand qcomRawCommand)
		{

			int Errorcode = (int)testExceptions.TEST_EXCUTION_PROGRAM_ERROR;
			string methodName = MethodBase.GetCurrentMethod().Name;
			BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			try
			{
				Errorcode = qcomRawCommand.Execute(data, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);


				// The log line still shows the raw transport result, but Errorcode is replaced
				// before the error message is built, so the message shows CurrentSendErrorCode
				// instead.
				if (Errorcode != 0)
				{
					BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, Errorcode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
					Errorcode = (int)CurrentSendErrorCode;
					parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, Errorcode));
					return Errorcode;
				}


				// The first list entry is the acknowledgement. When more entries arrived, only the
				// last one is checked, and it is checked as a delayed reply; the acknowledgement
				// and any entries in between are not parsed here.
				if (qcomRawCommand.ResponseDataList.Count > 1)
				{
					int outerindex = qcomRawCommand.ResponseDataList.Count - 1;   //the first data is acknowledgement
					// Layout by character offset in the hex reply: 0–1 command code, 2–3 subsystem
					// id, 4–7 subsystem command code, 8–15 command status, 16–19 counter, 20–23
					// response type, 24–31 status. Each byte takes two characters, and a reply too
					// short for an offset makes Substring throw.
					CMD_STATUS = qcomRawCommand.ResponseDataList[outerindex].Substring(8, 8);
					CMD_COUNTER = qcomRawCommand.ResponseDataList[outerindex].Substring(16, 4);
					RESP_TYPE = qcomRawCommand.ResponseDataList[outerindex].Substring(20, 4);
					STATUS = qcomRawCommand.ResponseDataList[outerindex].Substring(24, 8);
					Errorcode = ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[outerindex], ref parametricdata, CurrentReceiveErrorCode);

				}
				else
				{
					// With a single entry, only the acknowledgement is checked, as an immediate
					// reply, and STATUS is not updated. Execute sees the count of one and reads
					// the delayed reply separately. An empty list makes the index throw, which
					// Execute's catch turns into a program error.
					CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
					CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
					RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
					Errorcode = ParseSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);
				}


			}
			finally
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			}
			return Errorcode;
		}


		/// <summary>
		/// Checks an immediate reply in this order: command code, subsystem id and subcommand must
		/// match the expected fields, the decoded response type must be IMMEDIATE_RESPONSE, and the
		/// command status must be zero. The first failure sets the receive error code and a message
		/// naming the expected and actual values.
		/// </summary>
		internal int ParseSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			int Errorcode = 0;
			string methodName = MethodBase.GetCurrentMethod().Name;


			if (!CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));

				return Errorcode;
			}

			if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return Errorcode;

			}

			if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return Errorcode;

			}

			// The field holds two bytes as four hex characters, and reversing then swapping pairs
			// reverses their byte order. For example, "0100" reverses to "0010", swaps to "0001"
			// and parses as 1. An immediate reply must decode to 0.
			if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE))
			{


				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
				return Errorcode;
			}

			// Convert.ToInt64 reads the status text as decimal, so only a field that parses to
			// zero passes. A field containing hex letters throws instead, and that exception ends
			// in Execute's catch.
			if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
				return Errorcode;

			}

			return Errorcode;

		}

		/// <summary>
		/// computes the MD5 hash for the contents
		/// </summary>
		/// <param name="contents">string contents</param>
		/// <returns>the computed MD5 hash for the contents</returns>
		public static string ComputeMd5Hash(string contents)
		{
			// The cache is keyed by the full text, so repeated checks of the same command file
			// skip rehashing. Nothing in this class removes entries, so the dictionary only grows.
			lock (_genericlock)
			{
				if (computedmd5hash.ContainsKey(contents))
				{
					return computedmd5hash[contents];
				}
			}

			// Hashing runs outside the lock, so two threads may hash the same text at the same
			// time; the second ContainsKey check below stops the later Add from throwing. The
			// bytes come from the system default encoding.
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(contents));
			// BitConverter gives uppercase pairs joined by dashes, e.g. bytes 0x0A, 0xFF become
			// "0A-FF" and then "0AFF". Execute compares the result without regard to case.
			string singlehash = BitConverter.ToString(hash).Replace("-", "");
			try
			{
				lock (_genericlock)
				{
					if (!computedmd5hash.ContainsKey(contents))
					{
						computedmd5hash.Add(contents, singlehash);
					}
				}
			}
			catch (Exception)
			{ }
			return singlehash;

		}

		/// <summary>
		/// Checks a delayed reply in the same order as ParseSolicitedResponse, but the response
		/// type must decode to DELAYED_RESPONSE, and a final check requires the status field at
		/// offsets 24–31 to be zero. The first failing check sets the receive error code and
		/// message and returns; 0 means every check passed.
		/// </summary>
		internal int ParseUnSolicitedResponse(string responseData, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			int Errorcode = 0;
			string methodName = MethodBase.GetCurrentMethod().Name;


			// Like the other field checks, this comparison ignores case, so a command file line
			// in lower-case hex matches an upper-case reply.
			if (!CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(0, 2)))
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return Errorcode;

			}

			if (!SUBSYS_ID.ToUpper().Equals(responseData.ToUpper().Substring(2, 2)))
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return Errorcode;

			}

			if (!SUBSYS_CMD_CODE.ToUpper().Equals(responseData.ToUpper().Substring(4, 4)))
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return Errorcode;

			}

			// The decoded response type must equal DELAYED_RESPONSE, i.e. decode to 1, as the
			// field "0100" does.
			if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != Convert.ToInt64(RESP_TYPE_OPTIONS.DELAYED_RESPONSE))
			{


				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE=  {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
				return Errorcode;
			}

			if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
			{

				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
				return Errorcode;

			}

			// The status field is read as decimal, like CMD_STATUS, so only a value that parses to
			// zero passes.
			if (Convert.ToInt64(responseData.Substring(24, 8)) != 0)
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

				// An exact, case-sensitive match on this status text adds one log line reporting
				// the unit as already locked. The returned code is the same as for any other
				// nonzero status.
				if (responseData.Substring(24, 8).Equals("06000000"))
				{
					BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Device is already subsidy locked, run datablock test to unlock"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				}
				Errorcode = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = string.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode), string.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} STATUS= {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)));
				return Errorcode;

			}

			return Errorcode;

		}

		/// <summary>
		/// Used when the only response so far is the acknowledgement. It reads again and parses
		/// entry 0 of the response list as a delayed reply. Exceptions from the read or from
		/// indexing reach Execute, and the finally only logs the exit.
		/// </summary>
		internal int SendAndEvaluateUnSolcitedResponse(int portNumber, ref ParametricDataStruct parametricdata, CfcNexTestErrorCodes CurrentReceiveErrorCode, QualcommCommands.QualcommRawCommand qcomRawCommand)
		{

			string methodName = MethodBase.GetCurrentMethod().Name;
			BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			try
			{



				qcomRawCommand.ExecuteAsynchronousRead(portNumber, (byte)128, 15000);

				CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
				CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
				RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
				STATUS = qcomRawCommand.ResponseDataList[0].Substring(24, 8);
				return ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[0], ref parametricdata, CurrentReceiveErrorCode);


			}
			finally
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			}

		}

		/// <summary>
		/// upload the lockcode to UPD server
		/// </summary>
		/// <param name="lockcode"></param>
		/// <param name="parametricdata"></param>
		/// <returns></returns>
		private int UpLoadThePassCode(string lockcode, ref ParametricDataStruct parametricdata)
		{
			// Called by Execute only for an empty command file, with a literal code. It returns
			// the last recorded step result, or an early error code from the distribute, collect
			// or compare steps.
			int Errorcode = 0;
			string methodName = MethodBase.GetCurrentMethod().Name;
			string passcode_column_name = "SUBSIDY_LOCK_GSM_NWSCP";

			BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			// There are three paths. With a data manager and a local connector (StationSetup also
			// set), the code is only stored locally. With a data manager in any other mode, it is
			// distributed and read back for comparison. Without a data manager, it is sent through
			// the CyvaTec calls.
			if (this.DataManager != null)
			{
				if (StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
				{
					// for local mode during gold unit run, we do not upload the lockcode to business server
					BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("skipping uploading of nwscp to business system"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
					// Local mode writes only the NWSCP column and the GNPO LOCK entry. No
					// distribute or read-back happens, so the method returns the result of this
					// column write.
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

					//for this application we need to store the lock codes in the gnpo file
					//so that they can be picked up by other stations and applications
					CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcode);
				}
				else
				{
					// Each SetUnitDataSetData call overwrites Errorcode, so an earlier failure is
					// not kept once a later call succeeds. Only the distribute, collect and
					// compare steps below return early.
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
					//send and store the parameteric data to make sure we are in sink
					string messageOut = string.Empty;
					// The data set, now holding the new code, is distributed before the read-back
					// below, because the comparison expects the collected value to equal the code
					// just written.
					if (!this.DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out messageOut))
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("distribute nwscp failed for reason : {0}", messageOut), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataDistributeFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}

					// The read-back request is keyed by protocol and order number from order info,
					// plus the unit's IMEI, MEID, TRACK_ID and MSN as read from the unit data.
					CfcKeyValueList validateData = new CfcKeyValueList();
					validateData.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
					validateData.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
					//get the unit identifiers
					string imei = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
					string meid = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
					string track_id = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);
					string msn = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
					validateData.KeyValueList.Add("IMEI", imei);
					validateData.KeyValueList.Add("MEID", meid);
					validateData.KeyValueList.Add("TRACK_ID", track_id);
					validateData.KeyValueList.Add("MSN", msn);
					// A null result, or one without the NWSCP key, ends with the collection error
					// and carries the message this call wrote.
					CfcKeyValueList collectData = this.DataManager.CollectNwscpValidationData(validateData, out messageOut);
					if (collectData == null || !collectData.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP"))
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("collect nwscp failed for reason : {0}", messageOut), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataCollectionFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}
					string validateLockcode = collectData.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
					// The comparison is exact and case-sensitive, and an empty collected value
					// also fails, so the store must return exactly the code that was generated.
					if (string.IsNullOrEmpty(validateLockcode) || !validateLockcode.Equals(lockcode))
					{
						messageOut = "collect nwscp value does not match phone value";
						BaseTest.Logger.LogMessage(LogGroup, methodName, messageOut, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataValidateFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}
				}



			}
			else
			{
				// Without a data manager, the code is still written to the unit data and then sent
				// through one of two CyvaTec calls. Their results are not checked, so Errorcode
				// stays the result of the column write.
				BaseTest.Logger.LogMessage(LogGroup, methodName, "Uploading SUBSIDY_LOCK_GSM_NWSCP to UPD server", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

				string imei = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
				string track_id = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);

				string pcbaUpdate = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PCB_PROGRAMMING", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out pcbaUpdate);
				// Only the exact lowercase text "yes" selects the PCBA update call. Anything else,
				// including an empty value, takes the UPD path.
				if (pcbaUpdate == "yes")
				{
					const string m_ZENDAZA_ELEMENT_NAME = "IMEI";
					const string m_ELEMENT_TYPE = "I";
					EllaNo.CyvaTec.PcbaSuccessUpdate(imei, m_ZENDAZA_ELEMENT_NAME, m_ELEMENT_TYPE, lockcode, string.Empty, string.Empty);
				}
				else
				{
					// Keyed by data type. The two other subsidy fields are sent as empty strings
					// alongside the new code.
					SortedList<IMoto.UpdDataType, string> Uploadinfo = new SortedList<IMoto.UpdDataType, string>();
					Uploadinfo[IMoto.UpdDataType.BarcodeImei] = imei; //Identifier is IMEI# so pass IMEI# barcode here
					Uploadinfo[IMoto.UpdDataType.SubsidyLockNwscloc] = lockcode;
					Uploadinfo[IMoto.UpdDataType.SubsidyLockIss] = string.Empty;
					Uploadinfo[IMoto.UpdDataType.SubsidyLockGsmSubsidyLock] = string.Empty;

					// A null or whitespace-only track id is left out of the upload.
					if (track_id != null && track_id.Trim() != string.Empty)
					{
						// udpate the trackid only if it is a real track id
						Uploadinfo[IMoto.UpdDataType.TrackId] = track_id;
					}

					EllaNo.CyvaTec.UpdUpdate(imei, Uploadinfo);  //updating Subsidy Lock Key code to server
				}

			}
			BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			return Errorcode;
		}

		#endregion
		/// <summary>
		/// Handles one or two generated codes. The first goes to the NWSCP column; the second, if
		/// present, goes to SSCP, and otherwise SSCP is set to an empty string. Execute calls this
		/// only with a non-empty list, which the ElementAt(0) calls require.
		/// </summary>
		private int UpLoadThePassCode(List<string> lockcodes, ref ParametricDataStruct parametricdata)
		{
			int Errorcode = 0;
			string methodName = MethodBase.GetCurrentMethod().Name;
			string passcode_column_name = "SUBSIDY_LOCK_GSM_NWSCP";
			string passcode_column_name2 = "SUBSIDY_LOCK_GSM_SSCP";

			BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			BaseTest.Logger.LogMessage(LogGroup, methodName, "lockcode[0] generated", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			if (lockcodes.Count > 1)
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, "lockcode[1] generated", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			}
			if (this.DataManager != null)
			{
				if (StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
				{
					// for local mode during gold unit run, we do not upload the lockcode to business server
					BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("skipping uploading of nwscp to business system"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);


					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcodes.ElementAt(0), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					if (lockcodes.Count > 1)
					{
						Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name2, lockcodes.ElementAt(1), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
					else
					{
						Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name2, string.Empty, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}


					//for this application we need to store the lock codes in the gnpo file
					//so that they can be picked up by other stations and applications

					if (lockcodes.Count == 1)
					{
						// The GNPO LOCK entry holds one code, or two codes joined by a single
						// space, e.g. "A1" and "B2" give "A1 B2". With three or more codes,
						// nothing is stored here.
						CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0));
					}
					else if (lockcodes.Count == 2)
					{
						CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0) + " " + lockcodes.ElementAt(1));
					}
				}
				else
				{
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcodes.ElementAt(0), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					if (lockcodes.Count > 1)
					{
						Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name2, lockcodes.ElementAt(1), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
					else
					{
						Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name2, string.Empty, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
					Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
					//send and store the parameteric data to make sure we are in sink
					string messageOut = string.Empty;
					if (!this.DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out messageOut))
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("distribute nwscp failed for reason : {0}", messageOut), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataDistributeFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}

					CfcKeyValueList validateData = new CfcKeyValueList();
					validateData.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
					validateData.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
					//get the unit identifiers
					string imei = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
					string meid = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
					string track_id = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);
					string msn = string.Empty;
					CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
					validateData.KeyValueList.Add("IMEI", imei);
					validateData.KeyValueList.Add("MEID", meid);
					validateData.KeyValueList.Add("TRACK_ID", track_id);
					validateData.KeyValueList.Add("MSN", msn);
					CfcKeyValueList collectData = this.DataManager.CollectNwscpValidationData(validateData, out messageOut);
					// Both keys must be present in the collected data even when only one code was
					// generated. The SSCP value itself is compared only when a second code exists.
					if (collectData == null || !collectData.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP") || !collectData.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_SSCP"))
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("collect nwscp/sscp failed for reason : {0}", messageOut), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataCollectionFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}
					string validateLockcode = collectData.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
					if (string.IsNullOrEmpty(validateLockcode) || !validateLockcode.Equals(lockcodes.ElementAt(0)))
					{
						messageOut = "collect nwscp value does not match phone value";
						BaseTest.Logger.LogMessage(LogGroup, methodName, messageOut, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataValidateFailed;
						parametricdata.ErrorMessage = messageOut;
						return Errorcode;
					}

					if (lockcodes.Count > 1)
					{
						string validateLockcode2 = collectData.KeyValueList["SUBSIDY_LOCK_GSM_SSCP"];
						if (string.IsNullOrEmpty(validateLockcode2) || !validateLockcode2.Equals(lockcodes.ElementAt(1)))
						{
							messageOut = "collect nwscp value does not match phone value";
							BaseTest.Logger.LogMessage(LogGroup, methodName, messageOut, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
							Errorcode = (int)CfcNexTestErrorCodes.UnitParameticDataValidateSscpFailed;
							parametricdata.ErrorMessage = messageOut;
							return Errorcode;
						}

					}
				}
			}
			else
			{
				// On this path, only the first code is written and sent; a second code, if any, is
				// not used.
				BaseTest.Logger.LogMessage(LogGroup, methodName, "Uploading SUBSIDY_LOCK_GSM_NWSCP to UPD server", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				Errorcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, passcode_column_name, lockcodes.ElementAt(0), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

				string imei = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
				string track_id = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);

				string pcbaUpdate = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PCB_PROGRAMMING", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out pcbaUpdate);
				if (pcbaUpdate == "yes")
				{
					const string m_ZENDAZA_ELEMENT_NAME = "IMEI";
					const string m_ELEMENT_TYPE = "I";
					EllaNo.CyvaTec.PcbaSuccessUpdate(imei, m_ZENDAZA_ELEMENT_NAME, m_ELEMENT_TYPE, lockcodes.ElementAt(0), string.Empty, string.Empty);
				}
				else
				{
					SortedList<IMoto.UpdDataType, string> Uploadinfo = new SortedList<IMoto.UpdDataType, string>();
					Uploadinfo[IMoto.UpdDataType.BarcodeImei] = imei; //Identifier is IMEI# so pass IMEI# barcode here
					Uploadinfo[IMoto.UpdDataType.SubsidyLockNwscloc] = lockcodes.ElementAt(0);
					Uploadinfo[IMoto.UpdDataType.SubsidyLockIss] = string.Empty;
					Uploadinfo[IMoto.UpdDataType.SubsidyLockGsmSubsidyLock] = string.Empty;

					if (track_id != null && track_id.Trim() != string.Empty)
					{
						// udpate the trackid only if it is a real track id
						Uploadinfo[IMoto.UpdDataType.TrackId] = track_id;
					}

					EllaNo.CyvaTec.UpdUpdate(imei, Uploadinfo);  //updating Subsidy Lock Key code to server
				}

			}
			BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			return Errorcode;
		}

		/// <summary>
		/// Every return inside the try still runs the finally that logs the exit. Any exception
		/// becomes TEST_EXCUTION_PROGRAM_ERROR, with the exception message as the error text.
		/// </summary>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;

			BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			int Errorcode = (int)testExceptions.TEST_PASS;
			this.PortNumber = portNumber;

			string orderinfoKey = "FLASHFILE_NAME";
			string orderinfoValue = string.Empty;
			string localfilename = string.Empty;

			string lockkeycode = string.Empty;
			string randomkey = string.Empty;
			string command = string.Empty;
			string statusoption = string.Empty;
			int index = -1;
			// One raw-command object serves every line. Execute reads its ResponseDataList right
			// after each send to decide whether a delayed reply must still be read.
			CfcNexTest.Data.SubsidyLockRandomGenerator randomkeyGenerator = CfcNexTest.Data.SubsidyLockRandomGenerator.CreateSubsidyLockRandomGenerator();
			QualcommCommands.QualcommRawCommand qcomRawCommand = new QualcommCommands.QualcommRawCommand();


			try
			{


				// FLASHFILE_NAME is required; a missing value returns the order-info error at
				// once.
				Errorcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderinfoKey, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out orderinfoValue);
				if (Errorcode != (int)testExceptions.TEST_PASS)
				{
					return Errorcode;
				}



				string orderinfoKey_filepath = "FLASHFILE_PATH";
				string orderinfoValue_filepath = string.Empty;
				// FLASHFILE_PATH is optional. When present, it is joined to the name with a
				// backslash, e.g. "D:\pkg" and "a.xml" give "D:\pkg\a.xml"; otherwise the bare
				// name is used.
				CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue(orderinfoKey_filepath, out orderinfoValue_filepath);
				localfilename = orderinfoValue;
				if (!string.IsNullOrEmpty(orderinfoValue_filepath))
				{
					localfilename = orderinfoValue_filepath + @"\" + orderinfoValue;
				}

				string remoteFilePathAndName;
				string localFilePathAndName;
				// If the copy fails or the copied file is absent, the fallback looks for
				// flashfile.xml in the same local directory before failing with the
				// missing-flash-file code.
				if (!CopyFileHelper.CopyFileFrom(localfilename, BaseTest.Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out localFilePathAndName, out remoteFilePathAndName) ||
				    !File.Exists(localFilePathAndName))
				{
					string errorMsg;
					errorMsg = string.Format("XML file {0} does not exist, checking default filename {1}",
					                         localFilePathAndName, "flashfile.xml");
					BaseTest.Logger.LogMessage(LogGroup, methodName, errorMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
					// Length - (Length - LastIndexOf('\\')) equals LastIndexOf('\\'), so this
					// keeps everything before the last backslash. For example, "C:\work\a.xml" has
					// its last backslash at index 7 and becomes "C:\work". A path with no
					// backslash gives -1, Substring throws, and the catch handles it.
					localFilePathAndName = localFilePathAndName.Substring(0,
					                                                  (localFilePathAndName.Length -
					                                                   (localFilePathAndName.Length -
					                                                    localFilePathAndName.LastIndexOf('\\'))));
					localFilePathAndName = localFilePathAndName + @"\flashfile.xml";
					if (!File.Exists(localFilePathAndName))
					{
						Errorcode = (int)CfcNexTestErrorCodes.test_execution_flash_file_missing;

						errorMsg = string.Format("Flash file {0} does not exist", localFilePathAndName);
						BaseTest.Logger.LogMessage(LogGroup, methodName, errorMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						parametricdata.ErrorMessage = errorMsg;
						return Errorcode;


					}
				}

				// Same trim as above. The command file named in the XML is read from this
				// directory.
				string workingDirectory = localFilePathAndName.Substring(0,
				                                                     (localFilePathAndName.Length -
				                                                      (localFilePathAndName.Length -
				                                                       localFilePathAndName.LastIndexOf('\\'))));
				XDocument xDoc = XDocument.Load(localFilePathAndName);
				// Only the first match of each XPath is used; the casts rely on these @name and
				// @MD5 queries returning attributes.
				var parents = (System.Collections.IEnumerable)xDoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@name");
				var md5ValueElement = (System.Collections.IEnumerable)xDoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5");
				XAttribute firstParent = parents.Cast<XAttribute>().FirstOrDefault();

				// With IsSubsdiyNVMFileMandatory false, a missing name falls through to the else
				// branch at the end, which reports FileMissing and returns a pass.
				if (firstParent == null || string.IsNullOrEmpty(firstParent.Value))
				{
					if (this.IsSubsdiyNVMFileMandatory == true)
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name", localFilePathAndName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.SubsidyNvmFileMissing;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode);
						return Errorcode;
					}
				}

				XAttribute xselement = md5ValueElement.Cast<XAttribute>().FirstOrDefault();
				if (xselement == null || string.IsNullOrEmpty(xselement.Value))
				{
					if (this.IsSubsdiyNVMFileMandatory == true)
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5", localFilePathAndName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.SubsidyNvmFileMissing;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode);
						return Errorcode;
					}
				}

				if (xselement != null && !string.IsNullOrEmpty(xselement.Value))
				{
					// The hash covers the file text as ReadAllText decodes it, re-encoded by
					// ComputeMd5Hash with the default encoding. It is compared to the attribute
					// without regard to case.
					string MD5Calculated = ComputeMd5Hash(File.ReadAllText(workingDirectory + "\\" + firstParent.Value));
					if (!MD5Calculated.ToLower().Equals(xselement.Value.ToLower()))
					{
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot MD5 {0} does not match calculated MD5 {1}", xselement.Value.ToLower(), MD5Calculated.ToLower()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
						Errorcode = (int)CfcNexTestErrorCodes.SubsidyMD5HashMismatch;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Errorcode);
						return Errorcode;
					}

				}

				if (firstParent != null && !string.IsNullOrEmpty(firstParent.Value))
				{
					// Records the command file name as a component version; the empty-file path
					// below then records "empty file" under the same key.
					CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", firstParent.Value);

					string[] filelines = File.ReadAllLines(workingDirectory + "\\" + firstParent.Value);
					// A file with no lines still gets a literal code uploaded, so the unit record
					// is written even though nothing is sent to the modem, and the reading reports
					// UnitIsNotLocked.
					if (filelines == null || filelines.Count() == 0)
					{
						Errorcode = UpLoadThePassCode("00000000", ref parametricdata);
						if (Errorcode != (int)testExceptions.TEST_PASS)
						{
							return Errorcode;
						}
						BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("SubsidyNvm file {0} is empty, no subsidy lock required", workingDirectory + "\\" + firstParent.Value), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
						Errorcode = (int)testExceptions.TEST_PASS;
						parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
						CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "empty file");
						return Errorcode;
					}
					// This stays as the result reading if the loop below sends no non-empty line.
					parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
					// ackdata holds one rewritten entry per file line, in order. Blank lines are
					// kept as blanks and skipped when sending.
					string[] ackdata = new string[filelines.Length];
					int ackdataIndex = 0;
					//we need to upload the new value to the server and so before sending command
					List<string> lockcodes = new List<string>();
					string currentLine = string.Empty;
					foreach (string s in filelines)
					{
						currentLine = s;
						if (string.IsNullOrEmpty(s))
						{
							ackdata[ackdataIndex++] = s;
							continue;
						}

						// Any line containing <HCK-, in any case, stops the test with the
						// out-of-limits code before any upload or send.
						index = s.ToUpper().IndexOf("<HCK-");
						if (index != -1)
						{
							//the hck must be created already since HCK-CK-{MSN/CK-CK/HMAC} is and
							//unsupported option by NexTest and is formatted into HCK-11-{MSN/CK-CK/HMAC}
							parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} contains <HCK-, not supported by NexTest", workingDirectory + "\\" + firstParent.Value);
							BaseTest.Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
							Errorcode = (int)testExceptions.TEST_PASS_BUT_WITH_TEST_SPECIFICATION_OUT_OF_LIMITS;
							return Errorcode;

						}

						// Only the first <CK- in a line is parsed, and its closing > must follow
						// on the same line.
						index = s.ToUpper().IndexOf("<CK-");
						int indexEnd = -1;
						if (index != -1)
						{
							indexEnd = s.ToUpper().IndexOf(">", index);

							if (indexEnd == -1)
							{
								parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} is missing > for <CK-", workingDirectory + "\\" + firstParent.Value);
								BaseTest.Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
								Errorcode = (int)testExceptions.TEST_PASS_BUT_WITH_TEST_SPECIFICATION_OUT_OF_LIMITS;
								return Errorcode;

							}

							// The two characters at offset 10 of the raw line are kept as the lock
							// type for the result reading, and a line shorter than 12 characters
							// throws here. Only the value from the last placeholder line survives
							// the loop.
							command = s.Substring(10, 2);
							// Takes the text between "<CK-" and ">", e.g. "<CK-8>" yields "8",
							// which Int32.Parse turns into the argument for NextKey.
							lockkeycode = s.Substring(index + 4, indexEnd - (index + 4));
							try
							{
								index = Int32.Parse(lockkeycode);
							}
							catch (Exception exception)
							{
								BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("parsing error {0}", exception.Message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
								Errorcode = (int)testExceptions.TEST_PASS_BUT_WITH_TEST_SPECIFICATION_OUT_OF_LIMITS;
								parametricdata.ErrorMessage = string.Format("SubsidyNvm file {0} has invalid length for CK", workingDirectory + "\\" + firstParent.Value);
								return Errorcode;
							}

							// A non-empty statusoption means generation failed. The test then
							// stops before any code is uploaded or any line is sent.
							randomkey = randomkeyGenerator.NextKey(index, out statusoption);
							if (!string.IsNullOrEmpty(statusoption))
							{
								BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("SubsidyLockRandomGenerator returned error {0}", statusoption), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
								Errorcode = (int)testExceptions.TEST_EXCUTION_RANDOM_KEY_GENERATION_FAILED;
								// DONT do an upload here, if with an invalid random data
								parametricdata.ErrorMessage = statusoption;
								return Errorcode;
							}

							lockcodes.Add(randomkey);
							// The line is uppercased, and every placeholder identical to this one
							// is replaced by AsciiStringToHexString applied to the key. Lines
							// without a placeholder keep their original case.
							currentLine = s.ToUpper().Replace("<CK-" + lockkeycode + ">", Pritatro.DraleBex.Conversions.Conversion.AsciiStringToHexString(randomkey));

						}
						ackdata[ackdataIndex++] = currentLine;
					}

					// All keys are stored before the first command goes out, so if the upload
					// fails, no line is sent.
					if (lockcodes.Count > 0)
					{
						Errorcode = UpLoadThePassCode(lockcodes, ref parametricdata);
						if (Errorcode != (int)testExceptions.TEST_PASS)
						{

							return Errorcode;
						}
					}

					currentLine = string.Empty;
					// Second pass: sends each rewritten line in file order and stops at the first
					// failing send, reply check or delayed read.
					foreach (string s in ackdata)
					{
						currentLine = s;
						if (string.IsNullOrEmpty(currentLine = s))
						{
							continue;
						}

						// The first eight characters of each line become the expected reply
						// header, which both parse methods compare against without regard to case.
						CMD_CODE = currentLine.Substring(0, 2);
						SUBSYS_ID = currentLine.Substring(2, 2);
						SUBSYS_CMD_CODE = currentLine.Substring(4, 4);

						Errorcode = SendAndEvaluateSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed, CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed, currentLine, qcomRawCommand);

						if (Errorcode != (int)testExceptions.TEST_PASS)
						{
							return Errorcode;
						}
						// A count of one means only the acknowledgement has arrived, so the
						// delayed reply is read separately. With more entries,
						// SendAndEvaluateSolcitedResponse has already checked the last one as the
						// delayed reply.
						if (qcomRawCommand.ResponseDataList.Count - 1 == 0)
						{
							Errorcode = SendAndEvaluateUnSolcitedResponse(portNumber, ref parametricdata, CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed, qcomRawCommand);
							if (Errorcode != (int)testExceptions.TEST_PASS)
							{
								return Errorcode;
							}
						}

						// The result reading is set after every accepted line from the same
						// command value, e.g. "00" gives UnitIsNWSCPLocked. If no line held a
						// placeholder, command stays empty and the default case applies.
						if (command != null)
						{
							switch (command)
							{
								case "00":
									parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNWSCPLocked;
									continue;
								case "02":
									parametricdata.ResultReading = (int)PreConditionEnum.UnitIsServiceProviderLocked;
									continue;
								default:
									parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLockedForOtherLocks;
									continue;
							}
						}
					}





				}
				else
				{

					// No command file is named and it is not mandatory: records "not defined",
					// reports FileMissing and returns the current code, which is a pass here.
					CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "not defined");
					parametricdata.ResultReading = (int)PreConditionEnum.FileMissing;
					// MISSING KEYS
					return Errorcode;
				}



			}
			catch (Exception exception)
			{
				// Exceptions from file access, XML parsing, substring offsets, number parsing or
				// the modem calls all end here as a program error.
				BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
				BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = exception.Message;
				Errorcode = (int)testExceptions.TEST_EXCUTION_PROGRAM_ERROR;

			}
			finally
			{
				BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			}

			// Reached after the send loop finishes, with the code of the last successful step, or
			// after the catch has set the program error.
			return Errorcode;
		}
	}
}
