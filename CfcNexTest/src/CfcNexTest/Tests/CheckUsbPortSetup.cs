/*
 * Four setup tests that each return a CfcNexTestErrorCodes value as an int and record failures in
 * parametricdata. The combined USB test builds the USB 2.0 and USB 1.1 tests itself and copies its
 * context into each with UpdateFrom. It hands both the same ref parametricdata, so a child's
 * ErrorMessage reaches the caller. Each USB check reads one registry value whose name is built
 * from the port number, and fails if that value is null or empty. The dongle test guards a single
 * proxy check with a static lock and the PkiDongleValidationComplete flag so that a pass is not
 * repeated. Every Execute logs enter and exit, and turns an exception from its try block into
 * UnknownError.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Runs the USB 2.0 check first and the USB 1.1 check only if it passes. The first failure code
    /// is returned.
    /// </summary>
    [Test(Code = "CKUSBS", Name = "CHECK_USB_PORT_SETUP", Group = "SETUP",
        CqaGroup = "Cfc Verification", Description = "Check whether nextest usb port setup is available for usb1.1 and usb2.0")]
    public class CheckUsbPortSetup : BaseTest
    {
        /// <summary>
        /// A field initializer runs inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType is this class; the log group is the text
        /// CheckUsbPortSetup.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }
 
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // This is evaluated inside Execute, so methodname is the text Execute in every log
            // line of this call.
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, true);
            int rc = (int)CfcNexTestErrorCodes.Success;

            try
            {
                // A fresh child instance is made on every run, so nothing carries over between
                // runs in the child's instance fields.
                CheckUsb20PortSetup usb20PortSetup = new CheckUsb20PortSetup();
                // Passes this test's context to the child test so that it runs with the same
                // station data.
                usb20PortSetup.UpdateFrom(this);
                // parametricdata is passed on by ref, so any ErrorMessage the child writes lands
                // in the struct the caller passed in.
                rc = usb20PortSetup.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Only Success continues. Any other code, such as the USB 2.0 missing-value code
                // or UnknownError, is returned as it is, and the USB 1.1 check never runs.
                if (rc == (int)CfcNexTestErrorCodes.Success)
                {
                    CheckUsb11PortSetup usb11PortSetup = new CheckUsb11PortSetup();
                    usb11PortSetup.UpdateFrom(this);
                    // When both checks pass, the result is the Success from USB 1.1. When only USB
                    // 1.1 fails, its code and its message are what the caller sees.
                    rc = usb11PortSetup.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (Exception ex)
            {
                // Each child turns exceptions from its own try block into UnknownError, so an
                // exception reaches this catch only from code outside those blocks, such as
                // construction, UpdateFrom or the logging calls.
                Logger.LogMessage(LogGroup, methodname, $"{methodname}, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message goes to parametricdata; the stack trace is kept in
                // the log alone.
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // finally runs on every exit path, so the exit line is logged even after an
                // exception.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, true);
            }

            return rc;
        }
    }

    /// <summary>
    /// Passes when the USB 2.0 sequencer key has a non-empty PathPrefix value for this port number,
    /// for example PathPrefix3 for port 3.
    /// </summary>
    [Test(Code = "CKUSB2", Name = "CHECK_USB20_PORT_SETUP", Group = "SETUP",
        CqaGroup = "Cfc Verification", Description = "Check whether nextest usb port setup is available for usb2.0")]
    public class CheckUsb20PortSetup : BaseTest
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, true);
            int rc = (int)CfcNexTestErrorCodes.Success;
            // This is the USB 2.0 sequencer key; the USB 1.1 test reads the same path without the
            // 20 suffix.
            string nextestsequencer = @"SOFTWARE\Pritatro\NexTest\CUsbCSequencer20";

            try
            {
                // portNumber is not range-checked: port 0 gives PathPrefix0 and -1 gives
                // PathPrefix-1, and each is looked up like any other name.
                string pathprefix = $"PathPrefix{portNumber}";
                string pathprefixvalue = RegistryHelper.ReadRegistryItem(nextestsequencer, pathprefix);
                // Null and empty both fail, so a missing value and a value set to an empty string
                // give the same code. A value made only of spaces passes.
                if (String.IsNullOrEmpty(pathprefixvalue))
                {
                    string message = $"unable to read registry entry {pathprefix} in path {nextestsequencer}";
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    // The caller gets the full message naming both the value and the key, unlike
                    // the catch below, which stores only ex.Message.
                    parametricdata.ErrorMessage = message;
                    // The error code is the same for every port number, even though the registry
                    // value name depends on the port.
                    rc = (int)CfcNexTestErrorCodes.NexTestRegistryPort1UsbPathPrefixValueMissing;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, $"{methodname}, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, true);
            }

            // Success is returned whenever the value exists; only its presence is checked, not its
            // content.
            return rc;
        }
    }

    /// <summary>
    /// The same check as the USB 2.0 test, but against the USB 1.1 sequencer key.
    /// </summary>
    [Test(Code = "CKUSB1", Name = "CHECK_USB10_SETUP", Group = "SETUP",
        CqaGroup = "Cfc Verification", Description = "Check whether nextest usb port setup is available for usb1.1")]
    public class CheckUsb11PortSetup : BaseTest
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int rc = (int)CfcNexTestErrorCodes.Success;
            // This key has the same path as the USB 2.0 key, without the 20 suffix.
            string nextestsequencer = @"SOFTWARE\Pritatro\NexTest\CUsbCSequencer";

            try
            {
                string pathprefix = $"PathPrefix{portNumber}";
                string pathprefixvalue = RegistryHelper.ReadRegistryItem(nextestsequencer, pathprefix);
                if (String.IsNullOrEmpty(pathprefixvalue))
                {
                    string message = $"unable to read registry entry {pathprefix} in path {nextestsequencer}";
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    // This code differs from the USB 2.0 code, so the caller can tell which of the
                    // two checks failed.
                    rc = (int)CfcNexTestErrorCodes.NexTestRegistryUsb11PathPrefixValueMissing;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, $"{methodname}, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rc;
        }
    }

    /// <summary>
    /// Checks the signing dongle once. After the first pass, every later run on any station reports
    /// skipped with Success.
    /// </summary>
    [Test(Code = "CKPKID", Name = "CHECK_PKI_DONGLE", Group = "SETUP",
       CqaGroup = "Cfc Verification", Description = "Check whether pki dongle is working")]
    public class CheckPkiDongle : BaseTest
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }
        /// <summary>
        /// This is a static lock, so all instances of this test on all station threads share it.
        /// </summary>
        static readonly object _checkpkidonglelock = new object();

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // rc starts as UnknownError, but every path out of the try either sets it or returns
            // its own code.
            int rc = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                //skip since we have already completed
                if (PkiDongleValidationComplete)
                {
                    // ResultReading is set to the skip value only on the two skip paths. A first
                    // successful pass leaves it as the caller passed it.
                    parametricdata.ResultReading = (double)PreConditionEnum.TestSkipped;
                    Logger.LogMessage(LogGroup, methodname, "check pki dongle passed previously, skipping", TraceEventType.Information, AddTimeToLogMessage);
                    // Returning from inside the try still runs the finally, so the exit line is
                    // logged.
                    return (int)CfcNexTestErrorCodes.Success;
                }

                // The lock is held across the proxy call, so other stations wait for the whole
                // check to finish rather than starting their own.
                lock (_checkpkidonglelock)
                {   //lock requried when multiple next stations are active instantiating multiple object of this test class
                    // This is rechecked inside the lock because another station may have completed
                    // validation while this one was waiting.
                    if (PkiDongleValidationComplete)
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.TestSkipped;
                        Logger.LogMessage(LogGroup, methodname, "check pki dongle passed previously, skipping", TraceEventType.Information, AddTimeToLogMessage);
                        return (int)CfcNexTestErrorCodes.Success;
                    }

                    // A new proxy is created for every attempt that gets this far.
                    CfcNexTest.PkiAccess.PkiServiceProxy pkiserviceproxy = CfcNexTest.PkiAccess.PkiServiceProxy.CreatePkiServiceProxy();
                    // A failure leaves PkiDongleValidationComplete unset, so the dongle is checked
                    // again on the next run.
                    if (!pkiserviceproxy.CheckPkiDongle())
                    {
                        Logger.LogMessage(LogGroup, methodname, $"check pki dongle failed", TraceEventType.Error, AddTimeToLogMessage);
                        rc = (int)CfcNexTestErrorCodes.PkiServiceAccessFailure;
                        // The stored message is the name of the enum member, here
                        // PkiServiceAccessFailure, rather than a description.
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                        return rc;
                    }

                    Logger.LogMessage(LogGroup, methodname, "check pki dongle passed", TraceEventType.Information, AddTimeToLogMessage);
                    // The flag is set only after a successful check, which is what makes later
                    // runs skip.
                    PkiDongleValidationComplete = true;
                    // This is the only place where a successful dongle check sets the result.
                    rc = (int)CfcNexTestErrorCodes.Success;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, $"{methodname}, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // This is reached after a pass inside the lock or after the catch. The early returns
            // leave through the finally before this point.
            return rc;
        }
    }
}
