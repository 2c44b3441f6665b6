/*
 * Reads the device's imei variable over fastboot and records it as either an IMEI or an MEID in
 * CurrentPhoneIdentifiers, and reports whether the value was a default one. Execute first checks
 * that an ADB interface exists for the port. It then creates a temporary window handle and passes
 * it to Fastboot.FastbootGetVar, together with an unmanaged ANSI copy of the variable name and a
 * 256-capacity buffer. The finally block classifies Imei whether or not the read succeeded: empty
 * or zeroed values set both identifiers to zeros, values starting with "99" go to the MEID fields
 * (all values do when AlwaysTreatAsMeidValue is set), and the rest go to the IMEI fields. On
 * success ResultReading becomes DEFAULT_DATA or FALLOUT_DATA, the values behind the DefaultIMEI
 * and NonDefaultIMEI preconditions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// queries the imei/meid of the unit and set the condition
    /// </summary>
    [Test(Code = "FBQYIM", Name = "FASTBOOT_QUERY_IMEIMEID_CONDITION", Group = "FASTBOOT", CqaGroup = "reflash", Description = "queries the imei/meid of the unit and set the condition")]
    public class FastBootQueryImeiMeidCondition : Fastboot
    {
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor here, and DeclaringType.Name gives this class's name as the log group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Holds the upper-cased fastboot value, or the hex MEID plus checksum after a DMEID
        /// conversion; it is reset to empty at the start of each Execute.
        /// </summary>
        public string Imei { get; set; }

        /// <summary>
        /// Each member equals a ResultReading code set in Execute, so downstream conditions can
        /// match on the DEFAULT_DATA or FALLOUT_DATA reading written on success.
        /// </summary>
        [PreCondition]
		public enum PreConditionEnum
		{
			TestPassed = TEST_PASSED,
            TestFailed = TEST_FAILED,
			TestSkipped = TEST_SKIPPED,
			DefaultIMEI = DEFAULT_DATA,
			NonDefaultIMEI	= FALLOUT_DATA
		}

        [TestParameter(DefaultValue = "false", Description = "treat read value as MEID always")]
        public bool AlwaysTreatAsMeidValue { get; set; }

        [TestParameter(DefaultValue = "false", Description = "if DMEID value found convert to MEID")]
        public bool ConvertToMEIDIfDMEID { get; set; }

        /// <summary>
        /// entry point for the test
        /// </summary>
        /// <param name="testname">name of test</param>
        /// <param name="portNumber">device port number</param>
        /// <param name="testcommandsharp">testcommandsharp object</param>
        /// <param name="parametricdata">returned test status</param>
        /// <returns>test pass/fail/skip</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
			_myDevice = new IsMyDevice(IsMyFastbootDevice);
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = SUCCESS;
            // Starts as IntPtr.Zero so the finally block frees the unmanaged name only if it was
            // allocated.
            IntPtr var_name_ptr = IntPtr.Zero;
            Imei = string.Empty;

            try
            {
                PnPDeviceInterface pnpDeviceIface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                // A missing interface or an empty device name returns AdbInterfaceNotFound before
                // any fastboot call; the finally block still runs, and because Imei is empty it
                // stores zero identifiers without touching ResultReading.
                if ((pnpDeviceIface == null) || (string.IsNullOrEmpty(pnpDeviceIface.PnPDbccName)))
                {
                    testResult = (int)CfcNexTestErrorCodes.AdbInterfaceNotFound;
                    Logger.LogMessage(LogGroup, MethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }
                DummyWindow dummyWindow = new DummyWindow();
                System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
                createParams.Caption = portNumber.ToString();
                // The handle is created with the port number as caption, passed to FastbootGetVar,
                // and destroyed as soon as that call returns.
                dummyWindow.CreateHandle(createParams);
                dummyWindow.PnPPortNumber = portNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = LogGroup;
                dummyWindow.LogMethodName = MethodName;
                int fast_boot_class = SetProductAttributes.FastBootClass;
                // The native call takes an unmanaged ANSI string, which the finally block releases
                // with FreeHGlobal.
                var_name_ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi("imei");
                // Receives the variable's value; 256 is the capacity offered to the native call.
                StringBuilder var_value = new StringBuilder(256);
                testResult = Fastboot.FastbootGetVar(var_name_ptr, var_value, fast_boot_class, dummyWindow.Handle, _myDevice);
                dummyWindow.DestroyHandle();
                if (testResult != SUCCESS)
                {
                    string errMsg = String.Format("getvar fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, MethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    parametricdata.ResultReading = TEST_FAILED;
                    // ResultReading is already TEST_FAILED, so the finally block only zeroes the
                    // identifiers and leaves the reading alone.
                    testResult = (int)CfcNexTestErrorCodes.QueryVarEnterFastbootFailed;
                    return testResult;
                }
                Imei = var_value.ToString().ToUpper();
                Logger.LogMessage(LogGroup, MethodName, String.Format("Imei/Meid in Fastboot mode is <{0}>", Imei), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string exceptionInfo = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ResultReading = TEST_FAILED;
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Treats as default an empty value, or one whose first IMEI_COMPARE_LENGTH
                // characters equal the fourteen-zero string; the Length check keeps Substring from
                // throwing on shorter values.
                if (string.IsNullOrEmpty(Imei) || ((Imei.Length >= CfcNexTestConstants.IMEI_COMPARE_LENGTH) && Imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00000000000000")))
                {
                    CurrentPhoneIdentifiers.PhoneImei = "000000000000000";
                    CurrentPhoneIdentifiers.PhoneMeid = "000000000000000";
                    // Writes DEFAULT_DATA only after a successful read, so an error reading set
                    // earlier is never overwritten.
                    if (testResult == SUCCESS)
                        parametricdata.ResultReading = DEFAULT_DATA;
                }
                else
                {
                    if (Imei.StartsWith("99") || AlwaysTreatAsMeidValue)
                    {
                        if ((Imei.Length == 18) && (ConvertToMEIDIfDMEID))
                        {
                            // Splits the 18-digit decimal DMEID into a 10-digit part printed as at
                            // least 8 hex digits and an 8-digit part printed as at least 6. For
                            // example, "256691404900000002" (with AlwaysTreatAsMeidValue set)
                            // gives 2566914049 → "99000001" and 2 → "000002", so hexMeid is
                            // "99000001000002".
                            string hexMeid = (Convert.ToInt64(Imei.Substring(0, 10)).ToString("X8") + Convert.ToInt64(Imei.Substring(10, 8)).ToString("X6"));
                            string luhnChecksum = "";
                            // Computes a Luhn check digit only when the hex form starts with "99"
                            // and has MEID_COMPARE_LENGTH characters; otherwise luhnChecksum stays
                            // empty and hexMeid is stored alone.
                            if (hexMeid.StartsWith("99") && hexMeid.Length == CfcNexTestConstants.MEID_COMPARE_LENGTH)
                            {
                                CfcTestUtilities.CalculateLuhnChecksum(hexMeid, out luhnChecksum);
                            }

                            Logger.LogMessage(LogGroup, MethodName, String.Format("Converted DMEID {0} to Hex MEID {1}, Checksum {2}", Imei, hexMeid, luhnChecksum), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            Imei = hexMeid + luhnChecksum;
                            Logger.LogMessage(LogGroup, MethodName, String.Format("Converted to final Hex MEID {0}", Imei), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        }
                        CurrentPhoneIdentifiers.PhoneMeid = Imei;
                        // Fills the scanned MEID from the device only when none is set yet, so a
                        // value supplied earlier is kept.
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                            CurrentPhoneIdentifiers.ScannedMeid = Imei;
                    }
                    else
                    {
                        CurrentPhoneIdentifiers.PhoneImei = Imei;
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                            CurrentPhoneIdentifiers.ScannedImei = Imei;
                    }

                    if (testResult == SUCCESS)
                        parametricdata.ResultReading = FALLOUT_DATA;
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Releases the name last, after every use of it in the try block; this also
                // happens on the early returns and after a caught exception.
                if (var_name_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(var_name_ptr);
            }
            return testResult;
        }
    }
}
