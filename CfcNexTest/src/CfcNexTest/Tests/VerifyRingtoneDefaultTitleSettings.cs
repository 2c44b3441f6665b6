/*
 * Fails when a device's default ringtone, notification or alarm title equals a configured name,
 * the reverse of the title-match test. Execute runs GetRingtonePathAPK as a helper with this
 * test's timeouts and the same port and parametric data, and returns the helper's error code
 * unchanged if it fails. Otherwise it compares each title whose parameter is non-empty, in the
 * order ringtone, notification, alarm, and each match has its own failure code. With no match, or
 * no names configured, the test passes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CfcNexTest.DataAccess;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
	[Test(Code = "VRTTST", Name = "VERIFY_RINGTONE_DEFAULT", Description = "verifies DEFAULT ringtone title settings is not NULL",
		Group = "APK",
		CqaGroup = "Cfc Verification")]
	public class VerifyRingtoneDefaultTitleSettings : BaseTest
	{
		private static string LogGroup { get { return loggroup; } }
		/// <summary>
		/// Set in the static initializer, so reflection yields this class's name for tagging log
		/// lines.
		/// </summary>
		private static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		#region Data

		/// <summary>
		/// test parameters
		/// </summary>
		[TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
		public int Internal_TimeoutIn_ms { get; set; }

		[TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
		public int Connect_TimeoutIn_ms { get; set; }

		/// <summary>
		/// Leaving a title parameter empty skips the check for that sound type.
		/// </summary>
		[TestParameter(DefaultValue = "", Description = "title name for phone ringtones")]
		public string RingtoneTitleName { get; set; }

		[TestParameter(DefaultValue = "", Description = "title name for notification ringtones")]
		public string NotificationTitleName { get; set; }

		[TestParameter(DefaultValue = "", Description = "title name for alarm ringtones")]
		public string AlarmTitleName { get; set; }

		/// <summary>
		/// Stored by Execute so the progress helper below reports against the current port.
		/// </summary>
		private int PortNumber { get; set; }

		/// <summary>
		/// Enumeration of the Test PreCondition
		/// </summary>
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3,
		}

		#endregion

		/// <summary>
		/// Forwards a progress message for the port last saved by Execute; nothing is shown when no
		/// progress handler is attached.
		/// </summary>
		private void DisplyMessageFromCopyFileHelper(string message)
		{
			if (UpdateTestProgress != null)
				UpdateTestProgress(PortNumber, message);
		}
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
			int errorCode = (int)CfcNexTestErrorCodes.UnknownError;
			GetRingtonePathAPK getringtonepathapk = null;

			PortNumber = portNumber;

			try {
				getringtonepathapk = new GetRingtonePathAPK();
				// UpdateFrom runs first, so whatever it sets, the helper uses the two timeouts
				// assigned next.
				getringtonepathapk.UpdateFrom(this);
				getringtonepathapk.Connect_TimeoutIn_ms = Connect_TimeoutIn_ms;
				getringtonepathapk.Internal_TimeoutIn_ms = Internal_TimeoutIn_ms;

				// parametricdata is passed by ref, so any error message the helper sets is already
				// in this test's result when its code is returned.
				errorCode = getringtonepathapk.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

				if (errorCode != GeneralErrorCodes.ERR_NONE) {
					return errorCode;
				}

				string currenttitle = string.Empty;

				if (!string.IsNullOrEmpty(RingtoneTitleName)) {
					// A successful helper run holds all three sound types, so this lookup finds
					// its key; if the stored title is null, Equals throws and the run ends as
					// UnhandledExceptionError.
					currenttitle = getringtonepathapk.ringtoneinfo[ANDROID_RINGTONE_TYPE.RINGTONE].title;
					// The comparison is ordinal and case-sensitive: a configured "Bells" does not
					// match a device title "bells", so that case passes.
					if (currenttitle.Equals(RingtoneTitleName))
					{
						parametricdata.ErrorMessage = string.Format("Phone Ringtone Title name {0} match {1}", currenttitle, RingtoneTitleName);
						Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
						errorCode = -7739511;
						return errorCode;
					}
				}

				// Each later title is checked only when no earlier title matched, since a match
				// returns at once.
				if (!string.IsNullOrEmpty(NotificationTitleName)) {
					currenttitle = getringtonepathapk.ringtoneinfo[ANDROID_RINGTONE_TYPE.NOTIFICATION].title;
					if (currenttitle.Equals(NotificationTitleName))
					{
						parametricdata.ErrorMessage = string.Format("Phone Notification Title name {0} match {1}", currenttitle, NotificationTitleName);
						Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
						errorCode = -7739509;
						return errorCode;
					}
				}

				if (!string.IsNullOrEmpty(AlarmTitleName)) {
					currenttitle = getringtonepathapk.ringtoneinfo[ANDROID_RINGTONE_TYPE.ALARM].title;
					if (currenttitle.Equals(AlarmTitleName))
					{
						parametricdata.ErrorMessage = string.Format("Phone Alarm Title name {0} match {1}", currenttitle, AlarmTitleName);
						Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
						// An alarm match reuses AlarmTitleNameMismatch, while the other two
						// matches return literal codes.
						errorCode = (int)CfcNexTestErrorCodes.AlarmTitleNameMismatch;
						return errorCode;
					}
				}

				errorCode = GeneralErrorCodes.ERR_NONE;
			}
			catch (testcommandsharp.TestCommandException ex) {
				parametricdata.ErrorMessage = ex.Message;
				// A TestCommandException raised here gets a literal code instead of a named one;
				// other exceptions map to UnhandledExceptionError.
				errorCode = -7739639;
				string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
			}
			catch (Exception ex) {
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
