/*
 * Five test steps that work on a device in fastboot mode. Three of them read a fastboot variable
 * with FastbootGetVar ("serialno", "imei" and "uid"), one erases a named partition, and one loads
 * a flash XML file. Each Execute takes the same path: record the port and device, check the
 * preconditions, create a DummyWindow whose handle goes to the native call, destroy that handle,
 * then turn a nonzero API code into a test error code and put the raw code in ResultReading. The
 * read values are upper-cased and written into the shared CurrentPhoneIdentifiers in finally
 * blocks, so this happens even when the read failed. Any exception inside a try block becomes
 * UnexpectedExceptionRaised, with its message in ErrorMessage.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Reads the fastboot "serialno" variable as the track id, checks its length against
    /// ExpectedTrackIdLength, and publishes it as PhoneTrackId and possibly ScannedTrackId.
    /// </summary>
    [Test(Code = "FBQYTI", Name = "FASTBOOT_QUERY_TRACKID", Group = "FASTBOOT", CqaGroup = "reflash", Description = "queries the track id of the unit")]
    public class FastBootQueryTrackId : Fastboot
    {
        /// <summary>
        /// The field initializer runs inside the constructor, so DeclaringType is the class that
        /// declares it and the log group becomes "FastBootQueryTrackId".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Codes this test can report. TrackIdLengthInvalid (4) is written to ResultReading when
        /// the length check fails; it is never returned.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            TrackIdLengthInvalid = 4,
        }

        /// <summary>
        /// Parsed from the default text "10" and compared with the Length of the upper-cased reply.
        /// A 10-character id gives no reading, and a 12-character one gives reading 4.
        /// </summary>
        [TestParameter(DefaultValue = "10", Description = "expected length of trackid")]
        public int ExpectedTrackIdLength { get; set; }

        public string TrackId { get; set; }

        private string LogGroup { get { return this.loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // _myDevice is taken from IsMyFastbootDevice here, before any native call, because
            // FastbootGetVar below receives it.
            this._MyPortNumber = portNumber;
            this._myDevice = this.IsMyFastbootDevice;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            IntPtr fastbootvarPtr = IntPtr.Zero;

            // Reset first so that an early return or an exception leaves an empty track id, which
            // the finally block then stores.
            this.TrackId = string.Empty;
            try
            {
                // Looks up the ADB-type interface for this port. A null interface or an empty
                // PnPDbccName ends the test before any window or unmanaged memory is created, so
                // the finally block has nothing to free.
                PnPDeviceManagement.PnPDeviceInterface pnpDeviceInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(
                    portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if ((pnpDeviceInterface == null) ||
                    (string.IsNullOrEmpty(pnpDeviceInterface.PnPDbccName)))
                {
                    result = (int)CfcNexTestErrorCodes.TestDQFailNoAdbInterface;
                    Logger.LogMessage(LogGroup, methodname, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                // The window handle exists only around the native call. It is created with the
                // port number as caption, passed as dummy.Handle, and destroyed as soon as the
                // call returns.
                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = portNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = portNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;

                int devclass = SetProductAttributes.FastBootClass;
                // The variable name is copied into unmanaged ANSI memory. The pointer is kept in
                // fastbootvarPtr so that the finally block frees it on every path that got this
                // far.
                fastbootvarPtr = Marshal.StringToHGlobalAnsi("serialno");
                // A reply buffer with a capacity of 256 characters, handed to the native getvar
                // call together with the variable pointer.
                StringBuilder responseData = new StringBuilder(256);
                result = FastbootGetVar(fastbootvarPtr, responseData, devclass, dummy.Handle, this._myDevice);
                dummy.DestroyHandle();

                // On a nonzero API code, the raw value goes into ResultReading and the message,
                // while the test returns TestDQFailGetVarFailed. For example, API code 5 gives
                // ResultReading 5 and the getvar error code.
                if (result != 0)
                {
                    string msg = string.Format("getvar fastboot api returned error code {0}", result);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = result;
                    result = (int)CfcNexTestErrorCodes.TestDQFailGetVarFailed;
                    return result;
                }
                // Upper-casing means a reply of "ab12cd34ef" is stored as "AB12CD34EF", which is
                // 10 characters and passes the default length check.
                this.TrackId = responseData.ToString().ToUpper();
                // A length mismatch does not fail the test; result stays 0 and only ResultReading
                // is set.
                if (this.TrackId.Length != this.ExpectedTrackIdLength)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.TrackIdLengthInvalid;
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("TrackId in Fastboot mode is <{0}>", this.TrackId), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                result = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                // The finally block runs after every return and exception, so PhoneTrackId is
                // overwritten with an empty string whenever the read did not succeed.
                CurrentPhoneIdentifiers.PhoneTrackId = this.TrackId; // always store phone trackid

                // setting the trackid only when suitable source is not available
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = this.TrackId;
                }

                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // The pointer is nonzero only when execution reached the marshalling call, so
                // returns before that point skip the free.
                if (fastbootvarPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fastbootvarPtr);
                }
            }
            // The result is 0 on success, and this includes a track id of the wrong length.
            return result;
        }
    }

    /// <summary>
    /// Reads the fastboot "imei" variable and files it as an IMEI or a MEID in
    /// CurrentPhoneIdentifiers. It can optionally convert an 18-character decimal reading into hex
    /// MEID form first.
    /// </summary>
    [Test(Code = "FBQYIM", Name = "FASTBOOT_QUERY_IMEIMEID", Group = "FASTBOOT", CqaGroup = "reflash", Description = "queries the imei/meid of the unit")]
    public class FastBootQueryImeiMeid : Fastboot
    {
        /// <summary>
        /// Evaluated in the constructor, so the log group is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Holds the upper-cased reply. It is emptied at the start of Execute and may be replaced
        /// in the finally block by the converted MEID string.
        /// </summary>
        public string Imei { get; set; }

        /// <summary>
        /// When true, every nonempty reading that is not treated as all zeros takes the MEID path,
        /// even if it does not start with "99".
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "treat read value as MEID always")]
        public bool AlwaysTreatAsMeidValue { get; set; }

        /// <summary>
        /// Takes effect only on the MEID path, and only for readings that are exactly 18 characters
        /// long.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "if DMEID value found convert to MEID")]
        public bool ConvertToMEIDIfDMEID { get; set; }

        private string LogGroup { get { return this.loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            this._MyPortNumber = portNumber;
            this._myDevice = this.IsMyFastbootDevice;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            IntPtr fastbootvarPtr = IntPtr.Zero;

            // Reset so that failure paths leave it empty, which the finally block turns into an
            // all-zero IMEI and MEID.
            this.Imei = string.Empty;
            try
            {
                // Same precondition as the track id test. Failing it returns early, and the
                // finally block then still stores the all-zero identifiers.
                PnPDeviceManagement.PnPDeviceInterface pnpDeviceInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(
                    portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if ((pnpDeviceInterface == null) ||
                    (string.IsNullOrEmpty(pnpDeviceInterface.PnPDbccName)))
                {
                    result = (int)CfcNexTestErrorCodes.TestDQFailNoAdbInterface;
                    Logger.LogMessage(LogGroup, methodname, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = portNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = portNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;

                int devclass = SetProductAttributes.FastBootClass;
                // Same getvar sequence as the track id test, but asking for "imei". The pointer is
                // freed in the finally block.
                fastbootvarPtr = Marshal.StringToHGlobalAnsi("imei");
                StringBuilder responseData = new StringBuilder(256);
                result = FastbootGetVar(fastbootvarPtr, responseData, devclass, dummy.Handle, this._myDevice);
                dummy.DestroyHandle();

                // On failure, ResultReading keeps the raw API code and the test returns
                // TestDQFailGetVarFailed.
                if (result != 0)
                {
                    string msg = string.Format("getvar fastboot api returned error code {0}", result);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = result;
                    result = (int)CfcNexTestErrorCodes.TestDQFailGetVarFailed;
                    return result;
                }
                // Upper-casing matters for hex MEIDs: "a1000000bc614e" is stored as
                // "A1000000BC614E".
                this.Imei = responseData.ToString().ToUpper();
                Logger.LogMessage(LogGroup, methodname, string.Format("Imei/Meid in Fastboot mode is <{0}>", this.Imei), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                result = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                // An empty reading, or one whose leading compare-length digits are all zero, sets
                // both the IMEI and the MEID to fifteen zeros. A nonempty reading shorter than
                // IMEI_COMPARE_LENGTH is not compared and is stored as read.
                if (string.IsNullOrEmpty(this.Imei) ||
                    (this.Imei.Length >= CfcNexTestConstants.IMEI_COMPARE_LENGTH &&
                     this.Imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00000000000000")))
                {
                    // This also happens on the no-interface, getvar-failure and exception paths,
                    // because Imei is still empty on all of them.
                    CurrentPhoneIdentifiers.PhoneImei = "000000000000000";
                    CurrentPhoneIdentifiers.PhoneMeid = "000000000000000";
                }
                else
                {
                    // A reading that starts with "99", or any reading when AlwaysTreatAsMeidValue
                    // is set, counts as a MEID, and only PhoneMeid and ScannedMeid change.
                    // Otherwise only PhoneImei and ScannedImei change, so the other identifier
                    // keeps whatever was stored before.
                    if (this.Imei.StartsWith("99") || AlwaysTreatAsMeidValue)
                    {
                        // The first 10 decimal digits become at least 8 hex digits and the last 8
                        // become at least 6. For example, "256691404800000001" splits into
                        // 2566914048, giving "99000000", and 1, giving "000001", which join to
                        // "99000000000001". Low parts above 16777215 or high parts above
                        // 4294967295 produce one more hex digit each.
                        if (this.Imei.Length == 18 && this.ConvertToMEIDIfDMEID)
                        {
                            string hexValHigh8digits = long.Parse(this.Imei.Substring(0, 10)).ToString("X8");
                            string hexValLow6digits = long.Parse(this.Imei.Substring(10, 8)).ToString("X6");
                            string hexValMeidFinalStr = hexValHigh8digits + hexValLow6digits;
                            string meidChkSum = string.Empty;
                            // A digit from CalculateLuhnChecksum is appended only when the hex
                            // string starts with "99" and has exactly MEID_COMPARE_LENGTH
                            // characters. Otherwise meidChkSum stays empty and the bare hex string
                            // is stored.
                            if (hexValMeidFinalStr.StartsWith("99") && hexValMeidFinalStr.Length == CfcNexTestConstants.MEID_COMPARE_LENGTH)
                            {
                                CfcTestUtilities.CalculateLuhnChecksum(hexValMeidFinalStr, out meidChkSum);
                            }
                            Logger.LogMessage(LogGroup, methodname, string.Format("Converted DMEID {0} to Hex MEID {1}, Checksum {2}", this.Imei, hexValMeidFinalStr, meidChkSum), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            this.Imei = hexValMeidFinalStr + meidChkSum;
                            Logger.LogMessage(LogGroup, methodname, string.Format("Converted to final Hex MEID {0}", this.Imei), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        }
                        // Either the converted value or the raw upper-cased reading is stored
                        // here. ScannedMeid is filled only while it is still empty.
                        CurrentPhoneIdentifiers.PhoneMeid = this.Imei;
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                        {
                            CurrentPhoneIdentifiers.ScannedMeid = this.Imei;
                        }
                    }
                    else
                    {
                        // IMEI path: the phone value is always replaced, and the scanned value is
                        // filled only while it is still empty.
                        CurrentPhoneIdentifiers.PhoneImei = this.Imei;
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                        {
                            CurrentPhoneIdentifiers.ScannedImei = this.Imei;
                        }
                    }
                }

                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Frees the "imei" name only if it was marshalled, that is, only if execution got
                // past the interface check.
                if (fastbootvarPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fastbootvarPtr);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Reads the fastboot "uid" variable, pads it to 32 characters, and either writes it to or
    /// checks it against the UID1 field of the unit data set.
    /// </summary>
    [Test(Code = "FBQYUI", Name = "FASTBOOT_QUERY_UID", Group = "FASTBOOT", CqaGroup = "reflash", Description = "queries the uid of the unit")]
    public class FastBootQueryUid : Fastboot
    {
        /// <summary>
        /// Evaluated in the constructor, so the log group is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public string UID { get; set; }

        private string LogGroup { get { return this.loggroup; } }

        /// <summary>
        /// With the default true, a UID already stored in UID1 must match the one read from the
        /// device. With false, UID1 is overwritten with the read value.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "verify UID before updating downloadset")]
        public bool VerifyUIDAgainstUnitDataSet { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            this._MyPortNumber = portNumber;
            this._myDevice = this.IsMyFastbootDevice;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            IntPtr fastbootvarPtr = IntPtr.Zero;

            this.UID = string.Empty;
            try
            {
                // Cleared at the start so that the old value does not survive this run. The
                // finally block sets it again from this.UID, which is empty on every failure path.
                CurrentPhoneIdentifiers.PhoneUID = string.Empty;
                // An early return here still runs the finally block, which stores the empty UID.
                PnPDeviceManagement.PnPDeviceInterface pnpDeviceInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(
                    portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if ((pnpDeviceInterface == null) ||
                    (string.IsNullOrEmpty(pnpDeviceInterface.PnPDbccName)))
                {
                    result = (int)CfcNexTestErrorCodes.TestDQFailNoAdbInterface;
                    Logger.LogMessage(LogGroup, methodname, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = portNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = portNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;

                int devclass = SetProductAttributes.FastBootClass;
                fastbootvarPtr = Marshal.StringToHGlobalAnsi("uid");
                StringBuilder responseData = new StringBuilder(256);
                // Same getvar sequence as the other query tests, asking for "uid".
                result = FastbootGetVar(fastbootvarPtr, responseData, devclass, dummy.Handle, this._myDevice);
                dummy.DestroyHandle();

                if (result != 0)
                {
                    string msg = string.Format("getvar fastboot api returned error code {0}", result);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = result;
                    result = (int)CfcNexTestErrorCodes.TestDQFailGetVarFailed;
                    return result;
                }
                this.UID = responseData.ToString().ToUpper();
                // PadRight fills the UID up to 32 characters with '0'. For example, "1A2B3C"
                // becomes "1A2B3C" followed by 26 zeros, and a reply of 32 or more characters is
                // left unchanged.
                this.UID = this.UID.PadRight(32, '0');

                // With no unit data set, or one with no rows, the UID is only logged and stored in
                // the identifiers. TestTextValue stays unset and the result stays 0.
                if (CurrentPhoneUnitData.UnitDataSet != null &&
                    CurrentPhoneUnitData.UnitDataSet.RowCount > 0)
                {
                    // Set before either branch, so the padded UID is reported whenever there is a
                    // unit data set with rows.
                    parametricdata.TestTextValue = this.UID;
                    if (!VerifyUIDAgainstUnitDataSet)
                    {
                        // The read UID is written to UID1, and the code returned by
                        // SetUnitDataSetData becomes the result.
                        result = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "UID1", this.UID, CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata);
                    }
                    else
                    {
                        string phoneUid = string.Empty;
                        // The code from GetUnitDataSetData is kept unless a branch below replaces
                        // it. An empty stored UID1 is filled with the read value, a different
                        // value (case ignored) gives PhoneUidAndXmlUidDontMatch, and a match
                        // leaves the get result as it was.
                        result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "UID1", CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata, out phoneUid);
                        if (string.IsNullOrEmpty(phoneUid))
                        {
                            result = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "UID1", this.UID, CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata);
                        }
                        else if (!phoneUid.Equals(this.UID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Logger.LogMessage(LogGroup, methodname, string.Format("Phone UID \"{0}\" and Collected UID \"{1}\" dont match...", this.UID, phoneUid), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            result = (int)CfcNexTestErrorCodes.PhoneUidAndXmlUidDontMatch;
                        }
                    }
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("UID in Fastboot mode is <{0}>", this.UID), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                result = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                // Published after success, failure or exception; only a run that passed the getvar
                // call leaves a non-empty value.
                CurrentPhoneIdentifiers.PhoneUID = this.UID;
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (fastbootvarPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fastbootvarPtr);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Erases the partition named by the Partition parameter through FastbootErasePartition and
    /// maps a nonzero API code to TestDQFailEraseFailed.
    /// </summary>
    [Test(Code = "FBERPT", Name = "FASTBOOT_ERASE_PARTITION", Group = "FASTBOOT", CqaGroup = "reflash", Description = "erases a partition")]
    public class FastBootErasePartition : Fastboot
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        [TestParameter(DefaultValue = "", Description = "partition to erase")]
        public string Partition { get; set; }

        private string LogGroup { get { return this.loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            this._MyPortNumber = portNumber;
            this._myDevice = this.IsMyFastbootDevice;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            IntPtr fastbootvarPtr = IntPtr.Zero;

            try
            {
                // Set first, so it also applies when the parameter check below fails.
                parametricdata.TestHasVariableResultReading = true;
                // The default "" gives TestDQFailInvalidPartitionParam before any device lookup. A
                // null Partition throws here and ends in the catch block as
                // UnexpectedExceptionRaised.
                if (this.Partition.Length <= 0)
                {
                    result = (int)CfcNexTestErrorCodes.TestDQFailInvalidPartitionParam;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Invalid partititon to erase '{0}'", this.Partition), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                PnPDeviceManagement.PnPDeviceInterface pnpDeviceInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(
                    portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                // Same ADB-interface precondition as the query tests, checked only after the
                // partition name has passed.
                if ((pnpDeviceInterface == null) ||
                    (string.IsNullOrEmpty(pnpDeviceInterface.PnPDbccName)))
                {
                    result = (int)CfcNexTestErrorCodes.TestDQFailNoAdbInterface;
                    Logger.LogMessage(LogGroup, methodname, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = portNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = portNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;

                int devclass = SetProductAttributes.FastBootClass;
                // The partition name itself is the marshalled string, and the finally block frees
                // it.
                fastbootvarPtr = Marshal.StringToHGlobalAnsi(this.Partition);
                // Gets the same device class, window handle and device as the getvar calls, but no
                // reply buffer.
                result = Fastboot.FastbootErasePartition(fastbootvarPtr, devclass, dummy.Handle, this._myDevice);
                dummy.DestroyHandle();

                // The raw erase code goes into ResultReading, and TestDQFailEraseFailed is
                // returned.
                if (result != 0)
                {
                    string msg = string.Format("fastboot erase partition api returned error code {0}", result);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = result;
                    result = (int)CfcNexTestErrorCodes.TestDQFailEraseFailed;
                    return result;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                result = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (fastbootvarPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fastbootvarPtr);
                }
            }
            // The result is 0 only when the erase API reported 0 and no exception occurred.
            return result;
        }
    }

    /// <summary>
    /// Copies the flash XML named in the order info to a local file and hands that file to the
    /// fastboot layer's LoadXML. If the copy is missing, it falls back to defaultXMLfilename in the
    /// same folder.
    /// </summary>
    [Test(Code = "FBLDXM", Name = "FASTBOOT_LOAD_XML", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "loads and parses the xml file")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class FastBootLoadXML : Fastboot
    {
        /// <summary>
        /// Evaluated in the constructor, so the log group is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        private string LogGroup { get { return this.loggroup; } }

        int PortNumber { get; set; }

        /// <summary>
        /// Callback passed to CopyFileHelper.CopyFileFrom. It forwards each progress message to
        /// UpdateTestProgress when a handler is attached, and otherwise drops it.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (this.UpdateTestProgress != null)
            {
                this.UpdateTestProgress(PortNumber, message);
            }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            this._MyPortNumber = portNumber;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            string fileOrderInfoKeyName = "FLASHFILE_NAME";
            string filename = string.Empty;
            string fileorderinfovalue = string.Empty;
            this._myDevice = this.IsMyFastbootDevice;
            try
            {
                parametricdata.TestHasVariableResultReading = true;
                // A nonzero code from the FLASHFILE_NAME lookup is returned unchanged, before any
                // path is built or any file is touched.
                result = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, fileOrderInfoKeyName, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out fileorderinfovalue);
                if (result != 0)
                {
                    return result;
                }
                string rootFilePath = string.Empty;
                // FLASHFILE_PATH is optional at this point. If it is absent or empty, the name is
                // used alone; otherwise "C:\Flash" and "build.xml" join to "C:\Flash\build.xml".
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out rootFilePath);
                filename = fileorderinfovalue;
                if (!string.IsNullOrEmpty(rootFilePath))
                {
                    filename = rootFilePath + "\\" + fileorderinfovalue;
                }

                // CopyFileFrom sets destinationFile to the local copy. If the copy fails or that
                // file is missing, defaultXMLfilename in the same folder is tried, and only when
                // that is also missing does the test return XmlFileNotFound.
                string destinationFile = string.Empty;
                string cacheFilePath = string.Empty;
                // copy the file to a local folder and work with the local file 
                if (!CopyFileHelper.CopyFileFrom(filename, Logger, DisplyMessageFromCopyFileHelper, out destinationFile, out cacheFilePath) ||
                    !File.Exists(destinationFile))
                {
                    string msg = string.Format("XML file {0} does not exist, checking default filename {1}", destinationFile, defaultXMLfilename);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // An empty or null destinationFile makes the FileInfo constructor throw, which
                    // ends in the catch block as UnexpectedExceptionRaised.
                    destinationFile = Path.Combine(new FileInfo(destinationFile).Directory.FullName, defaultXMLfilename);
                    if (!File.Exists(destinationFile))
                    {
                        result = (int)CfcNexTestErrorCodes.XmlFileNotFound;
                        msg = string.Format("Flash file {0} does not exist", destinationFile);
                        Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return result;
                    }
                }

                // This test makes no ADB interface lookup. The window is labelled with
                // _MyPortNumber, which was set from the port parameter at entry.
                int devClass = SetProductAttributes.FastBootClass;
                DummyWindow dummy = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = this._MyPortNumber.ToString();
                dummy.CreateHandle(cp);
                dummy.PnPPortNumber = this._MyPortNumber;
                dummy.test = this;
                dummy.Logger = Logger;
                dummy.LogGroup = LogGroup;
                dummy.LogMethodName = methodname;

                // LoadXML receives the local file path as ANSI memory, the device class and the
                // window handle, but no device argument.
                result = Fastboot.LoadXML(Marshal.StringToHGlobalAnsi(destinationFile), devClass, dummy.Handle);
                dummy.DestroyHandle();

                // The raw code goes into ResultReading, and TestDQFailXmlLoadFailed is returned.
                if (result != 0)
                {
                    string msg = string.Format("fastboot api returned error code {0}", result);
                    Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = result;
                    result = (int)CfcNexTestErrorCodes.TestDQFailXmlLoadFailed;
                    return result;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                result = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }
    }
}
