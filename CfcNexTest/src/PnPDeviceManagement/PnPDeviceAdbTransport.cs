/*
 * Drives Android devices through the adb.exe command-line tool. Each text Write starts a fresh adb
 * process, collects its stdout and stderr into this instance, and maps the exit code and known
 * output phrases to PnPErrorCode values. Read does no I/O of its own: it hands back the output and
 * error code that the latest Write stored, so a Read reports on whichever Write came just before
 * it. Connect retries the private Connect, which runs "version" and then "devices" and searches
 * the devices list for the configured serial number, optionally killing the adb server between
 * rounds. The serial number lives in the shared PnPDeviceInterface.AdbConfiguration, and Connect
 * may overwrite it.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using LoggingLibrary;
using System.Diagnostics;
using waitmonitor;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Instances come only from Create, because both constructors are private; the byte-array and
    /// stop-byte overloads of Write and Read throw NotSupportedException.
    /// </summary>
    public class PnPDeviceAdbTransport : PnPDeviceTransport
    {
        // Private static objects
        private static readonly LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        // This will report as the DeclaringType name in log messages instead of PnPDeviceAdbTransport.
        private static readonly string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Stdout of the latest Write, with lines joined directly and no separator, so "List of
        /// devices attached" followed by "A1\tdevice" becomes "List of devices attachedA1\tdevice".
        /// </summary>
        private string StandardOutput { get; set; }
        /// <summary>
        /// Stderr of the latest Write, joined the same way; Write overwrites it with stdout when an
        /// output phrase marks a failure, so Read can report that text.
        /// </summary>
        private string StandardError { get; set; }
        /// <summary>
        /// Error code of the latest Write; Read decides success from it.
        /// </summary>
        private int LastErrorCode { get; set; }
        private Process adbProcess;
        /// <summary>
        /// Signalled when the stderr stream ends; Write waits on it so that StandardError is
        /// complete before it reads the result.
        /// </summary>
        private System.Threading.AutoResetEvent adbProcessReadingDone;
        public PnPDeviceInterface PnPDeviceInterface { get; set; }
        #region Constructors

        private PnPDeviceAdbTransport()
        {
            InitializeAdbProcess();
        }
        private PnPDeviceAdbTransport(PnPDeviceInterface devInterface)
        {
            this.PnPDeviceInterface = devInterface;
            this.InitializeAdbProcess();
        }
        #endregion

        /// <summary>
        /// Builds a new Process on every call, because a Process object that has already run can't
        /// be started again for the next command. The handlers are attached to the new process, and
        /// the event starts unsignalled so that a signal from an earlier run can't end the next
        /// wait.
        /// </summary>
        private void InitializeAdbProcess()
        {
            this.adbProcess = new Process();
            this.adbProcess.StartInfo.FileName = "adb.exe";
            this.adbProcess.StartInfo.UseShellExecute = false;
            this.adbProcess.StartInfo.CreateNoWindow = true;
            this.adbProcess.StartInfo.RedirectStandardOutput = true;
            this.adbProcess.StartInfo.RedirectStandardError = true;
            this.adbProcess.OutputDataReceived += new DataReceivedEventHandler(StandardOutputHandler);
            this.adbProcess.ErrorDataReceived += new DataReceivedEventHandler(StandardErrorHandler);
            this.adbProcessReadingDone = new System.Threading.AutoResetEvent(false);
        }
        
        /// <summary>
        /// Called once per stdout line on a thread-pool thread; empty lines and the final null that
        /// ends the stream are skipped.
        /// </summary>
        private void StandardOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                this.StandardOutput = string.Format("{0}{1}", this.StandardOutput, outLine.Data);
            }
        }
        private void StandardErrorHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                this.StandardError = string.Format("{0}{1}", this.StandardError, outLine.Data);
            }
            // A null Data value marks the end of the stderr stream, which is the point at which
            // Write may read StandardError.
            if (outLine.Data == null)
            {
                this.adbProcessReadingDone.Set();
            }
        }

        /// <summary>
        /// Runs one adb command and waits up to millisecondsTimeout for it. Returns true only when
        /// adb exits with code 0 and stdout holds none of the checked failure phrases; the output
        /// stays in the instance for Read.
        /// </summary>
        public override bool Write(string command, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            bool bRes = false;

            // prepare the 'out' parameters to be returned
            errMsg = string.Empty;
            errCode = 0;

            // Cleared first so that Read can't return output left over from the previous command.
            this.StandardOutput = string.Empty;
            this.StandardError = string.Empty;

            try
            {
                this.InitializeAdbProcess();

                // "devices" and "version" run without choosing a device, and so does any command
                // when no serial number is set; otherwise serial "A1" and "shell ls" give the
                // arguments -s "A1" shell ls.
                if ( (command == "devices") || (command == "version") || string.IsNullOrEmpty(this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber))
                {
                    this.adbProcess.StartInfo.Arguments = command;
                }
                else
                {
                    // Double quotes are removed from the serial number so that it can't close the
                    // quoted argument early.
                    this.adbProcess.StartInfo.Arguments = "-s \"" + this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber.Replace("\"", string.Empty) + "\" " + command;
                }
                this.adbProcess.Start();

                // With a negative timeout nothing is read and errCode stays 0, so the command
                // counts as a success with empty output.
                if (millisecondsTimeout >= 0)
                {
                    this.adbProcess.BeginOutputReadLine();
                    this.adbProcess.BeginErrorReadLine();
                    // WaitForExit with a timeout can return before the asynchronous output handlers
                    // finish; once adb has exited, WaitForExit() waits for both streams to end.
                    if (this.adbProcess.WaitForExit(millisecondsTimeout))
                    {
                        this.adbProcess.WaitForExit();
                    }
                    // If adb is still running after the timeout, reading ExitCode below throws
                    // InvalidOperationException, and the general catch turns it into
                    // ADB_SendDataFailed.
                    this.adbProcessReadingDone.WaitOne(millisecondsTimeout);

                    errCode = this.adbProcess.ExitCode;
                    errMsg = this.StandardError;
                }
                
                // adb can exit with 0 and still report a failure on stdout, so the text is checked
                // for known phrases.
                if (errCode == 0)
                {
                    // This check has to come before the plain "failed" check, which would also
                    // match "remount failed" and report ADB_SendDataFailed in its place.
                    if (StandardOutput.Contains("remount failed"))
                    {
                        bRes = false;
                        errCode = (int)PnPErrorCode.ADB_RemountFailed;
                        errMsg = StandardOutput;
                        this.StandardError = errMsg;
                    }
                    else if (StandardOutput.Contains("failed"))
                    {
                        bRes = false;
                        errCode = (int)PnPErrorCode.ADB_SendDataFailed;
                        errMsg = StandardOutput;
                        this.StandardError = errMsg;
                    }
                    else if (StandardOutput.Contains("couldn't open output file"))
                    {
                        bRes = false;
                        errCode = (int)PnPErrorCode.ADB_CouldNotOpenOutputFile;
                        errMsg = StandardOutput;
                        this.StandardError = errMsg;
                    }
                    else if (StandardOutput.Contains("can't create"))
                    {
                        bRes = false;
                        errCode = (int)PnPErrorCode.ADB_CannotCreateFileOrDirectory;
                        errMsg = StandardOutput;
                        this.StandardError = errMsg;
                    }
                    else if (StandardOutput.Contains("No such file or directory"))
                    {
                        bRes = false;
                        errCode = (int)PnPErrorCode.ADB_NoSuchFileOrDirectory;
                        errMsg = StandardOutput;
                        this.StandardError = errMsg;
                    }
                    else
                    {
                        bRes = true;
                    }
                }
                else
                {
                    bRes = false;
                    // Exit code 1 with the tool's "Android Debug Bridge" banner on stderr is
                    // treated as an unrecognized command.
                    if (errCode == 1 && errMsg.Contains("Android Debug Bridge"))
                    {
                        errCode = (int)PnPErrorCode.UnrecognizedCommand;
                        errMsg = "ADB command '" + this.adbProcess.StartInfo.Arguments + "' is an unrecognized command.";
                    }
                    else if (errCode == 1 && errMsg.Contains("more than one device"))
                    {
                        errCode = (int)PnPErrorCode.ADB_CannotSendCommandBecauseMoreThanOneDeviceDetectedAndNoSerialNumberSpecified;
                    }
                }
            }
            catch(System.ComponentModel.Win32Exception win32Ex)
            {
                // The process starts by file name only, so a missing adb.exe shows up here as a
                // Win32 error with code 2 (ERROR_FILE_NOT_FOUND); the message text differs between runtimes.
                if (win32Ex.NativeErrorCode == 2)
                {
                    errCode = (int)PnPErrorCode.ADB_ApplicationCannotBeFound;
                    errMsg = "Cannot find the adb.exe application in order to run ADB.";
                }
                else
                {
                    errCode = (int)PnPErrorCode.ADB_SendDataFailed;
                    errMsg = win32Ex.Message;
                }

            }
            catch (Exception ex)
            {
                errCode = (int)PnPErrorCode.ADB_SendDataFailed;
                errMsg = ex.Message;
            }

            // Kept for the Read call that follows this Write.
            this.LastErrorCode = errCode;

            if (bRes == false)
            {
                Logger.LogMessage(LogGroup, sMethodName, "ADB send command error for '" + this.adbProcess.StartInfo.Arguments + "':  " +
                    "Error message = '" + errMsg + "'", TraceEventType.Error);
            }
            return bRes;
        }
        /// <summary>
        /// The timeout and byte count have no effect here. The result is the state left by the last
        /// Write: its stdout when that Write stored error code 0, or else false with the stored
        /// stderr text.
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, out string dataRead, out string errMsg, out int errCode)
        {
            bool bRes = false;
            
            dataRead = string.Empty;
            errMsg = string.Empty;
            errCode = 0;
            
            errCode = this.LastErrorCode;
            errMsg = this.StandardError;

            if (errCode == 0)
            {
                dataRead = this.StandardOutput;
                bRes = true;
            }
            else
            {
                bRes = false;
            }
            
            return bRes;
        }
        /// <summary>
        /// Returns null for a null interface. If building the log message throws, for example
        /// because AdbConfiguration is null, the exception is logged and the transport is still
        /// returned.
        /// </summary>
        internal static PnPDeviceAdbTransport Create(PnPDeviceInterface devInterface)
        {
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            string sLogMessage = string.Empty;
            PnPDeviceAdbTransport transport = null;

            if (devInterface == null)
            {
                return null;
            }

            try
            {
                transport = new PnPDeviceAdbTransport();
                transport.PnPDeviceInterface = devInterface;

                sLogMessage = string.Format("Created ADB Transport for DBCCName {0} using USB serial number {1}",
                                            devInterface.PnPDbccName,
                                            devInterface.AdbConfiguration.UsbSerialNumber);

                Logger.LogMessage(LogGroup, sMethodName, sLogMessage, TraceEventType.Verbose);
            }
            catch (Exception ex)
            {
                sLogMessage = string.Format("{0}\tException Message {1}, Stack Trace {2}", sMethodName, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, sLogMessage, TraceEventType.Error);
            }

            return transport;
        }

        /// <summary>
        /// connectionPropertiesObject must be a Dictionary&lt;string, string&gt;. Its values for
        /// Attempts, DelayBetweenAttempts and Timeout override the defaults, and a non-numeric
        /// value makes Convert.ToInt32 throw.
        /// </summary>
        public override bool Connect(object connectionPropertiesObject)
        {
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            bool bRes = false;
            bool bDeviceOffline = false;
            string sError = string.Empty;
            int iError = 0;
            bool doConnectAttempt = true;
            int connectAttemptNumber = 0;
            int attemptNumberToConnect = 0;

            // The values can be provided in the test step's connection properties.

            // Number of connect attempts to ADB per connect (server kill to connect).
            int iAttempts = 2; //Default 2
            // Milliseconds between ADB connect attempts.
            int iDelayBetweenAttempts = 2000;  //Default 2 seconds
            // ADB instruction Timeout value.
            int iTimeout = 20000;  //Default 20 seconds

            string sValue;

            Dictionary<string, string> connectionProperties = (Dictionary<string, string>)connectionPropertiesObject;


            if (connectionProperties.TryGetValue("Attempts", out sValue))
            {
                iAttempts = Convert.ToInt32(sValue);
            }
            if (connectionProperties.TryGetValue("DelayBetweenAttempts", out sValue))
            {
                iDelayBetweenAttempts = Convert.ToInt32(sValue);
            }
            if (connectionProperties.TryGetValue("Timeout", out sValue))
            {
                iTimeout = Convert.ToInt32(sValue);
            }

            // At most two outer rounds run, and each makes up to iAttempts calls to the private
            // Connect. With the defaults, a device that never connects gets four calls, with a
            // 2000 ms wait before the second and the fourth.
            do
            {
                connectAttemptNumber += 1;
                attemptNumberToConnect = 0;
                // This do-while runs at least once, so an Attempts value of 0 or less still makes
                // one try.
                do
                {
                    attemptNumberToConnect += 1;
                    // The delay comes only before the second try of a round; a third or later try
                    // follows at once.
                    if (attemptNumberToConnect == 2)
                    {
                        WaitMonitor.Wait(iDelayBetweenAttempts, "Delay before re-trying connection.");
                        Logger.LogMessage(LogGroup, sMethodName, "ADB connection to device failed for 1st attempt. Trying again...", TraceEventType.Warning);
                    }

                    bRes = Connect(connectionProperties, out bDeviceOffline, out iError, out sError);
                }
                while ((attemptNumberToConnect < iAttempts) && (bRes == false));

                // A second round is allowed only after the first round has failed; it runs whether
                // or not the server was killed.
                if (bRes == false && connectAttemptNumber <= 1)
                {
                    doConnectAttempt = true;
                }
                else
                {
                    doConnectAttempt = false;
                }

                if (doConnectAttempt)
                {
                    // Only the presence of the KillServerIfOffline key counts, not its value, and
                    // it takes effect only when the last try reported the device offline or in an
                    // unrecognized state.
                    if ((connectionProperties != null) && (connectionProperties.ContainsKey("KillServerIfOffline")) && (bDeviceOffline))
                    {
                        Logger.LogMessage(LogGroup, sMethodName, "ADB connection to device failed.  Killing server and trying connection again...", TraceEventType.Warning);

                        string s;
                        if (!Write("kill-server", iTimeout, out s, out iError))
                        {
                            // If kill-server itself fails, retrying stops and the failure from the
                            // first round is reported.
                            break;
                        }
                    }
                }
            } while (doConnectAttempt);

            if (bRes == false)
            {
                Logger.LogMessage(LogGroup, sMethodName,
                    string.Format("Connection error:  ErrorCode = {0}, ErrorMessage = {1}", iError, sError),
                    TraceEventType.Error);
                PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, iError, sError);
            }

            return bRes;
        }
        /// <summary>
        /// Checks that adb answers "version" and then looks for the configured serial number with
        /// "devices". A UsbSerialNumber property overwrites the shared configuration first. With no
        /// serial number set, the first listed device is taken and its serial is written back into
        /// the configuration.
        /// </summary>
        private bool Connect(Dictionary<string, string> connectionProperties, out bool deviceOffline, out int errorCode, out string errorMessage)
        {
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            
            bool bRes = false;
            errorMessage = string.Empty;
            string sCommandOutput = string.Empty;
            errorCode = 0;
            deviceOffline = false;
            
            int iTimeout = 20000;  //Default 20 seconds
            
            string sValue;

            if (connectionProperties != null && connectionProperties.TryGetValue("UsbSerialNumber", out sValue))
            {
                this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber = sValue;
            }
            if (connectionProperties != null && connectionProperties.TryGetValue("Timeout", out sValue))
            {
                iTimeout = Convert.ToInt32(sValue);
            }

            Logger.LogMessage(LogGroup, sMethodName, "Connecting to ADB interface with USB serial number '" +
                this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber + "'...", TraceEventType.Verbose);

            // First, check the presence of ADB functionality with a version query.
            bRes = Write("version", iTimeout, out errorMessage, out errorCode);
            if (bRes)
            {
                // The version text is read only for logging; the devices check below reads
                // StandardOutput directly.
                bRes = Read(iTimeout, -1, out sCommandOutput, out errorMessage, out errorCode);
                Logger.LogMessage(LogGroup, sMethodName, sCommandOutput, TraceEventType.Information);
            }

            // Second, check devices command.
            if (bRes)
            {
                Logger.LogMessage(LogGroup, sMethodName, "Checking for ADB online device with serial number '" + this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber + "'...", TraceEventType.Information);
                bRes = Write("devices", iTimeout, out errorMessage, out errorCode);
            }

            if (bRes)
            {
                // Success of the "devices" command alone isn't enough: from here bRes becomes true
                // only when the wanted device is listed with an online status.
                bRes = false; // Internalize verification of devices output.

                Logger.LogMessage(LogGroup, sMethodName, "ADB devices available:  " + this.StandardOutput.Replace("\t", ", "), TraceEventType.Information);

                // Force the ADB devices output into a proper, parseable format.

                // The devices output is tab delimited, with no new-line funny characters.

                int i = this.StandardOutput.IndexOf("attached");
                if (i >= 0)
                {
                    bool bSerialFoundInAdbOutput = false;
                    // Online output from an ADB device attached looks like
                    // "\tPersonalityDefault\tdevice"
                    string deviceLine = this.StandardOutput.Substring(i + "attached".Length);
                    // Commas placed after each status end the pairs. "A1\tdeviceB2\toffline"
                    // becomes "A1\tdevice,B2\toffline,", which splits into A1, device, B2, offline
                    // and a trailing empty entry.
                    deviceLine = deviceLine.Replace("device", "device,");
                    deviceLine = deviceLine.Replace("offline", "offline,");

                    Logger.LogMessage(LogGroup, sMethodName,
                        string.Format("ADB devices command output string to parse = '{0}'.",
                        deviceLine), TraceEventType.Information);

                    // Split by commas and tabs
                    string[] arDeviceOutputParts = deviceLine.Split('\t', ',');
                    // Walks the entries as serial/status pairs; the Length - 1 bound keeps j + 1
                    // inside the array and skips the trailing empty entry.
                    for (int j = 0; j < (arDeviceOutputParts.Length - 1); j += 2)
                    {
                        Logger.LogMessage(LogGroup, sMethodName,
                            string.Format("Checking if next ADB device from ADB devices command output list matches expected serial number and is online: SerialNumber = '{0}' | DeviceStatus = '{1}' | ExpectedSerialNumber = '{2}'.",
                            arDeviceOutputParts[j],
                            arDeviceOutputParts[j + 1],
                            this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber),
                            TraceEventType.Information);

                        // Don't process empty lines in output string.
                        if (!string.IsNullOrEmpty(arDeviceOutputParts[j]))
                        {
                            // The serial comparison ignores case, and an empty configured serial
                            // matches the first non-empty entry.
                            if (arDeviceOutputParts[j].Equals(this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber, StringComparison.OrdinalIgnoreCase) ||
                                (string.IsNullOrEmpty(this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber)))
                            {
                                bSerialFoundInAdbOutput = true;
                                // Stores the serial exactly as adb printed it, including its case,
                                // for the -s option of later commands.
                                this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber = arDeviceOutputParts[j];
                                // Check if device is online.
                                if (arDeviceOutputParts[j+1].ToLower().Contains("device"))
                                {
                                    bRes = true;
                                    Logger.LogMessage(LogGroup, sMethodName, "Successfully connected to ADB interface with USB serial number '" +
                                        this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber + "'.", TraceEventType.Information);
                                    break;
                                }
                                else if (arDeviceOutputParts[j+1].ToLower().Contains("offline"))
                                {
                                    bRes = false;
                                    deviceOffline = true;
                                    errorCode = (int)PnPErrorCode.ADB_DeviceIsOffline;
                                    errorMessage = "ADB connect error: Device '" + this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber + "' is offline.";
                                    Logger.LogMessage(LogGroup, sMethodName, errorMessage, TraceEventType.Error);
                                    break;
                                }
                                else
                                {
                                    bRes = false;
                                    // An unrecognized status is flagged as offline too, so the
                                    // caller's kill-server path applies to it as well.
                                    deviceOffline = true;
                                    errorCode = -9109977;
                                    errorMessage = "ADB connect error: Device '" + this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber + "' has unrecognized status from ADB devices command.  Status is '" +
                                                   arDeviceOutputParts[j + 1] + "'.";
                                    Logger.LogMessage(LogGroup, sMethodName, errorMessage, TraceEventType.Error);
                                    break;
                                }
                            }
                        }
                    }

                    // The error message is built before the serial is overwritten below, so it
                    // names the serial that was expected.
                    if (bSerialFoundInAdbOutput == false)
                    {
                        bRes = false;
                        errorCode = (int)PnPErrorCode.ADB_ExpectedDeviceSerialNumberNotAvailableInAdbDevicesList;
                        errorMessage = "ADB connect error: could not find USB serial number '" + this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber  + "' in ADB devices list.";
                        Logger.LogMessage(LogGroup, sMethodName, errorMessage, TraceEventType.Error);
                        // For informational purposes, put the 1st adb device found into the config.
                        if (arDeviceOutputParts.Length > 0)
                        {
                            // The first entry is the first listed serial, or an empty string when
                            // adb listed no devices, because Split of an empty string yields one
                            // empty entry.
                            this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber = arDeviceOutputParts[0];
                        }
                        else
                        {
                            this.PnPDeviceInterface.AdbConfiguration.UsbSerialNumber = "";
                        }
                    } // if (bSerialFoundInAdbOutput == false)
                }
                else
                {
                    // Without "attached" the list can't be found, so no serial is checked and the
                    // configuration is left as it was.
                    bRes = false;
                    errorCode = -9109976;
                    errorMessage = "ADB devices query did not come back with keyword 'attached' in order to parse serial numbers.";
                    Logger.LogMessage(LogGroup, sMethodName, errorMessage, TraceEventType.Error);
                }

            } // if (bRes)
            return bRes;
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        public override bool Write(byte[] dataToWrite, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            throw new NotSupportedException("Method '" + MethodBase.GetCurrentMethod().Name + "' in class '" + this.GetType().Name + "' is not supported.");
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        public override bool Read(int millisecondsTimeout, int nBytesToRead, PnPDeviceTransport.CalculateDataToExpect calculateDataToExpectFunc, out string sBuffer, out string errMsg, out int errCode)
        {
            throw new NotSupportedException("Method '" + MethodBase.GetCurrentMethod().Name + "' in class '" + this.GetType().Name + "' is not supported.");
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        public override bool Read(int millisecondsTimeout, int expectedTotalBytesToRead, byte stopByte, out List<List<byte>> dataRead, out string errMsg, out int errCode)
        {
            throw new NotSupportedException("Method '" + MethodBase.GetCurrentMethod().Name + "' in class '" + this.GetType().Name + "' is not supported.");
        }
    }
}
