/*
 * Verifies a phone's eSIM against the unit's records by talking to the phone-side APK over its
 * network interface. Execute first reads the expected profile name from the ESIM_PROFILE_ENABLED
 * download set and the expected EID and ICCID from the unit data set, returning early if any is
 * missing. It then takes the APK lock, connects, starts the ESIM activity and polls three TELL
 * queries (EID, enabled ICCID, profile list) until all succeed or the retries run out. The answers
 * are cross-checked: exactly one enabled profile, whose ICCID and name must match, then EID and
 * ICCID against the unit data, before the activity is stopped and the lock released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
	[Test(Code = "ESVRPF", Name = "ESIM_VERIFY_PROFILE_APK", Group = "APK", CqaGroup = "ESIM Card")]
	[UnitDataSet(FieldName = "ESIM_EID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetESimEidFieldMissing)]
	[UnitDataSet(FieldName = "SIM", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSIMFieldMissing)]
	[DownloadSet(CategoryName = "ESIM_PROFILE_ENABLED", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
	public class ESimVerifyProfileAPK : BaseTest
	{
		/// <summary>
		/// One entry from the APK's profile list, filled from the PROFILEn_ID, _ICCID, _NAME and
		/// _STATUS response parameters.
		/// </summary>
		public struct ProfileData
		{
			public string ProfileID { get; set; }

			public string ProfileIccid { get; set; }

			public string ProfileName { get; set; }

			public string ProfileStatus { get; set; }
		}

		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed,
			ESimProfileNotEnabled,
			ESimProfileEnabled,
			TestSkipped
		}

		/// <summary>
		/// Resolved once per instance to the declaring type's name, ESimVerifyProfileAPK, and used
		/// as the log group for every message.
		/// </summary>
		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		private string LogGroup => loggroup;

		/// <summary>
		/// The EID read is only accepted when its length equals this value, so a shorter or partial
		/// response causes another attempt.
		/// </summary>
		[TestParameter(DefaultValue = "32", Description = "Expected Length in characters of eSim EID")]
		public int ExpectedEidLength { get; set; }

		/// <summary>
		/// Applies to the ENABLED_PROFILE_ICCID response in the same way as ExpectedEidLength does
		/// to the EID.
		/// </summary>
		[TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
		public int ExpectedSimLength { get; set; }

		/// <summary>
		/// When non-zero, prefixed as TELL_PARAM_RX_TIMEOUT_MS=&lt;value&gt; to the EID and ICCID
		/// commands only; the profile list command never gets it.
		/// </summary>
		[TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
		public int Internal_TimeoutIn_ms { get; set; }

		[TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
		public int Connect_TimeoutIn_ms { get; set; }

		[TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
		public bool IgnoreStopFailures { get; set; }

		/// <summary>
		/// Slept after START and after every TELL execution, so each pass of the retry loop waits
		/// at least three times this value.
		/// </summary>
		[TestParameter(DefaultValue = "100", Description = "The APK needs time to switch over and start running")]
		public int WaitForTellCmdExecute_ms { get; set; }

		public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string name = MethodBase.GetCurrentMethod().Name;
			BaseTest.Logger.LogMessage(LogGroup, name, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
			int status;
			// Both status and apkstatus start at 0; apkstatus is only logged and never decides the
			// result.
			int apkstatus = (status = 0);
			bool apkStarted = false;
			string activityName = "ESIM";
			string eidCommand = "GET_ESIM_EID";
			string iccidCommand = "GET_ENABLED_PROFILE_ICCID";
			string profileListCommand = "GET_ESIM_PROFILE_LIST";
			// The trailing space separates the timeout parameter from the command name it is
			// prepended to.
			string timeoutPrefix = $"TELL_PARAM_RX_TIMEOUT_MS={Internal_TimeoutIn_ms} ";
			string phoneEid = string.Empty;
			string phoneIccid = string.Empty;
			string profileListLength = string.Empty;
			string expectedEid = string.Empty;
			string expectedSim = string.Empty;
			string expectedProfileName = string.Empty;
			List<ProfileData> enabledProfiles = new List<ProfileData>();
			List<ProfileData> allProfiles = new List<ProfileData>();
			bool apkLockTaken = false;
			try
			{
				// The COMMENT column of the ESIM_PROFILE_ENABLED row holds the profile name the
				// enabled profile must carry.
				status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "ESIM_PROFILE_ENABLED", "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissing, ref parametricdata, out expectedProfileName);
				if (status != 0)
				{
					return status;
				}
				BaseTest.Logger.LogMessage(LogGroup, name, $"ESIM_PROFILE_ENABLED has COMMENT field = {expectedProfileName}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
				// An empty name would make the later name comparison meaningless, so it is
				// rejected before any device work starts.
				if (string.IsNullOrEmpty(expectedProfileName))
				{
					status = (int)CfcNexTestErrorCodes.DownloadsetParameter_ValueIsNotRight;
					string message = (parametricdata.ErrorMessage = $"ESIM_PROFILE_ENABLED COMMENT field is mandatory if VERSION field value is 1, status= {status}");
					BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
					return status;
				}
				status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ESIM_EID", CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out expectedEid);
				if (status != 0)
				{
					return status;
				}
				status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "SIM", CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out expectedSim);
				if (status != 0)
				{
					return status;
				}
				// The APK is reached over the network interface bound to this port; without an IP
				// configuration there is nothing to connect to.
				PnPDeviceInterface networkInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
				if (networkInterface == null || networkInterface.NetworkConfiguration == null)
				{
					status = (int)CfcNexTestErrorCodes.NoNetworkInterfaceFound;
					parametricdata.ErrorMessage = ((networkInterface == null) ? $"Network Interface not found for port {portNumber}" : $"Network Configuration not found for port {portNumber}");
					BaseTest.Logger.LogMessage(LogGroup, name, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
					return status;
				}
				string ipAddress = networkInterface.NetworkConfiguration.IPAddress;
				if (UpdateTestProgress != null)
				{
					UpdateTestProgress(portNumber, "waiting for APK lock");
				}
				BaseTest.Logger.LogMessage(LogGroup, name, "waiting for APK execute lock...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
				// Blocks until the APK lock is free so that only one holder of _apklock drives an
				// APK session at a time; apkLockTaken tells the finally block whether to release
				// it.
				System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
				BaseTest.Logger.LogMessage(LogGroup, name, $"using IP Address {ipAddress} to connect APK", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
				if (UpdateTestProgress != null)
				{
					UpdateTestProgress(portNumber, "executing APK test");
				}
				// The connect timeout must be set before ConnectToDevice for it to apply to this
				// connection.
				AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
				AndroidAPI.ConnectToDevice(ipAddress);
				START startCommand = new START(activityName);
				apkstatus = startCommand.Execute();
				BaseTest.Logger.LogMessage(LogGroup, name, $"START ESIM, apkstatus={apkstatus}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
				// Gives the activity time to start before the first TELL; apkStarted is set
				// afterwards so STOP is sent later.
				Thread.Sleep(WaitForTellCmdExecute_ms);
				apkStarted = true;
				if (Internal_TimeoutIn_ms != 0)
				{
					eidCommand = timeoutPrefix + eidCommand;
					iccidCommand = timeoutPrefix + iccidCommand;
				}
				TELL eidTell = new TELL(activityName, eidCommand);
				TELL iccidTell = new TELL(activityName, iccidCommand);
				TELL profileListTell = new TELL(activityName, profileListCommand);
				bool eidRead = false;
				bool iccidRead = false;
				bool profileListRead = false;
				int attempt = 0;
				// Stays UnknownError until all three queries have succeeded in the same or earlier
				// passes.
				status = (int)CfcNexTestErrorCodes.UnknownError;
				do
				{
					// Each query is repeated only until it has succeeded once, so later passes
					// retry just the ones still missing.
					if (!eidRead)
					{
						apkstatus = eidTell.Execute();
						BaseTest.Logger.LogMessage(LogGroup, name, $"TELL ESIM ESIM_EID, status={apkstatus}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
						Thread.Sleep(WaitForTellCmdExecute_ms);
						phoneEid = eidTell.GetResponseParameterValue("ESIM_EID");
						if (!string.IsNullOrEmpty(phoneEid) && phoneEid.Length == ExpectedEidLength)
						{
							eidRead = true;
							BaseTest.Logger.LogMessage(LogGroup, name, $"eSIM EID is {phoneEid}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
						}
					}
					if (!iccidRead)
					{
						apkstatus = iccidTell.Execute();
						BaseTest.Logger.LogMessage(LogGroup, name, $"TELL ESIM ESIM_ICCID, status={apkstatus}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
						Thread.Sleep(WaitForTellCmdExecute_ms);
						phoneIccid = iccidTell.GetResponseParameterValue("ENABLED_PROFILE_ICCID");
						if (!string.IsNullOrEmpty(phoneIccid) && phoneIccid.Length == ExpectedSimLength)
						{
							iccidRead = true;
							BaseTest.Logger.LogMessage(LogGroup, name, $"eSIM Default Enabled ICCID is {phoneIccid}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
						}
					}
					// A non-numeric PROFILE_LIST_LEN makes Convert.ToInt32 throw, which ends in
					// the catch block with UnhandledExceptionError.
					if (!profileListRead)
					{
						apkstatus = profileListTell.Execute();
						Thread.Sleep(WaitForTellCmdExecute_ms);
						BaseTest.Logger.LogMessage(LogGroup, name, $"TELL ESIM GET_ESIM_PROFILE_LIST, apkstatus={apkstatus}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
						int profileCount = 0;
						profileListLength = profileListTell.GetResponseParameterValue("PROFILE_LIST_LEN");
						if (!string.IsNullOrEmpty(profileListLength))
						{
							profileCount = Convert.ToInt32(profileListLength);
							BaseTest.Logger.LogMessage(LogGroup, name, $"eSIM Profile List Length is {profileListLength}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
							// Profiles are collected from PROFILE1 up to PROFILE<count>, e.g. a
							// length of 2 reads the PROFILE1_* and PROFILE2_* keys.
							allProfiles.Clear();
							for (int i = 1; i <= profileCount; i++)
							{
								ProfileData profile = default(ProfileData);
								string profileKey = $"PROFILE{i}";
								profile.ProfileID = profileListTell.GetResponseParameterValue(profileKey + "_ID");
								profile.ProfileIccid = profileListTell.GetResponseParameterValue(profileKey + "_ICCID");
								profile.ProfileName = profileListTell.GetResponseParameterValue(profileKey + "_NAME");
								profile.ProfileStatus = profileListTell.GetResponseParameterValue(profileKey + "_STATUS");
								BaseTest.Logger.LogMessage(LogGroup, name, $"eSIM Profile {i}: ID={profile.ProfileID}, Status={profile.ProfileStatus}, Name={profile.ProfileName}, Iccid={profile.ProfileIccid}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
								allProfiles.Add(profile);
								// Status matching ignores case, so "Enabled" and "ENABLED" both
								// count; a null status would throw and reach the catch block.
								if (profile.ProfileStatus.ToLower().Equals("enabled"))
								{
									enabledProfiles.Add(profile);
								}
							}
						}
						// A reported length of 0 leaves the list unread and retries it; once any
						// profile is added the block never runs again, so enabledProfiles is
						// filled in one pass only.
						if (allProfiles.Count > 0)
						{
							profileListRead = true;
						}
					}
					if (eidRead && iccidRead && profileListRead)
					{
						status = 0;
					}
					attempt++;
				}
				while (status != 0 && attempt++ < 5);
				if (status != 0)
				{
					// Any of the three queries still unread after the retries gives this one error
					// code and message.
					status = (int)CfcNexTestErrorCodes.ESimVerifiedFailedVerifiedEidIccid;
					string message = (parametricdata.ErrorMessage = $"Failed to read ESIM EID and ICCID from phone");
					BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
				}
				if (status == 0)
				{
					// Checks run in order and the first failure sets the status: enabled-profile
					// count, then its ICCID against ENABLED_PROFILE_ICCID (ignoring case), then
					// its name against the download-set COMMENT (lower-cased on both sides).
					if (enabledProfiles.Count != 1)
					{
						// This value is used both here and for the profile name mismatch below.
						status = -7739222;
						string message = (parametricdata.ErrorMessage = $"Expected exactly one profile enabled, found: {enabledProfiles.Count}");
						BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
					}
					else if (!enabledProfiles[0].ProfileIccid.Equals(phoneIccid, StringComparison.OrdinalIgnoreCase))
					{
						status = (int)CfcNexTestErrorCodes.ESimIccidMisMatch;
						string message = (parametricdata.ErrorMessage = $"ENABLED_PROFILE_ICCID {phoneIccid} mis-match Listed Iccid={enabledProfiles[0].ProfileIccid}");
						BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
					}
					else if (!expectedProfileName.ToLower().Equals(enabledProfiles[0].ProfileName.ToLower()))
					{
						status = -7739222;
						string message = (parametricdata.ErrorMessage = $"enabled proifle name <{enabledProfiles[0].ProfileName}> mis-match targeted config one <{expectedProfileName}>");
						BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
					}
				}
				// Only reached with status 0, so an earlier failure keeps its own code and
				// message; EID and ICCID are compared to the unit data ignoring case.
				if (status == 0 && !phoneEid.Equals(expectedEid, StringComparison.OrdinalIgnoreCase))
				{
					status = (int)CfcNexTestErrorCodes.ESimEidMisMatch;
					string message = (parametricdata.ErrorMessage = $"business system ESIM EID <{expectedEid}> does not match phone value <{phoneEid}>");
					BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
				}
				if (status == 0 && !phoneIccid.Equals(expectedSim, StringComparison.OrdinalIgnoreCase))
				{
					status = (int)CfcNexTestErrorCodes.ESimIccidMisMatch;
					string message = (parametricdata.ErrorMessage = $"business system ESIM ICCID <{expectedSim}> does not match phone value <{phoneIccid}>");
					BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
				}
				// STOP is sent whether verification passed or failed, as long as START was issued.
				if (apkStarted)
				{
					try
					{
						STOP stopCommand = new STOP(activityName);
						apkstatus = stopCommand.Execute();
						BaseTest.Logger.LogMessage(LogGroup, name, $"STOP ESIM, apkstatus={apkstatus}", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
					}
					catch (Exception stopException)
					{
						// A STOP failure replaces any earlier status with ApkStopActivityTimeout
						// unless IgnoreStopFailures is set, in which case the verification result
						// stands.
						if (!IgnoreStopFailures)
						{
							string message = $"StopActivity Exception Message {stopException.Message}, Stack Trace {stopException.StackTrace}";
							BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
							parametricdata.ErrorMessage = stopException.Message;
							status = (int)CfcNexTestErrorCodes.ApkStopActivityTimeout;
						}
					}
				}
				return status;
			}
			catch (Exception ex)
			{
				// Any exception after the lock is taken also skips STOP; the status becomes
				// UnhandledExceptionError and the message is passed back in parametricdata.
				BaseTest.Logger.LogMessage(LogGroup, name, "Exception raised", System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
				string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
				BaseTest.Logger.LogMessage(LogGroup, name, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				status = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
			}
			finally
			{
				// Runs for the early returns too; those happen before Monitor.Enter, so
				// apkLockTaken is still false and no release is attempted.
				if (apkLockTaken)
				{
					System.Threading.Monitor.Exit(_apklock);
				}
				BaseTest.Logger.LogMessage(LogGroup, name, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
			}
			// Only reached from the catch block, since every other path returns inside the try.
			return status;
		}
	}
}
