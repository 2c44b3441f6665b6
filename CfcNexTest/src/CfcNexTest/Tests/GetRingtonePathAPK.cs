/*
 * Reads the default ringtone, alarm and notification sounds from a device through its APK and
 * stores them in ringtoneinfo. Execute finds the network interface for the port, then, while
 * holding _apklock, connects to its IP address and sends START, a TELL for the query, and STOP to
 * the "ringtone" APK class. The TELL response yields a URI, title and path for each sound type.
 * The title-check tests run this class as a helper and read ringtoneinfo only after an ERR_NONE
 * result, because the dictionary is complete only on success.
 */
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Pritatro.AndroidInterface;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using testcommandsharp;

namespace CfcNexTest.Tests
{
	[Test(Code = "GRTAPK", Name = "GET_RINGTONE_PATH_APK", Description = "gets the path of ringtone",
		Group = "APK",
		CqaGroup = "Cfc Verification")]
	public class GetRingtonePathAPK : BaseTest
	{
		/// <summary>
		/// Holds the declaring class name, found by reflection inside the instance initializer, and
		/// tags every log line this test writes.
		/// </summary>
		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
		private string LogGroup { get { return loggroup; } }
		/// <summary>
		/// Filled by Execute with one entry per sound type; replaced with a new empty dictionary on
		/// each run, so after a failed run it may be empty or hold only some entries.
		/// </summary>
		public Dictionary<ANDROID_RINGTONE_TYPE, AndroidRingtoneInfo> ringtoneinfo;
		#region Data

		/// <summary>
		/// test parameters
		/// </summary>
		[TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
		public int Internal_TimeoutIn_ms { get; set; }

		[TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
		public int Connect_TimeoutIn_ms { get; set; }

		/// <summary>
		/// Enumeration of the Test PreCondition
		/// </summary>
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3,

			AirplaneModeOn = 1,
			AirplaneModeOff = 2,
		}

		#endregion

		/// <summary>
		/// run test with given PF
		/// </summary>
		/// <param name="testname">name of the test being executed</param>
		/// <param name="portNumber">port number being used</param>
		/// <param name="testcommandsharp">object class to access run-time test data and methods</param>
		/// <param name="parametricdata">object class to access parametric test data</param>
		/// <returns>ErrorCode</returns>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string methodname = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			int errorCode = GeneralErrorCodes.ERR_NONE;
			string apkClass_String = "ringtone";

			string cmdname = "get_ringtone_type";
			// With Internal_TimeoutIn_ms = 5000 the command sent is "TELL_PARAM_RX_TIMEOUT_MS=5000
			// get_ringtone_type"; with 0 the prefix is left off and the command goes out bare.
			string timeout = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

			if (Internal_TimeoutIn_ms != 0) {
				cmdname = timeout + cmdname;
			}

			bool apkreadysent = false;
			ringtoneinfo = new Dictionary<ANDROID_RINGTONE_TYPE, AndroidRingtoneInfo>();
			try {
				PnPDeviceInterface DevIf = null;

				DevIf = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
				// Both the interface and its network configuration are needed, since the IP
				// address comes from the configuration; the message names which one was missing.
				if (DevIf == null || DevIf.NetworkConfiguration == null) {
					errorCode = (int)CfcNexTestErrorCodes.NoNetworkInterfaceFound;
					if (DevIf == null) {
						parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
					}
					else {
						parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
					}
					Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
					return errorCode;
				}

				string ipaddress = DevIf.NetworkConfiguration.IPAddress;

				if (UpdateTestProgress != null) {
					UpdateTestProgress(portNumber, "waiting for APK lock");
				}

				Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipaddress), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				// START, TELL and STOP run while holding _apklock, so code that locks the same
				// object waits until this session ends; the progress text changes only once the
				// lock is taken.
				lock (_apklock) {

					if (UpdateTestProgress != null) {
						UpdateTestProgress(portNumber, "executing APK test");
					}

					Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
					Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipaddress);

					var start = new Pritatro.AndroidInterface.START(apkClass_String);
					start.Execute();
					// Records that START went through, which gates the STOP sent after the results
					// are read.
					apkreadysent = true;

					var tell = new Pritatro.AndroidInterface.TELL(apkClass_String, cmdname);
					tell.Execute();

					// Get the Returned Result
					Dictionary<string, ANDROID_RINGTONE_TYPE> ringtonetype = new Dictionary<string, ANDROID_RINGTONE_TYPE>();
					ringtonetype.Add("RINGTONE", ANDROID_RINGTONE_TYPE.RINGTONE);
					ringtonetype.Add("ALARM", ANDROID_RINGTONE_TYPE.ALARM);
					ringtonetype.Add("NOTIFICATION", ANDROID_RINGTONE_TYPE.NOTIFICATION);

					foreach (string name in ringtonetype.Keys) {
						// Response keys are the sound name plus a suffix, so "ALARM" reads
						// ALARM_DEFAULT_URI, ALARM_DEFAULT_TITLE and ALARM_DEFAULT_PATH.
						var uri = tell.GetResponseParameterValue(name + "_DEFAULT_URI");
						var title = tell.GetResponseParameterValue(name + "_DEFAULT_TITLE");
						var path = tell.GetResponseParameterValue(name + "_DEFAULT_PATH");
						Logger.LogMessage(LogGroup, methodname, string.Format("{0} info: path {1}, title {2}, uri {3}", name, path, title, uri), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
						AndroidRingtoneInfo ringtone = default(AndroidRingtoneInfo);
						ringtone.path = path;
						ringtone.uri = uri;
						ringtone.title = title;
						// Keyed by the enum value, not the string; the three names map to distinct
						// values in a fresh dictionary, so Add meets no duplicate here.
						ringtoneinfo.Add(ringtonetype[name], ringtone);
					}

				if (apkreadysent) {
					// An exception from STOP is swallowed, so the values already read still count
					// as success.
					try {
						var stop = new Pritatro.AndroidInterface.STOP(apkClass_String);
						stop.Execute();
					}
					catch (Exception) {
					}  // never mind
				}
				}

				errorCode = GeneralErrorCodes.ERR_NONE;
			}
			catch (Exception ex) {
				// Any exception from the lookup, connect, START or TELL ends here; its message
				// goes to parametricdata and the run reports UnhandledExceptionError.
				Logger.LogMessage(LogGroup, methodname, "Exception raised", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				errorCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
			}
			finally {
				Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			}
			return errorCode;
		}
	}

}
