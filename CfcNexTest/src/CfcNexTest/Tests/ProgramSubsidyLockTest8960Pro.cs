/*
 * Drives a phone through a sequence of raw hex diagnostic commands that register and open a client
 * session, read and clear any existing network lock, set up carrier codes, read or supply the
 * unlock code, activate the lock and then lock it down. Each command method builds its packet in
 * the shared data field, sends it through SendAndEvaluateSolcitedResponse, and fetches the delayed
 * response itself when only the immediate one came back, then reads values at fixed character
 * offsets in qcomRawCommand's last response. Client ids, session ids, the feature code, the key
 * length and the key data live in fields, so each packet is built from what earlier steps left
 * there, and the call order in Execute matters. The unlock code read from the phone is stored in
 * the unit data set and then either distributed and checked against the value collected back, or
 * sent through the update calls. Each step returns an int error code, and the caller stops on
 * anything but Success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using QualcommCommands;
using CfcNexTest;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that programs a network lock code on the phone. Execute is the entry point, and
    /// the other methods are the individual command steps and response parsers that it calls in
    /// order.
    /// </summary>
    [Test(Code = "PSLCKP", Name = "PROGRAM_SUBSIDY_LOCK_8960PRO",
        Group = "SUBSIDY_LOCK", CqaGroup = "Security", Description = "programs the nwscp lockcode via ftm approach")]
    public class ProgramSubsidyLockTest8960Pro : BaseTest
    {
        /// <summary>
        /// Name used as the log group for every message this class writes.
        /// </summary>
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        /// <summary>
        /// Chosen only when executesetupcarriercodesalways is false: true reads the carrier-code
        /// item with a raw FTM packet, and false reads it with NvItemRead. Defaults to false
        /// because nothing here assigns it.
        /// </summary>
        protected bool usenewnvitemreadforcarriercodes;
		/// <summary>
		/// Runs the full lock flow and returns the first non-success code. A locked network feature
		/// is deactivated with the code from the unit data set. If the passcode query fails with
		/// access denied, the stored code is reused instead of uploading a new one.
		/// TestCommandException and any other exception become error codes, and the exit log always
		/// runs through the finally block.
		/// </summary>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			int Success = (int)CfcNexTestErrorCodes.Success;
			int retVal = (int)CfcNexTestErrorCodes.NotSet;
			Logger.LogMessage(LogGroup, methodName,
								  "enter...",
								  TraceEventType.Information,
								  AddTimeToLogMessage);
			try
			{
				// Converts the feature number to eight hex digits in little-endian byte order.
				// NetworkFeature 0 gives "00000000". A value of 2 would go "00000002" → reversed
				// "20000000" → pair-swapped "02000000".
				PERSO_FEATURE = ByteSwapString(ReverseString(String.Format("{0,8:X8}", Convert.ToInt32(PERSO_FEATURE_OPTIONS.NetworkFeature))));
				// The lock-required test is given this test's state through UpdateFrom and run
				// first, before any client is registered on the port.
				var nwscpLockRequired = new IsNWSCPLockRequired();
				nwscpLockRequired.UpdateFrom(this);
				retVal = nwscpLockRequired.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
				//Register a Client
				retVal = RegisterAClient(portNumber, ref parametricdata);
				if (retVal != Success) return retVal;
				//Open a Client
				retVal = OpenAClient(portNumber, ref parametricdata);
				if (retVal != Success) return retVal;
				string lockStatus = null;
				// lockStatus is always assigned by the call, as "UNLOCKED" or "LOCKED", so the
				// Equals call below cannot meet null.
				retVal = CheckIfSubsidyLockIsActive(portNumber, ref parametricdata, out lockStatus);
				if (retVal != Success) return retVal;
				// A network lock that is already active is deactivated first, using the code
				// stored for this unit, before new carrier codes and a new key are programmed.
				if (lockStatus.Equals("LOCKED"))
				{
					retVal = DeActivateSubLock(portNumber, ref parametricdata);
					if (retVal != Success) return retVal;
				}
				//Set up carrier codes
				retVal = SetUpCarrierCodes(portNumber, ref parametricdata);
				if (retVal != Success) return retVal;
				// On success this fills KEY_LENGTH, KEY_DATA and ASCII_KEY_DATA from the phone's
				// reply, and ActivateSubsidyLock later sends those values back unchanged.
				retVal = QueryThePassCode(portNumber, ref parametricdata);
				if (retVal != Success)
				{
					// STATUS is the field filled from the delayed response by the send helpers.
					// Its little-endian hex is decoded, so "04000000" becomes 4, which is
					// MMGSDI_ACCESS_DENIED. Any other failure code falls through and is returned
					// below.
					if (Convert.ToInt64(ByteSwapString(ReverseString(STATUS))) == (int)STATUS_RESULTS.MMGSDI_ACCESS_DENIED)
					{
						Logger.LogMessage(LogGroup, methodName, "setting NWSCP file descriptor locked to false", TraceEventType.Information, AddTimeToLogMessage);
						Logger.LogMessage(LogGroup, methodName, String.Format("Ignoring error while querying passcode, file system is already locked"), TraceEventType.Information, AddTimeToLogMessage);
						// The flag is set to true here even though the log line above says false.
						// Later steps read this flag to skip the upload and the lockdown.
						CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked = true;
						parametricdata.ErrorMessage = String.Empty;
						// With the phone refusing to reveal its key, the code stored for this unit
						// under SUBSIDY_LOCK_GSM_NWSCP is used. It must be exactly eight decimal
						// digits.
						retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, columnname, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata, out ASCII_KEY_DATA);
						if (retVal != Success) return retVal;
						if (!CfcTestUtilities.ValidateLength(ASCII_KEY_DATA, 8, 8) || !CfcTestUtilities.IsDecimal(ASCII_KEY_DATA))
						{
							Logger.LogMessage(LogGroup, methodName, String.Format("invalid lockcode from business system"), TraceEventType.Error, AddTimeToLogMessage);
							retVal = (int)CfcNexTestErrorCodes.ProgramSubsidyLockWrongLockCode;
							parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
							return retVal;
						}
						// The ASCII lock code is hex-encoded byte by byte for the packet. For
						// example, "12345678" becomes "31-32-33-34-35-36-37-38", and then
						// "3132333435363738" once the dashes are removed.
						KEY_DATA = BitConverter.ToString(Encoding.ASCII.GetBytes(ASCII_KEY_DATA));
						KEY_DATA = KEY_DATA.Replace("-", "");
						// The key length is 8 written as a little-endian 32-bit hex value,
						// matching the eight-digit check above.
						KEY_LENGTH = "08000000";
						retVal = CfcNexTestErrorCodes.Success.GetHashCode();
					}
					if (retVal != Success) return retVal;
				}
				else
				{
					//upload the NWSCP
					Logger.LogMessage(LogGroup, methodName, "setting NWSCP file descriptor locked to false", TraceEventType.Information, AddTimeToLogMessage);
					// The passcode was readable, so the phone is not locked down yet. The lockdown
					// step below runs only while this flag stays false.
					CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked = false;
					// Stores or uploads the ASCII key just read from the phone. A failure here
					// stops the test before the lock is activated.
					retVal = UpLoadThePassCode(ref parametricdata);
					if (retVal != Success) return retVal;
				}
				//Activate the subsidy Lock
				if (CurrentPhoneIdentifiers.IsSubsidyLockRequired)
				{
					// Activation sends PERSO_FEATURE, KEY_LENGTH and KEY_DATA as they were left by
					// the passcode query or by the access-denied path. Phones that need no lock
					// skip it but still reach the lockdown below.
					retVal = ActivateSubsidyLock(portNumber, ref parametricdata);
					if (retVal != Success) return retVal;
				}
				// On the locked-file path retVal may still hold Success from line 88. Any other
				// failed query has already returned its non-success code above.
				if (retVal == Success)
				{
					// Lockdown runs only when the passcode query above succeeded. A phone that
					// already refused the query is treated as locked down.
					if (CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked == false)
					{
						//Lock the subsidy lock
						retVal = LockDownSubLock(portNumber, ref parametricdata);
						if (retVal != Success) return retVal;
						// After lockdown a repeat query is expected to be refused. An
						// access-denied result is turned into Success and the flag is set. A query
						// that still succeeds also leaves Success, and any other failure is
						// returned.
						retVal = QueryThePassCode(portNumber, ref parametricdata);
						if (retVal != Success)
						{
							if (Convert.ToInt64(ByteSwapString(ReverseString(STATUS))) == (int)STATUS_RESULTS.MMGSDI_ACCESS_DENIED)
							{
								CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked = true;
								parametricdata.ErrorMessage = String.Empty;
								retVal = Success;
							}
						}
					}
					else
					{
						// subsidy lock is already enabled, so skipping lock down file system
						Logger.LogMessage(LogGroup, methodName, "file system is already locked...skipping LockDownFileSystem", TraceEventType.Information, AddTimeToLogMessage);
					}
				}

				return retVal;
			}
			catch (testcommandsharp.TestCommandException err)
			{
				// Errors raised by the test command layer are reported with their own error code
				// and message. The generic handler below catches everything else.
				parametricdata.ErrorMessage = err.Message;
				retVal = (int)CfcNexTestErrorCodes.ProgramSubsidyLockTestExecuteUnhandledException;
				string logText =
					String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
					 err.ErrorCode, err.Message, err.StackTrace);
				Logger.LogMessage(LogGroup, methodName, logText, TraceEventType.Error, AddTimeToLogMessage);
				return retVal;
			}
			catch (Exception err)
			{
				// Any other exception, including a FormatException from decoding a non-decimal
				// field, is logged with its stack trace and reported as UnhandledException.
				Logger.LogMessage(LogGroup, methodName,
								  String.Format("Exception raised"),
								  TraceEventType.Error,
								  AddTimeToLogMessage);
				string logText =
					String.Format("Exception Message {0}, Stack Trace {1}",
					 err.Message, err.StackTrace);
				Logger.LogMessage(LogGroup, methodName, logText, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = err.Message;
				retVal = (int)CfcNexTestErrorCodes.UnhandledException;
				return retVal;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName,
								  "exit...",
								  TraceEventType.Information,
								  AddTimeToLogMessage);
			}
		}
		/// <summary>
		/// Field initializers run inside this class's constructor, so the declaring type, and with
		/// it the log group, is always this class, even for derived types.
		/// </summary>
		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
		// object to hold the cmd code attributes
		protected string CMD_CODE = String.Empty;
		protected string SUBSYS_ID = String.Empty;
		protected string SUBSYS_CMD_CODE = String.Empty;
		/// <summary>
		/// Little-endian hex length of the key in bytes. It is filled from the passcode response or
		/// set to "08000000" when the key comes from the unit data set.
		/// </summary>
		protected string KEY_LENGTH = String.Empty;
		protected string PERSO_FEATURE = "00000000";
		protected string PERSO_ACTION = String.Empty;
		protected string KEY_TYPE = String.Empty;
		/// <summary>
		/// Hex form of the key as it is placed in activate and deactivate packets: two hex
		/// characters per ASCII digit.
		/// </summary>
		protected string KEY_DATA = String.Empty;
		/// <summary>
		/// Session ids returned by OpenAClient and replaced again by SetUpCarrierCodes. They are
		/// placed high then low in every session packet.
		/// </summary>
		protected string SESSION_ID_LOW = String.Empty;
		protected string SESSION_ID_HIGH = String.Empty;
		protected string CMD_STATUS = String.Empty;
		protected string CMD_COUNTER = String.Empty;
		protected string RESP_TYPE = String.Empty;
		/// <summary>
		/// Status field at offset 24 of the last delayed response. Execute decodes it to detect
		/// access denied after a failed query.
		/// </summary>
		protected string STATUS = String.Empty;
		/// <summary>
		/// Client ids returned by RegisterAClient and sent back low then high when the session is
		/// opened.
		/// </summary>
		protected string CLIENT_ID_LOW = String.Empty;
		protected string CLIENT_ID_HIGH = String.Empty;
		protected string SESSION_TYPE = String.Empty;
        protected string IMEI_LENGTH = String.Empty;
        protected string IMEI_DATA = String.Empty;
        protected string ASCII_IMEI = String.Empty;
		protected string Conversion_IMEI_LENGTH = String.Empty;
		protected string Conversion_KEY_LENGTH = String.Empty;
		/// <summary>
		/// Plain eight-digit lock code. It is written either from the phone's response or from the
		/// unit data set, and it is the value uploaded and compared against the collected value.
		/// </summary>
		protected string ASCII_KEY_DATA = String.Empty;
        protected string REQUEST_TYPE = String.Empty;
		/// <summary>
		/// Hex packet that the next SendAndEvaluateSolcitedResponse call sends. Every command
		/// method must build it before sending.
		/// </summary>
		protected string data = String.Empty;
        /// <summary>
        /// Shared by every command and read by every parser. Its ResponseDataList always holds the
        /// replies to the most recent send or asynchronous read, so the steps cannot overlap.
        /// </summary>
        protected QualcommRawCommand qcomRawCommand = new QualcommRawCommand();
        /// <summary>
        /// Unit data set column that holds the lock code. It is used for reading it in deactivation
        /// and in the access-denied path, and for writing it on upload.
        /// </summary>
        protected string columnname = "SUBSIDY_LOCK_GSM_NWSCP";
        /// <summary>
        /// When true, SetUpCarrierCodes skips reading the non-volatile item and always sends the
        /// carrier-code command.
        /// </summary>
        protected bool executesetupcarriercodesalways = true;
        #region ENUMS

		/// <summary>
		/// Session types for OpenAClient. Only the GW primary provisioning value is sent here,
		/// formatted as "00000000".
		/// </summary>
		protected enum SESSION_TYPE_OPTIONS
		{
			MMGSDI_GW_PROV_PRI_SESSION = 0x00,
            MMGSDI_1X_PROV_PRI_SESSION = 0x01,
            MMGSDI_GW_PROV_SEC_SESSION = 0x02,
            MMGSDI_1X_PROV_SEC_SESSION = 0x03,
            MMGSDI_NON_PROV_SESSION_SLOT_1 = 0x04,
            MMGSDI_NON_PROV_SESSION_SLOT_2 = 0x05,
            MMGSDI_CARD_SESSION_SLOT_1 = 0x06,
            MMGSDI_CARD_SESSION_SLOT_2 = 0x07,
            MMGSDI_MAX_SESSION_TYPE_ENUM = 0x7FFFFFFF
		}
		/// <summary>
		/// Values of the 16-bit response-type field at offset 20. The immediate parser expects 0
		/// and the delayed parser expects 1, after little-endian decoding.
		/// </summary>
		protected enum RESP_TYPE_OPTIONS
		{
			IMMEDIATE_RESPONSE = 0x00,
            DELAYED_RESPONSE = 0x01
		}
		/// <summary>
		/// Result codes compared against the decoded STATUS field. Execute tests for access denied,
		/// 4, to recognise a phone whose lock file is already locked down.
		/// </summary>
		protected enum STATUS_RESULTS
		{
			MMGSDI_SUCCESS = 0x0,
            MMGSDI_INCORRECT_PARAMS = 0x1,
            MMGSDI_CMD_QUEUE_FULL = 0x2,
            MMGSDI_ERROR = 0x3,
            MMGSDI_ACCESS_DENIED = 0x4,
            MMGSDI_NOT_FOUND = 0x5,
            MMGSDI_INCOMPAT_PIN_STATUS = 0x6,
            MMGSDI_INCORRECT_CODE = 0x7,
            MMGSDI_CODE_BLOCKED = 0x8,
            MMGSDI_INCREASE_IMPOSSIBLE = 0x9,
            MMGSDI_NOT_SUPPORTED = 0xA,
            MMGSDI_NOT_INIT = 0xB,
            MMGSDI_SUCCESS_BUT_ILLEGAL_SIM = 0xC,
            MMGSDI_AUTH_ERROR_INCORRECT_MAC = 0xD,
            MMGSDI_AUTH_ERROR_GSM_CNTXT_NOT_SUP = 0xE,
            MMGSDI_SIM_TECHNICAL_PROBLEMS = 0xF,
            MMGSDI_NO_EF_SELECTED = 0x10,
            MMGSDI_EF_INCONSISTENT = 0x11,
            MMGSDI_ERROR_NO_EVENT_NEEDED = 0x12,
            MMGSDI_PIN_NOT_INITIALIZED = 0x13,
            MMGSDI_UNKNOWN_INST_CLASS = 0x14,
            MMGSDI_WARNING_NO_INFO_GIVEN = 0x15,
            MMGSDI_WARNING_POSSIBLE_CORRUPTION = 0x16,
            MMGSDI_INCORRECT_LENGTH = 0x17,
            MMGSDI_UIM_CMD_TIMEOUT = 0x18,
            MMGSDI_CODE_PERM_BLOCKED = 0x19,
            MMGSDI_REFRESH_SUCCESS = 0x1A,
            MMGSDI_REFRESH_IN_PROGRESS = 0x1B
		}
		/// <summary>
		/// Feature number that Execute encodes into PERSO_FEATURE. Only NetworkFeature is selected
		/// here.
		/// </summary>
		protected enum PERSO_FEATURE_OPTIONS
		{
			NetworkFeature = 0x00,
            ServiceProviderFeature = 0x02
		}
		/// <summary>
		/// Action values echoed at offset 32 of activate and deactivate responses. Activation must
		/// echo 0 and deactivation must echo 1.
		/// </summary>
		protected enum PERSO_ACTION_OPTIONS
		{
			ActivatesPersonalization = 0x00,
            DeactivatesPersonalization = 0x01,
            UnblocksPersonalization = 0x02,
            DisablesPersonalization = 0x03,
            PerformsOverTheAirDepersonalization = 0x04,
            GetsPersonalizationFeatureIndicators = 0x05,
            GetsPersonalizationFeatureData = 0x06,
            SetsPersonalizationFeatureData = 0x07,
            GetsPermanentlyDisabledFeatureIndicators = 0x08,
            GetsDepersonalizationControlKeyRetries = 0x09,
            GetsUnblockedDCKRetries = 0x0A,
            GetsThePersonalizationFeatureKey = 0x0B,
            LocksDownPersonalization = 0x0C
		}
		/// <summary>
		/// One-based positions of the eight-character indicator fields that follow offset 32 in the
		/// lock-status response. Position n starts at 32 + (n - 1) * 8.
		/// </summary>
		protected enum lock_status_index
		{
			NW_IND_STATUS = 1,
            NS_IND_STATUS,
            SP_IND_STATUS,
            CP_IND_STATUS,
            SIM_IND_STATUS,
            RUIM_NW1_IND,
            RUIM_NW2_IND,
            RUIM_HRPD_IND,
            RUIM_SP_IND,
            RUIM_CP_IND,
            RUIM_RUIM_IND
		}
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        #endregion

		/// <summary>
		/// Turns each pair of hex digits into one character. For example, "3132" becomes "12". An
		/// empty string gives an empty result.
		/// </summary>
		protected string HexString2Ascii(string hexString)
		{
			StringBuilder asciiConvert = new StringBuilder();
			// The bound i <= Length - 2 stops before a lone trailing digit, so an odd-length input
			// silently drops its last character.
			for (int i = 0; i <= hexString.Length - 2; i+=2)
			{
				asciiConvert.Append(Convert.ToString(Convert.ToChar(int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
			}
			return asciiConvert.ToString();
		}
		/// <summary>
		/// Reverses the characters. With ByteSwapString afterwards, this reverses the byte order of
		/// a hex string.
		/// </summary>
		protected string ReverseString(string s)
			{
			char[] charArray = s.ToCharArray();
			Array.Reverse(charArray);
			return new string(charArray);
		}

		/// <summary>
		/// Swaps each adjacent pair of characters, which puts the hex digits of every byte back in
		/// order after a full reversal. For example, "01000000" reversed is "00000010", and swapped
		/// it is "00000001", so the decimal parse gives 1. The input must have even length, or
		/// charArray[i + 1] goes out of range.
		/// </summary>
		protected string ByteSwapString(string s)
		{
			char temp;
			char[] charArray = s.ToCharArray();
			for (int i = 0; i < charArray.Length; i += 2)
			{
				temp = charArray[i];
				charArray[i] = charArray[i + 1];
				charArray[i + 1] = temp;
			}
			return new string(charArray);
		}
		/// <summary>
		/// Sends the lock-status query and reports "LOCKED" when the network indicator decodes to
		/// 1, otherwise "UNLOCKED". The other ten indicators are cut from the response but not used
		/// for the result. On any failure the result stays "UNLOCKED" and the error code is
		/// returned.
		/// </summary>
		internal int CheckIfSubsidyLockIsActive(int portNumber, ref ParametricDataStruct parametricdata, out string result)
		{
			result = "UNLOCKED";
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			string NW_IND_STATUS = String.Empty;
			string NS_IND_STATUS = String.Empty;
			string SP_IND_STATUS = String.Empty;
			string CP_IND_STATUS = String.Empty;
			string SIM_IND_STATUS = String.Empty;
			string RUIM_NW1_IND = String.Empty;
			string RUIM_NW2_IND = String.Empty;
			string RUIM_HRPD_IND = String.Empty;
			string RUIM_SP_IND = String.Empty;
			string RUIM_CP_IND = String.Empty;
			string RUIM_RUIM_IND = String.Empty;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);
			#region Query the passcode
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "17FA";
			REQUEST_TYPE = "00000000";
			// The query carries the current session ids and a request type of zero. The reply is
			// matched against the same CMD_CODE, SUBSYS_ID and SUBSYS_CMD_CODE fields.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + REQUEST_TYPE;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
											  CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			// A count above one means the send already captured the delayed reply as the last
			// entry. A count of one means only the immediate reply arrived, so the delayed one is
			// read next.
			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					NW_IND_STATUS = String.Empty;
					NS_IND_STATUS = String.Empty;
					SP_IND_STATUS = String.Empty;
					CP_IND_STATUS = String.Empty;
					SIM_IND_STATUS = String.Empty;
					RUIM_NW1_IND = String.Empty;
					RUIM_NW2_IND = String.Empty;
					RUIM_HRPD_IND = String.Empty;
					RUIM_SP_IND = String.Empty;
					RUIM_CP_IND = String.Empty;
					RUIM_RUIM_IND = String.Empty;

					return Success;
				}
			}
			// Each indicator is eight hex characters, a little-endian 32-bit value, laid out one
			// after another from offset 32, so the response must be at least 120 characters long.
			NW_IND_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			NS_IND_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
			SP_IND_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(48, 8);
			CP_IND_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(56, 8);
			SIM_IND_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(64, 8);
			RUIM_NW1_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(72, 8);
			RUIM_NW2_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(80, 8);
			RUIM_HRPD_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(88, 8);
			RUIM_SP_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(96, 8);
			RUIM_CP_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(104, 8);
			RUIM_RUIM_IND = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(112, 8);
			// The decoded value is parsed as decimal. For example, "01000000" becomes "00000001",
			// which is 1 and means locked. Hex letters in the field would throw.
			if (Convert.ToInt64(ByteSwapString(ReverseString(NW_IND_STATUS))) == (int)lock_status_index.NW_IND_STATUS)
			{
				result = "LOCKED";
			}
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Same query as CheckIfSubsidyLockIsActive, but tests the indicator at a chosen one-based
		/// position and treats a decoded value of 1 as locked. lock_index should be between 1 and
		/// 11 to stay inside the indicator block.
		/// </summary>
		internal int CheckIfSpecificSubsidyLockIsActive(int portNumber, ref ParametricDataStruct parametricdata, out string result, int lock_index)
		{
			result = "UNLOCKED";
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);
			#region Query the passcode
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "17FA";
			REQUEST_TYPE = "00000000";
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + REQUEST_TYPE;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
											  CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success) return Success;
			}

			// The indicator offset is computed from the index. For example, lock_index 3 gives 32
			// + 2 * 8 = 48. An index of 0 would read offset 24, the status field, instead of an
			// indicator.
			string LOCK_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32 + ((lock_index - 1) * 8), 8);
			if (Convert.ToInt64(ByteSwapString(ReverseString(LOCK_STATUS))) == 1)
			{
				result = "LOCKED";
			}
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		#region Execute Methods
		/// <summary>
		/// Sends the activate command with the feature, key length and key data currently in the
		/// fields. It checks only that the reply's action field is zero.
		/// </summary>
		internal int ActivateSubsidyLock(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;

			PERSO_ACTION = String.Empty;
			string NW_IND_STATUS = String.Empty;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);

			#region Activate the SubsidyLock
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "15FA";
			KEY_TYPE = "00000000";
			// KEY_TYPE is set but not part of this packet. The key follows its little-endian
			// length, so the two fields must come from the same source.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + PERSO_FEATURE + KEY_LENGTH + KEY_DATA;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.ActivateSubsidyLockSendFailed,
											  CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.ActivateSubsidyLockDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					PERSO_ACTION = String.Empty;
					NW_IND_STATUS = String.Empty;

					return Success;
				}
			}

			// The action field is parsed without byte reversal, which works for the expected value
			// because all-zero digits read the same in either order.
			PERSO_ACTION = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			string STATUS_RES = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
			string CARD_STATUS_WORD_SW1_SW2_RESP = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(48, 8);

			// Any nonzero action, or a field that is not a decimal string, ends the step with
			// ActivatePersoResultValueBad and the raw field in the error message.
			if (Convert.ToInt64(PERSO_ACTION) != (int)PERSO_ACTION_OPTIONS.ActivatesPersonalization)
			{
				Logger.LogMessage(LogGroup, methodName,
					  String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with PERSO_ACTION =  {3} Expected PERSO_ACTION = {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
								   PERSO_ACTION, PERSO_ACTION_OPTIONS.ActivatesPersonalization),
									  TraceEventType.Error,
									  AddTimeToLogMessage);
				Success = (int)CfcNexTestErrorCodes.ActivatePersoResultValueBad;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Success),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with PERSO_ACTION = {3} Expected PERSO_ACTION = {4} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
								   PERSO_ACTION, PERSO_ACTION_OPTIONS.ActivatesPersonalization));
				return Success;
			}
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Registers a client for the feature in PERSO_FEATURE and stores the two client id words
		/// from the reply, which OpenAClient needs.
		/// </summary>
		internal int RegisterAClient(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);

			#region Register a Client
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "00FA";
			// Registration is the first packet sent, so it carries no session ids, only the
			// feature code.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + PERSO_FEATURE;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.RegisterAClientSendFailed,
											  CfcNexTestErrorCodes.RegisterAClientReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.RegisterAClientDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					CLIENT_ID_HIGH = String.Empty;
					CLIENT_ID_LOW = String.Empty;
					return Success;
				}
			}

			// The client ids occupy offsets 32 and 40 of the response. If the delayed read fails,
			// both are blanked before the failure is returned.
			CLIENT_ID_HIGH = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			CLIENT_ID_LOW = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Opens a GW primary provisioning session for the registered client and stores the two
		/// session id words used by every later command.
		/// </summary>
		internal int OpenAClient(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);
			#region Open a Client
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "02FA";
			// Formats session type 0 as eight hex digits, "00000000". A nonzero type would come
			// out in big-endian digit order, because no byte reversal is applied here.
			SESSION_TYPE = String.Format("{0,8:X8}", Convert.ToInt32(SESSION_TYPE_OPTIONS.MMGSDI_GW_PROV_PRI_SESSION));
			string AID_DATA = "000000000000000000000000";
			// The client ids go low first and then high here, the reverse of the high-then-low
			// order used for session ids elsewhere. AID_DATA is twelve zero bytes.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + CLIENT_ID_LOW + CLIENT_ID_HIGH + SESSION_TYPE + AID_DATA;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.OpenAClientSendFailed,
											  CfcNexTestErrorCodes.OpenAClientReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.OpenAClientDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					SESSION_ID_HIGH = String.Empty;
					SESSION_ID_LOW = String.Empty;
					return Success;
				}
			}
			// The session ids are taken from offsets 32 and 40 of the last response. A failed
			// delayed read blanks them, so later packets would carry no session ids.
			SESSION_ID_HIGH = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			SESSION_ID_LOW = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Sends the carrier-code setup command, and replaces the session ids with the ones it
		/// returns. Nothing is sent when no lock is required. When executesetupcarriercodesalways
		/// is false, the step is also skipped if the non-volatile item read back starts with "00".
		/// </summary>
		internal int SetUpCarrierCodes(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName,
								  "enter...",
								  TraceEventType.Information,
								  AddTimeToLogMessage);
			#region Query if the carrier codes have already been set up

			QualcommRawCommand ftmRawCommand = new QualcommRawCommand();
			string readNvItemWithOptions = "4B0B24005c02000090007120";
			string readResponse = String.Empty;
			string actualErrStatus = String.Empty;
			string actualValue = String.Empty;

			// With no lock required, Success is returned before any port traffic, and Execute also
			// skips activation.
			if (!CurrentPhoneIdentifiers.IsSubsidyLockRequired)
			{
				Logger.LogMessage(LogGroup, methodName, String.Format("skipping carrier codes read, because subsidy lock not required"), TraceEventType.Information, AddTimeToLogMessage);
				return Success;
			}
			// The pre-read runs only when executesetupcarriercodesalways has been turned off.
			// Otherwise the setup command is always sent.
			if (!executesetupcarriercodesalways)
			{
				if (usenewnvitemreadforcarriercodes)
				{
					Logger.LogMessage(LogGroup, methodName, String.Format("reading NVItem 0x2071 using RfNvReadV2"), TraceEventType.Information, AddTimeToLogMessage);
					// Sends the fixed raw FTM read packet through a separate command object, so
					// qcomRawCommand's stored response is left untouched.
					Success = ftmRawCommand.Execute(readNvItemWithOptions, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

					if (Success != (int)CfcNexTestErrorCodes.Success)
					{
						Logger.LogMessage(LogGroup, methodName,
							String.Format("ftm test command {0} return fail code {1}", readNvItemWithOptions, Success),
									 TraceEventType.Error,
									 AddTimeToLogMessage);
						Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockReadNvFailed;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Success);
						return Success;
					}
					readResponse = ftmRawCommand.ResponseData;
					// A missing or short reply is treated as a failed read, the same as a nonzero
					// error status.
					if (!String.IsNullOrEmpty(readResponse)  &&  readResponse.Length >= 22)
					{
						// Characters 20 to 23 of the reply must be "0000". Any other value ends
						// the step with ProgramSubsidyLockReadNvFailed.
						actualErrStatus = readResponse.Substring(20, 4);
						if (!actualErrStatus.Equals("0000"))
						{
							Logger.LogMessage(LogGroup, methodName,
								String.Format("Returned response {0} does not contain error status 0000", readResponse, actualErrStatus),
										 TraceEventType.Error,
										 AddTimeToLogMessage);
							Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockReadNvFailed;
							parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Success);
							return Success;
						}
						else 
						{
							// The item data is taken to start at character 32. A leading "00"
							// skips the setup command and keeps the session ids from OpenAClient.
							if (readResponse.Substring(32).StartsWith("00"))
							{
								Logger.LogMessage(LogGroup, methodName, String.Format("skipping carrier codes read"), TraceEventType.Information, AddTimeToLogMessage);
								return Success;
							}
						}
					}
					else
					{
						Logger.LogMessage(LogGroup, methodName,
								String.Format("ftm test command {0} returned response {1}", readResponse, Success),
									 TraceEventType.Error,
									 AddTimeToLogMessage);
						Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockReadNvFailed;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Success);
						return Success;
					}
				}
				else
				{
					Logger.LogMessage(LogGroup, methodName, String.Format("reading NVItem 0x2071 using NvItemRead"), TraceEventType.Information, AddTimeToLogMessage);
					NvItemRead nvItemRead = new NvItemRead();
					// Reads item 0x2071 through the NvItemRead helper. Its data is converted to
					// hex, and a leading "00" skips the setup command in the same way as the raw
					// path.
					nvItemRead.NvItem = 0x2071;
					Success = nvItemRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
					if (Success != (int)CfcNexTestErrorCodes.Success)
					{
						Logger.LogMessage(LogGroup, methodName,
							String.Format("ftm test command return fail code {0}", Success),
									 TraceEventType.Error,
									 AddTimeToLogMessage);
						Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockReadNvFailed;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Success);
						return Success;
					}
					if (Conversion.AsciiBytesToHexString(nvItemRead.ItemData, nvItemRead.ItemData.Count).StartsWith("00"))
					{
						Logger.LogMessage(LogGroup, methodName, String.Format("skipping carrier codes read"), TraceEventType.Information, AddTimeToLogMessage);
						return Success;
					}
				}
			}

			#endregion
			#region Set Up the carrier code
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "18FA";
			// The setup packet carries the current session ids followed by the feature code.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + PERSO_FEATURE;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.SetUpCarrierCodesSendFailed,
											  CfcNexTestErrorCodes.SetUpCarrierCodesReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.SetUpCarrierCodesDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					SESSION_ID_HIGH = String.Empty;
					SESSION_ID_LOW = String.Empty;
					return Success;
				}
			}

			// The session ids returned here replace those from OpenAClient, so the passcode,
			// activate and lockdown packets use these.
			SESSION_ID_HIGH = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			SESSION_ID_LOW = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);

			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Queries the phone for its unlock code. It stores the IMEI and key fields, raw and
		/// converted, in the shared fields. If the delayed read fails, all of these fields are
		/// blanked. A refusal shows up as a failure code with STATUS holding the reason, which
		/// Execute inspects.
		/// </summary>
		internal int QueryThePassCode(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);

			#region Query the unlock code
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "21FA";
			KEY_TYPE = "00000000";
			// KEY_TYPE is zero for this query and follows the feature code in the packet.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + PERSO_FEATURE + KEY_TYPE;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.QueryPassCodeSendFailed,
											  CfcNexTestErrorCodes.QueryPassCodeReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.QueryPassCodeDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success)
				{
					IMEI_LENGTH = String.Empty;
					Conversion_IMEI_LENGTH = String.Empty;
					KEY_LENGTH = String.Empty;
					Conversion_KEY_LENGTH = String.Empty;
					IMEI_DATA = String.Empty;
					ASCII_IMEI = String.Empty;
					KEY_DATA = String.Empty;
					ASCII_KEY_DATA = String.Empty;

					return Success;
				}
			}
			// This local STATUS hides the field of the same name. The field was already set by the
			// send helpers, and this copy is not used afterwards.
			string STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
			IMEI_LENGTH = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
			Conversion_IMEI_LENGTH = ByteSwapString(ReverseString(IMEI_LENGTH));
			KEY_LENGTH = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(48, 8);
			// The raw length is kept for reuse in the activate packet, while the converted copy
			// gives its numeric value. For example, "08000000" becomes "00000008", which is 8.
			Conversion_KEY_LENGTH = ByteSwapString(ReverseString(KEY_LENGTH));
			// The IMEI block is a fixed 64 hex characters, or 32 bytes, from offset 56, so the key
			// always starts at offset 120.
			IMEI_DATA = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(56, 64);
			ASCII_IMEI = HexString2Ascii(IMEI_DATA);
			// Reads two hex characters per key byte. For example, a length of 8 reads 16
			// characters, such as "3132333435363738", which becomes "12345678" in ASCII_KEY_DATA.
			KEY_DATA = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(120, (Convert.ToInt32(Conversion_KEY_LENGTH)) * 2);
			ASCII_KEY_DATA = HexString2Ascii(KEY_DATA);  
			Logger.LogMessage(LogGroup, methodName,
					  String.Format("Key read from device, length {0}", ASCII_KEY_DATA.Length),
						  TraceEventType.Information,
						  AddTimeToLogMessage);
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}

		/// <summary>
		/// Saves ASCII_KEY_DATA for the unit. With a data manager, it is stored locally or
		/// distributed and then compared with the value collected back. Without one, it is stored
		/// and sent through the update calls. The portNumber is not needed because no device
		/// command is sent.
		/// </summary>
		internal int UpLoadThePassCode(ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;

			Logger.LogMessage(LogGroup, methodName,
								"enter...",
								TraceEventType.Information,
								AddTimeToLogMessage);
			#region UploadThePassCode
			if (DataManager != null)
			{
				// For a local data connector on a configured station, the key is written only to
				// the unit data set and the template store. Distribution and the collect-back
				// check are skipped.
				if (StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
				{
					Logger.LogMessage(LogGroup, methodName, String.Format("skipping uploading of nwscp to business system"), TraceEventType.Information, AddTimeToLogMessage);
					Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, columnname, ASCII_KEY_DATA, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", ASCII_KEY_DATA);
					Logger.LogMessage(LogGroup, methodName,
										 "exit...",
										 TraceEventType.Information,
										 AddTimeToLogMessage);
					return Success;
				}
				// Each write replaces Success, so the code carried forward is that of the HOST
				// write. The HOST value falls back to the machine's DNS host name when
				// SystemStation is empty.
				Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, columnname, ASCII_KEY_DATA, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
				Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
				Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
				Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", String.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
				string collectMssgReturned = String.Empty;
				// Distribution failure ends the step with
				// ProgramSubsidyLockUnitDatasetBackUpFailed, carrying the message returned by the
				// data manager.
				if (!(DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out collectMssgReturned)))
				{
					Logger.LogMessage(LogGroup, methodName, String.Format("distribute nwscp failed for reason : {0}", collectMssgReturned), TraceEventType.Error, AddTimeToLogMessage);
					Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockUnitDatasetBackUpFailed;
					parametricdata.ErrorMessage = collectMssgReturned;
					return Success;
				}
				// check that nwscp value in the DB is the same as what is on the phone
				CfcKeyValueList collectLookupKeyValues = new CfcKeyValueList();
				// Order PROTOCOL and ORDER_NUMBER plus IMEI, MEID, TRACK_ID and MSN from the unit
				// data form the lookup key for reading the stored code back. Failures of these
				// reads are not checked.
				collectLookupKeyValues.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                collectLookupKeyValues.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
				string imei = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
				string meid = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
				string trackid = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);
				string msn = String.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
				collectLookupKeyValues.KeyValueList.Add("IMEI", imei);
				collectLookupKeyValues.KeyValueList.Add("MEID", meid);
				collectLookupKeyValues.KeyValueList.Add("TRACK_ID", trackid);
				collectLookupKeyValues.KeyValueList.Add("MSN", msn);
				CfcKeyValueList returnedNwscpValues = DataManager.CollectNwscpValidationData(collectLookupKeyValues, out collectMssgReturned);
				// A null result or a result without the SUBSIDY_LOCK_GSM_NWSCP key counts as a
				// collect failure.
				if (returnedNwscpValues == null || !returnedNwscpValues.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP"))
				{
					Logger.LogMessage(LogGroup, methodName, String.Format("collect nwscp failed for reason : {0}", collectMssgReturned), TraceEventType.Error, AddTimeToLogMessage);
					Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockUnitDatasetFailedToCollect;
					parametricdata.ErrorMessage = collectMssgReturned;
					return Success;
				}
				string nwscpValue = returnedNwscpValues.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
				// The collected value must be non-empty and exactly equal to the key read from the
				// phone. Otherwise the step fails with ProgramSubsidyLockUnitDatasetMismatch.
				if (string.IsNullOrEmpty(nwscpValue) || !(nwscpValue.Equals(ASCII_KEY_DATA)))
				{
					collectMssgReturned = String.Format("collect nwscp value does not match phone value");
					Logger.LogMessage(LogGroup, methodName, collectMssgReturned, TraceEventType.Error, AddTimeToLogMessage);
					Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockUnitDatasetMismatch;
					parametricdata.ErrorMessage = collectMssgReturned;
					return Success;
				}
			}
			else
			{
				Logger.LogMessage(LogGroup, methodName, String.Format("Uploading SUBSIDY_LOCK_GSM_NWSCP to UPD server"), TraceEventType.Information, AddTimeToLogMessage);
				// Success in this branch comes only from this unit data write. The update calls
				// below return nothing that is checked.
				Success = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, columnname, ASCII_KEY_DATA, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

				string IMEI = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out IMEI);
				string TRACK_ID = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out TRACK_ID);
				string pcbprogramming = string.Empty;
				CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PCB_PROGRAMMING", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out pcbprogramming);

				// The PCB_PROGRAMMING value must be exactly "yes", lower case, to take the PCBA
				// update path. Any other value uses the attribute-list update.
				if (pcbprogramming == "yes")
				{
					EllaNo.CyvaTec.PcbaSuccessUpdate(IMEI,
					"IMEI",
					"I",
					ASCII_KEY_DATA,
					string.Empty,
					string.Empty);
				}

				else
				{
					// The key travels as the EPCS attribute keyed by the IMEI. The PIN and MLTN
					// attributes are sent empty.
					SortedList<IMoto.UpdDataType, string> additionalAttrs = new SortedList<IMoto.UpdDataType, string>();
					additionalAttrs[IMoto.UpdDataType.UPD_DATA_TYPE_FIXED_ID] = IMEI;
					additionalAttrs[IMoto.UpdDataType.UPD_DATA_TYPE_EPCS] = ASCII_KEY_DATA;
					additionalAttrs[IMoto.UpdDataType.UPD_DATA_TYPE_PIN] = String.Empty;
					additionalAttrs[IMoto.UpdDataType.UPD_DATA_TYPE_MLTN] = String.Empty;

					// TRACK_ID is added only when it is non-null and not blank after trimming.
					if (TRACK_ID != null && TRACK_ID.Trim() != string.Empty)
					{
						additionalAttrs[IMoto.UpdDataType.UPD_DATA_TYPE_TRCK] = TRACK_ID;
					}
					EllaNo.CyvaTec.UpdUpdate(IMEI, additionalAttrs);
				}

			}
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		/// <summary>
		/// Deactivates the network lock with the code stored for this unit. The code must be eight
		/// decimal digits and is sent hex-encoded with length 8. The reply's action field must
		/// decode to 1.
		/// </summary>
		internal int DeActivateSubLock(int portNumber, ref ParametricDataStruct parametricdata)
		{
				int Success = (int)CfcNexTestErrorCodes.Success;
				string methodName = MethodBase.GetCurrentMethod().Name;

				Logger.LogMessage(LogGroup, methodName,
									"enter...",
									TraceEventType.Information,
									AddTimeToLogMessage);
				
				// The lock code is read straight into ASCII_KEY_DATA. A missing column returns
				// UnitDataSetNWSCPFieldMissing before anything is sent.
				Success = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, columnname, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, 
													  ref parametricdata, out ASCII_KEY_DATA);
				if (Success != (int)CfcNexTestErrorCodes.Success) return Success;
				// Anything that is not exactly eight decimal digits is rejected as
				// ProgramSubsidyLockWrongLockCode without touching the phone.
				if (!CfcTestUtilities.ValidateLength(ASCII_KEY_DATA, 8, 8) || !CfcTestUtilities.IsDecimal(ASCII_KEY_DATA))
				{
					Logger.LogMessage(LogGroup, methodName,
									  String.Format("invalid lockcode from business system"),
										  TraceEventType.Error,
										  AddTimeToLogMessage);
					Success = (int)CfcNexTestErrorCodes.ProgramSubsidyLockWrongLockCode;
					parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), Success);
					return Success;
				}
				// Each ASCII digit becomes two hex characters. For example, "00001234" becomes
				// "3030303031323334".
				KEY_DATA = BitConverter.ToString(Encoding.ASCII.GetBytes(ASCII_KEY_DATA));
				KEY_DATA = KEY_DATA.Replace("-", "");
				#region De-Activate the SubLock
				CMD_CODE = "80";
				SUBSYS_ID = "21";
				SUBSYS_CMD_CODE = "16FA";
				// The key is always eight bytes, written little-endian as "08000000".
				KEY_LENGTH = "08000000";
				data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + PERSO_FEATURE + KEY_LENGTH + KEY_DATA;
				Success =
					SendAndEvaluateSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.DeactivateSubLockSendFailed,
												  CfcNexTestErrorCodes.DeactivateSubLockReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

				int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
				if (lastWriteIndex == 0)
				{
					Success =
						SendAndEvaluateUnSolcitedResponse(portNumber,
													  ref parametricdata,
													  CfcNexTestErrorCodes.DeactivateSubLockDelayReceivedFailed);
					if (Success != (int)CfcNexTestErrorCodes.Success)
					{
						PERSO_ACTION = String.Empty;

						return Success;
					}
				}

				PERSO_ACTION = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8);
				string STATUS_RES = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(40, 8);
				// The action field is decoded little-endian. For example, "01000000" becomes 1,
				// which is DeactivatesPersonalization. Any other value fails with
				// DeActivatePersoResultValueBad.
				if (Convert.ToInt64(ByteSwapString(ReverseString(PERSO_ACTION))) != (int)PERSO_ACTION_OPTIONS.DeactivatesPersonalization)
				{
					Logger.LogMessage(LogGroup, methodName,
						  String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} PERSO_ACTION = {3} Expected Value =1", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
									   ByteSwapString(ReverseString(PERSO_ACTION))),
										  TraceEventType.Error,
										  AddTimeToLogMessage);
					Success = (int)CfcNexTestErrorCodes.DeActivatePersoResultValueBad;
					parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Success),
						String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} PERSO_ACTION = {3} Expected Value =1 ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
									   ByteSwapString(ReverseString(PERSO_ACTION))));
					return Success;
				}
				#endregion
				Logger.LogMessage(LogGroup, methodName,
									 "exit...",
									 TraceEventType.Information,
									 AddTimeToLogMessage);
				return Success;
			}
		/// <summary>
		/// Sends the lockdown command for the current session and requires the reply to echo the
		/// zero action value at offset 32.
		/// </summary>
		internal int LockDownSubLock(int portNumber, ref ParametricDataStruct parametricdata)
		{
			int Success = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName,
								 "enter...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			#region LockDown sub lock
			CMD_CODE = "80";
			SUBSYS_ID = "21";
			SUBSYS_CMD_CODE = "27FA";
			string ACTION_LOCKED = "00000000";
			// The action word is all zeros and follows the session ids. After this step Execute
			// expects the passcode query to be refused.
			data = CMD_CODE + SUBSYS_ID + SUBSYS_CMD_CODE + SESSION_ID_HIGH + SESSION_ID_LOW + ACTION_LOCKED;
			Success =
				SendAndEvaluateSolcitedResponse(portNumber,
											  ref parametricdata,
											  CfcNexTestErrorCodes.LockDownSubLockSendFailed,
											  CfcNexTestErrorCodes.LockDownSubLockReceivedFailed);
			if (Success != (int)CfcNexTestErrorCodes.Success) return Success;

			int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
			if (lastWriteIndex == 0)
			{
				Success =
					SendAndEvaluateUnSolcitedResponse(portNumber,
												  ref parametricdata,
												  CfcNexTestErrorCodes.LockDownSubLockDelayedReceivedFailed);
				if (Success != (int)CfcNexTestErrorCodes.Success) return Success;
			}

			// The echo is compared as text, so "00000000" must match exactly. Any other eight
			// characters fail with LockDownSubLockPersoResultValueBad.
			if (!(ACTION_LOCKED.Equals(qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8))))
			{
				Logger.LogMessage(LogGroup, methodName,
					 String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} ACTION_LOCKED =  {3} Expected ACTION_LOCKED = {4} ",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8), ACTION_LOCKED),
						 TraceEventType.Error,
						 AddTimeToLogMessage);
				Success = (int)CfcNexTestErrorCodes.LockDownSubLockPersoResultValueBad;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), Success),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} ACTION_LOCKED =  {3} Expected ACTION_LOCKED = {4}",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(32, 8), ACTION_LOCKED));
				return Success;
			}
			#endregion
			Logger.LogMessage(LogGroup, methodName,
								 "exit...",
								 TraceEventType.Information,
								 AddTimeToLogMessage);
			return Success;
		}
		#endregion
		#region Utilities
		/// <summary>
		/// Sends the packet in data and validates the reply. Replies are hex strings with the
		/// command code at 0, subsystem id at 2, subsystem command at 4, command status at 8,
		/// counter at 16, response type at 20 and status at 24. Callers pass their own send and
		/// receive error codes so each failure reports which step failed.
		/// </summary>
		internal int SendAndEvaluateSolcitedResponse(int portNumber,
									ref ParametricDataStruct parametricdata,
									CfcNexTestErrorCodes CurrentSendErrorCode,
									CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			int retVal = (int)CfcNexTestErrorCodes.NotSet;
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName,
							  "enter...",
							  TraceEventType.Information,
							  AddTimeToLogMessage);
			try
			{
				// A transport failure is mapped to the caller's send error code. The raw return
				// value is logged, and the message records the mapped code.
				retVal = qcomRawCommand.Execute(data, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
				if (retVal != (int)CfcNexTestErrorCodes.Success)
				{
					Logger.LogMessage(LogGroup, methodName,
						  String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, retVal),
									  TraceEventType.Error,
									  AddTimeToLogMessage);
					// retVal is replaced before the error message is built, so the message shows
					// the mapped error code, not the transport result.
					retVal = (int)CurrentSendErrorCode;
					parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
						String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, retVal));
					return retVal;
				}
				// More than one response means the delayed reply is already in the list as its
				// last entry. That entry is parsed as a delayed response, including its status
				// field.
				if ((qcomRawCommand.ResponseDataList.Count) > 1)
				{
					int lastWriteIndex = qcomRawCommand.ResponseDataList.Count - 1;
					// These fields are stored for later use. STATUS in particular is what Execute
					// decodes after a failed passcode query.
					CMD_STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(8, 8);
					CMD_COUNTER = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(16, 4);
					RESP_TYPE = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(20, 4);
					STATUS = qcomRawCommand.ResponseDataList[lastWriteIndex].Substring(24, 8);

					retVal =
					ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[lastWriteIndex],
											ref parametricdata,
											CurrentReceiveErrorCode);
				}
				else
				{
					// With a single response, only the immediate reply is checked here. STATUS is
					// not updated, and the caller then reads the delayed reply itself.
					CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
					CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
					RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);

					retVal =
					 ParseSolicitedResponse(qcomRawCommand.ResponseDataList[0],
											ref parametricdata,
											CurrentReceiveErrorCode);
				}
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName,
									"exit...",
									TraceEventType.Information,
									AddTimeToLogMessage);
			}
			return retVal;
		}
		/// <summary>
		/// Checks an immediate reply. The command code, subsystem id and subsystem command must
		/// echo the sent values, the response type must decode to 0, and the command status must
		/// parse as 0. The first mismatch sets the caller's receive error code and message.
		/// </summary>
		internal int ParseSolicitedResponse(string responseData,
									ref ParametricDataStruct parametricdata,
									CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			int retVal = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			// The expected values come from the fields set by the command method that sent the
			// packet, so parsing must follow the send without another command in between.
			if (!(CMD_CODE.Equals(responseData.Substring(0, 2))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			if (!(SUBSYS_ID.Equals(responseData.Substring(2, 2))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			if (!(SUBSYS_CMD_CODE.Equals(responseData.Substring(4, 4))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			// The four-character response type is decoded little-endian. For example, "0000" gives
			// 0, the immediate response.
			if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != (int)RESP_TYPE_OPTIONS.IMMEDIATE_RESPONSE)
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2}" +
						" the RESP_TYPE=  {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
						 ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE),
							TraceEventType.Error,
							AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
						 ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
				return retVal;
			}
			// The command status is parsed as a decimal string. Any nonzero value, such as
			// "01000000", fails, and hex letters would throw instead.
			if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)),
					TraceEventType.Error,
					AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
				return retVal;
			}
			return retVal;
		}
		/// <summary>
		/// Checks a delayed reply with the same header checks as the immediate parser. It
		/// additionally requires response type 1 and a status field at offset 24 that parses as 0.
		/// </summary>
		internal int ParseUnSolicitedResponse(string responseData,
									ref ParametricDataStruct parametricdata,
									CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			int retVal = (int)CfcNexTestErrorCodes.Success;
			string methodName = MethodBase.GetCurrentMethod().Name;
			if (!(CMD_CODE.Equals(responseData.Substring(0, 2))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			if (!(SUBSYS_ID.Equals(responseData.Substring(2, 2))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			if (!(SUBSYS_CMD_CODE.Equals(responseData.Substring(4, 4))))
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)),
						TraceEventType.Error,
						AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format(" EXPECTED CMD_CODE= {0} EXPECTED SUBSYS_ID = {1} EXPECTED SUBSYS_CMD_CODE {2} ACTUAL  CMD_CODE {3} ACTUAL SUBSYS_ID {4} ACTUAL SUBSYS_CMD_CODE {5}",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(0, 2), responseData.Substring(2, 2), responseData.Substring(4, 4)));
				return retVal;
			}
			// A delayed reply must decode to 1. For example, "0100" is reversed to "0010" and then
			// swapped to "0001".
			if (Convert.ToInt64(ByteSwapString(ReverseString(responseData.Substring(20, 4)))) != (int)RESP_TYPE_OPTIONS.DELAYED_RESPONSE)
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2}" +
						" the RESP_TYPE=  {3} Expected RESP_TYPE= {4}", CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
						 ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE),
							TraceEventType.Error,
							AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} the RESP_TYPE= {3} Expected RESP_TYPE= {4}",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE,
						 ByteSwapString(ReverseString(responseData.Substring(20, 4))), RESP_TYPE_OPTIONS.DELAYED_RESPONSE));
				return retVal;
			}
			if (Convert.ToInt64(responseData.Substring(8, 8)) != 0)
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS = {3} ",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)),
					TraceEventType.Error,
					AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with CMD_STATUS =  {3} ",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(8, 8)));
				return retVal;
			}
			// A nonzero status, such as "04000000" for a refused passcode query, fails here.
			// STATUS still keeps the raw field so Execute can tell access denied apart.
			if (Convert.ToInt64(responseData.Substring(24, 8)) != 0)
			{
				Logger.LogMessage(LogGroup, methodName,
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} with value of  {3} ",
					CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)),
					TraceEventType.Error,
					AddTimeToLogMessage);
				retVal = (int)CurrentReceiveErrorCode;
				parametricdata.ErrorMessage = String.Format("{0}, {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), retVal),
					String.Format("CMD_CODE= {0} SUBSYS_ID = {1} SUBSYS_CMD_CODE {2} STATUS= {3} ",
					 CMD_CODE, SUBSYS_ID, SUBSYS_CMD_CODE, responseData.Substring(24, 8)));
				return retVal;
			}
			return retVal;
		}
		/// <summary>
		/// Waits for the delayed reply on the port and checks it with ParseUnSolicitedResponse. It
		/// relies on ResponseDataList[0] holding that reply after the read, which is also where the
		/// calling methods then read their payload.
		/// </summary>
		internal int SendAndEvaluateUnSolcitedResponse(int portNumber,
									ref ParametricDataStruct parametricdata,
									CfcNexTestErrorCodes CurrentReceiveErrorCode)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName,
							  "enter...",
							  TraceEventType.Information,
							  AddTimeToLogMessage);
			try
			{
				// 0x80 is the same command code that every packet in this class starts with. The
				// read's own return value is not checked, so a failed read shows up only through
				// the parsing below.
				qcomRawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);
				// Fields are cut from the first entry, and STATUS is updated here too, so a
				// refused query is visible to Execute whichever way the delayed reply arrived.
				CMD_STATUS = qcomRawCommand.ResponseDataList[0].Substring(8, 8);
				CMD_COUNTER = qcomRawCommand.ResponseDataList[0].Substring(16, 4);
				RESP_TYPE = qcomRawCommand.ResponseDataList[0].Substring(20, 4);
				STATUS = qcomRawCommand.ResponseDataList[0].Substring(24, 8);

				return ParseUnSolicitedResponse(qcomRawCommand.ResponseDataList[0],
												ref parametricdata,
												CurrentReceiveErrorCode);
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName,
									"exit...",
									TraceEventType.Information,
									AddTimeToLogMessage);
			}
		}
        #endregion
    }
}
