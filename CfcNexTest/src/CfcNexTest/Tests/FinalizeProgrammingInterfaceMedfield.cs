/*
 * Sends one AT command to the phone and judges the NVRAM-to-flash write by the text of the reply.
 * Execute builds the command and runs it over the network interface with the write and read
 * timeouts inherited from the base class. It reads the ASCII reply only when the transport returns
 * 0. The step passes only when that reply is non-empty and holds both "OK" and "result_cause = 0".
 * Test-command exceptions and all other exceptions map to two different error codes, and every
 * exit goes through the finally block that logs the end of the step.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using testcommandsharp;


    /// <summary>
    /// This test writes the information from NVRAM to the flash part.
    /// </summary>
    [Test(Code = "FNLSPI", Name = "FINALIZE_PROGRAMMING_INTERFACE_MEDFIELD",
        Group = TCCConstants.GROUP_UNIT_IDENTIFIERS,
        CqaGroup = CqaGroups.IMEI,
        Description = "Write the information from NVRAM to the flash part")
    ]
    public class FinalizeProgrammingInterfaceMedfield : Medfield
    {
        /// <summary>
        /// Carries the PreCondition attribute; the values are set explicitly, so TestSkipped is 3
        /// rather than the 1 that default numbering would give.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,

            TestSkipped = 3,
        }

        /// <summary>
        /// Runs in the static constructor, so GetCurrentMethod returns that constructor and
        /// DeclaringType gives this class; the log group is "FinalizeProgrammingInterfaceMedfield".
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Access to test's log group
        /// </summary>
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region Step methods
        /// <summary>
        /// To execute the test initialization in step method
        /// </summary>
        /// <param name="testname">Test Name</param>
        /// <param name="portNumber">COM port number used for test</param>
        /// <param name="testcommandsharp">Testcommandsharp object provides the testcommand infrastructure for sending commands to the phone.</param>
        /// <param name="parametricdata">Data holder for test result</param>
        /// <returns>Return the test execution result, 0 means success and non-zero means failure</returns>
        public override System.Int32 Execute(string testname,
            System.Int32 portNumber,
            testcommandsharp.testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            /////////////////
            // Get test name
            /////////////////
            System.String stepname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // stepname comes from GetCurrentMethod inside Execute, so every message of this step
            // is logged under "Execute".
            BaseTest.Logger.LogMessage(LogGroup, stepname, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starting value only: every path below overwrites it, either with the transport
            // result or with a code from a catch block.
            int functionReturnValue = (int)CfcNexTestErrorCodes.Unassigned;
            testcommandsharp.IAT iatCmd = new testcommandsharp.IAT();
            try
            {
                iatCmd.Data = string.Format(CultureInfo.CurrentCulture, "at@sec:flash_io(64,0)");
                iatCmd.Build();
                BaseTest.Logger.LogMessage(LogGroup, stepname, string.Format(CultureInfo.CurrentCulture, "Sending {0}", iatCmd.Data), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // A nonzero transport code is returned unchanged as the test result; only 0 leads
                // on to checking the reply text.
                functionReturnValue = (int)iatCmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (functionReturnValue == 0)
                {
                    string response = iatCmd.GetTestCommandDataStringAscii();
                    // LastIndexOf returns -1 when the text is absent, so 0 > -1 flags a missing
                    // marker; either marker may sit anywhere in the reply, and the empty check
                    // runs first so a null reply never reaches LastIndexOf.
                    if ((string.IsNullOrEmpty(response)) || (0 > response.LastIndexOf("OK")) || (0 > response.LastIndexOf("result_cause = 0")))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, stepname, string.Format(CultureInfo.CurrentCulture, "{0} command failed. Response from phone: {1}", iatCmd.Data, response), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        // Returning inside try still runs the finally block, so the exit message
                        // is logged on this path too.
                        return (int)CfcNexTestErrorCodes.FPIWriteToNvmFailed;
                    }
                }
            }
            catch (testcommandsharp.TestCommandException te)
            {
                parametricdata.ErrorMessage = te.Message;
                functionReturnValue = (int)CfcNexTestErrorCodes.TestCommandGenericError;
                string logMessage = string.Format(CultureInfo.CurrentCulture, "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string logMessage = string.Format(CultureInfo.CurrentCulture, "Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception, including one thrown while building the command, is
                // reported as a communication failure.
                functionReturnValue = (int)CfcNexTestErrorCodes.PhoneCommunicationFailed;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, stepname, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return functionReturnValue;
        }
        #endregion
    }
}
