/*
 * Checks whether a device in fastboot mode reports being rooted, and fails only when the device is
 * both rooted and locked. It first runs a separate FastBootQueryLockStatus on the same port and
 * parametric data, then reads that test's ResultReading as the lock state. Next it confirms an ADB
 * interface, opens a hidden window whose handle goes to FastbootGetVar, and reads the "qe"
 * variable. One character of that reply becomes ResultReading and decides between a pass and
 * FastbootPhoneLockedAndRooted.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VFBROO", Name = "FASTBOOT_VERIFY_ROOTED_STATUS", Group = "FASTBOOT", 
        CqaGroup = "reflash", Description = "verifies the unit is rooted")]
    public class FastBootVerifyRootedStatus : Fastboot
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FastBootVerifyRootedStatus()
            : base()
        {
        }

        /// <summary>
        /// Returns SUCCESS when the device is not rooted, or rooted but unlocked;
        /// FastbootPhoneLockedAndRooted when rooted and locked; FastbootExecutionFailed when either
        /// fastboot query fails; FastbootHandleADBFailed when no ADB interface is found; and
        /// UnspecifiedError on an exception inside the try.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            int tcErrorValue = (int)CfcNexTestErrorCodes.FastbootExecutionFailed;

            IntPtr unmanagedString = IntPtr.Zero;

            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            var testMethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, testMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The lock query runs as its own instance but shares parametricdata, so its
            // ResultReading and any message it sets are visible here. The call sits outside the
            // try, so an exception from it is not caught by this method.
            tcErrorValue = (new FastBootQueryLockStatus()).Execute(testname, portNumber,
                             testcommandsharp, ref parametricdata);
            if (tcErrorValue != SUCCESS)
            {
                // A failed lock query is reported with the same getvar message text, and its code
                // is kept in ResultReading.
                string msg = string.Format("getvar fastboot api returned error code {0}", tcErrorValue);
                Logger.LogMessage(LogGroup, testMethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = msg;
                parametricdata.ResultReading = tcErrorValue;
                tcErrorValue = (int)CfcNexTestErrorCodes.FastbootExecutionFailed;
                Logger.LogMessage(LogGroup, testMethodName, "abort...", TraceEventType.Information, AddTimeToLogMessage);
                return tcErrorValue;
            }

            // The lock query's ResultReading must be read now, because the qe reading below
            // overwrites it; a value of 4 is taken to mean locked.
            var isLocked = (parametricdata.ResultReading == 4);

            try
            {
                // Set before any exit inside the try, so every ResultReading stored below, whether
                // an error code or the qe digit, is reported with this flag.
                parametricdata.TestHasVariableResultReading = true;
                PnPDeviceInterface ifc = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (ifc == null || string.IsNullOrEmpty(ifc.PnPDbccName))
                {
                    tcErrorValue = (int)CfcNexTestErrorCodes.FastbootHandleADBFailed;
                    Logger.LogMessage(LogGroup, testMethodName, 
                                      "could not obtain handle to ADB interface", TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), tcErrorValue);
                    parametricdata.ResultReading = tcErrorValue;
                    return tcErrorValue;
                }
#pragma warning disable 0618
                var w32 = new DummyWindow();
#pragma warning restore 0618
                var cp = new CreateParams
                             {
                                 Caption = portNumber.ToString()
                             };
                w32.CreateHandle(cp);
                w32.PnPPortNumber = portNumber;
                w32.test = this;
                w32.Logger = Logger;
                w32.LogGroup = LogGroup;
                w32.LogMethodName = testMethodName;

                var fbClass = SetProductAttributes.FastBootClass;
                // Released in finally. The lock query runs before this allocation, so nothing is
                // held if the query fails.
                unmanagedString = Marshal.StringToHGlobalAnsi("qe");
                var buf = new StringBuilder(256);
                tcErrorValue = FastbootGetVar(unmanagedString, buf, fbClass, w32.Handle, _myDevice);
                w32.DestroyHandle();
                if (tcErrorValue != SUCCESS)
                {
                    var msg = string.Format("getvar fastboot api returned error code {0}", tcErrorValue);
                    Logger.LogMessage(LogGroup, testMethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    parametricdata.ResultReading = tcErrorValue;
                    tcErrorValue = (int)CfcNexTestErrorCodes.FastbootExecutionFailed;
                    return tcErrorValue;
                }

                // Uses only the character at index 3 of the reply. A reply shorter than four
                // characters, or a non-numeric character at that position, throws and ends as
                // UnspecifiedError.
                var qefield = buf.ToString().Substring(3, 1);
                parametricdata.ResultReading = Double.Parse(qefield);
                // Any character other than "0", for example "1" or "2", counts as rooted, and the
                // outcome then depends on the lock state.
                if (qefield != "0")
                {
                    if (isLocked)
                    {
                        Logger.LogMessage(LogGroup, testMethodName, string.Format("phone is locked and rooted (qe={0})", qefield),
                            TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.FastbootPhoneLockedAndRooted;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), tcErrorValue);
                    }
                    else
                    {
                        // A rooted but unlocked device still passes, because tcErrorValue keeps
                        // the SUCCESS returned by getvar.
                        Logger.LogMessage(LogGroup, testMethodName, string.Format("phone is unlocked and rooted (qe={0})", qefield),
                            TraceEventType.Information, AddTimeToLogMessage);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, testMethodName, string.Format("phone is not rooted (qe={0})", qefield),
                            TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string Message = string.Format("Exception Message {0}, Stack Trace {1}",
                                               ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, Message, TraceEventType.Error, AddTimeToLogMessage);
                tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;
                parametricdata.ErrorMessage = ex.Message;
                // ResultReading now holds the error code, replacing whatever the lock query or the
                // qe parse left there.
                parametricdata.ResultReading = tcErrorValue;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                if (unmanagedString != IntPtr.Zero)
                    Marshal.FreeHGlobal(unmanagedString);
            }

            return tcErrorValue;
        }
    }
}
