/*
 * Flashes only the firmware pair of images to a device. The 1ST_FW_DNX and 1ST_FW_IMG entries are
 * resolved in order by this class's own GetLocalFilePath. That method reads FILE_NAME and
 * FILE_PATH from the download set, joins them, copies the file through CopyFileHelper, and returns
 * the copied target path. Copy progress goes to UpdateTestProgress tagged with _MyPort, so Execute
 * sets _MyPort before any lookup. After the files are resolved, a non-empty device serial number
 * is required; the two paths, gpflags and the serial number then go to the firmware download call,
 * whose code becomes the test result. Failures return early through a finally block that logs the
 * exit.
 */
namespace CfcNexTest.Tests
{
    using System;
    using testcommandsharp;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using CfcNexTest.DataAccess;
    using System.Diagnostics;
    using System.Reflection;
    using System.IO;

    /// <summary>
    /// MEDFIELD_FW_FLASH description
    /// </summary>
    [Test(Code = "MBLKFL",
    Name = "MEDFIELD_FW_FLASH",
    Group = "Flash",
    Description = "Medfield firmware only upgrade")]
    public class MedfieldFirmwareOnlyFlash : Medfield
    {
        /// <summary>
        /// Set by an instance field initializer, where GetCurrentMethod is the running constructor,
        /// so DeclaringType.Name yields this class's name for log grouping.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Log grouping string for log file organization.
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Carries the PreCondition attribute, with TestPassed fixed at 0 and TestSkipped at 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Disply message from helper file
        /// </summary>
        /// <param name="message"></param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Forwards each copy-progress message to UpdateTestProgress tagged with _MyPort; the
            // null check skips the call when no handler is attached.
            if (UpdateTestProgress != null) UpdateTestProgress(_MyPort, message);
        }

        /// <summary>
        /// General purpose test flags
        /// </summary>
        [TestParameter(DefaultValue = "0x80000002",
        Description = "general purpose flags")]
        public string gpflags { get; set; }

        /// <summary>
        /// Executes the specified test name.
        /// </summary>
        /// <param name="testname">The test name.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametricdata.</param>
        /// <returns>System.Int32.</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts at Ok, so the first lookup alone decides whether the second one runs.
            int retVal = CfcNexTestErrorCodes.Ok.ToInt();
            string fw_dnx_file = string.Empty;
            string fw_img_file = string.Empty;
            string serialNumber = string.Empty;

            // Must be assigned before GetLocalFilePath, because the copy helper's progress
            // callback reads _MyPort.
            _MyPort = portNumber;
            // The progress delegate assigned here is the one handed to the firmware download
            // below.
            _myProgress = DisplayProgressIntel;


            try
            {
                // get firmware file
                retVal = GetLocalFilePath("1ST_FW_DNX", ref fw_dnx_file);
                // The image lookup runs only if the DNX lookup returned Ok, so the first failing
                // code is the one returned.
                if (retVal == CfcNexTestErrorCodes.Ok.ToInt())
                {
                    retVal = GetLocalFilePath("1ST_FW_IMG", ref fw_img_file);
                }

                // An early return here leaves the parametric error message unchanged, while the
                // finally block still logs the exit.
                if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
                {
                    return retVal;
                }

                // Read for this port from the static manager on testcommandclass; a null or empty
                // value stops the test before any download starts.
                serialNumber = testcommandclass.MyManager.GetSerialNumber(portNumber);

                //04/23/2018, validate serial number
                if (string.IsNullOrEmpty(serialNumber))
                {
                    retVal = CfcNexTestErrorCodes.InvalidSerialNumber.ToInt();

                    Logger.LogMessage(LogGroup,
                               methodName,
                               $"Could not obtain device serial number",
                               TraceEventType.Error,
                               AddTimeToLogMessage);

                    // Enum.GetName converts the int code back to the member name, so the error
                    // text reads InvalidSerialNumber.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);

                    return retVal;
                }

                // Firmware-only download: the DNX and image copies from GetLocalFilePath, gpflags
                // as its raw string (default given by the TestParameter attribute), the serial
                // number, 10 and the progress delegate.
                retVal = Medfield.downloadfwasync(fw_dnx_file, fw_img_file, gpflags, serialNumber, 10, _myProgress);
                if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
                {
                    // since this will be variable, we want to show it.
                    parametricdata.TestHasVariableResultReading = true;
                    // The raw code is embedded in the message; for example, 7 produces text ending
                    // "returned error code 7".
                    string message = string.Format("xfstk_wrapper api returned error code {0}", retVal);
                    Logger.LogMessage(LogGroup,
                                    methodName,
                                    message,
                                    TraceEventType.Error,
                                    AddTimeToLogMessage);

                    parametricdata.ErrorMessage = message;
                    // The same raw code is stored as the numeric reading, so it is visible next to
                    // the message.
                    parametricdata.ResultReading = retVal;
                    return retVal;
                }
            }
            // Handle TestCommandException
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException from any step in the try is reported as FlashFailed, and
                // its ErrorCode is kept only in the log.
                retVal = CfcNexTestErrorCodes.FlashFailed.ToInt();
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup,
                                  methodName,
                                  message,
                                  TraceEventType.Error,
                                  AddTimeToLogMessage);
            }
            // Handle general exceptions
            catch (Exception e)
            {
                // General exceptions produce a marker line and a detail line, and are reported as
                // ExceptionHasBeenCaught with e.Message as the error text.
                Logger.LogMessage(LogGroup,
                        methodName,
                        string.Format("Exception raised"),
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup,
                        methodName,
                        message,
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                retVal = CfcNexTestErrorCodes.ExceptionHasBeenCaught.ToInt();
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName,
                        "exit...", TraceEventType.Information,
                        AddTimeToLogMessage);
            }
            // Reached only when no early return fired: Ok after a successful download, or a
            // catch's code.
            return retVal;
        }

        /// <summary>
        /// Gets the full path for local file.
        /// </summary>
        /// <param name="columnvalue">The columnvalue.</param>
        /// <param name="localfilepathname">The localfilepathname.</param>
        /// <returns>System.Int32.</returns>
        public int GetLocalFilePath(string columnvalue, ref string localfilepathname)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;

            // The download set is searched for the row whose CATEGORY equals columnvalue, and its
            // FILE_NAME and then FILE_PATH values are read.
            string columnName = "FILE_NAME";
            string categoryColumn = "CATEGORY";

            string dlpath = string.Empty;
            string fileName = string.Empty;

            // Scratch struct that only satisfies the ref parameter of GetDownloadSetData; it is
            // not passed back to Execute.
            var tDataStruct = new ParametricDataStruct();

            // The two error codes passed in are the ones the lookup may report for a missing
            // category; the result is cast to int so it can be compared with Ok.
            int retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, categoryColumn, columnvalue, columnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref tDataStruct, out fileName);
            if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
            {
                return retVal;
            }

            // The same lookup for FILE_PATH; a failure here fails the entry even though its file
            // name was found.
            retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, categoryColumn, columnvalue, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref tDataStruct, out dlpath);
            if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
            {
                return retVal;
            }

            // Example: FILE_PATH "D:\dl" and FILE_NAME "fw.bin" give "D:\dl\fw.bin", while an
            // empty FILE_PATH leaves just "fw.bin".
            string fullPath = fileName;

            if (!string.IsNullOrEmpty(dlpath))
            {
                fullPath = dlpath + "\\" + fileName;
            }


            string targetPath = string.Empty;

            string targetFilename = string.Empty;

            // The helper copies the source to a location it chooses, returns the target path and
            // name through out parameters, and reports progress through
            // DisplyMessageFromCopyFileHelper.
            var copyFileResult = CopyFileHelper.CopyFileFrom(fullPath, Logger, DisplyMessageFromCopyFileHelper, out targetPath, out targetFilename);

            // Success requires both that the helper returns true and that a file exists at
            // targetPath; if either check fails, the result is FlashFileDoesNotExist.
            if (!copyFileResult || !File.Exists(targetPath))
            {
                retVal = CfcNexTestErrorCodes.FlashFileDoesNotExist.ToInt();

                string error = string.Format("Flash file {0} does not exist", targetPath);
                Logger.LogMessage(LogGroup,
                                    methodName,
                                    error,
                                    TraceEventType.Error,
                                    AddTimeToLogMessage);

                tDataStruct.ErrorMessage = error;

                // Cleared so that on failure the caller gets an empty string instead of a stale
                // value.
                localfilepathname = "";

                return retVal;
            }
            else
            {
                // The copied target path, not the source path, is what Execute passes on to the
                // download.
                localfilepathname = targetPath;
            }

            // Still Ok at this point, carried over from the FILE_PATH lookup.
            return retVal;
        }
    }
}
