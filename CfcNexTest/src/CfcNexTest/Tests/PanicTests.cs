/*
 * Two factory tests for device panic state, each sending one test command over the network
 * interface with the base class's write and read timeouts and turning the outcome into a
 * CfcNexTest error code. ClearPanic sends command 006E with data 0003FFFF and passes when that
 * command returns zero. VerifyNoPanic sends the same command with data 0000 and passes only when
 * the call returns zero and the hex response reads exactly 0000. Each class keeps its own log
 * group, logs entry and exit around the work, and writes a failure reason into the parametric
 * record it receives by reference.
 */
using PnPDeviceManagement;
using System;
using testcommand = testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// ClearPanic
    /// </summary>
    [TestAttribute(Code = "CLRPNC", Name = "CLEAR_PANIC", Group = "PANIC", CqaGroup = "Factory Verification", Description = "clears panic in the device")]
    public class ClearPanic : BaseTest
    {
        /// <summary>
        /// Log Group
        /// </summary>
        private string LogGroup { get { return loggroup; } }


        /// <summary>
        /// Returns the raw zero from the device command on success, or one of the CfcNexTest
        /// failure codes; it builds a fresh command object on each call, so response data from an
        /// earlier run is not reused here.
        /// </summary>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            // Resolves to "Execute", used as the method tag in every log line below.
            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            int rVal = (int)CfcNexTestErrorCodes.TestPassed;
            testcommand.testcommandclass localTestCommandSharp = new testcommand.testcommandclass();
            try
            {
                // Build takes the command code and its data as hex strings.
                localTestCommandSharp.Build("006E", "0003FFFF");
                // A nonzero return means the command itself failed; thrown TestCommandExceptions
                // are handled separately below.
                rVal = localTestCommandSharp.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (rVal != 0)
                {
                    Logger.LogMessage(LogGroup, method, string.Format("clear panic failed with test command return code {0}", rVal), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                    // The raw return code reaches only the log; the caller gets this test-specific
                    // failure code.
                    rVal = (int)CfcNexTestErrorCodes.ClearPanicTestCommandFailure;
                    // The record holds the enum name of the failure code, here
                    // "ClearPanicTestCommandFailure", not the device's raw code.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rVal);
                    // Returning from inside try still runs the finally block, so "exit..." is
                    // logged on this path too.
                    return rVal;
                }
            }
            catch (testcommand.TestCommandException tcex)
            {
                // This catch must stay ahead of the general Exception catch, since C# rejects a
                // broader catch placed before a narrower one; the device ErrorCode appears only in
                // the log.
                parametricdata.ErrorMessage = tcex.Message;
                rVal = (int)CfcNexTestErrorCodes.ClearPanicTestCommandFailure;
                string logmessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, method, logmessage, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // display exception in the log
                Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                // Any other exception is logged with its message and stack trace and mapped to the
                // generic ExceptionRaisedInTest code.
                string logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;
            }
            finally
            {
                // Runs on every exit from the try, including the early return and both catch
                // paths.
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            }
            return rVal;
        }

        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType gives "ClearPanic" as the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3
        }
    }

    /// <summary>
    /// VerifyNoPanic
    /// </summary>
    [TestAttribute(Code = "VRFPNC", Name = "VERIFY_NO_PANIC", Group = "PANIC", CqaGroup = "Factory Verification", Description = "verifies there is no panic in the device")]
    public class VerifyNoPanic : BaseTest
    {
        /// <summary>
        /// Log Group
        /// </summary>
        private string LogGroup { get { return loggroup; } }


        /// <summary>
        /// Passes only if the command succeeds and its response is exactly "0000"; like ClearPanic,
        /// it works on a local command object built on each call.
        /// </summary>
        public override int Execute(string testname,
                                        int portNumber,
                                        testcommand.testcommandclass testcommandsharp,
                                        ref DataAccess.ParametricDataStruct parametricdata)
        {
            string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            int rVal = (int)CfcNexTestErrorCodes.TestPassed;
            testcommand.testcommandclass localTestCommandSharp = new testcommand.testcommandclass();
            try
            {
                localTestCommandSharp.Build("006E", "0000");
                rVal = localTestCommandSharp.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (rVal != 0)
                {
                    // The raw return code is logged, then replaced by
                    // VerifyNoPanicTestCommandFailure, whose enum name goes into the record.
                    Logger.LogMessage(LogGroup, method, string.Format("verify no panic failed with test command return code {0}", rVal), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                    rVal = (int)CfcNexTestErrorCodes.VerifyNoPanicTestCommandFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rVal);
                    return rVal;
                }
                // The comparison is ordinal and exact, so "0001" or "00000000" both count as a
                // panic; a null response string would throw and end in the general catch.
                if (!localTestCommandSharp.TestCommandDataStringHex.Equals("0000"))
                {
                    Logger.LogMessage(LogGroup, method, string.Format("VerifyNoPanic failed with response {0}", localTestCommandSharp.TestCommandDataStringHex), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                    // There is no early return here, so control falls through to the finally block
                    // and this code is returned at the end.
                    rVal = (int)CfcNexTestErrorCodes.PanicExistsAfterVerifyNoPanicTestRan;
                }

            }
            catch (testcommand.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                // Overrides any code set earlier in the try, so a TestCommandException always
                // reports VerifyNoPanicTestCommandFailure.
                rVal = (int)CfcNexTestErrorCodes.VerifyNoPanicTestCommandFailure;
                string logmessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, method, logmessage, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // display exception in the log
                Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);
                string logstr = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, method, logstr, System.Diagnostics.TraceEventType.Error, addtimetologmessage: AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                rVal = (int)CfcNexTestErrorCodes.ExceptionRaisedInTest;
            }
            finally
            {
                Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, addtimetologmessage: AddTimeToLogMessage);
            }
            return rVal;
        }

        /// <summary>
        /// Evaluated in the constructor like ClearPanic's field, so this yields "VerifyNoPanic".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Precondition Enum
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// We need to run the test even it it passed (default precondition)
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// We need to skip the test if it failed (default precondition)
            /// </summary>
            TestSkipped = 3
        }
    }
}
