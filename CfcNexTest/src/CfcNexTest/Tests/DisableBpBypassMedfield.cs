/*
 * Sends one IAT command that sets the AT tunnel state to Disable on the device at the given port,
 * and returns that command's own result code as the test result. Entry and exit are logged around
 * the work, with the exit line written from a finally block. A general exception is logged with
 * its stack trace, its message is copied into the parametric data, and the result becomes
 * ExceptionHasBeenCaught.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Reflection;
    using testcommandsharp;
    using System.Diagnostics;
    using PnPDeviceManagement;
    using CfcNexTest.DataAccess;

    /// <summary>
    /// Disable At over Bridge IAT description
    /// </summary>
    [Test(Code = "DTBPAS",
        Name = "DISBLE_AT_BYPASS_MEDFIELD",
        Group = "",
        CqaGroup = "",
        Description = "Disable AT com port for BP bypaes")]
    public class DisableBpBypassMedfield : BaseTest
    {
        /// <summary>
        /// The log group
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Log grouping string for log file organization.
        /// </summary>
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Carries the PreCondition attribute; TestPassed is pinned to 0 and TestSkipped to 3, so
        /// these numeric values must stay as written if the enum is edited.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Executes the specified test name.
        /// </summary>
        /// <param name="testname">The test name.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametricdata.</param>
        /// <returns>System.Int32.</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Read through reflection so that every log line from this method is tagged with its
            // name without a hard-coded string.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup,
                methodName,
                "enter...",
                TraceEventType.Information,
                AddTimeToLogMessage);

            // Starts as InvalidFlashParameters and keeps that value only when nothing below
            // assigns a result, because a completed Execute call or the general catch overwrites
            // it.
            int retVal = (int)CfcNexTestErrorCodes.InvalidFlashParameters;
            try
            {
                // The action selects the tunnel-state operation and the target state is Disable;
                // both are set in the initializer, so they are in place before Build runs.
                var iat = new IAT
                {
                    IAT_Action = IAT.Action.Set_AT_TunnelState,
                    AtTunnelStateToSet = IAT.IAtTunnelState.Disable
                };

                iat.Build();
                // The command goes over the NETWORK interface descriptor with the write and read
                // timeouts inherited from BaseTest, and its return value becomes the test result
                // unchanged.
                retVal = iat.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

            }
            // Handle TestCommandException
            catch (TestCommandException tce)
            {
            }
            // Handle general exceptions
            catch (Exception e)
            {
                // Two error lines are written: a fixed marker first, then the exception message
                // together with the stack trace.
                Logger.LogMessage(LogGroup,
                        methodName,
                        string.Format("Exception raised"),
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup,
                        methodName,
                        message,
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                // Only the exception message, not the stack trace, is passed back to the caller
                // through the parametric data.
                parametricdata.ErrorMessage = e.Message;
                retVal = CfcNexTestErrorCodes.ExceptionHasBeenCaught.ToInt();
            }
            finally
            {
                // Runs after the try and after either catch, so the exit line always pairs with
                // the entry line logged above.
                Logger.LogMessage(LogGroup,
                        methodName,
                        "exit...",
                        TraceEventType.Information,
                        AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
