/*
 * Flashes a device through fastboot with an XML flash file that is matched to the device's active
 * a/b partition slot. Execute reads the flash file name and optional folder from order info,
 * copies the file with CopyFileHelper, then asks fastboot for "current-slot". When the device is
 * on the other slot of the a/b pair from DefaultPartitionSlot, it writes a sibling XML with the
 * _a"/_b" suffixes swapped, under a process-wide lock, reuses it while it is newer than its
 * source, and flashes that file instead. Each fastboot call gets its own hidden window, created
 * just before the call and destroyed just after it. Each failure returns its own error code, and
 * all but the copy failure also set parametricdata.ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Uses fastboot to flash with partition slot swap
    /// </summary>
    [Test(Code = "FBPSSW", Name="FASTBOOT_FLASH_PARTITION_SLOT_SWAP", Group = "FASTBOOT", CqaGroup="Reflash", Description = "Uses fastboot to flash with partition slot swap")]
    public class FastBootFlashPartitionSlotSwap : Fastboot
    {
		private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// A field initializer runs inside the constructor, so GetCurrentMethod().DeclaringType is
        /// this class, and the log group is "FastBootFlashPartitionSlotSwap".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Static, so one lock object is shared by every instance of this test in the process; it
        /// serializes only threads of the same process.
        /// </summary>
        private static object sharedLock = new object();

		[PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TEST_PASSED,
            TestSkipped = TEST_SKIPPED
        }

        /// <summary>
        /// Compared with the reported slot by exact, case-sensitive string equality, so "A" does
        /// not match a device reporting "a".
        /// </summary>
        [TestParameter(DefaultValue = "a", Description = "Partition Slot")]
        public string DefaultPartitionSlot { get; set; }


		/// <summary>
		/// entry point for the test
		/// </summary>
		/// <param name="testname">name of test</param>
		/// <param name="portNumber">device port number</param>
		/// <param name="testcommandsharp">testcommandsharp object</param>
		/// <param name="parametricdata">returned test status</param>
		/// <returns>test pass/fail/skip</returns>
		public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			// Stored so that the second window, built before FlashXML, can read the port from the
			// field.
			_MyPortNumber = portNumber;
            const string FLASH_FILE_KEY = "FLASHFILE_NAME";
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = SUCCESS;
            string flashFileName = string.Empty;
            IntPtr var_name_ptr = IntPtr.Zero;

            // The device-match delegate is handed to both fastboot calls and decides which device
            // they act on.
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            try
            {
                parametricdata.TestHasVariableResultReading = true;
                // Returns SUCCESS and sets flashFileName, or returns the error code for a missing
                // FLASHFILE_NAME entry, which is passed back unchanged.
                testResult = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, FLASH_FILE_KEY, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFileName);
                if (testResult != SUCCESS)
                    return testResult;

                // Records the flash file name as a component version of the unit before any file
                // work is done.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, FLASH_FILE_KEY, flashFileName);
                string flashFilePath;
                // TryGetValue leaves flashFilePath null when FLASHFILE_PATH is absent, and the
                // bare file name is used as the path.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashFilePath);
                // Example: FLASHFILE_PATH "D:\flash" and FLASHFILE_NAME "x.xml" give
                // "D:\flash\x.xml".
                string tempFilePath = flashFileName;
                if (!string.IsNullOrEmpty(flashFilePath))
                    tempFilePath = Path.Combine(flashFilePath, flashFileName);
                // If the flash file exists, its folder is used for output; otherwise the combined
                // path itself is used as a directory.
                string tempDirectory = File.Exists(tempFilePath) ? flashFilePath : tempFilePath;

                string xmlFilePath = String.Empty;
                string errMsg = String.Empty;

                // On success, xmlFilePath is the path that CopyFileFrom reports for the copied
                // file, and every later step works on that path. On failure only the log gets
                // errMsg.
                if (!CopyFileHelper.CopyFileFrom(tempFilePath, Logger, null, out xmlFilePath, out errMsg))
                {
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    testResult = (int)CfcNexTestErrorCodes.FlashFileCopyFailed;
                    return testResult;
                }

                // The copy can report success yet give a path that is not present, so the result
                // is checked again before it is parsed or flashed.
                if (!File.Exists(xmlFilePath))
                {
                    testResult = (int)CfcNexTestErrorCodes.FlashFileNotFound;
                    errMsg = String.Format("Flash XML file {0} does not exist", xmlFilePath);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return testResult;
                }

                // The fastboot calls need a window handle whose caption is the port number, and
                // the handle is destroyed right after each call.
                DummyWindow dummyWindow = new DummyWindow();
                System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
                createParams.Caption = portNumber.ToString();
                dummyWindow.CreateHandle(createParams);
                dummyWindow.PnPPortNumber = portNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = LogGroup;
                dummyWindow.LogMethodName = MethodName;
                // Read once here and used for both the getvar call and the flash call.
                int fast_boot_class = SetProductAttributes.FastBootClass;
                // This unmanaged string is freed in the finally block, so it must be set before
                // any call that can throw.
                var_name_ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi("current-slot");
                // Capacity of the buffer that FastbootGetVar writes the slot name into.
                StringBuilder var_value = new StringBuilder(256);
                testResult = Fastboot.FastbootGetVar(var_name_ptr, var_value, fast_boot_class, dummyWindow.Handle, _myDevice);
				dummyWindow.DestroyHandle();
                if (testResult != SUCCESS)
                {
                    errMsg = String.Format("getvar current-slot returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    // ResultReading keeps the raw fastboot code, while the test returns the
                    // general query failure code.
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.QueryVarEnterFastbootFailed;
                    return testResult;
                }

                // Example: a device on slot b gives "b". With the default "a", the first branch
                // below sets invert.
                string partitionSlot = var_value.ToString();
                bool invert = false;
                // The default slot is the one the flash XML is written for, and the XML is
                // rewritten only when the device is on the other slot of the a/b pair.
                if (partitionSlot == "a" && DefaultPartitionSlot == "b" || partitionSlot == "b" && DefaultPartitionSlot == "a")
                {
                    invert = true;
                    errMsg = String.Format("Inverting partition from default slot {0} to active slot {1}", DefaultPartitionSlot, partitionSlot);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else if (partitionSlot == DefaultPartitionSlot)
                {
                    // Same slot: the copied XML is flashed as it is, and no swap file is made.
                    invert = false;
                    errMsg = String.Format("Active partition active slot {0} matches default slot {1}", partitionSlot, DefaultPartitionSlot);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    // Reached when either value is something other than "a" or "b", such as "_a",
                    // an empty reply or a default of "c" with a device on "a".
                    errMsg = String.Format("Could not find way to change default partition slot {0} to active slot {1}", DefaultPartitionSlot, partitionSlot);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    // This fixed value is used as both the returned result and the result reading.
                    testResult = -7739247;
                    parametricdata.ResultReading = testResult;
                    return testResult;
                }

                string tempFile = string.Empty;
                if (invert)
                {
                    // Example: xmlFilePath "C:\copy\flashfile.xml" gives
                    // "<tempDirectory>\flashfile_FlashFilePartitionSlotSwap.xml". The folder comes
                    // from order info, not from where the copy was made.
                    tempFile = Path.Combine(tempDirectory, Path.GetFileNameWithoutExtension(xmlFilePath) + "_FlashFilePartitionSlotSwap.xml");
                    // The rewritten file sits in a shared folder, so stations on other ports write
                    // it only once under this lock and reuse it afterwards.
                    lock (sharedLock)
                    {
                        // An existing swap file is reused only while it is newer than its source
                        // XML.
                        if (!File.Exists(tempFile) || File.GetLastWriteTimeUtc(tempFile) < File.GetLastWriteTimeUtc(xmlFilePath))
                        {
                            // The whole source XML is read into memory as lines, so the swap is
                            // line-based and not an XML parse.
                            string[] content = File.ReadAllLines(xmlFilePath);
                            StringBuilder newContent = new StringBuilder();
                            string newStr;
                            foreach (string line in content)
                            {
                                // Each line swaps either _a" or _b", never both; a line holding
                                // both suffixes only has its _a" entries changed.
                                if (line.Contains("_a\""))
                                {
                                    // Example: partition="boot_a" becomes partition="boot_b". Only
                                    // a suffix directly before a double quote is matched, so
                                    // boot_a_x is left alone.
                                    newStr = line.Replace("_a\"", "_b\"");
                                }
                                else if (line.Contains("_b\""))
                                {
                                    newStr = line.Replace("_b\"", "_a\"");
                                }
                                else
                                    newStr = line;
                                // Lines are rejoined with CRLF, and one is added after the last
                                // line too, whatever line endings the source used.
                                newContent.Append(newStr);
                                newContent.Append("\r\n");
                            }
                            // WriteAllText overwrites any older swap file, which also gives it a
                            // new write time for the freshness check above.
                            File.WriteAllText(tempFile, newContent.ToString());
                        }
                    }
                    // The swap file is not deleted after flashing, so later runs can reuse it.
                    xmlFilePath = tempFile;

                }

                // A new window is needed because the first handle was destroyed after getvar.
                dummyWindow = new DummyWindow();
                createParams = new System.Windows.Forms.CreateParams();
                createParams.Caption = this._MyPortNumber.ToString();
                dummyWindow.CreateHandle(createParams);
                dummyWindow.PnPPortNumber = this._MyPortNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = this.LogGroup;
                dummyWindow.LogMethodName = MethodName;
                // The string made for the XML path is never freed here.
                testResult = Fastboot.FlashXML(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(xmlFilePath), SetProductAttributes.FastBootMultiFlashSize, fast_boot_class, dummyWindow.Handle, _myDevice);
                // Destroyed before the result is checked, so the handle is released whether the
                // flash succeeded or not.
                dummyWindow.DestroyHandle();
                if (testResult != SUCCESS)
                {
                    errMsg = String.Format("fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    parametricdata.ResultReading = testResult;
                    // As with getvar, the raw fastboot code stays in ResultReading and the test
                    // returns the flash error code.
                    testResult = (int)CfcNexTestErrorCodes.FlashXMLReturnedWithError;
                    return testResult;
                }

            }
            catch (Exception ex)
            {
                // Any exception thrown by file I/O, marshalling or the fastboot calls ends here
                // and becomes UnknownError, with its message in parametricdata.
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string exceptionInfo = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.UnknownError;

            }
            finally
            {
                // Runs after each return inside the try as well, so the exit log and the freeing
                // of the "current-slot" string happen on every path.
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (var_name_ptr != System.IntPtr.Zero)
                    Marshal.FreeHGlobal(var_name_ptr);
            }

            // Reached with SUCCESS when the flash succeeded, or with UnknownError after an
            // exception; the other failures have already returned from inside the try.
            return testResult;
        }
    }
}
