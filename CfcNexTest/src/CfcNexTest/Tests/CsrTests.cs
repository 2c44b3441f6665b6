/*
 * Wraps a native DFU engine library as a set of CSR test steps, each a BaseTest whose Execute
 * returns an int result code and writes failure text into parametricdata.ErrorMessage. One step
 * initializes the native library once per process under a lock. The flash step resolves a flash
 * file from order info, copies it locally, finds the device's CSR interface by port, and passes
 * both as ANSI strings to the native flash call while relaying progress callbacks. The read steps
 * query firmware version or BD address over the same interface and keep the text in a property.
 * The verify steps run a read step as a child, sharing parametricdata by reference, and compare
 * its value with order info or the first unit data set row. Every Execute logs entry and exit and
 * turns an exception into TestError.
 */
using CfcNexTest;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    
    /// <summary>
    /// Test step that calls the native engine's init entry point at most once successfully per
    /// process, no matter how many instances or threads run it, and reports TestPassed on every
    /// later call.
    /// </summary>
    [Test(Code = "INTCSR", Name = "CSR_INITIALIZE", Group = "CSR", CqaGroup = "Programming Issue", Description = "Initialize CSR's Engine dll")]
    public class CsrInitializeDll : BaseTest
    {
        /// <summary>
        /// Marked as this step's precondition set. TestPassed takes the implicit value 0 and
        /// TestSkipped is pinned to 3, so the two values are not adjacent.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        /// <summary>
        /// Takes no arguments and returns nothing, so a failure can surface only as an exception
        /// from the interop call, such as a missing DLL or entry point, which the catch in Execute
        /// turns into TestError.
        /// </summary>
        [DllImport("DFUEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void DFUEngineInitDll();

        /// <summary>
        /// GetCurrentMethod runs inside the type initializer here, so DeclaringType is this class
        /// and the log group becomes its type name; the other steps use the same pattern, so each
        /// logs under its own class name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrInitializeDll.loggroup; }
        }

        /// <summary>
        /// Static, so the flag is shared by every instance and records whether the native init has
        /// already completed in this process.
        /// </summary>
        private static bool Initialized = false;
        /// <summary>
        /// Static lock object guarding Initialized and the native init call, so two concurrent
        /// Execute calls cannot both see false and both initialize.
        /// </summary>
        private static readonly Object _lock = new object();

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            // The whole check-and-init sequence, including logging and the exception handling,
            // runs inside the lock, so a second caller waits until the first finishes or fails.
            lock (_lock)
            {
                try
                {
                    if (!Initialized)
                    {
                        Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, "initializing csr dll", TraceEventType.Information, AddTimeToLogMessage);

                        // If this throws, control jumps to the catch before the flag is set.
                        DFUEngineInitDll();

                        // Set only after the native call returns, so a failed init leaves the flag
                        // false and the next Execute tries again.
                        Initialized = true;
                    }

                    // Also logged and passed when the native init was skipped because an earlier
                    // run already completed it.
                    Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, "initializing csr dll success", TraceEventType.Information, AddTimeToLogMessage);
                    testResult = (int)TestResultEnum.TestPassed;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, string.Format("csr initialization failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                    Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                    // The exception text goes into the shared result data so the caller sees why
                    // initialization failed, not only the TestError code.
                    parametricdata.ErrorMessage = ex.Message;
                    testResult = (int)TestResultEnum.TestError;
                }
                finally
                {
                    Logger.LogMessage(CsrInitializeDll.LogGroup, methodName, "exit...", TraceEventType.Verbose);
                }
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that flashes a CSR device with a file named by order info. It requires
    /// FLASHFILE_NAME and FLASHFILE_PATH, copies the file locally (falling back to flashfile.xml in
    /// the same folder), locates the device's CSR interface, and calls the native flash routine
    /// with a progress callback.
    /// </summary>
    [Test(Code = "CSRFSH", Name = "CSR_FLASH", Group = "CSR", CqaGroup = "Reflash", Description = "Flash CSR devices")]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    public class CsrFlash : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        /// <summary>
        /// Both strings travel as raw IntPtr values that Execute builds with StringToHGlobalAnsi,
        /// so CharSet has no effect on them. The Progress delegate is handed to native code, which
        /// can call it while flashing.
        /// </summary>
        [DllImport("DFUEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern bool DFUEngineFlash(IntPtr fileName,
                                                 IntPtr dbccName,
                                                 Progress p);

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrFlash.loggroup; }
        }

        /// <summary>
        /// Port number of the unit being flashed, stored so the progress callback, which only
        /// receives a native string pointer, can report which port the progress belongs to.
        /// </summary>
        private int PnPPortNumber;
        /// <summary>
        /// Holds the callback delegate in a field so it stays reachable from this instance while
        /// the native flash routine may still call through it.
        /// </summary>
        private Progress myProgress;

        /// <summary>
        /// Progress callback passed to the native engine: converts the ANSI C string it receives
        /// into a managed string and forwards it, with the stored port number, to
        /// UpdateTestProgress.
        /// </summary>
        public void DisplayProgress(IntPtr p)
        {
            string progressStr = Marshal.PtrToStringAnsi(p);

            // Progress is reported only when a handler is attached; without one, each callback is
            // ignored.
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(this.PnPPortNumber, progressStr);
            }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrFlash.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                // Created before the native call so the same delegate instance is both passed to
                // DFUEngineFlash and kept in the field.
                myProgress = new Progress(DisplayProgress);

                // Must be set before DFUEngineFlash runs, because DisplayProgress reads it on
                // every callback.
                this.PnPPortNumber = portNumber;

                // Any of a missing unit, missing order info or an empty key/value list ends the
                // step early with OrderInfoIsMissing, before any file or device work.
                if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.OrderInfo == null || CurrentPhoneUnitData.OrderInfo.KeyValueList.Count == 0)
                {
                    Logger.LogMessage(CsrFlash.LogGroup, methodName, string.Format("order info is missing or count is 0"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.OrderInfoIsMissing);
                    return (int)CfcNexTestErrorCodes.OrderInfoIsMissing;
                }

                string flashFileName = string.Empty;
                // A missing key and a present key with an empty value both produce
                // OrderInfoFlashFileNameFieldMissing.
                if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_NAME", out flashFileName) ||
                    String.IsNullOrEmpty(flashFileName))
                {
                    Logger.LogMessage(CsrFlash.LogGroup, methodName, string.Format("order info is missing FLASHFILE_NAME field"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing);
                    return (int)CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing;
                }

                string flashFilePath = string.Empty;
                // Unlike the file name, the path is read with the indexer, not TryGetValue.
                String srcPath = CurrentPhoneUnitData.OrderInfo.KeyValueList["FLASHFILE_PATH"];
                // Builds the source path by joining folder and name with a backslash, e.g.
                // "D:\images" and "fw.xml" give "D:\images\fw.xml". An empty folder leaves
                // flashFilePath empty, and that empty string is what CopyFileFrom receives.
                if (!String.IsNullOrEmpty(srcPath))
                {
                    flashFilePath = srcPath + "\\" + flashFileName;
                }

                string localCopyPath = string.Empty;
                string errMsgCopying = string.Empty;
                // Falls into the fallback branch either when CopyFileFrom reports failure or when
                // the local path it returned does not exist on disk.
                if (!CopyFileHelper.CopyFileFrom(flashFilePath, Logger, null, out localCopyPath, out errMsgCopying) ||
                    !File.Exists(localCopyPath))
                {
                    string errMsg = string.Format("XML file {0} does not exist, checking default filename {1}", localCopyPath, "flashfile.xml");
                    Logger.LogMessage(CsrFlash.LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);

                    // Keeps everything before the last backslash: the expression reduces to
                    // Substring(0, LastIndexOf("\")). For "C:\tmp\fw.xml" the index is 6, so the
                    // result is "C:\tmp", and the next line makes it "C:\tmp\flashfile.xml". A
                    // path without a backslash gives index -1, Substring throws, and the outer
                    // catch returns TestError.
                    localCopyPath = localCopyPath.Substring(0, localCopyPath.Length - (localCopyPath.Length - localCopyPath.LastIndexOf((@"\"))));
                    localCopyPath += "\\flashfile.xml";

                    // The step fails with FlashFileDoesNotExist only when neither the copied file
                    // nor flashfile.xml in its folder exists.
                    if (!File.Exists(localCopyPath))
                    {
                        testResult = (int)CfcNexTestErrorCodes.FlashFileDoesNotExist;
                        errMsg = string.Format("Flash file {0} does not exist", localCopyPath);
                        Logger.LogMessage(CsrFlash.LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);

                        // The copy helper's own message is preferred when it gave one, because it
                        // says why the copy failed; otherwise the message names the missing
                        // fallback file.
                        if (!String.IsNullOrEmpty(errMsgCopying))
                        {
                            parametricdata.ErrorMessage = errMsgCopying;
                        }
                        else
                        {
                            parametricdata.ErrorMessage = errMsg;
                        }

                        return testResult;
                    }
                }

                // Looks up the CSR interface registered for this port on the shared device
                // manager. The native engine addresses the device by its PnPDbccName, so an
                // interface without that name counts as not found.
                var csrHandleInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CSR);
                if (csrHandleInterface == null || string.IsNullOrEmpty(csrHandleInterface.PnPDbccName))
                {
                    Logger.LogMessage(CsrFlash.LogGroup, methodName, string.Format("csr interface not found"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.CSRInterfaceNotFound);
                    return (int)CfcNexTestErrorCodes.CSRInterfaceNotFound;
                }

                // StringToHGlobalAnsi copies each string into unmanaged memory as a
                // null-terminated ANSI buffer, which the garbage collector does not track.
                IntPtr filePtr = Marshal.StringToHGlobalAnsi(localCopyPath);
                IntPtr dbccPtr = Marshal.StringToHGlobalAnsi(csrHandleInterface.PnPDbccName);

                // Blocks until the native flash finishes; DisplayProgress may be called on this
                // path while it runs.
                bool success = DFUEngineFlash(filePtr, dbccPtr, myProgress);

                // Releases both unmanaged buffers after the native call has returned, since
                // nothing else frees them.
                Marshal.FreeHGlobal(filePtr);
                Marshal.FreeHGlobal(dbccPtr);

                // The native routine reports only true or false, so a false result carries no
                // detail beyond the fixed message.
                if (success == false)
                {
                    parametricdata.ErrorMessage = "unknown flash error";
                    testResult = (int)CfcNexTestErrorCodes.FlashFailed;
                }
                else
                {
                    testResult = (int)TestResultEnum.TestPassed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrFlash.LogGroup, methodName, string.Format("flashing failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrFlash.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;
            }
            finally
            {
                Logger.LogMessage(CsrFlash.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that reads the device's firmware version through CsrReadFirmwareVersion and checks
    /// it against the SWVERSION value from order info, returning FirmwareMismatch when they differ.
    /// </summary>
    [Test(Code = "CSRVFR", Name = "CSR_VERIFY_FIRMWARE_VERSION", Group = "CSR", CqaGroup = "Cfc Verification", Description = "Verify Firmware version for CSR devices")]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class CsrVerifyFirmwareVersion : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrVerifyFirmwareVersion.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                // Same order info guard as the flash step: missing unit data, missing order info
                // or an empty list all return OrderInfoIsMissing.
                if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.OrderInfo == null || CurrentPhoneUnitData.OrderInfo.KeyValueList.Count == 0)
                {
                    Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, string.Format("order info is missing or count is 0"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.OrderInfoIsMissing);
                    return (int)CfcNexTestErrorCodes.OrderInfoIsMissing;
                }

                string strExpectedFirmwareVersion = string.Empty;
                // A missing SWVERSION key and an empty SWVERSION value take the same early-return
                // path.
                if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("SWVERSION", out strExpectedFirmwareVersion) ||
                    String.IsNullOrEmpty(strExpectedFirmwareVersion))
                {
                    Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, string.Format("order info is missing SWVERSION field"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing);
                    return -7739979;
                }

                // The read is delegated to a fresh child step. parametricdata is passed by
                // reference, so any error message the child writes is what this step's caller
                // sees.
                CsrReadFirmwareVersion test = new CsrReadFirmwareVersion();

                testResult = test.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                test.UpdateFrom(this);

                // A failed read returns the child's own result code unchanged, so the caller gets
                // the exact read failure, not a mismatch.
                if (testResult != (int)TestResultEnum.TestPassed)
                {
                    return testResult;
                }

                // string.Equals here is an ordinal, case-sensitive comparison with no trimming, so
                // "1.0" and "1.0 " or "v1.0" and "V1.0" count as a mismatch.
                if (!test.FirmwareVersion.Equals(strExpectedFirmwareVersion))
                {
                    Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, string.Format("business system firmware value {0} does not match phone value {1}", strExpectedFirmwareVersion, test.FirmwareVersion), TraceEventType.Error, AddTimeToLogMessage);

                    testResult = (int)CfcNexTestErrorCodes.FirmwareMismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FirmwareMismatch);
                }
                else
                {
                    testResult = (int)TestResultEnum.TestPassed;
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, string.Format("csr verify firmware failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;
            }
            finally
            {
                Logger.LogMessage(CsrVerifyFirmwareVersion.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that reads the firmware version string from the device's CSR interface through the
    /// native engine and exposes it in FirmwareVersion for callers such as the verify step.
    /// </summary>
    [Test(Code = "CSRDFR", Name = "CSR_READ_FIRMWARE_VERSION", Group = "CSR", CqaGroup = "Cfc Verification", Description = "Read Firmware version for CSR devices")]
    public class CsrReadFirmwareVersion : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrReadFirmwareVersion.loggroup; }
        }

        /// <summary>
        /// dbccName is marshaled as an ANSI string. The native side fills value with the version
        /// text and error with a failure description, both into buffers whose size comes from the
        /// StringBuilder capacity set in Execute.
        /// </summary>
        [DllImport("DFUEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool DFUEngineReadFirmwareVersion([In] string dbccName,
                                                               [Out][MarshalAs(UnmanagedType.LPStr, SizeConst = 256)]System.Text.StringBuilder value,
                                                               System.Text.StringBuilder error);

        /// <summary>
        /// Filled only on a successful read; otherwise it stays the empty string set at the start
        /// of Execute.
        /// </summary>
        public string FirmwareVersion { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrReadFirmwareVersion.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            // Reset first so a failed or early-returning run never leaves a version from an
            // earlier Execute for a verifying caller to compare.
            this.FirmwareVersion = string.Empty;

            try
            {
                // Same interface lookup as the flash step; without a CSR interface and its
                // PnPDbccName there is nothing to pass to the native call.
                var csrHandleInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CSR);
                if (csrHandleInterface == null || string.IsNullOrEmpty(csrHandleInterface.PnPDbccName))
                {
                    Logger.LogMessage(CsrReadFirmwareVersion.LogGroup, methodName, string.Format("csr interface not found"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.CSRInterfaceNotFound);
                    return (int)CfcNexTestErrorCodes.CSRInterfaceNotFound;
                }

                // Capacity 256 sizes the buffers the native code writes into; text longer than
                // that cannot be returned through them.
                System.Text.StringBuilder value = new System.Text.StringBuilder(256);
                System.Text.StringBuilder error = new System.Text.StringBuilder(256);

                // On true the value buffer holds the version; on false the error buffer's text
                // becomes the step's error message.
                if (DFUEngineReadFirmwareVersion(csrHandleInterface.PnPDbccName, value, error))
                {
                    this.FirmwareVersion = value.ToString();
                    testResult = (int)TestResultEnum.TestPassed;
                }
                else
                {
                    parametricdata.ErrorMessage = error.ToString();
                    testResult = (int)CfcNexTestErrorCodes.CSRReadBDAddressFailed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrReadFirmwareVersion.LogGroup, methodName, string.Format("reading of csr firmware version failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrReadFirmwareVersion.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;
            }
            finally
            {
                Logger.LogMessage(CsrReadFirmwareVersion.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that reads the device's track id (its BD address) with CsrReadTrackId and compares
    /// it with the TRACK_ID column of the first unit data set row, returning TrackIdMismatch when
    /// they differ.
    /// </summary>
    [Test(Code = "CSRVTR", Name = "CSR_VERIFY_TRACK_ID", Group = "CSR", CqaGroup = "Cfc Verification", Description = "Verify Track Id(same as BD Address) for CSR devices")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    public class CsrVerifyTrackId : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrVerifyTrackId.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                // Requires at least one unit data set row; a missing unit, a missing data set or
                // zero rows all return UnitDataSetMissing.
                if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null || CurrentPhoneUnitData.UnitDataSet.GetRows().Count == 0)
                {
                    Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, string.Format("unit data set is missing or count is 0"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.UnitDataSetMissing);
                    return (int)CfcNexTestErrorCodes.UnitDataSetMissing;
                }

                // Counts columns whose name equals "TRACK_ID" exactly; only a count of zero
                // matters, so a duplicate column still passes.
                int trackIdColumnCnt = CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals("TRACK_ID")).Count();
                if (trackIdColumnCnt == 0)
                {
                    Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, string.Format("unit data set is missing TRACK_ID field"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing);
                    return (int)CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing;
                }

                // Only the first row is used; further rows are ignored.
                string strExpectedTrackId = CurrentPhoneUnitData.UnitDataSet.GetRows()[0]["TRACK_ID"];

                // The child read step gets this test through UpdateFrom before it runs, so
                // whatever UpdateFrom carries over is in place when the read starts.
                CsrReadTrackId test = new CsrReadTrackId();

                test.UpdateFrom(this);

                // Shares parametricdata by reference, so the child's error message is the one
                // returned to this step's caller when the read fails.
                testResult = test.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (testResult != (int)TestResultEnum.TestPassed)
                {
                    return testResult;
                }

                // Ordinal, case-sensitive comparison, so a BD address in a different letter case
                // or with different separators is reported as a mismatch.
                if (!test.TrackId.Equals(strExpectedTrackId))
                {
                    Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, string.Format("business system track id value {0} does not match phone value {1}", strExpectedTrackId, test.TrackId), TraceEventType.Error, AddTimeToLogMessage);

                    testResult = (int)CfcNexTestErrorCodes.TrackIdMismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.TrackIdMismatch);
                }
                else
                {
                    testResult = (int)TestResultEnum.TestPassed;
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, string.Format("csr verify track id failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;
            }
            finally
            {
                Logger.LogMessage(CsrVerifyTrackId.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that reads the BD address over the CSR interface, exposes it as TrackId, and
    /// records it in CurrentPhoneIdentifiers for later steps.
    /// </summary>
    [Test(Code = "CSRDTR", Name = "CSR_READ_TRACK_ID", Group = "CSR", CqaGroup = "Factory Verification", Description = "Read Track Id(same as BD Address) for CSR devices")]
    public class CsrReadTrackId : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrReadTrackId.loggroup; }
        }

        /// <summary>
        /// dbccName is marshaled as ANSI; the native side writes the address into value and a
        /// failure description into error.
        /// </summary>
        [DllImport("DFUEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool DFUEngineReadBDAddress([In] string dbccName,
                                                             System.Text.StringBuilder value, System.Text.StringBuilder error);

        /// <summary>
        /// Holds the address from the last successful read, or the empty string after a failure.
        /// </summary>
        public string TrackId { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrReadTrackId.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            // Cleared before anything can fail, because the finally block below copies this value
            // into the phone identifiers on every exit path.
            this.TrackId = string.Empty;

            try
            {
                var csrHandleInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CSR);
                if (csrHandleInterface == null || string.IsNullOrEmpty(csrHandleInterface.PnPDbccName))
                {
                    Logger.LogMessage(CsrReadTrackId.LogGroup, methodName, string.Format("csr interface not found"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.CSRInterfaceNotFound);
                    return (int)CfcNexTestErrorCodes.CSRInterfaceNotFound;
                }

                System.Text.StringBuilder value = new System.Text.StringBuilder(256);
                System.Text.StringBuilder error = new System.Text.StringBuilder(256);

                // On true the value buffer holds the address; on false the error buffer's text is
                // passed on as the error message.
                if (DFUEngineReadBDAddress(csrHandleInterface.PnPDbccName, value, error))
                {
                    this.TrackId = value.ToString();
                    testResult = (int)TestResultEnum.TestPassed;
                }
                else
                {
                    parametricdata.ErrorMessage = error.ToString();
                    testResult = (int)CfcNexTestErrorCodes.CSRReadBDAddressFailed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrReadTrackId.LogGroup, methodName, string.Format("reading of csr track id failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrReadTrackId.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;                
            }
            finally
            {
                // Runs on every exit, including the early return when no interface is found and
                // the exception path, so a failed read sets PhoneTrackId to the empty string.
                CurrentPhoneIdentifiers.PhoneTrackId = this.TrackId;

                //save the track id if it was not scanned before 
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    // A failed read leaves TrackId empty, so in that case ScannedTrackId stays
                    // empty as well.
                    CurrentPhoneIdentifiers.ScannedTrackId = this.TrackId;
                }

                Logger.LogMessage(CsrReadTrackId.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }

    /// <summary>
    /// Test step that reads the BD address through CsrReadBDAddress and compares it with the ULMA1
    /// column of the first unit data set row, returning ULMA1Mismatch when they differ.
    /// </summary>
    [Test(Code = "CSRVBD", Name = "CSR_VERIFY_BD_ADDRESS", Group = "CSR", CqaGroup = "Bluetooth", Description = "Verify BD Address for CSR devices")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class CsrVerifyBDAddress : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return CsrVerifyBDAddress.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                // Requires at least one unit data set row; otherwise the step returns
                // UnitDataSetMissing before touching the device.
                if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null || CurrentPhoneUnitData.UnitDataSet.GetRows().Count == 0)
                {
                    Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, string.Format("unit data set is missing or count is 0"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.UnitDataSetMissing);
                    return (int)CfcNexTestErrorCodes.UnitDataSetMissing;
                }

                // Checks for a column named exactly "ULMA1"; the row lookup below relies on it
                // being present.
                int ulma1ColumnCnt = CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals("ULMA1")).Count();
                if (ulma1ColumnCnt == 0)
                {
                    Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, string.Format("unit data set is missing ULMA1 field"), TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing);
                    return (int)CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing;
                }

                // Only the first row supplies the expected address.
                string strExpectedBDAddress = CurrentPhoneUnitData.UnitDataSet.GetRows()[0]["ULMA1"];

                CsrReadBDAddress test = new CsrReadBDAddress();

                // As in the track id step, the child receives this test through UpdateFrom before
                // it executes.
                test.UpdateFrom(this);

                // parametricdata is shared by reference with the child, so a failed read returns
                // with the child's own code and message.
                testResult = test.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (testResult != (int)TestResultEnum.TestPassed)
                {
                    return testResult;
                }

                // Ordinal, case-sensitive match between the expected ULMA1 value and the child's
                // BDAddress; any difference in case or formatting counts as a mismatch.
                if (!test.BDAddress.Equals(strExpectedBDAddress))
                {
                    Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, string.Format("business system ulma1 value {0} does not match phone value {1}", strExpectedBDAddress, test.BDAddress), TraceEventType.Error, AddTimeToLogMessage);

                    testResult = (int)CfcNexTestErrorCodes.ULMA1Mismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.ULMA1Mismatch);
                }
                else
                {
                    testResult = (int)TestResultEnum.TestPassed;
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, string.Format("csr verify bdaddress failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)TestResultEnum.TestError;
            }
            finally
            {
                Logger.LogMessage(CsrVerifyBDAddress.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return testResult;
        }
    }    
}
