/*
 * Tells the phone to save items to the HOB with one test command, and accepts only an
 * eight-character all-zero hex response as success. Execute builds the command on a fresh
 * testcommandclass, sends it over the network interface with the base-class timeouts, and checks
 * the response only after a successful return code. Unlike the restore test, all three device-side
 * failures return the same saveToHOBFailed code: a bad return code, a non-zero response or a
 * TestCommandException. ResultReading is set only for a non-zero response, and any other exception
 * returns GenericExceptionErrorCode.
 */
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>Test to save necessary items to the HOB</para>
    /// </summary>
    [Test(Code = "SV2HOB", Name = "SAVE_TO_HOB", Group = "HOB", CqaGroup = "Factory Verification", Description = "saves necessary items to hob")]
    public class SaveToHOB : BaseTest
    {
        /// <summary>
        /// Pre-condition(s)
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            ///<summary>
            ///Test Passed
            ///</summary>
            TestPassed = 0,
            /// <summary>
            /// Test Skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// Evaluated inside the constructor, so the declaring type is always this class; used as
        /// the log group for all messages.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute
           (
              string testname,
              int portNumber,
              testcommandclass testcommandsharp,
              ref DataAccess.ParametricDataStruct parametricdata
           )
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              "enter...",
                              System.Diagnostics.TraceEventType.Information,
                              AddTimeToLogMessage);
            // Starts as success and is replaced only by the command's status or by a failure code
            // below.
            int result = DefaultSuccessCode;
            // A new command object per run, so response data is read only from this run's
            // exchange.
            testcommandsharp.testcommandclass lTestCommand = new testcommandsharp.testcommandclass();
            try
            {
                // Same command code as the restore and validate tests; the data string "00" is
                // what differs from their "01" and "04".
                lTestCommand.Build("0D07", "00");
                // Returns the command's status; a TestCommandException raised by Build or Execute
                // is handled by the first catch.
                result = lTestCommand.Execute(portNumber,
                                              InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                              BaseTest.WriteTimeOutInMilliseconds,
                                              BaseTest.ReadTimeOutInMilliseconds);
                if (result != DefaultSuccessCode)
                {
                    Logger.LogMessage(LogGroup,
                                      thisMethodName,
                                      string.Format("save to hob failed with test command return code {0}", result),
                                      System.Diagnostics.TraceEventType.Error,
                                      AddTimeToLogMessage);
                    // The raw return code is only logged; the caller gets saveToHOBFailed, and
                    // ErrorMessage holds that enum name.
                    result = (int)CfcNexTestErrorCodes.saveToHOBFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }
                // Logged at Information level before the check, so the response appears in the log
                // on success as well as failure.
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  string.Format("save to hob test command response is {0}", lTestCommand.GetTestCommandDataStringHex()),
                                  System.Diagnostics.TraceEventType.Information,
                                  AddTimeToLogMessage);
                // Exact, length-sensitive comparison: only the eight-character "00000000" counts
                // as success.
                if (lTestCommand.GetTestCommandDataStringHex().Equals("00000000"))
                {
                    result = DefaultSuccessCode;
                }
                else
                {
                    string message = string.Format("save to hob test command response is {0}",
                                                   lTestCommand.GetTestCommandDataStringHex());
                    Logger.LogMessage(LogGroup,
                                      thisMethodName,
                                      message,
                                      System.Diagnostics.TraceEventType.Error,
                                      AddTimeToLogMessage);
                    // Hex parse of the device status, for example "0000000A" becomes 10. A non-hex
                    // or over-long response throws here and goes to the generic catch, returning
                    // GenericExceptionErrorCode instead of saveToHOBFailed.
                    parametricdata.ResultReading = Int32.Parse(lTestCommand.GetTestCommandDataStringHex(), 
                        System.Globalization.NumberStyles.AllowHexSpecifier, 
                        System.Globalization.CultureInfo.InvariantCulture);
                    // ErrorMessage carries the logged text with the raw hex response, not the enum
                    // name used by the return-code branch above.
                    parametricdata.ErrorMessage = message;
                    result = (int)CfcNexTestErrorCodes.saveToHOBFailed;
                }
            }
            catch (TestCommandException ex)
            {
                // Must precede the general Exception handler, since C# rejects a derived-type
                // catch after its base type. It reuses saveToHOBFailed, so callers see the same
                // code as for a bad response.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.saveToHOBFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  message,
                                  System.Diagnostics.TraceEventType.Error,
                                  AddTimeToLogMessage);
                return result;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failed hex parse, ends here with
                // GenericExceptionErrorCode and the exception's message.
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  string.Format("Exception raised",
                                  new object[0]),
                                  System.Diagnostics.TraceEventType.Error,
                                  AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  message,
                                  System.Diagnostics.TraceEventType.Error,
                                  AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.GenericExceptionErrorCode;
                return result;
            }
            finally
            {
                // Runs after every return above, so the exit log is written on every path.
                Logger.LogMessage(LogGroup,
                                            thisMethodName,
                                            "exit...",
                                            System.Diagnostics.TraceEventType.Information,
                                            AddTimeToLogMessage);
            }
            // Reached only when the try completes; result is then DefaultSuccessCode or
            // saveToHOBFailed from the non-zero branch.
            return result;
        }
    }
}
