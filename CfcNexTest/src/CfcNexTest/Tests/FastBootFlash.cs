/*
 * Flashes a device over fastboot from a flash XML named in the unit's order info. Execute reads
 * FLASHFILE_NAME and the optional FLASHFILE_PATH, joins them, and has CopyFileHelper produce the
 * path to flash. When the named file is missing, it falls back to defaultXMLfilename in that same
 * folder. It then creates a hidden DummyWindow tagged with the port number, passes its handle and
 * the _myDevice matcher to Fastboot.FlashXML, and destroys the window afterwards. Each failure
 * becomes a CfcNexTestErrorCodes value, with details written to parametricdata and the log.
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
    /// The OrderInfo attributes declare both FLASHFILE_PATH and FLASHFILE_NAME with IsValueRequired
    /// set, each with its own missing-field error code, yet Execute itself still treats an empty
    /// path as "use the file name alone".
    /// </summary>
    [Test(Code = "FFBFLS", Name = "FASTBOOT_FLASH", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "uses fastboot to flash device")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class FastBootFlash : Fastboot
    {
        #region Pre Condition Enum
        /// <summary>
        /// TestPassed takes the implicit value 0 and TestSkipped is pinned to 3, so the two
        /// outcomes carry fixed numeric values that are not consecutive.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }
        #endregion

        /// <summary>
        /// The field initializer runs during construction, where the current method's DeclaringType
        /// is this class, so the log group is the string "FastBootFlash".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup { get { return loggroup; } } 

        /// <summary>
        /// Port copy read by DisplyMessageFromCopyFileHelper; Execute sets it before any copy
        /// starts so progress lines are tagged with the right port.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Callback handed to CopyFileHelper.CopyFileFrom: forwards each progress message to
        /// UpdateTestProgress together with PortNumber, and drops the message when no handler is
        /// attached.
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
            // _MyPortNumber feeds the window caption and PnPPortNumber below, while PortNumber
            // feeds the copy progress callback, so both must hold the port before anything else
            // runs.
            _MyPortNumber = portNumber;
            PortNumber = portNumber;

            // Resolves to "Execute" and is used as the method name in every log line and on the
            // dummy window.
            string thisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, thisMethod, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.Passed;

            string flashFileKeyName = "FLASHFILE_NAME";

            string flashFilePath = string.Empty;
            String flashFileName =string.Empty;

            // The matcher delegate must be in place before FlashXML, which receives it as its last
            // argument.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);//set delegate method

            try
            {
                // Lets the raw fastboot error code be stored as the reading when the flash fails
                // below.
                parametricdata.TestHasVariableResultReading = true;

                // On a non-Passed code the test returns at once, and the finally block still logs
                // "exit...". Only a Passed lookup reaches the version record and the copy.
                result = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, flashFileKeyName, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFileName);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }

                //update xml version to the unit data
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, flashFileKeyName, flashFileName);


                string flashFileNameWithPath = string.Empty;
                // A missing FLASHFILE_PATH key leaves flashFilePath null, so the IsNullOrEmpty
                // check below falls back to the bare file name.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashFilePath);
                flashFileNameWithPath = flashFileName;
                // Example: path C:\flash and name x.xml give C:\flash\x.xml, while a null or empty
                // path leaves x.xml unchanged.
                if (!string.IsNullOrEmpty(flashFilePath))
                {
                    flashFileNameWithPath = flashFilePath + "\\" + flashFileName;
                }



                string flashFileUNCPath=string.Empty;
                string localflashFileParentFolderPath=string.Empty;
                // The fallback runs when the copy reports failure or when the returned path does
                // not exist on disk, and the default name is looked up in the directory of that
                // returned path. If the returned path is null or empty, new FileInfo throws and
                // the catch block reports TestExecutionError.
                if (!CopyFileHelper.CopyFileFrom(flashFileNameWithPath, BaseTest.Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out flashFileUNCPath, out localflashFileParentFolderPath) || !File.Exists(flashFileUNCPath))
                {
                    string logMessage = string.Format("XML file {0} does not exist, checking default filename {1}", flashFileUNCPath, defaultXMLfilename);
                    BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    // some vendors have not changed their flash.xml parms to reflect the hex file plus some end to end (val)hex files have come in with the name "flash.xml"
                    flashFileUNCPath = Path.Combine(new FileInfo(flashFileUNCPath).Directory.FullName, defaultXMLfilename);
                        // Only a missing default file is fatal here; it yields
                        // FlashFileDoesNotExist with the checked path in ErrorMessage.
                        if (!File.Exists(flashFileUNCPath))
                        {
                            result = (int)CfcNexTestErrorCodes.FlashFileDoesNotExist;
                            logMessage = string.Format("Flash file {0} does not exist", flashFileUNCPath);
                            BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = logMessage;
                            return result;
                        }
                    


                }

                // FastBootClass and FastBootMultiFlashSize come from SetProductAttributes and are
                // passed unchanged to the native flash call.
                int fastBootClass = SetProductAttributes.FastBootClass;
                DummyWindow dummy_window = new DummyWindow();
                CreateParams dummy_params = new CreateParams();

                // The caption must be set before CreateHandle because the params are applied when
                // the handle is created; it holds the port number as text.
                dummy_params.Caption = _MyPortNumber.ToString();
                dummy_window.CreateHandle(dummy_params);
                // in case the device does not return a serial number, augment the hardware PnPPortNumber with the dummy windows handle to
                // produce a unique device id (port). This works well with multiple unknown devices connected that do no yet have a registered unique id (serial number) 
                dummy_window.PnPPortNumber = _MyPortNumber;
                // The window receives this test and the logging context after its handle exists
                // but before that handle is passed to FlashXML.
                dummy_window.test = this;
                dummy_window.Logger = BaseTest.Logger;
                dummy_window.LogGroup = LogGroup;
                dummy_window.LogMethodName = thisMethod;
                IntPtr pountproductandversion = IntPtr.Zero;

                // The file path is copied into unmanaged memory as an ANSI string for the native
                // call, and FlashXML's int return is compared with Passed below.
                result = Fastboot.FlashXML(Marshal.StringToHGlobalAnsi(flashFileUNCPath),
                    SetProductAttributes.FastBootMultiFlashSize,
                    fastBootClass,
                    dummy_window.Handle,
                    _myDevice);

                // The window handle is released as soon as FlashXML returns, for success and
                // failure codes alike.
                dummy_window.DestroyHandle();

                // Example: if FlashXML returns 7, ResultReading becomes 7.0, ErrorMessage names
                // code 7, and the test returns FlashingPhoneFailed instead of 7.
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
                // Any exception, whether from the lookups, path building, copying or the native
                // call, is logged with its message and stack trace and turned into
                // TestExecutionError.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                result = (int)CfcNexTestErrorCodes.TestExecutionError;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so each
                // "enter..." entry has a matching "exit...".
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached with Passed after a successful flash, or with TestExecutionError from the
            // catch block.
            return result;
        }


    }

}
