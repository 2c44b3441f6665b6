/*
 * Sends one IAT command that sets the AT tunnel state to Enable on the device at the given port,
 * and returns that command's result code unchanged. Before the command is built, the requested
 * action and new state are logged. Any general exception is logged with its stack trace and
 * reported through the parametric error message as ExceptionHasBeenCaught. The exit log is written
 * from a finally block, so it follows every path out of the method.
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
    /// Enable At over Bridge IAT description
    /// </summary>
    [Test(Code = "ATBPAS",
        Name = "ENABLE_AT_BYPASS_MEDFIELD",
        Group = "",
        CqaGroup = "",
        Description = "Enable AT com port for BP bypaes")]
    public class EnableBpBypassMedfield : BaseTest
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
        /// Marked with the PreCondition attribute; the explicit values 0 for TestPassed and 3 for
        /// TestSkipped are part of its contract and should not be renumbered.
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
            // The method name is taken by reflection and used as the second tag on each log line.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup,
                methodName,
                "enter...",
                TraceEventType.Information,
                AddTimeToLogMessage);

            // Default result is InvalidFlashParameters; a completed IAT Execute replaces it with
            // the command's own code, and the general catch replaces it with
            // ExceptionHasBeenCaught.
            int retVal = (int)CfcNexTestErrorCodes.InvalidFlashParameters;
            try
            {
                // The action and target state are logged before the command object exists, so the
                // log shows what was attempted even if construction or Build throws.
                Logger.LogMessage(LogGroup,
                    methodName,
                    string.Format("Initializing IAT command with IAT_Action {0} New state {1}", IAT.Action.Set_AT_TunnelState, IAT.IAtTunnelState.Enable),
                    TraceEventType.Information,
                    AddTimeToLogMessage);
                // The tunnel-state action and the Enable state are both set in the initializer,
                // ahead of Build, which is then followed by Execute.
                var iat = new IAT
                {
                    IAT_Action = IAT.Action.Set_AT_TunnelState,
                    AtTunnelStateToSet = IAT.IAtTunnelState.Enable
                };

                iat.Build();
                // Sent over the NETWORK interface descriptor using the BaseTest write and read
                // timeouts; whatever code the command returns is the value this test reports.
                retVal = iat.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            }
            // Handle TestCommandException
            catch (TestCommandException tce)
            {
            }
            // Handle general exceptions
            catch (Exception e)
            {
                // A fixed marker line is logged first, then a second line carrying the message and
                // the stack trace.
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
                // Only e.Message reaches the caller; the stack trace stays in the log.
                parametricdata.ErrorMessage = e.Message;
                retVal = CfcNexTestErrorCodes.ExceptionHasBeenCaught.ToInt();
            }
            finally
            {
                // Because it sits in finally, the exit line is logged whether the try succeeds or
                // either catch runs.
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
