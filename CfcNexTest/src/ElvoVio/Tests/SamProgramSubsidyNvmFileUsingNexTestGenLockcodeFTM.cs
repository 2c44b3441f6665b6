/*
 * Programs a subsidy lock onto a phone from a lock-code file named in a flashing XML package, then
 * records the code with the data system and checks it there. Execute finds and copies the XML,
 * reads the subsidy_lock_config name and MD5 attributes, and checks the named file against
 * ComputeMd5Hash. It then reads LC_LENGTH, generates a random key, has SamsungIO turn it into sim
 * lock info, and sends that through the base AT-command Execute. When the modem answers OK,
 * UpLoadThePassCode stores the key, distributes it, collects it back and checks that the two
 * match. The outcome reaches the caller as an error code plus parametricdata.ResultReading set to
 * a PreConditionEnum value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using MivoriaDataConnector = CfcNexTest.DataAccess.CfcDataConnector;
using MivoriaKeyValueList = CfcNexTest.DataAccess.CfcKeyValueList;
using ElvoVio;
using System.Diagnostics;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using SamsungIOApi;
using System.Reflection;
using System.Xml.XPath;
using CfcNexTest;
using CfcNexTest.Data;

namespace ElvoVio.Tests
{
	/// <summary>
	/// The two OrderInfo attributes declare FLASHFILE_PATH and FLASHFILE_NAME as required order
	/// tags, each with its own missing-field error code. Execute still reads FLASHFILE_PATH with
	/// TryGetValue, so an absent path only drops the directory prefix.
	/// </summary>
	[Test(Code = "SAMPSUNNC", Name = "SAMSUNG_PROGRAM_SUBSIDY_NVM_NXT", Group = "MODEM", CqaGroup = "Power Up", Description = "sends a series of subsidy lock commands from a file")]
	[OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = ElvoVioErrorCodes.OrderInfoFlashFilePathFieldMissing)]
	[OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = ElvoVioErrorCodes.OrderInfoFlashFileNameFieldMissing)]
	public class SamProgramSubsidyNvmFileUsingNexTestGenLockcodeFTM : SamAtCommand
	{
		/// <summary>
		/// GetCurrentMethod in a field initializer returns this class's constructor, so the log
		/// group is this class's own name even when a derived type runs.
		/// </summary>
		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		private string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

		/// <summary>
		/// After the explicit 3, later members number on from it: FileMissing is 4, FilePresent 5,
		/// UnitIsNotLocked 6 and UnitIsLocked 7. These values are what Execute writes into
		/// ResultReading.
		/// </summary>
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3,
			FileMissing,
			FilePresent,
			UnitIsNotLocked,
			UnitIsLocked
		}

		/// <summary>
		/// When false, a missing or empty name or MD5 attribute in the XML does not fail the test.
		/// A missing name then ends with ResultReading set to FileMissing.
		/// </summary>
		[TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
		public bool IsSubsdiyNVMFileMandatory
		{
		    get;set;
		}

		/// <summary>
		/// When true, UpLoadThePassCode sets ENCRYPT_SUBSIDY_PASSCODE to YES. After verification it
		/// also replaces the stored lock-code dataset with the encrypted value returned by the
		/// collect step.
		/// </summary>
		[TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes encrypted")]
		public bool EncryptSubsidyLockCode
		{
		    get;set;
		}

		/// <summary>
		/// Read only inside the EncryptSubsidyLockCode branch, so it has no effect unless
		/// encryption is on.
		/// </summary>
		[TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes in clear")]
		public bool SaveSubsidyLockCodeClear
		{
		    get;set;
		}

		/// <summary>
		/// Written to ENCRYPT_SUBSIDY_VERSION when encrypting, and sent as TESTBAY_ID in the
		/// collect request of the list overload.
		/// </summary>
		[TestParameter(DefaultValue = "1.0", Description = "what encryption algo to use")]
		public string EncryptSubsidyLockCodeAlgo
		{
		    get;set;
		}			

		private int PortNumber
		{
			get;
			set;
		}

		/// <summary>
		/// called to display a message in the UI
		/// </summary>
		/// <param name="message">message to be displayed</param>
		private void DisplyMessageFromCopyFileHelper(string message)
		{
			// Without a subscriber the message is dropped. Otherwise it goes out tagged with
			// PortNumber.
			if (UpdateTestProgress != null)
				UpdateTestProgress(PortNumber, message);
		}

		/// <summary>
		/// Returns the MD5 of the text as 32 uppercase hex digits with the dashes from BitConverter
		/// removed. Results are cached by the full text, so a file whose contents are unchanged is
		/// hashed only once per process.
		/// </summary>
		public static string ComputeMd5Hash(string contents)
		{
			// The cache is read under the same lock that writes take, so a read cannot overlap
			// an Add on another thread.
			lock (_genericlock)
			{
				if (computedmd5hash.ContainsKey(contents))
				{
					return computedmd5hash[contents];
				}
			}

			// The hash is computed outside the lock, so two threads may hash the same text at the
			// same time. Both get the same value, and only the first result is cached.
			MD5 md5Hash = MD5.Create();
			// The text is turned back into bytes with the system's default encoding. The hash
			// therefore covers that re-encoding, not necessarily the bytes read from disk.
			byte[] inputBytes = System.Text.Encoding.Default.GetBytes(contents);
			string hash = BitConverter.ToString(md5Hash.ComputeHash(inputBytes)).Replace("-", "");

			try
			{
				lock (_genericlock)
				{
					// The key is checked again because another thread may have added it while this
					// one was hashing. Without the check, Add would throw on the duplicate.
					if (!computedmd5hash.ContainsKey(contents))
						computedmd5hash.Add(contents, hash);
				}
			}
			catch (Exception)
			{

			}

			return hash;
		}

		/// <summary>
		/// Static and shared by every instance. Keys are whole file contents, and entries are never
		/// removed.
		/// </summary>
		private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();

		private static readonly object _genericlock = new object();

		/// <summary>
		/// Records one lock code for the current unit and, outside local mode, proves the data
		/// system stored the same value. It returns 0 on success or an error code with
		/// parametricdata.ErrorMessage set. With DataManager null it does nothing and returns 0.
		/// </summary>
		private int UpLoadThePassCode(string lockcode, ref ParametricDataStruct parametricdata)
		{
			int result = 0;

			string methodName = MethodBase.GetCurrentMethod().Name;
			string dataset = "SUBSIDY_LOCK_GSM_NWSCP";
			
			Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			if (DataManager != null)
			{
				// Local mode only stores the code in the unit data and the LOCK template field.
				// Nothing is distributed, and no round-trip check is made.
				if ((StationSetup != null) && (MivoriaDataConnector.CreateDataConnector().DistributeType == MivoriaDataConnector.DataConnectorType.LOCAL))
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("skipping uploading of nwscp to business system"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, lockcode, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

					MivoriaTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcode);
				}
				else
				{
					// Each SetUnitDataSetData call overwrites result, so failures in these calls
					// do not stop the method here.
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, lockcode, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", ElvoVioErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, ElvoVioErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
					// An empty SystemStation falls back to the machine's DNS host name.
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, ElvoVioErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
					
					// Each key is added first if it is absent. The three assignments below then
					// reset all of them to the unencrypted defaults, so values left in the order
					// info do not carry over.
					if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_PASSCODE") == false)
						CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_PASSCODE", "NO");

                    if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_VERSION") == false)
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_VERSION", "NO");

                    if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SAVE_CLEAR_SUBSIDY") == false)
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("SAVE_CLEAR_SUBSIDY", "NO");

					CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "NO";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = "0.0";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "NO";

					// Encryption turns on ENCRYPT_SUBSIDY_PASSCODE and records the algorithm
					// version. A clear copy is asked for only when SaveSubsidyLockCodeClear is
					// also true.
					if (EncryptSubsidyLockCode)
					{
					    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "YES";
                        CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = EncryptSubsidyLockCodeAlgo;
                        if (SaveSubsidyLockCodeClear)
						    CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "YES";
					}

					string err_message = string.Empty;
					// The order flags must be set before this call, since CurrentPhoneUnitData is
					// what gets distributed.
					if (DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out err_message) != true)
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("distribute nwscp failed for reason : {0}", err_message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.NwscpGenerateFileFailed;
						parametricdata.ErrorMessage = err_message;

						return result;
					}

                    // Builds the lookup request for reading the stored code back: order identity
                    // plus the unit's IMEI, MEID, TRACK_ID and MSN.
                    MivoriaKeyValueList kvl = new MivoriaKeyValueList();
					kvl.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
					kvl.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);

					string imei = string.Empty;
					// The return codes of these four lookups are not checked. The request is built
					// from whatever values come back.
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", ElvoVioErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
					
					string meid = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", ElvoVioErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);

					string track_id = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", ElvoVioErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);

					string msn = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", ElvoVioErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
					
					kvl.KeyValueList.Add("IMEI", imei);
					kvl.KeyValueList.Add("MEID", meid);
					kvl.KeyValueList.Add("TRACK_ID", track_id);
					kvl.KeyValueList.Add("MSN", msn);

					// A null result or one lacking SUBSIDY_LOCK_GSM_NWSCP counts as a failed
					// collect.
					MivoriaKeyValueList result_kvl = DataManager.CollectNwscpValidationData(kvl, out err_message);
					if ((result_kvl == null) || (result_kvl.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP") == false))
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("collect nwscp failed for reason : {0}", err_message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.NwscpCollectFileFailed;
						parametricdata.ErrorMessage = err_message;

						return result;
					}

				    var lock_code_from_db = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
				    // The read-back value must equal the code just stored. An empty value also
				    // fails, so an unset record cannot pass.
				    if (string.IsNullOrEmpty(lock_code_from_db) || !lock_code_from_db.Equals(lockcode))
				    {
				        err_message = "collect nwscp value does not match phone value";
				        Logger.LogMessage(LogGroup, methodName, err_message,TraceEventType.Error, AddTimeToLogMessage);

				        result = (int) ElvoVioErrorCodes.UnitSubsidyVerificationFailed;
				        parametricdata.ErrorMessage = err_message;

				        return result;
				    }

				    // Only after the clear value has been verified is the dataset overwritten with
				    // the encrypted form.
				    if (EncryptSubsidyLockCode)
				    {
				        var encrypted_lock_code = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"];
				        result = (int) MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, encrypted_lock_code, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
				    }
				}
			}

			Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			return result;
		}

		/// <summary>
		/// Same flow as the single-code overload, for up to two codes. Element 0 goes to
		/// SUBSIDY_LOCK_GSM_NWSCP and element 1, if present, to SUBSIDY_LOCK_GSM_SSCP. An empty
		/// list makes ElementAt(0) throw.
		/// </summary>
		private int UpLoadThePassCode(List<string> lockcodes, ref ParametricDataStruct parametricdata)
		{
			int result = 0;

			string methodName = MethodBase.GetCurrentMethod().Name;
			string dataset = "SUBSIDY_LOCK_GSM_NWSCP";
			string dataset2 = "SUBSIDY_LOCK_GSM_SSCP";

			Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			if (DataManager != null)
			{
				if ((StationSetup != null) && (MivoriaDataConnector.CreateDataConnector().DistributeType == MivoriaDataConnector.DataConnectorType.LOCAL))
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("skipping uploading of nwscp to business system"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, lockcodes.ElementAt(0), ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					if (lockcodes.Count > 1)
					{
						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset2, lockcodes.ElementAt(1), ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
					else
					{
						// With a single code, the SSCP dataset is set to an empty string.
						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset2, string.Empty, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}

					// The LOCK template gets one code, or two codes joined by a space. A list of
					// three or more stores no template value.
					if (lockcodes.Count == 1)
					{
						MivoriaTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0));
					}
					else if (lockcodes.Count == 2)
					{
						MivoriaTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0) + " " + lockcodes.ElementAt(1));
					}
				}
				else
				{
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, lockcodes.ElementAt(0), ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					if (lockcodes.Count > 1)
					{
						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset2, lockcodes.ElementAt(1), ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
					else
					{
						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset2, string.Empty, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}

					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", ElvoVioErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, ElvoVioErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
					result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, ElvoVioErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);

					if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_PASSCODE") == false)
						CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_PASSCODE", "NO");

					if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_VERSION") == false)
						CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_VERSION", "NO");

					if (CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SAVE_CLEAR_SUBSIDY") == false)
						CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("SAVE_CLEAR_SUBSIDY", "NO");

					CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "NO";
					CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = "0.0";
					CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "NO";

					if (EncryptSubsidyLockCode)
					{
						CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "YES";
						CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = EncryptSubsidyLockCodeAlgo;
						if (SaveSubsidyLockCodeClear)
							CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "YES";
					}

					string err_message = string.Empty;
					if (DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out err_message) != true)
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("distribute nwscp failed for reason : {0}", err_message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.NwscpGenerateFileFailed;
						parametricdata.ErrorMessage = err_message;

						return result;
					}

					MivoriaKeyValueList kvl = new MivoriaKeyValueList();
					kvl.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
					kvl.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);

					string imei = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", ElvoVioErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);

					string meid = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", ElvoVioErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);

					string track_id = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", ElvoVioErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);

					string msn = string.Empty;
					MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", ElvoVioErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);

					kvl.KeyValueList.Add("IMEI", imei);
					kvl.KeyValueList.Add("MEID", meid);
					kvl.KeyValueList.Add("TRACK_ID", track_id);
					kvl.KeyValueList.Add("MSN", msn);
					// The algorithm version goes into the collect request only when encrypting.
					if (EncryptSubsidyLockCode)
					{
						kvl.KeyValueList.Add("TESTBAY_ID", EncryptSubsidyLockCodeAlgo);
					}

					MivoriaKeyValueList result_kvl = DataManager.CollectNwscpValidationData(kvl, out err_message);
					// Both keys must come back even when only one code was sent.
					if ((result_kvl == null) || (result_kvl.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP") == false) || (result_kvl.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_SSCP") == false))
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("collect nwscp/sscp failed for reason : {0}", err_message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.NwscpCollectFileFailed;
						parametricdata.ErrorMessage = err_message;

						return result;
					}

					var lock_code_from_db = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
					if (string.IsNullOrEmpty(lock_code_from_db) || !lock_code_from_db.Equals(lockcodes.ElementAt(0)))
					{
						err_message = "collect nwscp value does not match phone value";
						Logger.LogMessage(LogGroup, methodName, err_message, TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.UnitSubsidyVerificationFailed;
						parametricdata.ErrorMessage = err_message;

						return result;
					}

					// The SSCP code is compared only when a second code was given. A mismatch
					// returns Unknownfaultproducedbyscript, not the NWSCP verification code.
					if (lockcodes.Count > 1)
					{
						var lock_code2_from_db = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_SSCP"];
						if (string.IsNullOrEmpty(lock_code2_from_db) || !lock_code2_from_db.Equals(lockcodes.ElementAt(1)))
						{
							err_message = "collect nwscp value does not match phone value";
							Logger.LogMessage(LogGroup, methodName, err_message, TraceEventType.Error, AddTimeToLogMessage);

							result = (int)ElvoVioErrorCodes.Unknownfaultproducedbyscript;
							parametricdata.ErrorMessage = err_message;

							return result;
						}
					}

					// Both encrypted values are read whenever encryption is on, regardless of how
					// many codes were given.
					if (EncryptSubsidyLockCode)
					{
						var encrypted_lock_code = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"];
						var encrypted_lock_code2 = result_kvl.KeyValueList["SUBSIDY_LOCK_GSM_SSCP_ENCRYPT"];

						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset, encrypted_lock_code, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
						result = (int)MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, dataset2, encrypted_lock_code2, ElvoVioErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
					}
				}
			}

			Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			return result;
		}

		/// <summary>
		/// Returns 0 on success or an ElvoVio error code. Any exception is caught and becomes
		/// FailedToProgramFastboot, with the exception message in parametricdata.ErrorMessage.
		/// </summary>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

			int result = 0;

			string flash_filename_tagname = @"FLASHFILE_NAME";

			string flashfilename = string.Empty;
			string path = string.Empty;
			string message = string.Empty;

			string fastbootlockcodefile = string.Empty;
			string lockcode2 = string.Empty;
			int length = -1;

			SubsidyLockRandomGenerator subsidyLockGenerator = SubsidyLockRandomGenerator.CreateSubsidyLockRandomGenerator();

			// These base-class fields are reset on every run, so a request, response or serial
			// from an earlier run is not reused.
			respBuffSize = 1024;

			RequestAtCommand = string.Empty;
			ResponseAtCommand = string.Empty;

			sn = string.Empty;

			try
			{
				// A missing FLASHFILE_NAME ends the test with the error code returned by the
				// lookup.
				result = (int)MivoriaTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, flash_filename_tagname, false, ElvoVioErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashfilename);
				if (result != 0)
				{
					return result;
				}

				String filepath = string.Empty;
				CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out filepath);

				String networkloc = flashfilename;
				if (!string.IsNullOrEmpty(filepath))
				{
					// For example, a path "\\\\srv\\pkg" and the name "a.xml" give
					// "\\\\srv\\pkg\\a.xml".
					networkloc = filepath + "\\" + flashfilename;
				}

				//copy network file to local folder
				if ((CopyFileHelper.CopyFileFrom(networkloc, Logger, DisplyMessageFromCopyFileHelper, out flashfilename, out path) != true) || (File.Exists(flashfilename) == false))
				{
					string errormessage = string.Format("XML file {0} does not exist, checking default filename {1}", flashfilename, "flashfile.xml");
					Logger.LogMessage(LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

					// This keeps everything before the last backslash, so "C:\\pkg\\a.xml" becomes
					// "C:\\pkg" and then "C:\\pkg\\flashfile.xml". A name without a backslash
					// gives LastIndexOf -1, Substring throws, and the catch reports
					// FailedToProgramFastboot.
					flashfilename = flashfilename.Substring(0, flashfilename.Length - (flashfilename.Length - flashfilename.LastIndexOf("\\")));
					flashfilename += "\\flashfile.xml";
					if (File.Exists(flashfilename) == false)
					{
						result = (int)ElvoVioErrorCodes.FlashFileDoesNotExist;
						errormessage = string.Format("Flash file {0} does not exist", flashfilename);
						Logger.LogMessage(LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						parametricdata.ErrorMessage = errormessage;

						return result;
					}
				}

				// The XML's own directory becomes the base for the lock-code file named in the
				// XML.
				path = flashfilename.Substring(0, flashfilename.Length - (flashfilename.Length - flashfilename.LastIndexOf("\\")));

				XDocument xmld = XDocument.Load(flashfilename);
				// XPathEvaluate returns an object, so the results are cast to attribute sequences.
				// A missing subsidy_lock_config element gives an empty sequence, and
				// FirstOrDefault then gives null.
				IEnumerable<XAttribute> attributename = xmld.XPathEvaluate("/flashing/header/subsidy_lock_config/@name") as IEnumerable<XAttribute>;
				IEnumerable<XAttribute> attributemd5 = xmld.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5") as IEnumerable<XAttribute>;

				XAttribute xa1 = attributename.Cast<XAttribute>().FirstOrDefault();
				if ((xa1 == null) || (string.IsNullOrEmpty(xa1.Value)))
				{
					if (IsSubsdiyNVMFileMandatory)
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name", flashfilename), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.SubsidyNvmXmlMissingAttributeName;
						parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), result);

						return result;
					}
				}

				XAttribute md5 = attributemd5.Cast<XAttribute>().FirstOrDefault();
				if ((md5 == null) || (string.IsNullOrEmpty(md5.Value)))
				{
					if (IsSubsdiyNVMFileMandatory)
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5", flashfilename), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.SubsidyNvmXmlMissingAttributeName;
						parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), result);

						return result;
					}
				}

				// The MD5 check runs whenever the attribute has a value, even if the file is not
				// mandatory. The comparison ignores case because ComputeMd5Hash returns uppercase
				// hex.
				if ((md5 != null) && (!string.IsNullOrEmpty(md5.Value)))
				{
					string calculatedmd5 = ComputeMd5Hash(File.ReadAllText(path + "\\" + xa1.Value));
					if (calculatedmd5.ToLower().Equals(md5.Value.ToLower()) == false)
					{
						Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot MD5 {0} does not match calculated MD5 {1}", md5.Value.ToLower(), calculatedmd5.ToLower()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

						result = (int)ElvoVioErrorCodes.MD5SubsidyNvmXmlDoesNotMatchCalculated;
						parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), result);

						return result;
					}
				}

				// Without a usable name attribute the test skips locking and ends at the else
				// branch with FileMissing.
				if ((xa1 != null) && (!string.IsNullOrEmpty(xa1.Value)))
				{
					MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", xa1.Value);

					fastbootlockcodefile = path + "\\" + xa1.Value;
					string[] Lines = File.ReadAllLines(fastbootlockcodefile);

					// A file with no lines means no lock is wanted. "00000000" is recorded through
					// UpLoadThePassCode, the reading is UnitIsNotLocked, and the component version
					// is written again as "empty file".
					if ((Lines == null) || ((Lines != null) && (Lines.Count() == 0)))
					{
						result = UpLoadThePassCode("00000000", ref parametricdata);
						if (result != 0)
						{
							return result; // something went wrong
						}

						Logger.LogMessage(LogGroup, methodName, string.Format("SubsidyNvm file {0} is empty, no subsidy lock required", path + "\\" + xa1.Value), TraceEventType.Information, AddTimeToLogMessage);
						result = 0;
						parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;

						MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "empty file");

						return result;
					}
					else
					{
						// The reading is set to UnitIsNotLocked up front, so any failure before
						// the modem accepts the lock leaves that value.
						parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;

						foreach (string line in Lines)
						{
							// The first line containing LC_LENGTH supplies the length.
							// Substring(10) assumes the tag starts the line and is followed by one
							// separator, so "LC_LENGTH=8" gives "8". A non-numeric value throws
							// into the catch.
							if (line.IndexOf("LC_LENGTH") >= 0)
							{
								length = int.Parse(line.Substring(10).Trim());
								break;
							}
						}

						Logger.LogMessage(LogGroup, methodName, string.Format("lock code length from {0} is {1}", fastbootlockcodefile, length), TraceEventType.Information, AddTimeToLogMessage);
						// The key is generated before the length is checked. With no LC_LENGTH
						// line, length is still -1 and the test below fails with
						// TestFastbootFileCorrupted.
						lockcode2 = subsidyLockGenerator.NextKey(length, out message);

						if (string.IsNullOrEmpty(message) == false || length == -1)
						{
							Logger.LogMessage(LogGroup, methodName, string.Format("SubsidyLockRandomGenerator returned error {0} or lock code length from {1} is empty", message, fastbootlockcodefile), TraceEventType.Error, AddTimeToLogMessage);

							result = (int)ElvoVioErrorCodes.TestFastbootFileCorrupted;
							parametricdata.ErrorMessage = message;

							return result;
						}
						{
							// The buffer is passed by reference to its first element.
							// sim_lock_info_size goes in as 512, and its value after the call sets
							// how many bytes are converted.
							byte[] sim_lock_info = new byte[512];
							int sim_lock_info_size = 512;
							SamsungIO api = new SamsungIO();
							int api_result = api.getSimLockInfo(portNumber, fastbootlockcodefile, lockcode2, length, ref sim_lock_info[0], ref sim_lock_info_size);
							string lockcode_to_be_used = convertToASCIIString(sim_lock_info, sim_lock_info_size);

							Logger.LogMessage(LogGroup, methodName, string.Format("function getSimLockInfo from Samsung tool return {0}, sim lock info:{1}", api_result, lockcode_to_be_used), TraceEventType.Information, AddTimeToLogMessage);
							if (api_result != 0)
							{
								parametricdata.ErrorMessage = string.Format("getSimLockInfo returned {0}", api_result);
								result = (int)ElvoVioErrorCodes.FailedToProgramFastboot;
								return result;
							}

							// RequestAtCommand and sn (the unit's TRACK_ID) are set before
							// base.Execute runs, and ResponseAtCommand is read after it returns.
							RequestAtCommand = string.Format("SAT+LOCKWRITE={0}", lockcode_to_be_used);
							string track_id_value = string.Empty;
							result = (int)MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", ElvoVioErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id_value);
							if (result != 0)
							{
								return result;
							}

							sn = track_id_value;
							result = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

							if (result != 0)
							{
								return result; // subsidy lock not done
							}

							// IndexOf returns 0 when the response starts with "OK", so an "OK"
							// at any position, including the first character, counts as
							// success.
							if (ResponseAtCommand.IndexOf("OK") >= 0)
							{
								// The generated key, not the converted sim lock info, is what gets
								// recorded and verified. UnitIsLocked is set only after that check
								// passes.
								result = UpLoadThePassCode(lockcode2, ref parametricdata);
								if (result != 0)
								{
									return result; // something went wrong
								}

								parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLocked;
							}
							else
							{
								// A response without OK fails as UnitLockSettingModemReturned, and
								// the full request and response are kept in the error message.
								string errormessage = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
								Logger.LogMessage(LogGroup, methodName, errormessage, TraceEventType.Error, AddTimeToLogMessage);

								parametricdata.ErrorMessage = errormessage;

								result = (int)ElvoVioErrorCodes.UnitLockSettingModemReturned;
								return result;
							}
						}
					}
				}
				else
				{
					// The component version records "not defined" so the unit's data shows that no
					// lock file was configured.
					MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "not defined");
					parametricdata.ResultReading = (int)PreConditionEnum.FileMissing;
				}
			}
			catch (Exception exc)
			{
				// This catches file, XML, parse and upload failures alike. The first log line
				// marks the failure, and the second carries the message and stack trace.
				Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

				string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
				Logger.LogMessage(LogGroup, methodName, errormessage, TraceEventType.Error, AddTimeToLogMessage);

				parametricdata.ErrorMessage = exc.Message;

				result = (int)ElvoVioErrorCodes.FailedToProgramFastboot;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			}

			return result;
		}

		/// <summary>
		/// Converts the first numofbyte bytes one character per byte, with each byte value used as
		/// the character code. For example, bytes 0x31 0x32 give "12".
		/// </summary>
		public string convertToASCIIString(byte[] array, int numofbyte)
		{
			string str = string.Empty;
			for (int i = 0; i < numofbyte; i++)
			{
				byte b = (byte)array[i];
				// char.ConvertFromUtf32 accepts any byte value, since 0 to 255 are all valid code
				// points.
				str += char.ConvertFromUtf32(b);
			}

			return str;
		}
	}
}
