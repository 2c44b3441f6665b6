/*
 * Flashes a device through fastboot with an XML flash file, taking out modem erase steps when the
 * unit's modem is not recorded as good. Execute resolves the XML from the order's FLASHFILE_NAME
 * and FLASHFILE_PATH. When XmlFileName is empty it uses a copy made by CopyFileHelper; otherwise
 * it takes the named file from the flash folder. It then reads MODEM_STATUS from unit data, and if
 * that is present and not "GOOD", it writes a filtered XML to a fixed temporary name and flashes
 * that instead. The flash runs through a hidden window keyed by the port number, and the temporary
 * file is deleted after a successful flash.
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
    /// Uses fastboot to flash XML file specified in recipe
    /// </summary>
    [Test(Code = "FBFLXML", Name="FASTBOOT_FLASH_XML_FILE", Group = "FASTBOOT", CqaGroup="Reflash", Description = "Uses fastboot to flash XML file specified in recipe")]
    public class FastBootFlashXMLFile : Fastboot
    {
		private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set in a field initializer, so the declaring type is this class and the log group is
        /// "FastBootFlashXMLFile".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

		[PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TEST_PASSED,
            TestSkipped = TEST_SKIPPED
        }

        /// <summary>
        /// Only an exact empty string selects the copy path below; any other value is joined to the
        /// flash folder as a file name.
        /// </summary>
        [TestParameter(DefaultValue = "",  Description = "XML file name")]
		public string XmlFileName { get; set; }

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
			// Kept in the field because the window built before FlashXML reads the port from it.
			_MyPortNumber = portNumber;
            const string FLASH_FILE_KEY = "FLASHFILE_NAME";
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = SUCCESS;
            string flashFileName = string.Empty;

			// The device-match delegate passed to FlashXML to choose the target device.
			_myDevice = new IsMyDevice(IsMyFastbootDevice);
            try
            {
                parametricdata.TestHasVariableResultReading = true;
                // A missing FLASHFILE_NAME entry returns its error code at once, before any file
                // is touched.
                testResult = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, FLASH_FILE_KEY, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFileName);
                if (testResult != SUCCESS)
                    return testResult;

                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, FLASH_FILE_KEY, flashFileName);
                string flashFilePath;
                // Left null when FLASHFILE_PATH is absent, and the bare file name is then used as
                // the path.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashFilePath);
                string tempFilePath = flashFileName;
                if (!string.IsNullOrEmpty(flashFilePath))
                    tempFilePath = Path.Combine(flashFilePath, flashFileName);
                // This folder holds both the file named by XmlFileName and
                // NoModemEraseFlashFile.xml.
                string tempDirectory = File.Exists(tempFilePath) ? flashFilePath : tempFilePath;

                string xmlFilePath = String.Empty;
                // An empty XmlFileName means the order's flash file is copied and used; otherwise
                // the named XML is taken from the flash folder with no copy.
                if (XmlFileName == string.Empty)
                {
                    string errMsg = String.Empty;
                    // xmlFilePath becomes the path that CopyFileFrom reports for the copy. A
                    // failure is logged but does not set parametricdata.ErrorMessage.
                    if (!CopyFileHelper.CopyFileFrom(tempFilePath, Logger, null, out xmlFilePath, out errMsg))
                    {
                        Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        testResult = (int)CfcNexTestErrorCodes.FlashFileCopyFailed;
                        return testResult;
                    }
                }
                else
                {
                    // Example: folder "D:\flash" and XmlFileName "a.xml" give "D:\flash\a.xml",
                    // with no copy made.
                    xmlFilePath = System.IO.Path.Combine(tempDirectory, XmlFileName);
                }

                // Checked for both branches, so a wrong XmlFileName fails here with
                // FlashFileNotFound.
                if (!File.Exists(xmlFilePath))
                {
                    testResult = (int)CfcNexTestErrorCodes.FlashFileNotFound;
                    string errMsg = String.Format("Flash XML file {0} does not exist", xmlFilePath);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return testResult;
                }

                // determine modem state and remove modem erase from flash file if bad modem
                bool modemStatusGood = true;
                // A missing MODEM_STATUS entry throws or fails here and is treated as a good
                // modem, so the flash file stays as it is.
                try
                {
                    string modemStatus = string.Empty;
                    // testResult is reused here, but the FlashXML result overwrites it later. Only
                    // the exact value "GOOD" counts as good, so "good" or "BAD" both lead to the
                    // filtering below.
                    testResult = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MODEM_STATUS", CfcNexTestErrorCodes.UnknownError, ref parametricdata, out modemStatus);
                    if (testResult == SUCCESS)
                        modemStatusGood = modemStatus == "GOOD";
                }
                catch (System.Exception ex)
                {
                    // Logged only at Verbose, since a missing modem status is an expected case.
                    Logger.LogMessage(LogGroup, MethodName, "Expected exception errMsg: " + ex.Message, System.Diagnostics.TraceEventType.Verbose, AddTimeToLogMessage);

                }

                string tempFile = string.Empty;
                if (!modemStatusGood)
                {
                    string[] content = File.ReadAllLines(xmlFilePath);
                    StringBuilder newContent = new StringBuilder();
                    // Set when at least one erase line was dropped; it decides whether a filtered
                    // file is written at all.
                    bool foundIt = false;
                    foreach (string line in content)
                    {
                        // Every erase line for a partition whose name starts with "modem" is
                        // dropped, and all other lines are copied unchanged.
                        if (line.Contains("operation=\"erase\" partition=\"modem"))
                            foundIt = true;
                        else
                        {
                            // Kept lines are rejoined with CRLF, and one also follows the last
                            // line. Example: operation="erase" partition="modem_a" is dropped,
                            // while operation="flash" partition="modem" is kept.
                            newContent.Append(line);
                            newContent.Append("\r\n");
                        }
                    }

                    // The temporary file is written only when a line was removed; otherwise the
                    // original XML is flashed.
                    if (foundIt)
                    {
                        // The name is the same for every run and port, so each write replaces the
                        // previous file in that folder.
                        tempFile = Path.Combine(tempDirectory, "NoModemEraseFlashFile.xml");
                        File.WriteAllText(tempFile, newContent.ToString());
                        xmlFilePath = tempFile;
                    }
                }

                // Product fastboot class passed to FlashXML with the product's multi-flash size.
                int fast_boot_class = SetProductAttributes.FastBootClass;
                DummyWindow dummyWindow = new DummyWindow();
                System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
                // The caption is the port number, taken from the field that was set at entry.
                createParams.Caption = this._MyPortNumber.ToString();
                dummyWindow.CreateHandle(createParams);
                dummyWindow.PnPPortNumber = this._MyPortNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = this.LogGroup;
                dummyWindow.LogMethodName = MethodName;
                // FlashXML gets the XML path as an ANSI string in unmanaged memory, plus the
                // window handle and the device-match delegate.
                testResult = Fastboot.FlashXML(System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(xmlFilePath), SetProductAttributes.FastBootMultiFlashSize, fast_boot_class, dummyWindow.Handle, _myDevice);
                // Destroyed before the result is checked, so a failed flash also releases the
                // handle.
                dummyWindow.DestroyHandle();
                if (testResult != SUCCESS)
                {
                    string errMsg = String.Format("fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    parametricdata.ResultReading = testResult;
                    // The raw fastboot code stays in ResultReading, and the returned value is the
                    // flash error code.
                    testResult = (int)CfcNexTestErrorCodes.FlashXMLReturnedWithError;
                    return testResult;
                }

                // The temporary file is deleted only after a successful flash, so a failed flash
                // or an exception leaves it behind.
                if (tempFile != string.Empty)
                    File.Delete(tempFile);

            }
            catch (Exception ex)
            {
                // Exceptions from file reads, writes, deletes or the fastboot call all become
                // UnknownError, with the exception message in parametricdata.
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string exceptionInfo = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Runs after every return in the try as well, so each exit is logged.
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // SUCCESS after a successful flash, or UnknownError after an exception; the other
            // failures have already returned.
            return testResult;
        }
    }
}
