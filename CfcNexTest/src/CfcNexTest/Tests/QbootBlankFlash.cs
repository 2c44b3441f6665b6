/*
 * Flashes a blank QCOM device through the native qboot library, using a ramloader XML and an MBN
 * image taken from the unit's download set. Execute reads FILE_NAME and FILE_PATH for the
 * QCOM_RAMLOADER row, copies that file, and falls back to flashfile.xml in the same folder when
 * the copy or file is missing. It then does the same for the QCOM_MBN_FILE row and resolves the
 * serial port of the QCOM_BLANK_FLASH interface. It passes the device path and both file paths as
 * ANSI buffers to qb_blank_flash. A nonzero result is turned into text by qb_describe_error, and
 * the finally block frees the buffers on every exit.
 */
using CfcNexTest;
using CfcNexTest.DataAccess;
using System;
using System.IO;
using System.Runtime.InteropServices;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet attributes list the two categories Execute reads, each paired with the same
    /// missing-category error code that Execute passes to GetDownloadSetData.
    /// </summary>
    [Test(
         Code = "QBTBFL",
         Name = "QBOOT_BLANK_FLASH",
         Group = "FLASH",
         CqaGroup = "Reflash",
         Description = "flashes qcom blank device using qboot.dll"
    )]

    [DownloadSet(CategoryName = "QCOM_RAMLOADER", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER)]
    [DownloadSet(CategoryName = "QCOM_MBN_FILE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE)]

    public class QbootBlankFlash : BaseTest
    {
        /// <summary>
        /// GetCurrentMethod runs in a field initializer, so it returns the constructor and
        /// DeclaringType.Name gives QbootBlankFlash as the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Takes the device path as dev_name, the XML as fname_rdl and the image as fname_image,
        /// all as caller-allocated ANSI buffers. Execute passes IntPtr.Zero for pfn, passes 0 for
        /// flags, and treats any nonzero return as a failure.
        /// </summary>
        [DllImport("qboot.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int qb_blank_flash(IntPtr dev_name, IntPtr fname_rdl, IntPtr fname_image, IntPtr pfn, uint flags);

        /// <summary>
        /// Maps a nonzero code from qb_blank_flash to a pointer to ANSI text, which Execute reads
        /// with PtrToStringAnsi.
        /// </summary>
        [DllImport("qboot.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr qb_describe_error(int err_code);

        //important: the message is only displayed if the test is being run from the UI. It will not be displayed if nextest is run from command line. -refer to CopyFileHelper()
        void DisplyMessageFromCopyFileHelper(string message)
        {
            // Uses PortNumber, which Execute sets before the first copy call that may report
            // progress.
            if (UpdateTestProgress != null)
                UpdateTestProgress(PortNumber, message);
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "0", Description = "qboot flashing flags")]
        public int QBootFlags { get; set; }

        /// <summary>
        /// Saved from Execute's argument so the progress callback can tag messages with the port it
        /// only receives indirectly.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Returns 0 on success, or a CfcNexTestErrorCodes value or the code from
        /// GetDownloadSetData on failure, and most failure paths here also set
        /// parametricdata.ErrorMessage.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int errorCode = 0;

            string csCategory = "CATEGORY";
            string csCategoryRamloader = "QCOM_RAMLOADER";
            string csColumnFileName = "FILE_NAME";
            string cs_FILE_NAME = string.Empty;
            string csColumnPath = string.Empty;

            // These stay at IntPtr.Zero until allocated, which is how the finally block knows
            // which ones to free after an early return.
            IntPtr qcomramloaderptr = IntPtr.Zero;
            IntPtr xmlfilenameptr = IntPtr.Zero;
            IntPtr mbnfilenameptr = IntPtr.Zero;

            PortNumber = portNumber;

            try
            {
                // Either lookup failing returns its code straight away, before anything is copied.
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, csColumnFileName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER, ref parametricdata, out cs_FILE_NAME);
                if (errorCode != 0) return errorCode;
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER, ref parametricdata, out csColumnPath);
                if (errorCode != 0) return errorCode;

                // FILE_PATH "D:\img" with FILE_NAME "rl.xml" yields "D:\img\rl.xml"; an empty
                // FILE_PATH leaves just the file name.
                string ramloaderfile = cs_FILE_NAME;
                if (!string.IsNullOrEmpty(csColumnPath))
                    ramloaderfile = csColumnPath + "\\" + cs_FILE_NAME;

                string fullname = string.Empty, serialNo = string.Empty;

                // The short-circuit means File.Exists runs only when the copy succeeded. A failed
                // copy or a missing file both fall through to the default flashfile.xml.
                if (!CopyFileHelper.CopyFileFrom(ramloaderfile, Logger, DisplyMessageFromCopyFileHelper, out fullname, out serialNo) || !File.Exists(fullname))
                {
                    // The Substring below keeps the first LastIndexOf("\\") characters, so
                    // "C:\dl\abc.xml" becomes "C:\dl\flashfile.xml". A path without a backslash
                    // makes Substring throw, and that ends in QComBFGeneralException.
                    string logmsg = string.Format("XML file {0} does not exist, checking default filename {1}", fullname, "flashfile.xml");
                    Logger.LogMessage(LogGroup, CurrentMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    //check default filename if serial number not found
                    fullname = fullname.Substring(0, fullname.Length - (fullname.Length - fullname.LastIndexOf("\\")));  //strip away the filename
                    fullname += "\\flashfile.xml";
                    if (!File.Exists(fullname))
                    {
                        errorCode = (int)CfcNexTestErrorCodes.DownloadSetFileDoesNotExist;
                        logmsg = string.Format("Flash file {0} does not exist", fullname);
                        Logger.LogMessage(LogGroup, CurrentMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = logmsg;
                        return errorCode;
                    }
                }


                // The locals are reset and reused for the image row; fullname keeps the XML path
                // that qb_blank_flash receives as fname_rdl.
                csCategoryRamloader = "QCOM_MBN_FILE";
                cs_FILE_NAME = string.Empty;
                csColumnPath = string.Empty;

                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, csColumnFileName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out cs_FILE_NAME);

                if (errorCode != 0) return errorCode;

                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out csColumnPath);
                if (errorCode != 0) return errorCode;

                ramloaderfile = cs_FILE_NAME;
                if (!string.IsNullOrEmpty(csColumnPath))
                    ramloaderfile = csColumnPath + "\\" + cs_FILE_NAME;


                string mbnfile = string.Empty;
                serialNo = string.Empty;

                // mbnfile takes the copied image path, and fullname keeps the XML path passed as
                // fname_rdl.
                // A failed copy still flashes an image copied before; only a missing image stops the step.
                CopyFileHelper.CopyFileFrom(ramloaderfile, Logger, DisplyMessageFromCopyFileHelper, out mbnfile, out serialNo);
                if (!File.Exists(mbnfile))
                {
                    errorCode = (int)CfcNexTestErrorCodes.QComBFMbnFileDoesNotExist;
                    string logmsg = string.Format("Flash file {0} does not exist", mbnfile);
                    Logger.LogMessage(LogGroup, CurrentMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = logmsg;
                    return errorCode;
                }


                var MyManager = global::testcommandsharp.testcommandclass.MyManager;

                // A missing interface, serial configuration or port name stops the step, with the
                // enum name of QComBFCouldNotObtainSerialPort as the message.
                PnPDeviceInterface pnpinterface = MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH);
                if (pnpinterface == null || pnpinterface.SerialConfiguration == null || string.IsNullOrEmpty(pnpinterface.SerialConfiguration.PortName))
                {
                    errorCode = (int)CfcNexTestErrorCodes.QComBFCouldNotObtainSerialPort;
                    Logger.LogMessage(LogGroup, CurrentMethodName, "could not obtain handle to QCOM Blank Flash interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                FileInfo fi = new FileInfo(mbnfile);

                // The progress text names only the image file, not its folder.
                DisplyMessageFromCopyFileHelper($"flashing {fi.Name}");

                // For port "COM5" the interpolation yields "\\.\COM5", the Win32 device-namespace
                // form, unlike the bare port name QComBlankFlash passes to its library.
                qcomramloaderptr = Marshal.StringToHGlobalAnsi($"\\\\.\\{pnpinterface.SerialConfiguration.PortName}");
                xmlfilenameptr = Marshal.StringToHGlobalAnsi(fullname);
                mbnfilenameptr = Marshal.StringToHGlobalAnsi(mbnfile);

                errorCode = qb_blank_flash(qcomramloaderptr, xmlfilenameptr, mbnfilenameptr, IntPtr.Zero, 0);

                if (errorCode != 0)
                {
                    // The library's code goes into ResultReading and its description into
                    // ErrorMessage, while the step returns the generic QComBFFlashError.
                    parametricdata.TestHasVariableResultReading = true;
                    string msg = Marshal.PtrToStringAnsi(qb_describe_error(errorCode));
                    string log = string.Format("qboot api returned error code {0}, error message: {1}", errorCode, msg);
                    Logger.LogMessage(LogGroup, CurrentMethodName, log, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = errorCode;

                    errorCode = (int)CfcNexTestErrorCodes.QComBFFlashError;
                    return errorCode;
                }

            }
            catch (TestCommandException ex)
            {
                // A TestCommandException gets the same QComBFFlashError as a library failure;
                // other exceptions get QComBFGeneralException below.
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.QComBFFlashError;

                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return errorCode;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.QComBFGeneralException;
                return errorCode;
            }
            finally
            {
                // Runs on every exit, including returns from the catch blocks. Buffers allocated
                // before a throw partway through the three allocations are still freed.
                if (qcomramloaderptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(qcomramloaderptr);

                if (xmlfilenameptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(xmlfilenameptr);

                if (mbnfilenameptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(mbnfilenameptr);

                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Only reached after qb_blank_flash returned 0, so this returns success.
            return errorCode;
        }

        /// <summary>
        /// Marked with PreCondition, this defines TestPassed = 0 and TestSkipped = 3; Execute does
        /// not use it directly.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
