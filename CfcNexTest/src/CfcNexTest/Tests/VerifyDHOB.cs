/*
 * Checks the DHOB by sending one fixed raw command to the phone and requiring an exact hex reply.
 * The UseP2KRouteCommand parameter picks the transport. By default the command goes straight
 * through QualcommRawCommand on the FTM interface type held in SetProductAttributes. Otherwise it
 * is wrapped in a route test command sent over the network interface. Each path has its own
 * expected reply, and the reply from either is upper-cased and compared whole. Transport failures
 * return the raw status unchanged, a mismatched reply returns
 * VerifyDHOBResponseLenghtIslessThanExpected, and exceptions map to VerifyDHOBFailed or
 * GenericExceptionErrorCode.
 */
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>Test to verify the DHOB</para>
    /// </summary>
    [Test(Code = "VFDHOB", Name = "VERIFY_DHOB", Group = "HOB", CqaGroup = "Factory Verification", Description = "Verify DHOB")]
    public class VerifyDHOB : BaseTest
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
        /// Computed in the constructor, so it names this class; used as the log group of every
        /// message.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// determines whether to use route command or not.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "determines whether to use p2k route command")]
        public bool UseP2KRouteCommand { get; set; }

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
            // Starts as a failure code, but every path through the try overwrites it before
            // returning, so this initial value is never what the method returns.
            int result = (int)CfcNexTestErrorCodes.VerifyDHOBFailed;
            string message = string.Empty;
            string ftmCommandResponse;
            // The direct path expects the command string followed by six further hex characters;
            // the route path, set below, expects just the command string. Both are upper case
            // because the reply is upper-cased before comparison.
            string expectedResponse = "4B0B008040400500000000E9B57E";
            string commandStringHex = "4B0B008040400500000000";
            QualcommCommands.QualcommRawCommand ftmRawCommand = new QualcommCommands.QualcommRawCommand();
            testcommandclass lTestCommand = new testcommandsharp.testcommandclass();

            try
            {
                // Direct path, used when UseP2KRouteCommand is false, which is its declared
                // default.
                if (UseP2KRouteCommand == false)
                {
                    // Sends the raw hex command on the FTM interface type from
                    // SetProductAttributes with the base-class write and read timeouts.
                    result = ftmRawCommand.Execute(commandStringHex,
                                                   portNumber,
                                                   SetProductAttributes.FtmInterfaceType,
                                                   BaseTest.WriteTimeOutInMilliseconds,
                                                   BaseTest.ReadTimeOutInMilliseconds);

                    // The raw status is returned unchanged rather than mapped to a
                    // CfcNexTestErrorCodes value, with the formatted text as ErrorMessage.
                    if (result != DefaultSuccessCode)
                    {
                        message = string.Format("Verify DHOB FTM command failed, return status: {0}", result);
                        Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return result;
                    }

                    // Read only after a successful status, so the reply belongs to this send.
                    ftmCommandResponse = ftmRawCommand.ResponseData;
                }
                else
                {
                    // The route reply is compared without the extra suffix, so the expectation is
                    // replaced here. The route command then carries "04" ahead of the same raw
                    // command string.
                    expectedResponse = "4B0B008040400500000000";

                    ///Build route command
                    lTestCommand.Build("0FF0", "04" + commandStringHex);

                    // The route command travels over the network interface, not the FTM interface
                    // type used by the direct path.
                    result = lTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                        BaseTest.WriteTimeOutInMilliseconds,
                        BaseTest.ReadTimeOutInMilliseconds);

                    // As on the direct path, the route status is returned unmapped.
                    if (result != DefaultSuccessCode)
                    {
                        message = string.Format("Verify DHOB FTM command via Route failed, return status: {0}", result);
                        Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return result;
                    }

                    ftmCommandResponse = lTestCommand.GetTestCommandDataStringHex();
                }

                // A null or empty reply fails before ToUpperInvariant is called, so this check
                // cannot throw. A lower-case reply still matches, because only the reply is
                // case-folded. Any mismatch, whatever its length, returns
                // VerifyDHOBResponseLenghtIslessThanExpected and is logged at Information level.
                if (string.IsNullOrEmpty(ftmCommandResponse) ||
                    !ftmCommandResponse.ToUpperInvariant().Equals(expectedResponse))
                {
                    result = (int)CfcNexTestErrorCodes.VerifyDHOBResponseLenghtIslessThanExpected;
                    message = string.Format("Response data {0} does not match expected response: {1}", ftmCommandResponse, expectedResponse);
                    Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                Logger.LogMessage(LogGroup, thisMethodName, string.Format("response matches expected string {0}", expectedResponse), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Set explicitly, although both successful transports already left result at
                // DefaultSuccessCode.
                result = DefaultSuccessCode;

            }
            catch (TestCommandException ex)
            {
                // Must come before the general Exception handler, as C# requires; returns
                // VerifyDHOBFailed with the exception's message.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.VerifyDHOBFailed;
                message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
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
                // Any other exception returns GenericExceptionErrorCode with the exception's
                // message as ErrorMessage.
                Logger.LogMessage(LogGroup,
                                  thisMethodName,
                                  string.Format("Exception raised",
                                  new object[0]),
                                  System.Diagnostics.TraceEventType.Error,
                                  AddTimeToLogMessage);
                message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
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
            // Reached only after a matching reply, so result is DefaultSuccessCode here.
            return result;
        }
    }
}
