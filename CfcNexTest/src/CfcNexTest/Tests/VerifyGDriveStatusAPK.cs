/*
 * Queries a device's GDrive status through the "GDriveValidate" APK class and leaves the answer in
 * GDriveValue and GDriveStatus for derived tests to judge. The class carries no Test attribute;
 * derived tests set InternalTimeoutInms and ConnectTimeoutInms, call Execute, and read the two
 * strings after an ERR_NONE result. Execute finds the network interface for the port, then, while
 * holding _apklock, connects to its IP address and sends START, a TELL for GET_GDRIVE_STATUS, and
 * STOP.
 */
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using testcommandsharp;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
	public class VerifyGDriveStatusAPK : BaseTest
	{
		private static string LogGroup { get { return loggroup; } }
		private static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
		/// <summary>
		/// Zero sends the command without a receive timeout prefix; any other value is put in front
		/// of the command text.
		/// </summary>
		public int InternalTimeoutInms { get; set; }
		public int ConnectTimeoutInms { get; set; }
		/// <summary>
		/// Both are reset to empty at the start of each Execute, so values from an earlier run
		/// never outlive a later failed one.
		/// </summary>
		public string GDriveStatus { get; set; }
		public string GDriveValue { get; set; }

		/// <summary>
		/// run test with given PF
		/// </summary>
		/// <param name="portNumber">port number being used</param>
		/// <param name="testcommandsharp">object class to access run-time test data and methods</param>
		/// <param name="parametricdata">object class to access parametric test data</param>
		/// <returns>ErrorCode</returns>
		public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			string methodname = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
			PnPDeviceInterface devif = null;
			int errorCode = (int)CfcNexTestErrorCodes.UnknownError;
			bool apkreadysent = false;
			string apkClass_String = "GDriveValidate";
			string cmdname = "GET_GDRIVE_STATUS";
			// With InternalTimeoutInms = 2000 the command sent is "TELL_PARAM_RX_TIMEOUT_MS=2000
			// GET_GDRIVE_STATUS".
			string timeout = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", InternalTimeoutInms);

			if (InternalTimeoutInms != 0) {
				cmdname = timeout + cmdname;
			}

			try {
				GDriveValue = string.Empty;
				GDriveStatus = string.Empty;

				devif = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
				// The IP address comes from the network configuration, so a missing interface or a
				// missing configuration returns NoNetworkInterfaceFound, with a message naming
				// which one.
				if (devif == null || devif.NetworkConfiguration == null) {
					errorCode = (int)CfcNexTestErrorCodes.NoNetworkInterfaceFound;
					if (devif == null) {
						parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
					}
					else {
						parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
					}
					Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
					return errorCode;
				}

				string ipaddress = devif.NetworkConfiguration.IPAddress;

				if (UpdateTestProgress != null) {
					UpdateTestProgress(portNumber, "waiting for APK lock");
				}

				Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipaddress), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
				// Holding _apklock makes code that locks the same object wait until START, TELL
				// and STOP finish.
				lock (_apklock) {

					if (UpdateTestProgress != null) {
						UpdateTestProgress(portNumber, "executing APK test");
					}

					Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(ConnectTimeoutInms);
					Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipaddress);

					var start = new Pritatro.AndroidInterface.START(apkClass_String);
					start.Execute();
					apkreadysent = true;

					var tell = new Pritatro.AndroidInterface.TELL(apkClass_String, cmdname);
					tell.Execute();

					// GDRIVE_VALUE is the value derived tests compare; GDRIVE_STATUS is kept for
					// logs and serves as their error message.
					GDriveValue = tell.GetResponseParameterValue("GDRIVE_VALUE");

					GDriveStatus = tell.GetResponseParameterValue("GDRIVE_STATUS");

				if (apkreadysent) {
					// A failing STOP is ignored, so values already read are still reported with
					// ERR_NONE.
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
			catch (testcommandsharp.TestCommandException ex) {
				// TestCommandException gets its own code, ReadGDriveStatusFailed, and its
				// ErrorCode is logged; any other exception maps to UnhandledExceptionError.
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
