/*
 * Waits, for up to a set timeout, until one USB interface type leaves a port, and offers one test
 * step per interface type plus a generic step where the type is a parameter. Each derived Execute
 * writes per-run state into inherited instance properties, then calls the base Execute, which
 * reads them. That state is the log group, the interface type and the timeout. The base sends one
 * WaitForRemoval command and turns its result into a test code: zero passes through, and any other
 * value becomes ERR_TEST_STEP_FAILED. A command exception gives ERR_EXCEPTION_TEST_COMMAND, and
 * any other exception gives ERR_EXCEPTION. Every derived step redeclares the timeout with a 120000
 * ms default and has the same two precondition values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Shared body for the interface-removal steps. Subclasses set LogGroup, and most also set
    /// InterfaceType, before calling this Execute. They override the timeout only to give it their
    /// own parameter default.
    /// </summary>
    public class WaitForInterfaceRemovalBase : BaseTest
    {
        /// <summary>
        /// An instance property rather than the static field other steps use, so each subclass can
        /// set its own group on the shared base. The base never assigns it, so it stays null until
        /// a derived Execute sets it.
        /// </summary>
        public string LogGroup { get; set; }
        /// <summary>
        /// Virtual so each derived step can redeclare it with its own TestParameter default and
        /// description.
        /// </summary>
        virtual public int RemovalTimeoutInMilliSeconds { get; set; }
        /// <summary>
        /// If no subclass or parameter sets it, it holds the enum's zero value, which the base then
        /// passes to the removal command.
        /// </summary>
        virtual public PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; }
        /// <summary>
        /// On success, returns the command's zero status unchanged. Any nonzero command result
        /// becomes ERR_TEST_STEP_FAILED, and the raw value appears only in the log.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // GetCurrentMethod here resolves to this base method, so the name logged is "Execute"
            // whichever step is running.
            String functioname = MethodBase.GetCurrentMethod().Name;
            // Logged outside the try, before any failure can occur, so every run shows an
            // "enter..." line paired with the "exit..." from the finally block.
            Logger.LogMessage(LogGroup, functioname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Every path below assigns returnStatus before the final return: the command result in
            // the try or a code in each catch. So callers never see this starting value.
            int returnStatus = (int)CfcNexTestErrorCodes.ERR_GENERIC_UNKNOWN;
            // Set before the try so the catch blocks have a name to log even if the failure
            // happens before Enum.GetName runs.
            String interfaceName = "unknown";
            // The try covers the name lookup and logging as well as the command, so a failure in
            // any of them is turned into a status code.
            try
            {
                // Enum.GetName returns null for a value with no enum member, and String.Format
                // then prints an empty name in the log text.
                interfaceName = Enum.GetName(typeof(PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE), InterfaceType);                
                // The timeout is logged before the command runs. A run that ends in an exception
                // still shows which value was in force.
                Logger.LogMessage(LogGroup, functioname, String.Format("using timeout value of {0} milliseconds",RemovalTimeoutInMilliSeconds), TraceEventType.Information, AddTimeToLogMessage);
                // The same timeout value is passed for both timeout arguments of the removal
                // command.
                returnStatus = (new testcommandsharp.WaitForRemoval().Execute(portNumber, InterfaceType, RemovalTimeoutInMilliSeconds, RemovalTimeoutInMilliSeconds));
                // Zero is the only result treated as success. Any other value, positive or
                // negative, takes the failure branch.
                if (returnStatus != 0)
                {
                    // With the NETWORK type and a result of 5, this logs "wait for NETWORK removal
                    // failed, return value 5".
                    Logger.LogMessage(LogGroup, functioname, String.Format("wait for {0} removal failed, return value {1}", interfaceName, returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    // Unlike the catch blocks, this branch leaves parametricdata.ErrorMessage
                    // untouched. The report carries only the status code, and the detail is in the
                    // log.
                    returnStatus = (int)CfcNexTestErrorCodes.ERR_TEST_STEP_FAILED;
                }
                else
                {
                    Logger.LogMessage(LogGroup, functioname, "wait for removal success", TraceEventType.Information, AddTimeToLogMessage);                    
                }
            }
            catch (TestCommandException tce)
            {
                // Only the exception message goes into the report. The stack trace goes to the log
                // only.
                parametricdata.ErrorMessage = tce.Message;
                // A separate code from the ERR_EXCEPTION set for other exceptions, so the report
                // shows whether the command layer itself raised the failure.
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION_TEST_COMMAND;
                // If the exception was raised by Enum.GetName, interfaceName was never reassigned
                // and this line prints "unknown".
                Logger.LogMessage(LogGroup, functioname, String.Format("wait for {0} interface removal failed, TestCommandException raised",interfaceName), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any exception type other than TestCommandException lands here, including
                // exceptions thrown by the logger inside the try.
                Logger.LogMessage(LogGroup, functioname, String.Format("wait for {0} interface removal failed, Exception raised",interfaceName), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
                // Only the message is copied into the report, and the stack trace goes only to the
                // log, as with command exceptions.
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION;
            }
            finally
            {
                // Runs after either catch and after a normal try, so "exit..." is logged exactly
                // once per call.
                Logger.LogMessage(LogGroup, functioname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }            
            return returnStatus;
        }
    }

    /// <summary>
    /// Generic variant: the interface type comes from the test parameter, NETWORK by default,
    /// unlike the fixed-type steps below.
    /// </summary>
    [Test(Code="WFINRM", Name="WAIT_FOR_INTERFACE_REMOVAL", Group="ENUMERATION", CqaGroup= "Power Up", Description="Wait for to device to de-enumerate")]
    public class WaitForInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        /// <summary>
        /// 120000 ms is two minutes. The base passes that value as both timeout arguments of the
        /// removal command.
        /// </summary>
        [TestParameter(DefaultValue="120000",Description="time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Overridden only to attach a default. The subclasses below overwrite InterfaceType in
        /// Execute, so they do not expose this parameter.
        /// </summary>
        [TestParameter(DefaultValue = "NETWORK", Description = "interface type to wait for")]
        public override PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; } 

        /// <summary>
        /// Unlike the fixed-type steps, this one never writes InterfaceType. The base therefore
        /// uses whatever value the parameter holds, NETWORK by default.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            // Assigned on every run to this class's name, so the base logs under this step's
            // group.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;            
            // The base's status is returned unchanged, so this step reports the same codes as the
            // base.
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        /// <summary>
        /// These two precondition values, 0 and 3, are the same in every step declared in this
        /// file.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }        
    }

    /// <summary>
    /// Fixes the interface type to ADB, so the step waits for the ADB interface whatever the
    /// parameter set says.
    /// </summary>
    [Test(Code = "WFADRM", Name = "WAIT_FOR_ADB_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as adb interface")]
    public class WaitForAdbInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// LogGroup and then InterfaceType are written on every call before the base runs, so
        /// values left by an earlier run are replaced.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Must be set before base.Execute, which reads InterfaceType. Any configured value is
            // overwritten on every run.
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WFBIRM", Name = "WAIT_FOR_FASTBOOT_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate from fastboot mode")]
    public class WaitForFastbootInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Assigns ADB, the same interface type WaitForAdbInterfaceRemoval uses, so the two steps
        /// send the same removal command and differ only in log group and test code.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Assigned before base.Execute, as in the other fixed-type steps.
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WFNTRM", Name = "WAIT_FOR_NETWORK_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as network interface")]
    public class WaitForNetworkInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// NETWORK matches the generic step's default, but here it is fixed in code, so a
        /// configured interface type has no effect.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Assigned before base.Execute, which reads InterfaceType; any configured value is
            // replaced.
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WFQBRM", Name = "WAIT_FOR_QCOM_BLANK_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as qcom blank interface")]
    public class WaitForQcomBlankFlashInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Waits on the QCOM_BLANK_FLASH interface type, which is assigned just before the base
        /// call on every run.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WFDIRM", Name = "WAIT_FOR_DIAGNOSTIC_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as diagnostic interface")]
    public class WaitForDiagnosticInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Waits on the DIAGNOSTIC interface type. As in the other fixed-type steps, the base reads
        /// the value only after this override has written it.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WFATRM", Name = "WAIT_FOR_AT_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as at interface")]
    public class WaitForATInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Waits on the AT interface type. Its timeout comes from this class's own redeclared
        /// parameter with the 120000 ms default.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.AT;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }


    [Test(Code = "WFMORM", Name = "WAIT_FOR_MODEM_INTERFACE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as modem interface")]
    public class WaitForModemInterfaceRemoval : WaitForInterfaceRemovalBase
    {
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public override int RemovalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Waits on the MODEM interface type. As with every step here, a nonzero command result is
        /// reported as ERR_TEST_STEP_FAILED, not as the raw value.
        /// </summary>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
