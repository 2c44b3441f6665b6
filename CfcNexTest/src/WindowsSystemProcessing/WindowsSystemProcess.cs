using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace WindowsSystemProcessing
{
    public class WindowsSystemProcess
    {
        public enum ProcessErrorCode : int
        {
            NoError = 0,
            /// <summary>
            /// These codes lie in a narrow negative range so they cannot collide with the real exit
            /// codes listed in ProcessExitCode.
            /// </summary>
            TimedOutWaitingForProcessToFinish = -9209999,
            TimedOutWaitingForReadFromProcessToFinish = -9209998,
            UndefinedWindowsProcessExitCodeFailure = -9209997,
            CouldNotOpenOutputFile = -9209996,
            ProcessOutputDataIndicatedFailure = -9209995,
            CouldNotCreateFileOrDirectory = -9209994,
            NoSuchFileOrDirectory = -9209993,
            CouldNotFindProcessFileToRun = -9209992,
            StartProcessWin32ExceptionError = -9209991,
            StartProcessGeneralExceptionError = -9209990,
            WaitForProcessToFinishWin32ExceptionError = -9209989,
            WaitForProcessToFinishGeneralExceptionError = -9209988,

            // Use Process Exit Code ProcessExitCode Enum ErrorCodes
            UnrecognizedCommandForApplication = -9209987,        // UnrecognizedCommandForApplication = 1,
            FileCannotBeFoundAtSpecifiedLocation = -9209986,     // FileCannotBeFoundAtSpecifiedLocation = 2,
            DirectoryPathCannotBeFoundAtSpecifiedLocation = -9209985,   // DirectoryPathCannotBeFoundAtSpecifiedLocation = 3,
            AccessIsDenied = -9209984,   // AccessIsDenied = 5,
            UnrecognizedProgramOrBatchFile = -9209983,   // UnrecognizedProgramOrBatchFile = 9009,
            AccessViolation = -9209982,   // AccessViolation = -1073741819,
            NotEnoughVirtualMemoryIsAvailable = -9209981,   // NotEnoughVirtualMemoryIsAvailable = -1073741801,
            ApplicationTerminatedByUserClosingWindow = -9209980,   // ApplicationTerminatedByUserClosingWindow = -1073741510,
            ApplicationFailedToInitializeProperly = -9209979,   // ApplicationFailedToInitializeProperly = -1073741502,
            StackBufferOverflow = -9209978,   // StackBufferOverflow = -1073740791,
            StackOverflow = -9209977   // StackOverflow = -1073741571,
        }

        public enum ProcessExitCode : int
        {
            Undefined = -1,
            ProcessCompletedSuccessfully = 0,
            UnrecognizedCommandForApplication = 1,
            FileCannotBeFoundAtSpecifiedLocation = 2,
            DirectoryPathCannotBeFoundAtSpecifiedLocation = 3,
            AccessIsDenied = 5,
            UnrecognizedProgramOrBatchFile = 9009,
            /// <summary>
            /// These are NTSTATUS-style values that do not fit in a signed int, so unchecked is
            /// needed to keep their bit pattern as negative numbers.
            /// </summary>
            AccessViolation = unchecked((int) 0xC0000005),              // AccessViolation = -1073741819,
            NotEnoughVirtualMemoryIsAvailable = unchecked((int)0xC0000017),   // NotEnoughVirtualMemoryIsAvailable = -1073741801,
            ApplicationTerminatedByUserClosingWindow = unchecked((int)0xC000013A),     // ApplicationTerminatedByUserClosingWindow = -1073741510,
            ApplicationFailedToInitializeProperly = unchecked((int)0xC0000142),        // ApplicationFailedToInitializeProperly = -1073741502,
            StackBufferOverflow = unchecked((int)0xC0000409),          // StackBufferOverflow = -1073740791,
            StackOverflow = unchecked((int)0xC00000FD),           // StackOverflow = -1073741571 
            UnhandledException = unchecked((int)0xE0434F4D)     // UnhandledException = -532459699
        }

        /// <summary>Provides the one and only shared instance of the Logging Proxy for our applications and classes
        /// to use when they wish to log messages out to the SMP logging system on our behalf.</summary>
        public static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();

        private string _name;
        private System.Diagnostics.Process WindowsProcess;
        private string[] _errorMessagesToIgnore;
        private bool IsIgnoringFailedKeywordErrorMessage;
        private Thread RunProcessThread;

        // Display and trace capture fields
        private Dictionary<string, string> ErrorMessagesToIgnoreDictionary { get; set; }
        /// <summary>
        /// The constructor sets this to "WindowsSystemProcess", and it is passed to every log call
        /// as the equipment name.
        /// </summary>
        public string EquipmentName { get; set; } // If this property is set to non-null or whitespace value it is used as the equipment name to use in logged process messages

        // Input fields
        public string Name 
        { 
            get
            {
                // The file name from FilePath is used only while no name has been set. It is
                // cached after the first read.
                if (string.IsNullOrEmpty(_name) && !string.IsNullOrEmpty(this.FilePath))
                {
                    _name = Path.GetFileName(this.FilePath);
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string FilePath { get; set; }
        public string Arguments { get; set; }
        public int Timeout { get; set; }
        public bool ShowWindow { get; set; }
        public string StandardOutput { get; private set; }
        private string StandardError { get; set; }
        public ProcessErrorCode ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public string[] ErrorMessagesToIgnore 
        { 
            get 
            {
                return _errorMessagesToIgnore;
            }
            set
            { 
                // The flag is cleared first so that a new list drops any earlier "failed" ignore.
                // It is set again only if a new entry contains the word.
                IsIgnoringFailedKeywordErrorMessage = false;
                _errorMessagesToIgnore = value;

                if (_errorMessagesToIgnore != null)
                {
                    // An array holding just one null or empty string means "ignore nothing".
                    // Several entries are always loaded, and a null entry among them would throw
                    // on ToLower.
                    if (_errorMessagesToIgnore.Length > 1 || (_errorMessagesToIgnore.Length == 1 && !string.IsNullOrEmpty(_errorMessagesToIgnore[0])))
                    {
                        ErrorMessagesToIgnoreDictionary = new Dictionary<string, string>();
                        foreach (string errorMessage in _errorMessagesToIgnore)
                        {
                            var lowercaseErrorMessage = errorMessage.ToLower();
                            if (lowercaseErrorMessage.Contains("failed"))
                            {
                                IsIgnoringFailedKeywordErrorMessage = true;
                            }
                            // Keys are lower case so they can be matched against lower-cased
                            // output. Two entries that differ only by case make Add throw, and the
                            // dictionary and flag are then left partly set.
                            ErrorMessagesToIgnoreDictionary.Add(lowercaseErrorMessage, errorMessage);
                        }
                    }
                    else
                    {
                        // The _errorMessagesToIgnore appears to be a set of length one containing an empty string which implies we are not actually ignoring expected error messages
                        _errorMessagesToIgnore = null;
                    }
                }
                else
                {
                    // When the array is reset to null in the branch above, the dictionary and the
                    // flag from an earlier assignment are left as they were.
                    ErrorMessagesToIgnoreDictionary = null;
                }
            }
        }
        public string WorkingDirectory { get; set; }

        /// <summary>Constructor</summary>
        /// <param name="filePath">[in] Provides the Windows exectuable file and path to run.</param>
        /// <param name="arguments">[in] Provides any arguments to pass to the process.</param>
        /// <param name="workingDirectory">[in] Provides the working directory for the process if required by
        /// the process to be run.  Not needed by command executions such as NET START <servicename>.
        /// A working directory is required when running executables in the ProgramFiles(x86) path though.
        /// </param>
        /// <param name="timeout">[in] Provides the timeout to use when waiting for the process to complete execution after it is started.</param>
        /// <param name="showWindow">[in] Provides flag on whether a Window should be created for the process being run.</param>
        public WindowsSystemProcess(string name, string filePath, string arguments, string workingDirectory, int timeout, bool showWindow)
        {
            Name = name;
            FilePath = filePath;
            Arguments = arguments;
            Timeout = timeout;
            ShowWindow = showWindow;
            EquipmentName = "WindowsSystemProcess";
            WorkingDirectory = workingDirectory;
            ErrorMessagesToIgnore = null;
        }

        // Local methods
        private void InitializeProcess()
        {
            // Create the process and turn off normal output from standard streams.
            WindowsProcess = new System.Diagnostics.Process();
            WindowsProcess.StartInfo.FileName = FilePath;
            WindowsProcess.StartInfo.Arguments = Arguments;
            // Redirecting standard output and error requires UseShellExecute to be false.
            WindowsProcess.StartInfo.UseShellExecute = false;
            WindowsProcess.StartInfo.CreateNoWindow = !ShowWindow;
            WindowsProcess.StartInfo.RedirectStandardOutput = true;
            WindowsProcess.StartInfo.RedirectStandardError = true;
            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                WindowsProcess.StartInfo.WorkingDirectory = WorkingDirectory;
            }

            // Setup handlers to log the event.
            WindowsProcess.OutputDataReceived += StandardOutputHandler;
            WindowsProcess.ErrorDataReceived += StandardErrorHandler;
            // A FilePath that contains "cmd.exe" without "/c" would leave the shell open instead
            // of running the command and exiting. That would run until the timeout.
            if (FilePath.ToLower().Contains("cmd.exe"))
            {
                // Example: cmd.exe /c Net stop CPDiAgent
                if (!(Arguments.Length >= 2 && Arguments.Substring(0, 2).Equals("/c", StringComparison.OrdinalIgnoreCase)))
                {
                    WindowsProcess.StartInfo.Arguments = "/c " + Arguments;
                }
            }
        }

        /// <summary>Starts the WindowsSystemProcess instance running the Run() method in a separate thread so the caller can have
        /// logic that executes while the process is running.  Once the process is started and has some logic that has been
        /// executed from the calling code, then the calling code needs to call into <see cref="WaitForCompletion"/> to make sure
        /// the process has completed running or fails to run within the WindowsSystemProcess.Timeout duration.</summary>
        public void Start()
        {
            RunProcessThread = new Thread(new ThreadStart(Run));
            RunProcessThread.Name = this.Name;
            RunProcessThread.Priority = ThreadPriority.Normal;
            RunProcessThread.Start();
        }

        /// <summary>Waits for the Windows process that was started using <see cref="Start"/> to complete execution within the
        /// WindowsSystemProcess.Timeout duration and returns whether the process completed successfully or not.  For additional
        /// information on the results of the process execution such as the exit code, process output, and error messages, review the
        /// <see cref="ErrorCode"/>, <see cref="ErrorMessage"/>, <see cref="StandardOutput"/>, and <see cref="StandardError"/>
        /// properties after calling this method to see more information.</summary>
        /// <returns>Returns true if the process completed successfully, and false otherwise.  It is recommended that the calling
        /// code review the WindowsProcess error code and message values after calling this method every time if
        /// there is a failure to execute that is not expected.</returns>
        public bool WaitForCompletion()
        {
            bool returnValue = false;

            // Start must be called first, or RunProcessThread is null. A finished thread counts
            // as completed, and the run as successful only when its ErrorCode is NoError.
            if (RunProcessThread.IsAlive == false)
            {
                returnValue = true;
            }
            else
            {
                // Join can wait up to Timeout on top of the process wait inside Run.
                returnValue = RunProcessThread.Join(this.Timeout);
            }

            return returnValue && this.ErrorCode == ProcessErrorCode.NoError;
        }
        
        /// <summary>Synchronous method to run the Windows process passed in using the 
        /// <seealso cref="WindowsSystemProcess.WindowsSystemProcess(string, string, string, string, int, bool)"/> 
        /// constructor with the program to run and any arguments or the timeout to use.</summary>
        public void Run()
        {
            // The wait runs only when the start succeeded, so start errors keep their own code and
            // message.
            if (StartProcess())
            {
                WaitForProcessToComplete();
            }
        }

        private bool StartProcess()
        {
            // Results are reset before every run, so reusing the instance does not carry over
            // output or codes from an earlier run.
            StandardOutput = string.Empty;
            StandardError = string.Empty;
            ErrorCode = ProcessErrorCode.NoError;
            ErrorMessage = null;

            try
            {
                InitializeProcess();

                if (string.IsNullOrEmpty(Arguments))
                {
                    Log(string.Format("Starting process '{0}' with NO arguments.", this.FilePath), TraceEventType.Information);
                }
                else
                {
                    Log(string.Format("Starting process '{0}' with arguments of '{1}'.", this.FilePath, Arguments), TraceEventType.Information);
                }

                WindowsProcess.Start();

                // Provides the Begin* methods for handling output in a asynchronous manner as opposed to synchronously.
                Log("Starting asynchronous process read methods to get process output messages and any error messages from the result of running the process.", TraceEventType.Information);
                // Both read loops are started only after Start(). The handlers then append lines
                // on thread-pool threads while WaitForProcessToComplete runs.
                WindowsProcess.BeginOutputReadLine();
                WindowsProcess.BeginErrorReadLine(); // StandardErrorHandler()
            }
            catch (System.ComponentModel.Win32Exception win32Exception) 
            {
                ErrorMessage = string.Format("Error starting process '{0}': {1}", this.FilePath, win32Exception.Message);
                this.StandardError = ErrorMessage;
                // This tells a missing executable apart from other start errors by its Win32 error
                // code (2, ERROR_FILE_NOT_FOUND); the message text differs between runtimes.
                if (win32Exception.NativeErrorCode == 2)
                {
                    this.ErrorCode = ProcessErrorCode.CouldNotFindProcessFileToRun;
                }
                else
                {
                    this.ErrorCode = ProcessErrorCode.StartProcessWin32ExceptionError;
                }
            }
            catch (Exception exception)
            {
                this.ErrorCode = ProcessErrorCode.StartProcessGeneralExceptionError;
                this.ErrorMessage = string.Format("Error starting process '{0}': {1}", this.FilePath, exception.Message);
            }

            if (this.ErrorCode == ProcessErrorCode.NoError)
            {
                Log(string.Format("Process '{0} {1}' has started successfully.", this.FilePath, Arguments), TraceEventType.Information);
            }
            else
            {
                Log(string.Format("Start process '{0}' error:  ErrorCode = {1}; ErrorMessage = {2}", this.FilePath, this.ErrorCode, this.ErrorMessage), TraceEventType.Error);
            }

            return this.ErrorCode == ProcessErrorCode.NoError;
        }

        private bool WaitForProcessToComplete()
        {
            try
            {
                // Wait for the Windows process to finish up with its execution and any buffered output before we move, then capture the exit status.
                if (WindowsProcess.WaitForExit(this.Timeout) == false)
                {
                    this.ErrorCode = ProcessErrorCode.TimedOutWaitingForProcessToFinish;
                    this.ErrorMessage = "Timed out waiting for process to finish.";
                }

                if (this.ErrorCode == ProcessErrorCode.NoError)
                {
                    ProcessExitCode ProcessExitCodeForWindowsProcess = ProcessExitCode.Undefined;
                    // Exit codes with no matching ProcessExitCode member become Undefined.
                    // Undefined then maps to UndefinedWindowsProcessExitCodeFailure, and the
                    // ErrorMessage still shows the raw number.
                    if (Enum.IsDefined(typeof(ProcessExitCode), WindowsProcess.ExitCode))
                    {
                        ProcessExitCodeForWindowsProcess = (ProcessExitCode)WindowsProcess.ExitCode;
                    }
                    if (ProcessExitCodeForWindowsProcess != ProcessExitCode.ProcessCompletedSuccessfully)
                    {
                        // Check specific exit error codes and transform them to our list of our defined process error codes
                        this.ErrorMessage = string.Format("WindowsProcess.ExitCode: {0}, Details = {1}", WindowsProcess.ExitCode, ProcessExitCodeForWindowsProcess);
                        // StandardError is read while the asynchronous reads may still be
                        // appending to it.
                        if (!string.IsNullOrEmpty(this.StandardError))
                        {
                            this.ErrorMessage = string.Format("{0};   StandardError: {1}", this.ErrorMessage, this.StandardError);
                        }
                        Log(this.ErrorMessage, TraceEventType.Error);

                        this.ErrorCode = ConvertExitCodeToErrorCode(ProcessExitCodeForWindowsProcess);
                    }
                }

                // Output keywords are checked only after a clean exit, so an exit-code error is
                // never replaced by one taken from the output.
                if (this.ErrorCode == ProcessErrorCode.NoError)
                {
                    // Process any specific process output failure or success indication or error message that needs to remain flagged as a process failure unless documented to ignore specific failures in process output.
                    if (StandardOutput.ToLower().Contains("failed"))
                    {
                        // Check if this is expected and ignorable.
                        var failedNodeFirstIndex = 1; // Start at 1 because the findIndex below will be greater than zero for the node with the first found instance of "failed" if present.
                        // Splitting on "failed" removes the word, so each node after the first
                        // starts right after an occurrence. For example, "a failed b failed"
                        // splits into ["a ", " b ", ""], and the loop below puts the word back so
                        // each node reads like "failed b ".
                        var failedNodes = StandardOutput.ToLower().Split(new[] { "failed" }, StringSplitOptions.None);
                        // When the output ends with "failed", the last node is empty. The word is
                        // put into that node so the last occurrence is scanned like the others.
                        if (string.IsNullOrEmpty(failedNodes[failedNodes.Length - 1]) && failedNodes.Length > 1)
                        {
                            failedNodes[failedNodes.Length - 1] = "failed"; // Add back the removed string split value (which is the found phrase "failed")
                        }
                        // Index 0 is the text before the first "failed" and never gets the word
                        // prepended. That is why every scan over failed nodes starts at 1.
                        for (var findIndex = 1; findIndex < failedNodes.Length; findIndex++)
                        {
                            if (!string.IsNullOrEmpty(failedNodes[findIndex]) && !failedNodes[findIndex].StartsWith("failed"))
                            {
                                failedNodes[findIndex] = "failed" + failedNodes[findIndex]; // Add back the removed string split value (which is the found phrase "failed")
                            }
                        }
                        // When no ignore message mentions "failed", this block is skipped and
                        // failedNodeFirstIndex stays 1. So any "failed" in the output is a
                        // failure, reported from the first occurrence.
                        if (this.IsIgnoringFailedKeywordErrorMessage)
                        {
                            // Some error message related to the "failed" keywords is not found in the ErrorMessagesToIgnoreDictionary list and should fail.
                            failedNodeFirstIndex = -1;
                            // The scan stops at the first node that gives a reason to fail, and
                            // failedNodeFirstIndex stays -1 if none does. A node counts as failing
                            // only when no ignore key is found in it or reaching into it from the
                            // text before it.
                            for (var findIndex = 1; (findIndex < failedNodes.Length) && (failedNodeFirstIndex < 0); findIndex++)
                            {
                                var isIgnoredNode = false;
                                foreach (var errorMessageToIgnore in this.ErrorMessagesToIgnoreDictionary.Keys)
                                {
                                    // A key found wholly in the text before this node belongs to an
                                    // earlier occurrence and does not hide this one.
                                    var keyIndex = (failedNodes[findIndex - 1] + failedNodes[findIndex]).LastIndexOf(errorMessageToIgnore, StringComparison.Ordinal);
                                    if (keyIndex >= 0 && keyIndex + errorMessageToIgnore.Length > failedNodes[findIndex - 1].Length)
                                    {
                                        isIgnoredNode = true;
                                        break;
                                    }
                                }
                                if (!isIgnoredNode)
                                {
                                    failedNodeFirstIndex = findIndex;
                                }
                            }
                        }
                        // The dictionary keys are lower case and the nodes come from lower-cased
                        // output, so matching here ignores case on both sides.
                        if (failedNodeFirstIndex >= 1)
                        {
                            // We didn't find a reason to ignore the "failed" process message, so this execution has failed.
                            this.ErrorCode = ProcessErrorCode.ProcessOutputDataIndicatedFailure;
                            // The message joins the text before the failing occurrence with that
                            // occurrence itself. For index 2 of ["x ", "failed a ", "failed b"],
                            // that gives "...failed a failed b".
                            this.ErrorMessage = failedNodes[failedNodeFirstIndex - 1] + failedNodes[failedNodeFirstIndex];
                            if (failedNodeFirstIndex > 1)
                                this.ErrorMessage = "..." + this.ErrorMessage;
                            if (failedNodeFirstIndex < failedNodes.Length - 1)
                                this.ErrorMessage += "...";
                            this.StandardError = this.ErrorMessage;
                        }
                    }
                    else if (StandardOutput.ToLower().Contains("couldn't open output file") && (this.ErrorMessagesToIgnoreDictionary == null || !this.ErrorMessagesToIgnoreDictionary.ContainsKey("couldn't open output file")))
                    {
                        this.ErrorCode = ProcessErrorCode.CouldNotOpenOutputFile;
                        this.ErrorMessage = StandardOutput;
                        this.StandardError = this.ErrorMessage;
                    }
                    else if (StandardOutput.ToLower().Contains("can't create") && (this.ErrorMessagesToIgnoreDictionary == null || !this.ErrorMessagesToIgnoreDictionary.ContainsKey("can't create")))
                    {
                        this.ErrorCode = ProcessErrorCode.CouldNotCreateFileOrDirectory;
                        this.ErrorMessage = StandardOutput;
                        this.StandardError = this.ErrorMessage;
                    }
                    else if (StandardOutput.ToLower().Contains("no such file or directory") && (this.ErrorMessagesToIgnoreDictionary == null || !this.ErrorMessagesToIgnoreDictionary.ContainsKey("no such file or directory")))
                    {
                        this.ErrorCode = ProcessErrorCode.NoSuchFileOrDirectory;
                        this.ErrorMessage = StandardOutput;
                        this.StandardError = this.ErrorMessage;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                this.ErrorCode = ProcessErrorCode.WaitForProcessToFinishWin32ExceptionError;
                this.ErrorMessage = win32Exception.Message;
                this.StandardError = this.ErrorMessage;
            }
            catch (Exception exception)
            {
                this.ErrorCode = ProcessErrorCode.WaitForProcessToFinishGeneralExceptionError;
                this.ErrorMessage = exception.Message;
                this.StandardError = this.ErrorMessage;
            }

            // Log the captured process output and the final result of the process execution
            if (!string.IsNullOrEmpty(this.StandardOutput))
            {
                Log(string.Format("Process output: {0}", this.StandardOutput), TraceEventType.Information);
            }
            if (this.ErrorCode == ProcessErrorCode.NoError)
            {
                Log(string.Format("Process '{0} {1}' has completed successfully.", this.FilePath, Arguments), TraceEventType.Information);
            }
            else
            {
                Log(string.Format("Process '{0}' FAILED:  ErrorCode = {1}; ErrorMessage = {2}", this.FilePath, this.ErrorCode, this.ErrorMessage), TraceEventType.Error);
            }

            return this.ErrorCode == ProcessErrorCode.NoError;
        }

        private ProcessErrorCode ConvertExitCodeToErrorCode(ProcessExitCode exitCode)
        {
            ProcessErrorCode returnValue = ProcessErrorCode.UndefinedWindowsProcessExitCodeFailure;
            // The two enums are matched by member name, not by value. For example, AccessIsDenied
            // (5) maps to AccessIsDenied (-9209984). UnhandledException, Undefined and
            // ProcessCompletedSuccessfully have no ProcessErrorCode member of the same name, so
            // they fall back to the undefined failure.
            if (Enum.IsDefined(typeof(ProcessErrorCode), exitCode.ToString()))
            {
                returnValue = (ProcessErrorCode)Enum.Parse(typeof(ProcessErrorCode), exitCode.ToString());
            }
            return returnValue;
        }

        /// <summary>This method handles any asynchronous output from the process being run and copies the standard output messages into this.StandardOutput property.</summary>
        /// <param name="sendingProcess">[in] Provides the process sending the output.</param>
        /// <param name="outLine">[in] Provides the output that was sent from the sending process.</param>
        private void StandardOutputHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine)
        {
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                // Lines are joined with no separator, so text from the end of one line runs into
                // the next. That affects both the keyword search and the messages.
                this.StandardOutput = string.Format("{0}{1}", this.StandardOutput, outLine.Data);
                Log("Output:  " + outLine.Data, TraceEventType.Information);
            }
        }

        /// <summary>This method handles any asynchronous error output from the process being run and appends the error messages to StandardError.</summary>
        /// <param name="sendingProcess">[in] Provides the process sending the output.</param>
        /// <param name="outLine">[in] Provides the output that was sent from the sending process.</param>
        private void StandardErrorHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine)
        {
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                this.StandardError = string.Format("{0}{1}", this.StandardError, outLine.Data);
                Log("Error:  " + outLine.Data, TraceEventType.Error);
            }
        }

        /// <summary>Logs a message out to the user and the log file with the specified trace event level.</summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        private void Log(string message, TraceEventType level)
        {
            Logger.LogMessage(EquipmentName, Name, message, level);
        }
    }
}
