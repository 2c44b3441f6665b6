/*
 * Flashes one extra file onto a unit in fastboot mode, where the file comes from the download-set
 * row chosen by the DownloadSetTag parameter. Execute reads that row's FILE_PATH and FILE_NAME and
 * joins them, then has CopyFileHelper fetch the file, sending progress through
 * DisplyMessageFromCopyFileHelper. If the copy fails or the file is missing, it falls back to the
 * base class's defaultXMLfilename in the same folder. The local path then goes to the native
 * Fastboot.FlashXML call. A zero return means pass; each failure returns a CfcNexTestErrorCodes
 * value, and native errors also keep their raw code in parametricdata.ResultReading.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using PnPDeviceManagement;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using testcommandsharp;

    [Test(Code = "FBFLAF", Name = "FASTBOOT_FLASH_ANOTHER_FILE", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "uses fastboot to flash another file that is specified in the download set")]
    public class FastBootFlashAnotherFile : Fastboot
    {
        #region private data
        /// <summary>
        /// Field initializers run inside this class's constructor, so DeclaringType is this class
        /// and the group is its name; every log line from Execute is tagged with it.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region pre-conditions
        /// <summary>
        /// Result values declared for this test: passing is 0 and skipped is 3.
        /// </summary>
        [PreConditionAttribute]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        #region private properties

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        #endregion

        #region test tags

        /// <summary>
        /// An empty tag, which is the default, makes Execute fail at once with
        /// DownloadSetIsMissingEntryPerModel; a null tag throws on Length and ends as
        /// GenericExceptionRaised.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Download Set tag for additional file to flash")]
        public string DownloadSetTag { get; set; }

        #endregion

        /// <summary>
        /// Execute sets this before the file copy, because the progress callback below reads it to
        /// tag messages with this unit's port.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Callback passed to CopyFileHelper.CopyFileFrom; it forwards each message to
        /// UpdateTestProgress when a listener is attached and drops the message otherwise.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (this.UpdateTestProgress != null)
            {
                this.UpdateTestProgress.Invoke(this.PortNumber, message);
            }
        }
        #region overridden methods
        /// <summary>
        /// flashes an additional file from the download set using fastboot
        /// </summary>
        /// <param name="testname">the name of the test to run</param>
        /// <param name="portNumber">the port number</param>
        /// <param name="testcommandsharp">a reference to the test commmand sharp</param>
        /// <param name="parametricdata">the parametric data to return on the test result call</param>
        /// <returns>non-zero on failure</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Both hold the port: the base field feeds the dummy window's caption and port below,
            // and the property feeds the copy progress callback.
            this._MyPortNumber = portNumber;
            this.PortNumber = portNumber;

            // Collect the method name into a string
            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int testResult = 0;
            string dataFromResult = string.Empty;

            // Delegate over IsMyFastbootDevice, passed to FlashXML below together with the window
            // handle.
            this._myDevice = new IsMyDevice(this.IsMyFastbootDevice);

            try
            {
                string dlSetFilePath = string.Empty;
                string dlSetFilePathNew = string.Empty;
                // Set before any return, so every exit reports a variable reading, the early
                // failures included.
                parametricdata.TestHasVariableResultReading = true;

                if (this.DownloadSetTag.Length <= 0)
                {
                    testResult = (int)CfcNexTestErrorCodes.DownloadSetIsMissingEntryPerModel;
                    return testResult;
                }

                // get file path
                testResult = (int)CfcTestUtilities.GetDownloadSetData(
                                    CurrentPhoneUnitData,
                                    "CATEGORY",
                                    this.DownloadSetTag,
                                    "FILE_PATH",
                                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                    ref parametricdata,
                                    out dlSetFilePath);

                // Both lookups pick the download-set row whose CATEGORY equals DownloadSetTag; a
                // non-zero code from either one ends the test with that code.
                if (testResult != 0)
                {
                    return testResult;
                }

                // get file name
                testResult = (int)CfcTestUtilities.GetDownloadSetData(
                                    CurrentPhoneUnitData,
                                    "CATEGORY",
                                    this.DownloadSetTag,
                                    "FILE_NAME",
                                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                    ref parametricdata,
                                    out dataFromResult);

                if(testResult != 0)
                {
                    return testResult;
                }

                // Joins with a backslash, so folder dl and name part.xml give dl\part.xml; an
                // empty FILE_PATH leaves dlSetFilePathNew empty.
                if(!string.IsNullOrEmpty(dlSetFilePath))
                {
                    dlSetFilePathNew = dlSetFilePath + "\\" + dataFromResult;
                }

                // File we need to flash;
                string flashFile = string.Empty;
                string msgFlashFile = string.Empty;

                // The copy returns the local path in flashFile; a failed copy and a path that does
                // not exist on disk both lead to the fallback.
                if (!CopyFileHelper.CopyFileFrom(dlSetFilePathNew, BaseTest.Logger, this.DisplyMessageFromCopyFileHelper, out flashFile, out msgFlashFile) || !File.Exists(flashFile))
                {
                    string logMessage = string.Format("XML file {0} does not exist, checking default filename {1}", flashFile, defaultXMLfilename);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // Keeps the folder of flashFile and swaps in defaultXMLfilename; if flashFile
                    // is null or empty, the FileInfo constructor throws and the catch below
                    // reports GenericExceptionRaised.
                    flashFile = Path.Combine(new FileInfo(flashFile).Directory.FullName, defaultXMLfilename);
                    if(!(File.Exists(flashFile)))
                    {
                        // Neither the copied file nor the default exists, so the test fails and
                        // the missing path becomes the error message.
                        testResult = (int)CfcNexTestErrorCodes.FastBootFlashFileIsNotPresentInDownloadFolder;
                        logMessage = string.Format("Flash file {0} does not exist", flashFile);
                        BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = logMessage;
                        return testResult;
                    }
                }

                // query platform info
                int fastbootClass = SetProductAttributes.FastBootClass;

                // A hidden window is captioned with the port number and linked to this test and
                // the logger; its handle goes to the native call and is destroyed as soon as that
                // call returns.
                DummyWindow aDummyWindow = new DummyWindow();
                CreateParams newDummWinParm = new CreateParams();
                newDummWinParm.Caption = _MyPortNumber.ToString();
                aDummyWindow.CreateHandle(newDummWinParm);
                aDummyWindow.PnPPortNumber = _MyPortNumber;
                aDummyWindow.test = this;
                aDummyWindow.Logger = BaseTest.Logger;
                aDummyWindow.LogGroup = this.LogGroup;
                aDummyWindow.LogMethodName = logMethodName;
                IntPtr flashportInfo = IntPtr.Zero;

                // The path is marshalled to an unmanaged ANSI string, and the multi-flash size and
                // fastboot class come from the product attributes.
                testResult = Fastboot.FlashXML(Marshal.StringToHGlobalAnsi(flashFile), SetProductAttributes.FastBootMultiFlashSize, fastbootClass, aDummyWindow.Handle, this._myDevice);

                aDummyWindow.DestroyHandle();

                // The raw native code is kept in ResultReading and the return becomes
                // FastbootFlashAnotherFileFailed; for example, a native 7 gives ResultReading 7
                // plus the test-level failure code.
                if (testResult != 0)
                {
                    string logMessage = string.Format("fastboot api returned error code {0}", testResult.ToString());
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logMessage;
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.FastbootFlashAnotherFileFailed;
                    return testResult;
                }

                // Only a zero native result reaches this point, so the test passes.
                testResult = 0;
            }
            catch (Exception exception)
            {
                // Any exception, such as one from the lookups, file access or marshalling, becomes
                // GenericExceptionRaised with the exception message as ErrorMessage.
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                testResult = (int)CfcNexTestErrorCodes.GenericExceptionRaised;
            }
            finally
            {
                // Runs on every path, early returns included, so each enter log line has a
                // matching exit line.
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return testResult;
        }

        #endregion
    }
}
