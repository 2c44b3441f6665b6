using System;
using PnPDeviceManagement;
using System.IO;
using testcommand = testcommandsharp;

namespace CfcNexTest.Tests
{
    #region FailUnit
    /// <summary>
    /// Test class that simply fails, used to test tests are running
    /// </summary>
    [TestAttribute(Code = "FAILED", Name = "FAIL_UNIT", Group = "SETUP", CqaGroup = "NA", Description = "Fail a unit based on a precondition and print a message to the UI and log")]
    public class FailUnit : BaseTest
    {
        /// <summary>
        /// Log Group
        /// </summary>
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Test arguement
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "error message to display")]
        public string FailMessage { get; set; }

        /// <summary>
        /// Execute Fail Unit
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns>0 for success, < 0 for failure</returns>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            // The method name comes from reflection so the enter, exit and error log lines always
            // carry the name of this method, even if it is renamed.
            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: true);
            // This nonzero negative value is what the normal path returns, so this step always
            // reports a failed unit when it runs without an exception; under the <0 failure rule
            // that is its whole purpose.
            int rVal = (int)CfcNexTestErrorCodes.UnitFailed;
            try
            {
                // replace fixture error with display error message
                UpdateTestProgress?.Invoke(portNumber, FailMessage);
                // The configured message replaces any earlier error text on the record, so the log
                // and the UI show the reason given in the test parameter. An empty FailMessage
                // leaves an empty error message but still fails the unit.
                parametricdata.ErrorMessage = FailMessage;
                Logger.LogMessage(LogGroup, method, string.Format("Fail Message: {0}", FailMessage), System.Diagnostics.TraceEventType.Error, addtimetologmessage: true);
            }
            catch (Exception ex)
            {
                // display exception in the log
                Logger.LogMessage(LogGroup, method, string.Format("{0}, Exception raised", method), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                // An exception changes the result to ExceptionRaisedInTest, so the unit still
                // fails, but the record shows the exception text instead of FailMessage.
                string logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;//-7739999;
            }
            finally
            {
                // The finally block writes the exit line on every path, including the exception
                // path.
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: true);
            }
            return rVal;
        }

        /// <summary>
        /// In an instance field initializer, GetCurrentMethod returns the constructor, so
        /// DeclaringType.Name is this class name, and that name becomes the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3
        }
    }
    #endregion

    #region CopyDownloadsetFile
    /// <summary>
    /// Test class that copies download set files to the local pc
    /// </summary>
    [TestAttribute(Code = "CPDSFL", Name = "COPY_DOWNLOADSET_FILE", Group = "SETUP", CqaGroup = "Cfc Verification", Description = "Copy downloadset file to local pc")]
    public class CopyDownloadsetFile : BaseTest
    {
        private static object _copyfilelock = new object();
        /// <summary>
        /// In a static initializer, GetCurrentMethod returns the static constructor, so the log
        /// group is still this class name and is shared by every instance.
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Log Group
        /// </summary>
        private static string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Test arguement
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Download Set tag for additional file to flash")]
        public string DownloadSetTag { get; set; }
        /// <summary>
        /// Port number for the test, set in Execute
        /// </summary>
        private int PortNumber { get; set; }
        /// <summary>
        /// Display Message function, used by the copy file helper
        /// </summary>
        /// <param name="message"></param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // The helper may call back when no progress handler is attached, so the null check
            // keeps the callback from throwing.
            if (UpdateTestProgress != null)
            {
                // PortNumber must already be set by Execute, or messages are reported against the
                // wrong port.
                UpdateTestProgress(PortNumber, message);
            }
        }

        /// <summary>
        /// Execute Copy Downloadset File
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns>0 for success, < 0 for failure</returns>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            // The port is stored before any copy so the helper callback can report progress
            // against this port.
            PortNumber = portNumber;

            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            // This starting value only survives if no category is processed. Each lookup below
            // overwrites it.
            int rVal = (int)CfcNexTestErrorCodes.StopTestingCurrentDevice;//-7739998;

            string csvfilename = string.Empty;
            string csvfilepath = string.Empty;
            try
            {
                // DownloadSetTag is a comma-separated list of categories, handled in order. For
                // example, "A,B" does two lookups and two copies. An empty tag still gives one
                // empty category, because Split returns a single empty string.
                string[] downloadsetvalues = DownloadSetTag.Split(',');
                foreach (var downloadSetValue in downloadsetvalues)
                {
                    Logger.LogMessage(LogGroup, method, string.Format("looking for file in category {0}", downloadSetValue), System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);

                    // FILE_PATH is read for the category. Any result other than TestPassed ends
                    // the whole step at once with that code, so later categories are not tried.
                    rVal = (int)CfcTestUtilities.GetDownloadSetData(
                        CurrentPhoneUnitData,
                        "CATEGORY",
                        downloadSetValue,
                        "FILE_PATH",
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        ref parametricdata,
                        out csvfilepath);
                    if (rVal != (int)CfcNexTestErrorCodes.TestPassed)
                    {
                        return rVal;
                    }

                    // FILE_NAME is read the same way, and a failed lookup also stops the step
                    // before any copy for this category.
                    rVal = (int)CfcTestUtilities.GetDownloadSetData(
                        CurrentPhoneUnitData,
                        "CATEGORY",
                        downloadSetValue,
                        "FILE_NAME",
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        ref parametricdata,
                        out csvfilename);
                    if (rVal != (int)CfcNexTestErrorCodes.TestPassed)
                    {
                        return rVal;
                    }
                    var fileName = csvfilename;
                    // An empty FILE_PATH means FILE_NAME is passed to the copy helper as given.
                    // Otherwise the two are joined with a backslash. For example, "dir" and
                    // "a.xml" give "dir\a.xml".
                    if (!string.IsNullOrEmpty(csvfilepath))
                    {
                        fileName = csvfilepath + "\\" + csvfilename;
                    }
                    string expectedfilepath = string.Empty;
                    string copyfileerrormessage = string.Empty;
                    // The copy counts as failed if the helper returns false or the target path it
                    // reports does not exist. Either case leads to the fallback check below.
                    if (!CopyFileHelper.CopyFileFrom(fileName,
                        Logger,
                        new CopyFileHelper.DisplayMessageToUI(this.DisplyMessageFromCopyFileHelper),
                        out expectedfilepath,
                        out copyfileerrormessage) || !File.Exists(expectedfilepath))
                    {

                        string logmname = string.Format("file {0} does not exist, checking default filename {1}", expectedfilepath, "flashfile.xml");
                        Logger.LogMessage(LogGroup, method, logmname, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                        // The fallback looks for flashfile.xml in the same folder as the expected
                        // target. If the helper reported an empty path, FileInfo throws, and the
                        // catch block turns that into ExceptionRaisedInTest.
                        expectedfilepath = Path.Combine(new FileInfo(expectedfilepath).Directory.FullName, "flashfile.xml");
                        if (!File.Exists(expectedfilepath))
                        {
                            // This code is set only when both the expected file and flashfile.xml
                            // are missing. If the fallback file exists, rVal stays as the last
                            // lookup result.
                            rVal = (int)CfcNexTestErrorCodes.FileDoesNotExistOnPc;
                            logmname = string.Format("file {0} does not exist", expectedfilepath);
                            Logger.LogMessage(LogGroup, method, logmname, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                            // The helper's own error text is preferred because it is more
                            // specific. The "does not exist" log text is used only when the helper
                            // gave none.
                            if (!string.IsNullOrEmpty(copyfileerrormessage))
                            {
                                parametricdata.ErrorMessage = copyfileerrormessage;
                            }
                            else
                            {
                                parametricdata.ErrorMessage = logmname;
                            }
                            return rVal;
                        }
                    }
                    // The description grows by one file name per category, because each pass
                    // appends to the existing TestDescription. For example, tags "A,B" with files
                    // a.xml and b.xml give "copy file a.xml b.xml".
                    string desc = "copy file " + csvfilename;
                    if (!string.IsNullOrEmpty(parametricdata.TestDescription))
                    {
                        desc = string.Format("{0} {1}", parametricdata.TestDescription, csvfilename);
                    }
                    // The description is cut to 255 characters. A 300-character string keeps its
                    // first 255, and strings of 255 or fewer are kept whole.
                    if (desc.Length > 255)
                    {
                        parametricdata.TestDescription = desc.Substring(0, 255);
                    }
                    else
                    {
                        parametricdata.TestDescription = desc;
                    }

                }
            }
            catch (Exception ex)
            {
                // display exception in the log
                string logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                // Any exception, including a null DownloadSetTag, is recorded as
                // ExceptionRaisedInTest with the exception text as the error message.
                parametricdata.ErrorMessage = ex.Message;
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;//-7739999;
            }
            finally
            {
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            }
            return rVal;
        }

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3
        }
    }
    #endregion

    #region SetFlagFromDownloadset
    /// <summary>
    /// Test class that simply sets a flag based on a downloadset file
    /// </summary>
    [TestAttribute(Code = "SFGFDS", Name = "SET_FLAG_FROM_DOWNLOADSET", Group = "UNITIDENTIFIERS", CqaGroup = "Standalone", Description = "sets a flag (true/false) based on downloadset element")]
    public class SetFlagFromDownloadset : BaseTest
    {
        /// <summary>
        /// Log Group
        /// </summary>
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Test arguement
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "downloadset element flag is contained in (flag goes in comment field)")]
        public string Downloadset_Element { get; set; }

        /// <summary>
        /// Execute Set Flag From Downloadset
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns>0 for success, < 0 for failure</returns>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            // The step passes even when the flag is false or invalid. The flag is passed on only
            // through ResultReading, for later steps' preconditions.
            int rVal = (int)CfcNexTestErrorCodes.TestPassed;//0;
            try
            {
                string flag_string = string.Empty;

                // The flag is read from the COMMENT column of the row whose CATEGORY equals
                // Downloadset_Element. A failed lookup returns its own code, and no ResultReading
                // is written.
                rVal = (int)CfcTestUtilities.GetDownloadSetData(
                    CurrentPhoneUnitData,
                    "CATEGORY",
                    Downloadset_Element,
                    "COMMENT",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCHANNEL_ID_DS,
                    ref parametricdata,
                    out flag_string);

                if (rVal != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return rVal;
                }

                Logger.LogMessage(LogGroup, method, string.Format("Download set flag for {0} is set to {1}", Downloadset_Element, flag_string), System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);

                // The comparison is case-insensitive but otherwise exact. "TRUE" gives flag_true,
                // while " true" or "yes" gives flag_invalid.
                if (flag_string.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    // ResultReading takes the enum values 4, 5 or 6. Other steps must use the same
                    // numbers in their preconditions.
                    parametricdata.ResultReading = (int)PreConditionEnum.flag_true;
                }
                else if (flag_string.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.flag_false;
                }
                else
                {
                    // An empty COMMENT also falls here, so a missing flag can be told apart from a
                    // false one.
                    parametricdata.ResultReading = (int)PreConditionEnum.flag_invalid;
                }
            }
            catch (Exception ex)
            {
                // display exception in the log
                Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                string logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;//-7739999;
            }
            finally
            {
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            }
            return rVal;
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3,
            /// <summary>
            /// Run test if flag true
            /// </summary>
            flag_true = 4,
            /// <summary>
            /// run test if flag is false
            /// </summary>
            flag_false = 5,
            /// <summary>
            /// something is wrong with the flag
            /// </summary>
            flag_invalid = 6
        }
    }
    #endregion

    #region DisablePortOnStartup
    /// <summary>
    /// Test class that simply disables a port on startup based off a csv file
    /// This tests will always pass and will not stop a test from continuing on if the port is not found in c:\prod\config\disabled_ports.txt
    /// </summary>
    [TestAttribute(Code = "DISPOS", Name = "DISABLE_PORT_ON_STARTUP", Group = "UNITIDENTIFIERS", CqaGroup = "Standalone", Description = "disables a port on startup based on c:\\prod\\config\\disabled_ports.txt")]
    public class DisablePortOnStartup : BaseTest
    {
        /// <summary>
        /// Log Group
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Execute Disable Port On Startup
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns>0 for success, < 0 for failure</returns>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            // Parse failures inside the port loop are logged at Information level and never fail
            // the step.
            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            int rVal = (int)CfcNexTestErrorCodes.TestPassed;//0;
            string logstr = string.Empty;

            // The path is fixed, and the step does nothing if the file is missing, so a station
            // without the file runs every port.
            string filepath = "c:\\prod\\config\\disabled_ports.txt";
            try
            {
                if (File.Exists(filepath))
                {
                    string disabledports = string.Empty;
                    // The file is read whole on every run, so edits take effect at the next start
                    // without a restart.
                    disabledports = File.ReadAllText(filepath);
                    if (!string.IsNullOrEmpty(disabledports))
                    {
                        // Ports are comma-separated. int.Parse allows surrounding whitespace, so
                        // "1, 3\r\n" gives 1 and 3.
                        string[] ports = disabledports.Split(',');
                        foreach (string port in ports)
                        {
                            int portint = -1;
                            try
                            {
                                // A bad entry such as "x" or an empty field from "1,,3" throws
                                // here and is skipped, and the remaining entries are still
                                // checked.
                                portint = int.Parse(port);
                            }
                            catch (Exception ex)
                            {
                                logstr = string.Format("Exception Message {0}. Trying to parse '{1}' as an int", ex.Message, port);
                                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
                                continue;
                            }
                            if (portNumber == portint)
                            {
                                // A listed port stops testing of the device on that port. The
                                // finally block still logs the exit.
                                return (int)CfcNexTestErrorCodes.StopTestingCurrentDevice;//-7739998;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // display exception in the log
                Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // A read failure, such as the file being locked, turns the step into
                // ExceptionRaisedInTest instead of a pass.
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;//-7739999;
            }
            finally
            {
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            }
            return rVal;
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3,
            /// <summary>
            /// Run test if flag true
            /// </summary>
            flag_true = 4,
            /// <summary>
            /// run test if flag is false
            /// </summary>
            flag_false = 5,
            /// <summary>
            /// something is wrong with the flag
            /// </summary>
            flag_invalid = 6
        }
    }
    #endregion
}
