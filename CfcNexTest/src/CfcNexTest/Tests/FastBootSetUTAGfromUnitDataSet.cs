/*
 * Writes one utag to the device on a port by sending the fastboot OEM command "config <name>
 * <value>". The value comes from a unit-data-set field whose name the recipe gives. Execute
 * requires both the tag name and the field name, reads the field and rejects an empty value. Only
 * then does it check for an ADB interface, create a hidden window for the native call and hand the
 * command to FastbootOEM. A nonzero native status is kept in ResultReading while the test returns
 * its own error code. The finally block logs the exit and frees any unmanaged strings.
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
    [Test(Code = "FBSUUD",
        Name = "FASTBOOT_SET_UTAG_FROM_UNIT_DATA_SET",
        Group = "FASTBOOT",
        CqaGroup = "reflash",
        Description = "sets utag value from unit data set")]

    public class FastBootSetUTAGfromUnitDataSet : Fastboot
    {
        /// <summary>
        /// Used only as the first word after config in the command text.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag name")]
        public string TagName
        { get; set; }

        /// <summary>
        /// The name of the unit-data-set field whose value is written; for example, TagName mytag
        /// with a field holding ABC123 sends "config mytag ABC123".
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag name")]
        public string UnitDataSetElement
        { get; set; }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// The initializer runs in this class's constructor, so log entries are grouped under
        /// FastBootSetUTAGfromUnitDataSet.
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

            // Both pointers start at IntPtr.Zero so finally frees only what was allocated.
            IntPtr pTagName = IntPtr.Zero;
            IntPtr pStringBuffer = IntPtr.Zero;

            try
            {
                // Set before any check, so even early error returns carry the flag.
                parametricdata.TestHasVariableResultReading = true;

                // The two parameters are checked in order, each with its own code, so a recipe
                // missing both reports only SetUTagFromUnitDataSetNoTagName.
                if (string.IsNullOrEmpty(TagName))
                {
                    iStatus = (int)CfcNexTestErrorCodes.SetUTagFromUnitDataSetNoTagName;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("TagName is not set at recipe"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                if (string.IsNullOrEmpty(UnitDataSetElement))
                {
                    iStatus = (int)CfcNexTestErrorCodes.SetUTagFromUnitDataSetNoUnitDataSetElement;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("UnitDataSetElement is not set at recipe"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                string utagValue = string.Empty;

                // A non-Success status from the lookup is returned unchanged, before any device
                // work.
                iStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetElement,
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out utagValue);
                if (iStatus != (int)CfcNexTestErrorCodes.Success)
                    return iStatus;

                // A field that exists but holds an empty string fails here with
                // TagValueParamEmptyStringBlank.
                if (utagValue.Length <= 0)
                {
                    iStatus = (int)CfcNexTestErrorCodes.TagValueParamEmptyStringBlank;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("Invalid value for utag {0}", TagName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                string oemCommand = string.Format("config {0} {1}", TagName, utagValue);

                // Checked only after the value is resolved, so recipe and unit-data errors are
                // reported first.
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
                // SetUTagFromUnitDataSetWriteApiReturnedBad; on success the native 0 is returned.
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
                // Any exception is reported as UnknownException with ex.Message as the error text.
                iStatus = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Each pointer is freed only if it was allocated, on every exit path.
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
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }
    }
}
