/*
 * Flashes a phone over fastboot with the XML file named in the unit data field PERSONALIZED_FILE.
 * The file is first fetched through CopyFileHelper, whose progress messages are forwarded to
 * UpdateTestProgress for this port. If the copy fails or the local file is absent,
 * defaultXMLfilename in the same local directory is tried instead. A temporary DummyWindow
 * carrying the port number, logger and this test is created, and its handle goes to
 * Fastboot.FlashXML together with the ANSI file path, the multi-flash size, the fastboot mode and
 * the IsMyFastbootDevice filter. A nonzero flash result becomes FastbootApiError, and the raw code
 * is kept as the result reading.
 */
using System;
using System.Reflection;
using System.Net.Sockets;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CfcNexTest.DataAccess;
using System.Windows.Forms;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using CfcNexTest;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>test to copy xml file and flash using fastboot protocol</para>
    /// <para>Before executing a test, make sure pnpmon is configured properly</para>
    /// <para>flash file to be placed in following directory: x:\<![CDATA[<root dir>]]>\data\correct fbprd\fbprdxx.xml
    /// where <![CDATA[<root dir>]]> is defined in the configuration xml file (i.e.c:\cfctest1), xx is a 2 character string such as 2O, 3M etc
    /// The tag inside is
    ///<fastboot_files_root_dir>C:\CfcNexTest1\data\correct fbprd</fastboot_files_root_dir>
    ///</para>
    /// </summary>
    [Test(Code = "FBFLPF", Name = "FASTBOOT_FLASH_PERSONAL_FILE", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "uses fastboot to flash personalized file that is specified in the unit set")]
    [UnitDataSet(FieldName = "PERSONALIZED_FILE", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing)]
    public class FastBootFlashPersonalizedFile : Fastboot
    {
        //to allow disabling the test when it is skipped using Test plan
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 };

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Set at the start of Execute so the progress callback below can report against the port
        /// under test.
        /// </summary>
        private int PortNumber { get; set; }
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            
            // With no progress subscriber, copy messages are dropped.
            if (UpdateTestProgress != null)
                UpdateTestProgress.Invoke(PortNumber, message);      
        }
        
        public override int Execute(string testname, int portNumber, global::testcommandsharp.testcommandclass testcommandsharp,
        ref ParametricDataStruct parametricdata)
        {

            // _MyPortNumber feeds the window caption and PnPPortNumber, while PortNumber feeds the
            // progress callback, so both must be set before the copy and the flash.
            _MyPortNumber = portNumber;
            PortNumber = portNumber;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)CfcNexTestErrorCodes.Success;
            string fastbootfilename = string.Empty;
            // Device filter handed to FlashXML so it can tell which fastboot device belongs to
            // this test.
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            try
            {
                parametricdata.TestHasVariableResultReading = true;
                //add the actual file that will be used for fastboot, if file is missing then error
                returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PERSONALIZED_FILE",
                        CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing, ref parametricdata, out fastbootfilename);
                // Returns from inside the try, so the finally block still logs the exit.
                if (returncode != (int)CfcNexTestErrorCodes.Success) return returncode;

                string localfullfilename = string.Empty;
                string remotefullfilename = string.Empty;

                // Short-circuit evaluation: when the copy itself fails, File.Exists is not checked
                // and the fallback runs straight away.
                if (!CopyFileHelper.CopyFileFrom(fastbootfilename, Logger, DisplyMessageFromCopyFileHelper, out localfullfilename, out remotefullfilename) || !File.Exists(localfullfilename))
                {
                    string msg = string.Format("XML file {0} does not exist, checking default filename {1}", localfullfilename, defaultXMLfilename);
                    Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                    // Keeps the directory of the copied path and swaps in the default name; if the
                    // out path is empty, the FileInfo constructor throws and the catch turns that
                    // into UnhandledExceptionError.
                    localfullfilename = Path.Combine(new FileInfo(localfullfilename).Directory.FullName, defaultXMLfilename);
                    if (!File.Exists(localfullfilename))
                    {
                        returncode = (int)CfcNexTestErrorCodes.FastbootPersonalFileMissing;
                        msg = string.Format("Flash file {0} does not exist", localfullfilename);
                        Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return returncode;
                    }
                }
                // Fastboot mode passed to FlashXML, taken from the product attributes.
                int mode_ = SetProductAttributes.FastBootClass;
                
                // The window is created with the port number as its caption and given the logger,
                // log group and method name, so anything it receives can be logged under this
                // test.
                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = _MyPortNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = _MyPortNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;
                // The path is passed as an unmanaged ANSI string, the form the FlashXML call
                // takes, together with the window handle for its messages.
                returncode = Fastboot.FlashXML(Marshal.StringToHGlobalAnsi(localfullfilename),
                SetProductAttributes.FastBootMultiFlashSize,
                mode_,
                dummy.Handle, _myDevice);
                // The window handle is released once FlashXML has returned.
                dummy.DestroyHandle();
                if (returncode != (int)CfcNexTestErrorCodes.Success)
                {
                    string msg = string.Format("fastboot api returned error code {0}", returncode);
                    Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    // Keeps the raw API code as the reading and returns the generic code, so a
                    // flash result of 7 gives reading 7 and a return of FastbootApiError.
                    parametricdata.ResultReading = returncode;
                    returncode = (int)CfcNexTestErrorCodes.FastbootApiError;
                    return returncode;
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // On success this is the FlashXML result, which equals Success, and ResultReading has
            // not been set by this method.
            return returncode;
        }

    }
}
