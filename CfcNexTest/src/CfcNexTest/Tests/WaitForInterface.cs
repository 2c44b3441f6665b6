/*
 * Provides a family of test steps that each wait for the handset on a port to enumerate with one
 * interface type. WaitForInterfaceArrivalBase holds the shared flow: a subclass sets LogGroup and
 * InterfaceType, then calls its Execute, which passes port, type and timeout to the
 * WaitForDeviceArrival helper and maps the outcome to NO_FAILURE, WaitForArrivalFailed or
 * UnhandledExceptionError. Most subclasses only fix the interface type and declare a timeout
 * parameter, while the generic one also exposes the type as a parameter. The fastboot step reuses
 * the adb wait and then polls the shared device manager until the device's interfaces have the
 * expected fastboot shape or time runs out.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PnPDeviceManagement;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Shared body for the single-interface waits. Subclasses must set LogGroup and InterfaceType
    /// before calling Execute.
    /// </summary>
    public class WaitForInterfaceArrivalBase : BaseTest
    {
        /// <summary>
        /// Null until a subclass assigns it. Each subclass sets it from the declaring type of its
        /// own Execute method.
        /// </summary>
        public string LogGroup { get; set; }

        /// <summary>
        /// The timeout is virtual so that each subclass can attach its own TestParameter default to
        /// it.
        /// </summary>
        public virtual int ArrivalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// This is virtual for the same reason. Only the generic WaitForInterfaceArrival exposes it
        /// as a parameter. The other subclasses assign it in code, so any configured value is
        /// replaced.
        /// </summary>
        public virtual InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; }
        /// <summary>
        /// Makes one call to the helper with no retry of its own. Any retrying is left to callers
        /// such as the fastboot step.
        /// </summary>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Never returned as it stands: the try assigns it from the helper, and both catch
            // blocks overwrite it.
            int result = (int)CfcNexTestErrorCodes.UnknownError;
            // This stays "unknown" if an exception occurs before the name lookup, so the catch
            // logs always have some text.
            string interfaceName = "unknown";

            try
            {
                // Enum.GetName returns null for a value that is not a defined member, and the name
                // then logs as empty.
                interfaceName = Enum.GetName(typeof(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE), InterfaceType);
                Logger.LogMessage(LogGroup, methodname, string.Format("using timeout value of {0} milliseconds, interface is {1}", ArrivalTimeoutInMilliSeconds, interfaceName), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // A new helper is created on every call, so no helper state carries over between
                // runs.
                var WaitForDeviceArrival = new WaitForDeviceArrival();
                // The same timeout is passed for both timeout arguments of the helper.
                result = WaitForDeviceArrival.Execute(portNumber, InterfaceType, ArrivalTimeoutInMilliSeconds, ArrivalTimeoutInMilliSeconds);
                // On this path neither ErrorMessage nor ResultReading is written, so the
                // parametric data keeps whatever it already held.
                if (result != (int)eTestErrorCode.NO_FAILURE)
                {
                    // The helper's code is replaced with -7739991, so the value logged on the next
                    // line is always -7739991.
                    result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                    Logger.LogMessage(LogGroup, methodname, string.Format("wait for {0} arrival failed, return value {1}", interfaceName, result), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("wait for arrival success"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (TestCommandException tex)
            {
                // A TestCommandException is folded into the same code as a failed wait, and only
                // its message tells the two apart.
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for {0} interface arrival failed, TestCommandException raised", interfaceName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("TestCommandException Message {0}, Stack Trace {1}", tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for {0} interface arrival failed, Exception raised", interfaceName), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions of any other kind are the only way this method returns the unhandled
                // code.
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Logs under the same LogGroup as the enter message, since nothing in this method
                // changes it.
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }
    }

    /// <summary>
    /// The generic variant: both the timeout and the interface type come from test parameters.
    /// </summary>
    [Test(Code = "WFINAR",
    Name = "WAIT_FOR_INTERFACE_ARRIVAL",
    Group = "ENUMERATION",
    CqaGroup = "Power Up",
    Description = "Wait for to device to enumerate")]
    public class WaitForInterfaceArrival : WaitForInterfaceArrivalBase
    {
        /// <summary>
        /// Each step declares its own nested PreConditionEnum with its PreCondition attribute. This
        /// code never reads it.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };


        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Unlike its siblings, this step leaves InterfaceType as configured, with NETWORK as the
        /// default value.
        /// </summary>
        [TestParameter(DefaultValue = "NETWORK", Description = "interface type to wait for")]
        public override InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; }
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // LogGroup has to be set before base.Execute, because the base logs with it from its
            // first line.
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
        

    }


    /// <summary>
    /// Fixes the interface to ADB. WaitForFastBootInterfaceArrival derives from this class and
    /// reuses its Execute.
    /// </summary>
    [Test(Code = "WFADAR",
    Name = "WAIT_FOR_ADB_INTERFACE_ARRIVAL",
    Group = "ENUMERATION", 
    CqaGroup="Power Up",
    Description = "Wait for to device to enumerate as adb interface")]
    public class WaitForAdbInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

       /// <summary>
       /// WaitForFastBootInterfaceArrival declares no timeout of its own and uses this property as
       /// its overall limit.
       /// </summary>
       [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        /// <summary>
        /// Besides setting the type, this resets LogGroup to this class's name, which also happens
        /// when the fastboot step calls it.
        /// </summary>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            
            // The interface type is fixed here and is not a test parameter.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    /// <summary>
    /// Derives from the adb step because fastboot detection begins with an ordinary adb arrival
    /// wait.
    /// </summary>
    [Test(Code = "WFFBAR",
    Name = "WAIT_FOR_FASTBOOT_INTERFACE_ARRIVAL",
    Group = "ENUMERATION",
    CqaGroup = "Power Up",
    Description = "Wait for to device to enumerate as fastboot mode")]
    public class WaitForFastBootInterfaceArrival : WaitForAdbInterfaceArrival
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

        /// <summary>
        /// With the default false, any device that has an adb interface with a configuration name
        /// and no network interface is accepted.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "Check Interface Descriptor Name or not")]
        public bool BoolCheckInterfaceDescriptorName { get; set; }


        /// <summary>
        /// Example with the 120000 default: adb arrives at 20 s, but the device first shows adb
        /// plus network. Polls then run at 20, 22.5, 25 s and so on, and once only adb remains, for
        /// example at 35 s, the step returns NO_FAILURE. If the composite shape lasts past 120 s,
        /// it returns DeviceEnumeratedAsCompositeAdb.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Set before the enter log so that this message carries the fastboot class name.
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;

            // The outer loop repeats the adb arrival wait until a fastboot-like device is accepted
            // or the stopwatch passes the timeout.
            int result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
            // Started once before both loops, so the outer and inner loops share one deadline.
            var sw = new Stopwatch();
            sw.Start();
            // The outer loop only actually repeats when the adb wait itself fails. After the inner
            // loop ends, by success or timeout, the outer condition ends the loop too. There is no
            // sleep here, because the base wait already blocks.
            do
            {
                // Each call can itself wait up to the full timeout. With the 120000 default, one
                // call near the deadline can take the total to about 240000 ms.
                result = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (result == (int)eTestErrorCode.NO_FAILURE)
                {
                    //in fastboot detection cfc expect adb and not network port arrive
                    do
                    {
                        // The device is fetched again on every pass because its set of interfaces
                        // can change between polls.
                        var device = testcommandclass.MyManager.GetDevice(portNumber);
                        // Marks failure, but the null-conditional lookups below then give null
                        // interfaces and reach the final else branch, so a missing device is
                        // retried after the pause.
                        if (device == null)
                        {
                            result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                        }

                        var interfaceAdb = device?.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                        var interfaceNetwork = device?.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);

                        // The device is accepted only with an adb interface whose configuration
                        // name is non-empty and with no network interface.
                        if ((interfaceAdb != null) && !string.IsNullOrEmpty(interfaceAdb.UsbConfiguration.Name) && interfaceNetwork == null)
                        {
                            // Contains is the LINQ array match, which is exact and case-sensitive
                            // against the expected fastboot descriptor name.
                            string[] interfaceNames = device.InterfaceDescriptorNames;
                            // The descriptor name check runs only when the flag is set. Without
                            // the flag, any device that meets the rule above passes.
                            if (BoolCheckInterfaceDescriptorName && !(interfaceNames.Contains("Pritatro Fastboot Interface")))
                            {
                                result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                            }
                            else
                            {
                                result = (int)eTestErrorCode.NO_FAILURE;
                            }
                        }
                        else if ((interfaceAdb != null) && (interfaceNetwork != null))
                        {
                            // An adb plus network composite gets its own code, but the loops keep
                            // retrying. The step returns this code only if the device still looks
                            // composite when time runs out.
                            Logger.LogMessage(LogGroup, methodname, string.Format("Error, Device enumerated as Composite Adb And Blan interfaces"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            // A later successful pass does not clear the ErrorMessage written just
                            // below.
                            result = (int)CfcNexTestErrorCodes.DeviceEnumeratedAsCompositeAdb;
                            parametricdata.ErrorMessage = string.Format("Device enumerated as Composite Adb And Blan interfaces");
                        }
                        else
                        {
                            result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                        }

                        if (result != (int)eTestErrorCode.NO_FAILURE)
                        {
                            // Wait 2500 ms between polls, and only after a pass that failed.
                            System.Threading.Thread.Sleep(2500);
                        }
                    } while (!(result == (int)eTestErrorCode.NO_FAILURE) && (sw.ElapsedMilliseconds < ArrivalTimeoutInMilliSeconds));
                }
            } while (!(result == (int)eTestErrorCode.NO_FAILURE) && (sw.ElapsedMilliseconds < ArrivalTimeoutInMilliSeconds));
            // Stopped only after both loops have ended. Its value is not logged or returned.
            sw.Stop();
            
            // After the first base call, LogGroup holds the adb class name, so this exit message
            // logs under that group rather than the fastboot one.
            Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // The value is one of NO_FAILURE, WaitForArrivalFailed,
            // DeviceEnumeratedAsCompositeAdb, or UnhandledExceptionError passed up from the base
            // wait.
            return result;
        }
    }

    [Test(Code = "WFATAR",
        Name = "WAIT_FOR_AT_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", CqaGroup="Power Up",
        Description = "Wait for to device to enumerate as at interface")]
    
    public class WaitForATInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
            {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Assigned on every run, so any value placed in InterfaceType beforehand is replaced
            // by AT.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.AT;
            
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
       
    }

    [Test(Code = "WFDIAR",
        Name = "WAIT_FOR_DIAGNOSTIC_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", CqaGroup="Power Up",
        Description = "Wait for to device to enumerate as diagnostic interface")]
    
    public class WaitForDiagnosticInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
            {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Differs from its siblings only in this fixed DIAGNOSTIC type. The wait, the timeout
            // default and the error mapping all come from the base.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    [Test(Code = "WFMOAR",
        Name = "WAIT_FOR_MODEM_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", CqaGroup="Power Up",
        Description = "Wait for to device to enumerate as modem interface")]
    
    public class WaitForModemInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
            {
            TestPassed = 0,
            TestSkipped = 3,
        };
       
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Same pattern with MODEM: LogGroup first, then the type, then the shared base wait.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    [Test(Code = "WFQBAR",
       Name = "WAIT_FOR_QCOM_BLANK_INTERFACE_ARRIVAL",
       Group = "ENUMERATION", CqaGroup="Power Up",
       Description = "Wait for to device to enumerate as qcom blank interface")]

    public class WaitForQcomBlankFlashInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Fixes the type to QCOM_BLANK_FLASH. Everything else is the shared base flow.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    [Test(Code = "WFNTAR",
        Name = "WAIT_FOR_NETWORK_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", CqaGroup="Power Up",
        Description = "Wait for to device to enumerate as network interface")]
    
    public class WaitForNetworkInterfaceArrival : WaitForInterfaceArrivalBase
    {
        [PreCondition]
        public enum PreConditionEnum
            {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface arrival in milliseconds")]
        public override int ArrivalTimeoutInMilliSeconds { get; set; }
        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            // Fixes the type to NETWORK. The generic step reaches the same wait with its default
            // parameter, but logs under a different group.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }
}
