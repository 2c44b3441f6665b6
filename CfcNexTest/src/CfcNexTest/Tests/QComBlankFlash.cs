/*
 * Copies a ramloader XML and an MBN image named in the unit's download set to local paths, then
 * flashes a blank QCOM device through the native qflash library over the serial port found for
 * this test port. Execute looks up FILE_NAME and FILE_PATH for the QCOM_RAMLOADER row and copies
 * that file. If the copy or the file is missing, it falls back to flashfile.xml in the same
 * folder. It repeats the lookup and copy for the QCOM_MBN_FILE row, resolves the port name,
 * marshals three ANSI strings to unmanaged memory and calls qcom_flash_blank_device, and the
 * finally block frees whichever strings were allocated.
 */
using CfcNexTest;
using CfcNexTest.DataAccess;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The two DownloadSet attributes declare the QCOM_RAMLOADER and QCOM_MBN_FILE categories that
    /// Execute reads. Each has its own missing-category error code, the same codes Execute passes
    /// to GetDownloadSetData.
    /// </summary>
    [Test(
         Code = "QCOMBF",
         Name = "QCOM_BLANK_FLASH",
         Group = "FLASH",
         CqaGroup = "Reflash",
         Description = "flashes qcom blank device"
    )]

    [DownloadSet(CategoryName = "QCOM_RAMLOADER", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER)]
    [DownloadSet(CategoryName = "QCOM_MBN_FILE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE)]

    public class QComBlankFlash: BaseTest
    {
        /// <summary>
        /// Inside a field initializer GetCurrentMethod returns the constructor, so
        /// DeclaringType.Name yields the class name, QComBlankFlash, which every log call uses as
        /// its group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// The strings go in as IntPtr rather than string, so Execute allocates and frees the ANSI
        /// buffers itself. ErrMsg is a caller-sized buffer the library writes its error text into,
        /// and Execute treats any nonzero return as a failed flash.
        /// </summary>
        [DllImport("qflash.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int qcom_flash_blank_device(IntPtr comport, IntPtr qcomramloaderptr, IntPtr partitionfileptr, IntPtr mbnfilenameptr, int mbnfiletype, StringBuilder ErrMsg, ushort hex_write_size);

        //important: the message is only displayed if the test is being run from the UI. It will not be displayed if nextest is run from command line. -refer to CopyFileHelper()
        void DisplyMessageFromCopyFileHelper(string message)
        {
            // PortNumber is assigned at the start of Execute, before any copy call can report
            // progress through this callback.
            if (UpdateTestProgress != null)
                UpdateTestProgress(PortNumber, message);
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Passed straight through as mbnfiletype, while HexPacketSize below goes in as
        /// hex_write_size with 0 as its default.
        /// </summary>
        [TestParameter(DefaultValue = "33", Description = "mbn file type")]
        public int MbnFileType { get; set; }

        [TestParameter(DefaultValue = "0", Description = "Hex file packet size")]
        public UInt16 HexPacketSize { get; set; }

        /// <summary>
        /// Stored from Execute's argument so the progress callback, which receives only a message,
        /// can tag that message with the port.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Returns 0 on success, or an error code from CfcNexTestErrorCodes or from
        /// GetDownloadSetData. The failure paths written here also fill
        /// parametricdata.ErrorMessage.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int errorCode = 0;

            string csCategory = "CATEGORY";
            string csCategoryRamloader = "QCOM_RAMLOADER";
            string csColumnFileName = "FILE_NAME";
            string cs_FILE_NAME = string.Empty;
            string csColumnPath = string.Empty;

            // Starting at IntPtr.Zero lets the finally block tell allocated buffers from ones
            // never reached, so an early return frees nothing it did not allocate.
            IntPtr qcomramloaderptr = IntPtr.Zero;
            IntPtr xmlfilenameptr = IntPtr.Zero;
            IntPtr mbnfilenameptr = IntPtr.Zero;
            StringBuilder details = null;

            PortNumber = portNumber;

            try
            {
                // A nonzero result from either lookup is returned unchanged and stops the step
                // before any file is copied.
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, csColumnFileName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER, ref parametricdata, out cs_FILE_NAME);
                if (errorCode != 0) return errorCode;
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, csCategory, csCategoryRamloader, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_RAMLOADER, ref parametricdata, out csColumnPath);
                if (errorCode != 0) return errorCode;

                // With FILE_PATH "D:\img" and FILE_NAME "rl.xml" this gives "D:\img\rl.xml"; an
                // empty path leaves the bare file name.
                string ramloaderfile = cs_FILE_NAME;
                if (!string.IsNullOrEmpty(csColumnPath))
                    ramloaderfile = csColumnPath + "\\" + cs_FILE_NAME;

                string fullname = string.Empty, serialNo = string.Empty;

                // Because of the short-circuit, a failed copy skips the File.Exists check. Either
                // failure leads to the flashfile.xml fallback, which starts from whatever path the
                // copy wrote to fullname.
                if (!CopyFileHelper.CopyFileFrom(ramloaderfile, Logger, DisplyMessageFromCopyFileHelper, out fullname, out serialNo) || !File.Exists(fullname))
                {
                    // The Substring below keeps LastIndexOf("\\") characters, so "C:\dl\abc.xml"
                    // becomes "C:\dl" and then "C:\dl\flashfile.xml". A path with no backslash
                    // gives -1, Substring throws, and the general catch turns that into
                    // QComBFGeneralException.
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


                // The same locals are reused for the image row. fullname is left untouched because
                // it still holds the XML path the flash call needs.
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

                // mbnfile receives the copied image path, while fullname still holds the ramloader
                // or fallback XML path that is passed to the library later.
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

                // Finds the QCOM_BLANK_FLASH interface of the device on this port. A missing
                // interface, serial configuration or port name ends the step, and the enum name of
                // the error code becomes the message.
                PnPDeviceInterface pnpinterface = MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH);
                if (pnpinterface == null || pnpinterface.SerialConfiguration == null || string.IsNullOrEmpty(pnpinterface.SerialConfiguration.PortName))
                {
                    errorCode = (int)CfcNexTestErrorCodes.QComBFCouldNotObtainSerialPort;
                    Logger.LogMessage(LogGroup, CurrentMethodName, "could not obtain handle to QCOM Blank Flash interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                FileInfo fi = new FileInfo(mbnfile);

                // Only the file name, not its folder, appears in the progress message.
                DisplyMessageFromCopyFileHelper($"flashing {fi.Name}");

                // The port name goes to the library as given, for example "COM5", with no
                // device-namespace prefix.
                qcomramloaderptr = Marshal.StringToHGlobalAnsi($"{pnpinterface.SerialConfiguration.PortName}");
                xmlfilenameptr = Marshal.StringToHGlobalAnsi(fullname);
                mbnfilenameptr = Marshal.StringToHGlobalAnsi(mbnfile);
                // Gives the library a 256-character buffer for its error text; partitionfileptr is
                // passed as IntPtr.Zero.
                details = new StringBuilder(256);

                errorCode = qcom_flash_blank_device(qcomramloaderptr, xmlfilenameptr, IntPtr.Zero, mbnfilenameptr, MbnFileType, details, HexPacketSize);

                if (errorCode != 0)
                {
                    // The library's own code is kept as the result reading and its text as the
                    // error message, while the step itself returns the generic QComBFFlashError.
                    parametricdata.TestHasVariableResultReading = true;
                    string msg = string.Format("qflash api returned error code {0}, error message: {1}", errorCode, details.ToString());
                    Logger.LogMessage(LogGroup, CurrentMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = details.ToString();
                    parametricdata.ResultReading = errorCode;

                    errorCode = (int)CfcNexTestErrorCodes.QComBFFlashError;
                    return errorCode;
                }

            }
            catch (TestCommandException ex)
            {
                // A TestCommandException is reported with the same QComBFFlashError as a library
                // failure; any other exception maps to QComBFGeneralException below.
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
                // Runs after every return above, including those in the catch blocks. If an
                // allocation throws partway through the three, the buffers allocated before it are
                // still freed.
                if (qcomramloaderptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(qcomramloaderptr);

                if (xmlfilenameptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(xmlfilenameptr);

                if (mbnfilenameptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(mbnfilenameptr);

                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after a successful call, when errorCode holds the library's 0.
            return errorCode;
        }

        /// <summary>
        /// Carries the PreCondition attribute and defines TestPassed = 0 and TestSkipped = 3;
        /// Execute itself does not refer to it.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
