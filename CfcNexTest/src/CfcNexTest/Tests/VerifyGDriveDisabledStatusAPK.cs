using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
	/// <summary>
	/// Disabled check: it passes when the value is exactly "0" and fails on any other value or an
	/// empty value.
	/// </summary>
	[Test(Code = "VGDAPK", Name = "VERIFY_GDRIVE_DISABLED_APK", Description = "Verify gdrive promo not enabled using APK command",
		Group = "APK",
		CqaGroup = "Cfc Verification")]
	public class VerifyGDriveDisabledStatusAPK : VerifyGDriveStatusAPK
	{
		private static string LogGroup { get { return loggroup; } }
		/// <summary>
		/// Hides the base class's LogGroup so these log lines carry this class's name.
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
		/// Enumeration of the Test PreCondition
		/// </summary>
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3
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
			int errorCode = (int)CfcNexTestErrorCodes.UnknownError;

			try {

				// Must be copied before base.Execute, which reads only the base properties and not
				// these test parameters.
				InternalTimeoutInms = Internal_TimeoutIn_ms;
				ConnectTimeoutInms = Connect_TimeoutIn_ms;

				errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
				if (errorCode != GeneralErrorCodes.ERR_NONE) {
					return errorCode;
				}

				Logger.LogMessage(LogGroup, methodname, string.Format("GDriveStatus returned is {0}", GDriveStatus), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				Logger.LogMessage(LogGroup, methodname, string.Format("GDriveValue returned is {0}", GDriveValue), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				try {
					// A value that does not parse leaves ResultReading unchanged, with no error.
					parametricdata.ResultReading = double.Parse(GDriveValue);
				}
				catch (Exception) {
				};

				// The pass condition is value present and exactly "0"; "0.0" or "00" would
				// therefore fail.
				if (!string.IsNullOrEmpty(GDriveValue) && GDriveValue.ToLower().Equals("0")) {
					errorCode = GeneralErrorCodes.ERR_NONE;
				}
				else {
					// The failure code here differs from the enabled check's, so the two results
					// can be told apart in records.
					parametricdata.ErrorMessage = GDriveStatus;
					errorCode = (int)CfcNexTestErrorCodes.GDriveStatusNotDisabled;
				}

			}
			catch (testcommandsharp.TestCommandException ex) {
				parametricdata.ErrorMessage = ex.Message;
				errorCode = (int)CfcNexTestErrorCodes.ReadGDriveStatusFailed;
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
