/*
 * Writes one utag to the device on a port by sending the fastboot OEM command "config <name>
 * <value>". The tag name comes from the recipe, and the value is chosen by that name. BARCODE and
 * MSN read fixed fields of the unit data set. Any other name is looked up in the download set, and
 * the first matching row either supplies the value itself or names a unit-data-set field to read.
 * Only after a non-empty value is found does Execute check the ADB interface, create a hidden
 * window and send the command through FastbootOEM. The finally block logs the exit and frees the
 * unmanaged strings on every path.
 */
using System;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBUTAG",
        Name = "FASTBOOT_SET_UTAG",
        Group = "FASTBOOT",
        CqaGroup = "reflash",
        Description = "sets utag value")]
    [UnitDataSet(FieldName = "TRACK_ID")]

    public class FastBootSetUTAG : Fastboot
    {
        /// <summary>
        /// Matched against BARCODE and MSN without regard to case, but used as typed in the
        /// download-set lookup and in the command text.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag name")]
        public string TagName
        { get; set; }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// The initializer runs in this class's constructor, so log entries are grouped under
        /// FastBootSetUTAG.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);

            int iStatus = 0;

            string sMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, sMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Both pointers start at IntPtr.Zero so finally frees only what was actually
            // allocated.
            IntPtr pTagName = IntPtr.Zero;
            IntPtr pStringBuffer = IntPtr.Zero;

            try
            {
                // Set before any check, so even early error returns carry the flag.
                parametricdata.TestHasVariableResultReading = true;

                // A missing tag name fails with FbSetUTagFbLogBufferFail before any lookup.
                if (string.IsNullOrEmpty(TagName))
                {
                    iStatus = (int)CfcNexTestErrorCodes.FbSetUTagFbLogBufferFail;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("TagName is not set at recipe"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                string utagValue = string.Empty;

                // ToUpper makes the match ignore case; for example, "barcode" also reads the
                // TRACK_ID field.
                if (TagName.ToUpper() == "BARCODE")
                {
                    // A non-Success status from the lookup is returned unchanged, before any
                    // device work.
                    iStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                        CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out utagValue);
                    if (iStatus != (int)CfcNexTestErrorCodes.Success)
                        return iStatus;
                }
                else if (TagName.ToUpper() == "MSN")
                {
                    // Reads the MSN field of the unit data set, passing the same missing-field
                    // code as the BARCODE branch.
                    iStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN",
                       CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out utagValue);
                    if (iStatus != (int)CfcNexTestErrorCodes.Success)
                        return iStatus;
                }
                else
                {
                    // Finds the rows whose CATEGORY equals TagName; if there are duplicates, only
                    // the first is used.
                    List<Dictionary<string, string>> utagInDataSet = CurrentPhoneUnitData.DownloadSet.FindRows("CATEGORY", TagName);
                    if (utagInDataSet.Count <= 0)
                    {
                        iStatus = (int)CfcNexTestErrorCodes.TagNameParamNotFoundInUnitDataSet;
                        Logger.LogMessage(LogGroup, sMethodName, string.Format("TagName {0} not found", TagName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                        return iStatus;
                    }
                    // A row without a COMMENT or VERSION key throws KeyNotFoundException, which
                    // the catch reports as UnknownException.
                    Dictionary<string, string> utag = utagInDataSet.ElementAt(0);
                    // A COMMENT of UDS, in any case, means VERSION names a unit-data-set field to
                    // read; otherwise VERSION is the value itself. For example, a row with COMMENT
                    // x and VERSION 42 for TagName mytag sends "config mytag 42".
                    if (utag["COMMENT"].ToUpper() == "UDS")
                    {
                        string hash = utag["VERSION"];
                        iStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, hash, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out utagValue);
                        if (iStatus != (int)CfcNexTestErrorCodes.Success)
                            return iStatus;
                    }
                    else
                    {
                        utagValue = utag["VERSION"];
                    }
                }

                // All three branches reach this check, so a field or VERSION that resolves to an
                // empty string fails with TagValueParamEmptyStringBlank.
                if (utagValue.Length <= 0)
                {
                    iStatus = (int)CfcNexTestErrorCodes.TagValueParamEmptyStringBlank;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("Invalid value for utag {0}", TagName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                // The name and value are inserted as they are, separated by single spaces.
                string oemCommand = string.Format("config {0} {1}", TagName, utagValue);

                // The device is checked only after the value is resolved, so unit-data errors are
                // reported before any device error.
                PnPDeviceInterface pnpInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (pnpInterface == null || string.IsNullOrEmpty(pnpInterface.PnPDbccName))
                {
                    iStatus = (int)CfcNexTestErrorCodes.ADBInterfaceNoHandle;
                    Logger.LogMessage(LogGroup, sMethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                // The window exists only for the FastbootOEM call and is destroyed as soon as it
                // returns.
                DummyWindow dummyWindow = new DummyWindow();
                CreateParams CP1 = new CreateParams();
                CP1.Caption = portNumber.ToString();
                dummyWindow.CreateHandle(CP1);
                dummyWindow.PnPPortNumber = portNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = LogGroup;
                dummyWindow.LogMethodName = sMethodName;

                int TimeoutInMilliseconds = SetProductAttributes.FastBootClass;

                // Both strings are copied to unmanaged ANSI memory; only the command copy is
                // passed to FastbootOEM.
                pTagName = Marshal.StringToHGlobalAnsi(TagName);
                pStringBuffer = Marshal.StringToHGlobalAnsi(oemCommand);
                StringBuilder ResponseBuffer = new StringBuilder(256);
                iStatus = (int)FastbootOEM(pStringBuffer, ResponseBuffer, TimeoutInMilliseconds, dummyWindow.Handle, _myDevice);
                dummyWindow.DestroyHandle();
                // The native status goes to ResultReading and the test returns
                // SetUTagFromUnitDataSetWriteApiReturnedBad; on success iStatus keeps the native
                // 0.
                if (iStatus != 0)
                {
                    string message = string.Format("erase fastboot api returned error code {0}", iStatus);
                    Logger.LogMessage(LogGroup, sMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    parametricdata.ResultReading = iStatus;
                    iStatus = (int)CfcNexTestErrorCodes.SetUTagFromUnitDataSetWriteApiReturnedBad;
                    return iStatus;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string eMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, eMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including a missing dictionary key, is reported as
                // UnknownException.
                iStatus = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Each pointer is freed only if it was allocated, whether the method succeeded,
                // returned early or threw.
                if (pStringBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pStringBuffer);
                }
                if (pTagName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pTagName);
                }
            }
            return iStatus;
        }
        /// <summary>
        /// Both members reuse CfcNexTestErrorCodes values, so they compare directly with the codes
        /// Execute returns.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }

    }
}
