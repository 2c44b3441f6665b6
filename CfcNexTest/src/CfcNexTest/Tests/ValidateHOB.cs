/*
 * Validates the HOB on the phone by sending one test command and turning its four-character hex
 * status into specific CfcNexTestErrorCodes values. Execute sends the command on a fresh
 * testcommandclass over the network interface. A non-success return code ends with
 * ValidateHOBFailed; otherwise the response decides the outcome. "0000" is success. Any other
 * response is stored as a number in ResultReading and matched against three listed statuses, and
 * every other value maps to ValidateHOBDataBufferNotHOBData. ErrorMessage holds the enum name of
 * the chosen failure code, except in the exception handlers, where it holds the exception message.
 */
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>Test to validate the HOB</para>
    /// </summary>
    [Test(Code = "VLDHOB", Name = "VALIDATE_HOB", Group = "HOB", CqaGroup = "Factory Verification", Description = "validates the hob")]
    public class ValidateHOB : BaseTest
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
        /// Computed in the constructor, so it names this class; used as the log group throughout
        /// Execute.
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
            // Stays DefaultSuccessCode unless a failure branch below replaces it.
            int result = DefaultSuccessCode;
            testcommandsharp.testcommandclass lTestCommand = new testcommandsharp.testcommandclass();
            try
            {
                // Data string "04"; the HOB restore verification test sends the identical command
                // but maps every non-zero status to a single code.
                lTestCommand.Build("0D07", "04");
                // The status is returned rather than judged here; a TestCommandException from
                // Build or Execute is handled by the first catch.
                result = lTestCommand.Execute(portNumber,
                                              InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                              BaseTest.WriteTimeOutInMilliseconds,
                                              BaseTest.ReadTimeOutInMilliseconds);
                if (result != DefaultSuccessCode)
                {
                    Logger.LogMessage(LogGroup,
                                      thisMethodName,
                                      string.Format("validate hob failed with test command return code {0}", result),
                                      System.Diagnostics.TraceEventType.Error,
                                      AddTimeToLogMessage);
                    // The device's return code is logged only; callers get ValidateHOBFailed and
                    // its enum name.
                    result = (int)CfcNexTestErrorCodes.ValidateHOBFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  string.Format("validate hob test command response is {0}", lTestCommand.GetTestCommandDataStringHex()),
                                  System.Diagnostics.TraceEventType.Information,
                                  AddTimeToLogMessage);
                // Success here is exactly four zero characters, unlike the eight-character zero
                // checked by the save and restore tests.
                if (lTestCommand.GetTestCommandDataStringHex().Equals("0000"))
                {
                    result = DefaultSuccessCode;
                }
                else
                {
                    Logger.LogMessage(LogGroup,
                                      thisMethodName,
                                      string.Format("validate hob test command response is {0}", lTestCommand.GetTestCommandDataStringHex()),
                                      System.Diagnostics.TraceEventType.Error,
                                      AddTimeToLogMessage);
                    // Hex parse before the mapping: "0081" becomes 129, "0083" becomes 131 and
                    // "0086" becomes 134. A non-hex response throws here and never reaches the
                    // mapping, ending with GenericExceptionErrorCode.
                    parametricdata.ResultReading = Int32.Parse(lTestCommand.GetTestCommandDataStringHex(), 
                        System.Globalization.NumberStyles.AllowHexSpecifier, 
                        System.Globalization.CultureInfo.InvariantCulture);
                    // Exact string matches; any value not listed, such as "0082" or a longer
                    // string, falls through to the final else.
                    if (lTestCommand.GetTestCommandDataStringHex().Equals("0081"))
                    {
                        result = (int)CfcNexTestErrorCodes.ValidateHOBStatusCountIncomplatible;
                    }
                    else if (lTestCommand.GetTestCommandDataStringHex().Equals("0083"))
                    {
                        result = (int)CfcNexTestErrorCodes.ValidateHOBDataBufferTooSmall;
                    }
                    else if (lTestCommand.GetTestCommandDataStringHex().Equals("0086"))
                    {
                        result = (int)CfcNexTestErrorCodes.ValidateHOBUnknownValidatioIDSpecified;
                    }
                    else
                    {
                        // Catch-all for every non-zero status not matched above.
                        result = (int)CfcNexTestErrorCodes.ValidateHOBDataBufferNotHOBData;
                    }
                    // Set once after the mapping, so ErrorMessage always names whichever code was
                    // chosen.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                }
            }
            catch (TestCommandException ex)
            {
                // Listed ahead of the general handler as C# requires. Unlike the other HOB tests
                // here, it also stores the exception's ErrorCode in ResultReading.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.ValidateHOBFailed;
                parametricdata.ResultReading = ex.ErrorCode;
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
                // Handles all other exceptions, including a failed hex parse, with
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
                // Runs on every exit, including the early returns, so the exit log is always
                // written.
                Logger.LogMessage(LogGroup,
                                            thisMethodName,
                                            "exit...",
                                            System.Diagnostics.TraceEventType.Information,
                                            AddTimeToLogMessage);
            }
            // Reached only when the try completes; result is DefaultSuccessCode or one of the four
            // status-specific codes.
            return result;
        }
    }
}
