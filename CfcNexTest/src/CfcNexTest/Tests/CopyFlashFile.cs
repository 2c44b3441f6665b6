/*
 * Copies a flash file named by the unit's order data to the local PC for one test port and records
 * the outcome in the parametric data. Execute reads FLASHFILE_NAME through the order-info utility
 * and the optional FLASHFILE_PATH straight from the order key list, then joins them. It hands that
 * path to CopyFileHelper along with a callback that forwards progress text tagged with the port
 * number. When the copy fails or its local file is missing, a flashfile.xml next to the requested
 * path is accepted instead, and only when that is absent too does the result become an error.
 * Whatever the copy outcome, the test description is then extended with the file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "CPFLSH",
        Name = "COPY_FLASH_FILE",
        Group = "SETUP",
        CqaGroup = "Cfc Verification",
        Description = "Copy flash file to local pc")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class CopyFlashFile : BaseTest
    {
        /// <summary>
        /// Precondition values reuse the base test's numbers, so a cast value compares equal to the
        /// matching base value.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        /// <summary>
        /// Set at the start of Execute so the progress callback can tag its messages with the port
        /// under test.
        /// </summary>
        int PortNumber { get; set; }

        /// <summary>
        /// Passed to CopyFileHelper as its message callback; nothing is sent when no progress
        /// handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        /// <summary>
        /// In a static initializer the current method is the type's static constructor, so the
        /// group name resolves to the class name.
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }
        
        private static object _copyfilelock = new object();

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            PortNumber = portNumber;
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int result = (int)CfcNexTestErrorCodes.Success;
            string flashfilenameorguid = string.Empty;
            try
            {
                // A non-success code ends the test at once; the finally block still logs the exit.
                result = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                    "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashfilenameorguid);

                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }

                string flashdir;
                // TryGetValue leaves flashdir null when the key is absent, and the empty check
                // below treats that like an empty path.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashdir);
                //it is possible to just populate FLASHFILE_NAME in <order></order> element, in this case the request object does not have the element
                string flashfile = flashfilenameorguid;
                if (!string.IsNullOrEmpty(flashdir))
                {
                    // For example, a path of D:\Flash and a name of build.xml give
                    // D:\Flash\build.xml.
                    flashfile = flashdir + @"\" + flashfilenameorguid;
                }

                //copy xml file to local pc
                string tempflashfile = string.Empty;
                string errormessage = string.Empty;
                // Because of short-circuiting, File.Exists is checked only after the helper
                // reports success, so either a failed copy or a missing local file leads to the
                // fallback branch.
                if (!CopyFileHelper.CopyFileFrom(
                    flashfile, 
                    Logger, 
                    DisplyMessageFromCopyFileHelper,
                    out tempflashfile, out errormessage) ||
                    !File.Exists(tempflashfile))
                {
                    string message = string.Format("XML file {0} does not exist, checking default filename {1}", tempflashfile, "flashfile.xml");
                    Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // The copy helper leaves no local path on failure, so the default file is
                    // looked for where the local copy would have been: in the requested folder, or
                    // beside the requested file.
                    tempflashfile = Path.Combine(Directory.Exists(flashfile) ? flashfile : new FileInfo(flashfile).Directory.FullName, "flashfile.xml");
                    // When the fallback file exists, result stays Success and no error message is
                    // written.
                    if (!File.Exists(tempflashfile))
                    {
                        result = (int)CfcNexTestErrorCodes.CopyFlashFileFileNotExist;
                        message = string.Format("Flash file {0} does not exist", tempflashfile);
                        Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        // The helper's own error text is preferred because it describes the copy
                        // failure; the local message is used only when the helper gave none.
                        if(!string.IsNullOrEmpty(errormessage))
                        {
                            parametricdata.ErrorMessage = errormessage;
                        }
                        else
                        {
                            parametricdata.ErrorMessage = message;
                        }
                    }

                }
                
                // Runs on success and failure alike, so the description names the file even when
                // the copy failed.
                string desc = "copy flash file " + flashfilenameorguid;
                if (!string.IsNullOrEmpty(parametricdata.TestDescription))
                {
                    desc = parametricdata.TestDescription + " " + flashfilenameorguid;
                }
                // Caps the description at 255 characters: a 300-character result keeps only its
                // first 255.
                if (desc.Length > 255)
                {
                    parametricdata.TestDescription = desc.Substring(0, 255);
                }
                else
                {
                    parametricdata.TestDescription = desc;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from building the fallback path, becomes
                // UnhandledException with the exception text as the error message.
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }

    }
}
