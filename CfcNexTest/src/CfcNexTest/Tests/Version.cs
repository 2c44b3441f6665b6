/*
 * Holds six test steps, each run through an Execute override that returns an int result code,
 * where 0 means passed. VerifySwVersionFromXMLP2K compares the software version in a copied XML
 * package with the version read from the phone. VerifyMBMVersionP2K compares a business-system
 * version with the phone's hex version, and both use ReadSwVersionP2K for the phone read.
 * ReadVersionAPK queries a version over a network connection while holding the shared _apklock,
 * and VerifyBPVersionAPK wraps it to validate one response value. The last two steps poll for
 * sensor hub download completion and send an NFC erase command; every step logs enter and exit and
 * turns exceptions into error codes and parametricdata.ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Pritatro.DraleBex.Conversions;
using System.Reflection;

namespace CfcNexTest.Tests
{
    //Get Version for AP.
    [Test("VSWVXM", "VERIFY_SW_VERSION_FROM_XML_P2K", "VERSION", "Cfc Verification", "verifies the sw version from fast boot xml package")]
    [OrderInfo("FLASHFILE_NAME", true, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    [OrderInfo("FLASHFILE_PATH", true, CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    public class VerifySwVersionFromXMLP2K : BaseTest
    {
        /// <summary>
        /// Marked with PreCondition; gives the names TestPassed and TestSkipped to the result codes
        /// 0 and 3 for this step.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// The initializer runs while an instance is built, so DeclaringType is this class and the
        /// log group becomes "VerifySwVersionFromXMLP2K".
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
        /// Set at the start of Execute so that DisplyMessageFromCopyFileHelper, which only receives
        /// a message, can still report progress against the right port.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Passed to CopyFileHelper.CopyFileFrom as its progress callback; messages are dropped
        /// when no UpdateTestProgress handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
				UpdateTestProgress(PortNumber, message);
            }
        }
      
        /// <summary>
        /// Executes the Test
        /// </summary>
        /// <param name="testname"> Name of the Test</param>
        /// <param name="portnumber"> Port Number</param> 
        /// <param name="testcommandsharp">Instance to the Port. This is accessable at all levels of the inheritance including
        /// DLL.Any updates made to the Port should be done via testcommandsharp instance passed via this reference.</param> 
        /// <param name="parametricdata"> The Post which has Parametric details.Any updates to be made to the Parameteric
        /// details should done via this Post Object </param>
        /// <returns> returns an <see cref="int"/>A Number indicating the Result of the Test.</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            // The method name is captured once and used for every log line, so all entries from
            // this call share the same group and method tags.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnCode = 0;
			// The helper reader is built and given this test's context through UpdateFrom before
			// the try block; its Option is only set just before its own Execute runs.
			ReadSwVersionP2K readVersion = new ReadSwVersionP2K();
			readVersion.UpdateFrom(this);
            string flashFileNameKey = "FLASHFILE_NAME";

            string flashFilename = String.Empty;

            PortNumber = portNumber;
            
            try
            {
                // A nonzero code means the FLASHFILE_NAME order field could not be read; the code
                // is returned at once, and the finally block still logs the exit.
                returnCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, flashFileNameKey, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFilename);
                if (returnCode != 0)
                {
                    return returnCode;
                }

                string orderInfoFlashFilePath = string.Empty;

                // If FLASHFILE_PATH is absent, TryGetValue leaves orderInfoFlashFilePath null, and
                // the IsNullOrEmpty check below treats that like an empty path.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out orderInfoFlashFilePath);

                // With path "D:\pkg" and name "fw.xml" the result is "D:\pkg\fw.xml"; with no
                // path, only the bare file name is passed to the copy.
                string flashFilePath = flashFilename;
                if (!string.IsNullOrEmpty(orderInfoFlashFilePath))
                    flashFilePath = orderInfoFlashFilePath + "\\" + flashFilename;

                string targetDirectory = string.Empty;
                string errorMessage = string.Empty;

                // Despite its name, targetDirectory receives the full copied file path. Because of
                // the short-circuit, File.Exists is only checked after the copy reports success.
                if (!CopyFileHelper.CopyFileFrom((flashFilePath),Logger,DisplyMessageFromCopyFileHelper,out targetDirectory, out errorMessage) || !System.IO.File.Exists(targetDirectory))
                {
                    string debugMessage = string.Format("XML file {0} does not exist, checking default filename {1}", targetDirectory, "flashfile.xml");
                    Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);

                    // Length - (Length - LastIndexOf) reduces to the index of the last backslash,
                    // so "C:\tmp\fw.xml" becomes "C:\tmp" and then "C:\tmp\flashfile.xml". With no
                    // backslash the index is -1, Substring throws, and the catch block returns the
                    // common exception code.
                    targetDirectory = targetDirectory.Substring(0, (targetDirectory.Length - (targetDirectory.Length - targetDirectory.LastIndexOf("\\"))));
                    targetDirectory += "\\flashfile.xml";
                    // Only when both the copied file and the flashfile.xml fallback are missing
                    // does the step fail with the flash-file-missing code.
                    if (!System.IO.File.Exists(targetDirectory))
                    {                       
                        returnCode = (int)CfcNexTestErrorCodes.ParametricErrorOrderInfoFlashFileMissing;
                        debugMessage = string.Format("Flash file {0} does not exist", targetDirectory);
                        Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = debugMessage;
                        return returnCode;
                    }
                }
                
                // A malformed or unreadable XML file throws here and is reported through the
                // general catch block.
                XDocument doc = XDocument.Load(targetDirectory);
               
                // XPathEvaluate returns an object, so it is cast to IEnumerable and filtered to
                // XAttribute. Only the first version attribute under
                // /flashing/header/software_version is used, and the result is null when none
                // exists.
                var result = ((System.Collections.IEnumerable)doc.XPathEvaluate("/flashing/header/software_version/@version")).Cast<XAttribute>().FirstOrDefault();
                
                // When the attribute is missing, ErrorMessage receives the enum member name of the
                // error code instead of the logged sentence.
                if (result == null)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/software_version", targetDirectory), TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorOrderInfoFFSoftwareVersionMissingInXML);
                    parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // The XML version is recorded as a component version before the phone is read, so
                // it is stored even when the later read or comparison fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SWVERSION_FROM_XML", result.Value);

				// read version
                readVersion.Option = "FFFF";
                // Option "FFFF" selects what the helper reads; any nonzero code from the helper is
                // passed straight back to the caller unchanged.
                returnCode = readVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != 0) return returnCode;

                Logger.LogMessage(LogGroup, methodName, string.Format("sw version from phone is {0}", readVersion.Version), TraceEventType.Information, AddTimeToLogMessage);
                // The comparison is ordinal and ignores case, so "AB12" from the phone matches
                // "ab12" in the XML. A mismatch sets the code but does not return; control falls
                // through to the final return.
                if (!readVersion.Version.Equals(result.Value, StringComparison.OrdinalIgnoreCase))
                {
                    string debugMessage = string.Format("xml file firmware value <{0}> does not match phone value <{1}>", result.Value, readVersion.Version);
                    Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorFirmwareVerifyToXMLFail);
                    parametricdata.ErrorMessage = debugMessage;
                }
                else
                {
                    // On a match, the version string is encoded as ASCII bytes and hashed, and
                    // CrcValue becomes the parametric reading, so the reading stands for the
                    // matched version text.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(result.Value);

                    Crc32 crc32 = new Crc32();

                    crc32.ComputeHash(data);

                    parametricdata.ResultReading = crc32.CrcValue;
					returnCode = 0;
                }             
            }
            catch (Exception ex)//If exception, Log it.
            {
                // Any exception from the copy, XML load, phone read or CRC step ends here and
                // yields the common exception code, with the exception message stored as
                // ErrorMessage.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode;                
            }
            finally
            {
                // The exit log runs for every early return inside the try block as well as for the
                // final return.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached with 0 on a match, the XML mismatch code, or the exception code.
            return returnCode;
        }
    }

    /// <summary>
    /// Checks the boot version read from the phone in hex form against the VERSION value from the
    /// download set row whose CATEGORY is BOOT_FLASH_FILE.
    /// </summary>
    [Test("VMBVER", "VERIFY_MBM_VERSION_P2K", "VERSION", "Cfc Verification", "verifies the mbm version")]
	[DownloadSet("BOOT_FLASH_FILE", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE)]
	public class VerifyMBMVersionP2K : BaseTest
	{
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3
		}

		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		private string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

		/// <summary>
		/// Defaults to false; when true, periods are stripped from the business-system value before
		/// it is recorded and compared.
		/// </summary>
		[TestParameter("false", "ignores . if present in business system value for value comparison")]
		public bool IgnoreDotFromBusinessSystemValue { get; set; }

		/// <summary>
		/// Executes the Test
		/// </summary>
		/// <param name="testname"> Name of the Test</param>
		/// <param name="portnumber"> Port Number</param> 
		/// <param name="testcommandsharp">Instance to the Port. This is accessable at all levels of the inheritance including
		/// DLL.Any updates made to the Port should be done via testcommandsharp instance passed via this reference.</param> 
		/// <param name="parametricdata"> The Post which has Parametric details.Any updates to be made to the Parameteric
		/// details should done via this Post Object </param>
		/// <returns> returns an <see cref="int"/>A Number indicating the Result of the Test.</returns>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			int returnCode = 0;
			ReadSwVersionP2K readVersion = new ReadSwVersionP2K();
			readVersion.UpdateFrom(this);
			string downloadSetColumn = "CATEGORY";
			string downloadSetValue = "BOOT_FLASH_FILE";
			string keyValue = "VERSION";
			string iswFirmwareVersion = string.Empty;

			try
			{
				// The lookup uses the CATEGORY column, the BOOT_FLASH_FILE value and the VERSION
				// key, and passes separate codes for a missing column and a missing category
				// entry; any nonzero result ends the step.
				returnCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadSetColumn, downloadSetValue, keyValue,
					CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
					ref parametricdata, out iswFirmwareVersion);
				if (returnCode != 0)
				{
					return returnCode;
				}

				// per request from MCD teams, there are business system values that needs to ignore period/dot character
				// this behavior is controlled during step execution
				if (IgnoreDotFromBusinessSystemValue && iswFirmwareVersion.Contains('.'))
				{
					iswFirmwareVersion = iswFirmwareVersion.Replace(".", string.Empty);
				}

				// The value recorded here is the one after any dot removal, so it matches what is
				// actually compared.
				CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "BOOT_VERSION", iswFirmwareVersion);
				// read version
				readVersion.Option = "1200";
				// Option "1200" is set just before the read, and a nonzero helper code is returned
				// unchanged.
				returnCode = readVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
				if (returnCode != 0) return returnCode;

				Logger.LogMessage(LogGroup, methodName, string.Format("version from phone is {0}", readVersion.VersionInHex), TraceEventType.Information, AddTimeToLogMessage);
				// This step compares VersionInHex, not Version, ordinally and without regard to
				// case. A mismatch keeps the firmware-verify-fail code and falls through to the
				// final return.
				if (!readVersion.VersionInHex.Equals(iswFirmwareVersion, StringComparison.OrdinalIgnoreCase))
				{
					string debugMessage = string.Format("business system firmware value <{0}> does not match phone value <{1}>", iswFirmwareVersion, readVersion.VersionInHex);
					Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
					returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorFirmwareVerifyFail);
					parametricdata.ErrorMessage = debugMessage;
				}
				else
				{
					returnCode = 0;
				}               
			}
			catch (Exception ex)//If exception, Log it.
			{
				Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
				string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				returnCode = (int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode;                
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}

			return returnCode;
		}
	}

    /// <summary>
    /// Version test that reads a version response parameter via APK
    /// </summary>
    [Test("RIVAPK", "READ_VERSION_APK", "APK", "Cfc Verification", "Read Version using APK command")]
    public class ReadVersionAPK : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Static here, so the initializer runs once per type and the log group is "ReadVersionAPK"
        /// for every instance.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Must be set before Execute; an empty value fails the step before any network work is
        /// done.
        /// </summary>
        [TestParameter("", "response parameter name defined by APK")]
        public string ResponseParameterName { get; set; }

        /// <summary>
        /// A value of 0 leaves the timeout prefix off the command string entirely.
        /// </summary>
        [TestParameter("0", "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter("60000", "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Holds the response value after a successful Execute; VerifyBPVersionAPK reads it from
        /// here.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// executes the test
        /// </summary>
        /// <param name="testname">name of test</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand class instance</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns>0 if success</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // The result starts as the common exception code and only becomes Passed after the
            // STOP command, so any path that skips assignment reports failure.
            int returnCode = ((int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode);

            // build test command
            string trCmdStr = "GET_VERSION ALL";
            // With Internal_TimeoutIn_ms = 2000, the command becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=2000 GET_VERSION ALL"; the trailing space in the format
            // separates the two parts.
            string trCmdStr2 = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                trCmdStr = trCmdStr2 + trCmdStr;
            }

            // local variables
            bool startCommandIssued = false;
            bool apkLockTaken = false;
			// The same name labels the START, TELL and STOP commands, so all three refer to one
			// session.
			string apkParameterName = "VERSION";
			// Cleared on every call so that a failed run never leaves the previous run's version
			// visible to callers.
			Version = string.Empty;

            try
            {
				// sanity check the argument
				if (string.IsNullOrEmpty(ResponseParameterName))
				{
					parametricdata.ErrorMessage = "ResponseParameterName is empty";
					returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorAPKResponseNameParameterEmpty);
					Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
					return returnCode;
				}

				// get ip address from network interface, including handling null condition
				PnPDeviceManagement.PnPDeviceInterface netIf = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(
					portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
				// Both the interface and its network configuration are needed for the IP address.
				// The two null cases share one error code but get different messages.
				if (netIf == null || netIf.NetworkConfiguration == null)
				{
					returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorAPKSocketNetworkNotOn);
					if (netIf == null)
					{
						parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
					}
					else
					{
						parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
					}
					Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
					return returnCode;
				}
				string device_ip_address = netIf.NetworkConfiguration.IPAddress;

				if (UpdateTestProgress != null)
				{
					UpdateTestProgress(portNumber, "waiting for APK lock");
				}
				Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
				// The ref overload sets apkLockTaken only once the lock is held, so the finally
				// block releases _apklock only if it was actually acquired; callers on other ports
				// wait here until it is free.
				System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
				Logger.LogMessage(LogGroup, methodName, string.Format("using IP Address {0} to connect APK", device_ip_address), TraceEventType.Information, AddTimeToLogMessage);

				if (UpdateTestProgress != null)
				{
					UpdateTestProgress(portNumber, "executing APK test");
				}
				// set connection time and atempt connection to device
				Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
				Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(device_ip_address);

				// send the start command
                Pritatro.AndroidInterface.START startCommand = new Pritatro.AndroidInterface.START(apkParameterName);
                // START must run before TELL; the flag records this so that STOP is only sent for
                // a session that was started.
                startCommand.Execute();
                startCommandIssued = true;

                // get the version
                Pritatro.AndroidInterface.TELL tellCommand = new Pritatro.AndroidInterface.TELL(apkParameterName, trCmdStr);
                tellCommand.Execute();

				// The version is taken from the TELL response by the configurable parameter name,
				// for example "BP_VERSION" when called from VerifyBPVersionAPK.
				Version = tellCommand.GetResponseParameterValue(ResponseParameterName);

                if (startCommandIssued)
                {
                    Pritatro.AndroidInterface.STOP stopCommand = new Pritatro.AndroidInterface.STOP(apkParameterName);
                    stopCommand.Execute();
                }

                returnCode = ((int)CfcNexTestErrorCodes.Passed);
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.ParametricErrorAPKTestCommandExceptionAtStart;
                string debugMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = ((int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode);
            }
            finally
            {
                // Runs on every path, including the early returns, so the lock taken above is
                // never left held after this method exits.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }

    /// <summary>
    /// Version test that verifies BP Version via APK
    /// </summary>
    [Test("VBVAPK", "VERIFY_BP_VERSION_APK", "APK", "Cfc Verification", "Verifies BP Version using APK command")]
    public class VerifyBPVersionAPK : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [TestParameter("0", "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter("60000", "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// executes the test
        /// </summary>
        /// <param name="testname">name of test</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand class instance</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns>0 if success</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = ((int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode);

            // The APK reader borrows this test's context through UpdateFrom and always asks for
            // the BP_VERSION response parameter.
            ReadVersionAPK apkVersionRead = null;
            try
            {
                apkVersionRead = new ReadVersionAPK();
                apkVersionRead.UpdateFrom(this);
                apkVersionRead.ResponseParameterName = "BP_VERSION";

                // Failures from the reader, such as a missing network interface or a command
                // error, are returned with the reader's own code and ErrorMessage.
                returnCode = apkVersionRead.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != 0)
                {
                    return returnCode;
                }

                // The value is recorded before validation, so even an empty or unknown version is
                // stored as APK_BP_VERSION.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "APK_BP_VERSION", apkVersionRead.Version);

                // IsNullOrEmpty is checked first, so ToLower never runs on null. Any value
                // containing "unknown" in any case, such as "BP_UNKNOWN" or "Unknown-1", is
                // treated as invalid.
                if (string.IsNullOrEmpty(apkVersionRead.Version) || apkVersionRead.Version.ToLower().Equals("bp_unknown") || apkVersionRead.Version.ToLower().Contains("unknown"))
                {
                    returnCode = (int)CfcNexTestErrorCodes.ParametricErrorAPKBPVersionInvalid;
                    parametricdata.ErrorMessage = string.Format("BP APK Version {0} is invalid", apkVersionRead.Version);
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returnCode;
                }

                // Only a non-empty version without "unknown" reaches the Passed code.
                returnCode = ((int)CfcNexTestErrorCodes.Passed);
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.ParametricErrorAPKBPVersionTestCommandException;
                string debugMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = ((int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode);
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }

	/// <summary>
	/// Verifies Sensor Hub Firmware is downloaded to Engine Coil.
	/// </summary>
	[Test("VSHFDC", "VERIFY_SENSOR_FIRMWARE_DOWNLOAD", "VERSION", "Cfc Verification", "verifies sensor hub firmware is downloaded")]
	public class VerifySensorHubFirmwareDownloadComplete : BaseTest
	{
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3
		}

		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		private string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

		/// <summary>
		/// An upper bound in milliseconds on the polling loop, checked after each read; it is not a
		/// hard limit on the whole step, which can overrun by one read time.
		/// </summary>
		[TestParameter("60000", "time to wait for download completion")]
		public int MaximumTimeToLoopForDownloadCompletion { get; set; }

		/// <summary>
		/// Executes the Test
		/// </summary>
		/// <param name="testname"> Name of the Test</param>
		/// <param name="portnumber"> Port Number</param> 
		/// <param name="testcommandsharp">Instance to the Port. This is accessable at all levels of the inheritance including
		/// DLL.Any updates made to the Port should be done via testcommandsharp instance passed via this reference.</param> 
		/// <param name="parametricdata"> The Post which has Parametric details.Any updates to be made to the Parameteric
		/// details should done via this Post Object </param>
		/// <returns> returns an <see cref="int"/>A Number indicating the Result of the Test.</returns>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			int returnCode = ((int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode);
			// Command "1005" is built once before the loop, and the same instance is executed
			// again on each poll.
			testcommandsharp.Version readVersion = new testcommandsharp.Version();
			Stopwatch watch = new Stopwatch();

			try
			{
				readVersion.Command = "1005";
				readVersion.Build();

				// The stopwatch starts just before the first read, so elapsed time counts only the
				// polling, not the command build.
				watch.Start();
				int i = 0;
				// Polling repeats while the first data byte is 1 and the time limit has not
				// passed. With the default 60000 and fast reads, reads happen at about 0, 5, 10 …
				// 60 seconds before the limit stops the loop.
				do
				{
					// The post-increment makes the first pass skip the sleep, so the first read
					// happens at once and only later reads wait 5 seconds.
					if (i++ > 0)
					{
						// sleep for 5 seconds since only way to read this is a loop until timeout
						System.Threading.Thread.Sleep(5000);
					}

					readVersion.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
				}
				while ((watch.ElapsedMilliseconds < MaximumTimeToLoopForDownloadCompletion) && (1 == readVersion.GetTestCommandDataByte(0, 1)));

				// Only a final byte of 0 passes; a byte still at 1 after the time limit, or any
				// other nonzero value, fails with the not-completed code.
				if (readVersion.GetTestCommandDataByte(0, 1) != 0)
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("version test command return data {0}", readVersion.GetTestCommandDataByte(0, 1)), TraceEventType.Error, AddTimeToLogMessage);
					returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorSensorHubFirmwareDownloadNotCompleted);
					parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
					return returnCode;
				}

				returnCode = 0;
			}
			catch (testcommandsharp.TestCommandException ex)
			{
				parametricdata.ErrorMessage = ex.Message;
				// A test-command failure during any read is reported with the same not-completed
				// code as a timeout, but ErrorMessage carries the exception text.
				returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorSensorHubFirmwareDownloadNotCompleted);
				string debugMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
			}
			catch (Exception ex)//If exception, Log it.
			{
				Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
				string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				returnCode = (int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}

			return returnCode;
		}
	}
    
	/// <summary>
	/// erases NFC firmware
	/// </summary>
	[Test("ENFCFW", "ERASE_NFC_FIRMWARE", "VERSION", "Power Up", "erases NFC firmware")]
	public class EraseNFCFirmware : BaseTest
	{
		[PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped = 3
		}

		private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		private string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

		/// <summary>
		/// Executes the Test
		/// </summary>
		/// <param name="testname"> Name of the Test</param>
		/// <param name="portnumber"> Port Number</param> 
		/// <param name="testcommandsharp">Instance to the Port. This is accessable at all levels of the inheritance including
		/// DLL.Any updates made to the Port should be done via testcommandsharp instance passed via this reference.</param> 
		/// <param name="parametricdata"> The Post which has Parametric details.Any updates to be made to the Parameteric
		/// details should done via this Post Object </param>
		/// <returns> returns an <see cref="int"/>A Number indicating the Result of the Test.</returns>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			int returnCode = 0;
			// A separate command instance is created for the erase rather than using the
			// testcommandsharp argument passed into Execute.
			testcommandsharp.testcommandclass eraseNFCFirmware = new testcommandsharp.testcommandclass();

			try
			{
				eraseNFCFirmware.Build("0106", "06");
				// The command is sent over the network interface with the base test's write and
				// read timeouts; its integer result decides pass or fail.
				returnCode = eraseNFCFirmware.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
					WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
				// Any nonzero raw code is logged and then replaced with the erase-failed code,
				// whose enum member name becomes ErrorMessage.
				if (returnCode != 0)
				{
					Logger.LogMessage(LogGroup, methodName, string.Format("erase nfc firmware with test command return code {0}", returnCode), TraceEventType.Error, AddTimeToLogMessage);
					returnCode = ((int)CfcNexTestErrorCodes.ParametricErrorNFCFirmwareEraseFailed);
					parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
					return returnCode;
				}
			}
			catch (testcommandsharp.TestCommandException ex)
			{
				parametricdata.ErrorMessage = ex.Message;
				returnCode = (int)CfcNexTestErrorCodes.TestCommandExceptionNFCFirmwareEraseFailed;
				string debugMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
			}
			catch (Exception ex)//If exception, Log it.
			{
				Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
				string debugMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, methodName, debugMessage, TraceEventType.Error, AddTimeToLogMessage);
				parametricdata.ErrorMessage = ex.Message;
				returnCode = (int)CfcNexTestErrorCodes.SoftwareCommonExceptionForMcdCode;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}

			// On success this is still the 0 returned by the command; otherwise it is the code set
			// by one of the catch blocks.
			return returnCode;
		}
	}
}
