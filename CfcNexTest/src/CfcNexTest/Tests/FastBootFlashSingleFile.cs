/*
 * Flashes one file over fastboot using values from the unit's download set rather than its order
 * info. Execute fetches FILE_NAME, FILE_PATH, VERSION and COMMENT through GetDownloadSetData under
 * the "CATEGORY" name and the columnvalue parameter. It records the file name as a component
 * version, joins path and name, and copies the file through CopyFileHelper, falling back to
 * defaultXMLfilename. The resolved path, comment and version are passed as ANSI strings to
 * Fastboot.FlashSingleFile, together with a DummyWindow handle and the _myDevice matcher. Outcomes
 * map to CfcNexTestErrorCodes values, with details in parametricdata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Management;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using CfcNexTest;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// No OrderInfo attributes are declared here; all file data comes from the download set
    /// selected through columnvalue.
    /// </summary>
    [Test(Code = "FBFLS", Name = "FASTBOOT_FLASH_SINGLE_FILE", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "uses fastboot to flash device")]
    public class FastBootFlashSingleFile : Fastboot
    {
        #region Pre Condition Enum
        /// <summary>
        /// TestPassed is 0 by default and TestSkipped is fixed at 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }
        #endregion


        /// <summary>
        /// Test parameter that defaults to an empty string. It is passed to every
        /// GetDownloadSetData lookup and is also the key under which AddComponentVersion records
        /// the file name.
        /// </summary>
        [TestParameter(DefaultValue = "",
                       Description = "Downloadset Category Name")]
        public String columnvalue { get; set; }

        /// <summary>
        /// Evaluated during construction, so the log group is this class's name,
        /// "FastBootFlashSingleFile".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup { get { return loggroup; } }

        /// <summary>
        /// Port used by the copy progress callback; Execute assigns it before CopyFileFrom can call
        /// back.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Forwards CopyFileHelper progress text to UpdateTestProgress with PortNumber, and does
        /// nothing when no handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }


        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            PortNumber = portNumber;

            // Resolves to "Execute" for the log lines and for the dummy window's LogMethodName.
            string thisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            int result = (int)CfcNexTestErrorCodes.UnknownErrorFromRemoteCall;

            // Key names for the download-set lookups: the file-name key here and the category name
            // that accompanies columnvalue in each lookup.
            string flashFileKeyName = "FILE_NAME";
            string category = "CATEGORY";


            string xmlFile = string.Empty;
            string version = string.Empty;
            string comment = string.Empty;
            string filePath = string.Empty;


            BaseTest.Logger.LogMessage(LogGroup, thisMethod, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // The device matcher must be assigned before FlashSingleFile, which takes it as its
            // last argument.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);//set delegate method

            try
            {

                // The four lookups run in a fixed order (file name, path, version, comment), and
                // the first non-Passed code is returned as is, so a set missing several values
                // reports only the first. All four share the same two missing-data error codes.
                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, columnvalue, flashFileKeyName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out xmlFile);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }


                // If FILE_PATH comes back empty, the join below uses the file name alone.
                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, columnvalue, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out filePath);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }

                // Version and comment are checked only through the lookup's return code; their
                // text is forwarded unchanged to the native call.
                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, columnvalue, "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out version);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }

                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, columnvalue, "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out comment);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }

                //update xml version to the unit data
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, columnvalue, xmlFile);


                // Example: path D:\images and name boot.img give D:\images\boot.img, while a null
                // or empty path leaves boot.img as it is.
                string xmlFileWithPath = xmlFile;
                if (!string.IsNullOrEmpty(filePath))
                {
                    xmlFileWithPath = filePath + "\\" + xmlFile;
                }



                string flashfileUNCPath;
                string localflashFileParentFolderPath;
                // The fallback runs when the copy reports failure or the returned path is missing.
                // The default name is tried in that path's directory, and a null or empty returned
                // path makes FileInfo throw into the catch block.
                if (!CopyFileHelper.CopyFileFrom(xmlFileWithPath, BaseTest.Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out flashfileUNCPath, out localflashFileParentFolderPath) || !File.Exists(flashfileUNCPath))
                {
                    string logMessage = string.Format("XML file {0} does not exist, checking default filename {1}", flashfileUNCPath, defaultXMLfilename);
                    BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    // fall back to the default file name in the same folder
                    flashfileUNCPath = Path.Combine(new FileInfo(flashfileUNCPath).Directory.FullName, defaultXMLfilename);
                    // Only a missing default file is fatal here; it reports
                    // SingleFlashFileDoesNotExist with the checked path in ErrorMessage.
                    if (!File.Exists(flashfileUNCPath))
                    {
                        result = (int)CfcNexTestErrorCodes.SingleFlashFileDoesNotExist;
                        logMessage = string.Format("Flash file {0} does not exist", flashfileUNCPath);
                        BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = logMessage;
                        return result;
                    }

                }

                int fastBootClass = SetProductAttributes.FastBootClass;
                DummyWindow dummy_window = new DummyWindow();
                CreateParams dummy_params = new CreateParams();

                // The caption is set before CreateHandle so that the window is created with the
                // port number as its text.
                dummy_params.Caption = _MyPortNumber.ToString();
                dummy_window.CreateHandle(dummy_params);
                // in case the device does not return a serial number, augment the hardware PnPPortNumber with the dummy windows handle to
                // produce a unique device id (port). This works well with multiple unknown devices connected that do no yet have a registered unique id (serial number) 
                dummy_window.PnPPortNumber = _MyPortNumber;
                // The test, the logger and the log context are attached after the handle is
                // created and before the handle goes to FlashSingleFile.
                dummy_window.test = this;
                dummy_window.Logger = BaseTest.Logger;
                dummy_window.LogGroup = LogGroup;
                dummy_window.LogMethodName = thisMethod;
                IntPtr pountproductandversion = IntPtr.Zero;

                // The three strings are copied into unmanaged ANSI memory because the native call
                // takes IntPtr arguments. An empty comment or version becomes an empty native
                // string, while a null one becomes IntPtr.Zero.
                IntPtr flashFilename = Marshal.StringToHGlobalAnsi(flashfileUNCPath);
                IntPtr flashComment = Marshal.StringToHGlobalAnsi(comment);
                IntPtr flashVersion = Marshal.StringToHGlobalAnsi(version);

                result = Fastboot.FlashSingleFile(flashFilename,
                    flashComment,
                    flashVersion,
                    SetProductAttributes.FastBootMultiFlashSize,
                    fastBootClass,
                    dummy_window.Handle,
                    _myDevice);




                // The handle is destroyed once the native call returns, before the returned code
                // is examined.
                dummy_window.DestroyHandle();

                // Example: a return of 12 leaves ResultReading at 12.0 and ErrorMessage naming
                // code 12, while the test itself returns FlashingPhoneFailed.
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    string logMessage = string.Format("fastboot api returned error code {0}", result);
                    BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logMessage;
                    parametricdata.ResultReading = (double)result;

                    result = (int)CfcNexTestErrorCodes.FlashingPhoneFailed;

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookups, copying, path handling or the native call are
                // logged with their stack trace and reported as TestExecutionError.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                result = (int)CfcNexTestErrorCodes.TestExecutionError;
            }
            finally
            {
                // Logged on every exit path, including each early return in the try block.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Carries Passed after a successful flash, or TestExecutionError after an exception.
            return result;
        }


    }

}
