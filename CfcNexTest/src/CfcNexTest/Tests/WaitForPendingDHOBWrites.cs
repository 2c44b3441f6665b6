/*
 * Polls the phone with one fixed raw FTM command until its reply equals an expected hex string or
 * a time budget runs out. A Stopwatch started before the loop bounds the polling by
 * TimeoutInMilliSeconds. The result variable doubles as loop state: after a non-matching reply it
 * holds VerifyDHOBResponseLenghtIslessThanExpected, which makes the next pass sleep four seconds
 * before sending again. A matching reply breaks out with DefaultSuccessCode, and a transport
 * failure returns its raw status at once. Running out of time returns the mismatch code without
 * setting ErrorMessage.
 */
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>Test to wait for pending DHOB writes to complete</para>
    /// </summary>
    [Test(Code = "WPDHOB", Name = "WAIT_FOR_PENDING_DHOB_WRITES", Group = "HOB", CqaGroup = "Factory Verification", Description = "Wait for pending DHOB writes to complete")]
    public class WaitForPendingDHOBWrites : BaseTest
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
        /// Time to wait for pending DHOB writes to complete
        /// </summary>
        [TestParameter(DefaultValue = "20000", Description = "time to wait for pending DHOB writes to complete")]
        public int TimeoutInMilliSeconds { get; set; }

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
            // Deliberately different from the mismatch code tested at the top of the loop, so the
            // first pass sends without sleeping.
            int result = (int)CfcNexTestErrorCodes.VerifyDHOBFailed;
            string message = string.Empty;
            string ftmCommandResponse;
            // The expected reply is the command string followed by six further hex characters, in
            // upper case to match the upper-cased reply.
            string expectedResponse = "4B0B008040401100000000B92C7E";
            string commandStringHex = "4B0B008040401100000000";
            QualcommCommands.QualcommRawCommand ftmRawCommand = new QualcommCommands.QualcommRawCommand();
            // Started before the try so the budget covers every send, every sleep and the time
            // each command takes.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {

                // The do-while always makes at least one attempt, even when TimeoutInMilliSeconds
                // is zero or negative. With the default 20000 and fast commands, attempts fall at
                // about 0, 4, 8, 12, 16 and 20 seconds. This is because elapsed time is checked
                // after each attempt and the sleep comes before the next one.
                do
                {
                    //if the response has a pending number equal to something
                    //this will sleep only the second time arround.
                    if (result == (int)CfcNexTestErrorCodes.VerifyDHOBResponseLenghtIslessThanExpected)
                    {
                        // Sleeping before the send means no wait follows the final failed attempt
                        // once the time budget is spent.
                        Thread.Sleep(4000);
                    }



                    // Sends the raw hex command on the FTM interface type from
                    // SetProductAttributes with the base-class timeouts.
                    result = ftmRawCommand.Execute(commandStringHex,
                                                   portNumber,
                                                   SetProductAttributes.FtmInterfaceType,
                                                   BaseTest.WriteTimeOutInMilliseconds,
                                                   BaseTest.ReadTimeOutInMilliseconds);

                    // A failed send stops polling immediately and returns the raw status, not a
                    // mapped error code.
                    if (result != DefaultSuccessCode)
                    {
                        message = string.Format("pending DHOB FTM command failed, return status: {0}", result);
                        Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return result;
                    }

                    ftmCommandResponse = ftmRawCommand.ResponseData;

                    // A null or empty reply is treated as a mismatch, and the comparison ignores
                    // case only in the reply.
                    if (!string.IsNullOrEmpty(ftmCommandResponse) &&
                        ftmCommandResponse.ToUpperInvariant().Equals(expectedResponse))
                    {
                        //break out of loop
                        break;
                    }
                    else
                    {
                        //continue loop, 
                        result = (int)CfcNexTestErrorCodes.VerifyDHOBResponseLenghtIslessThanExpected;
                        // A length above 16 keeps Substring(14, 2) in range; the characters at
                        // indexes 14 and 15 are logged as the number of items left.
                        if (!string.IsNullOrEmpty(ftmCommandResponse) && ftmCommandResponse.Length > 16)
                        {
                            message = string.Format("{0} pending DHOB items left to write", ftmCommandResponse.Substring(14, 2));
                        }
                        else
                        {
                            // Covers null, empty and short replies, which carry no count to log.
                            message = string.Format("response length is invalid");
                        }
                        
                        // Logged at Information level, so repeated mismatches during polling do
                        // not show as errors.
                        Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    }


                } while (stopWatch.ElapsedMilliseconds < this.TimeoutInMilliSeconds);

            }
            catch (TestCommandException ex)
            {
                // Listed before the general handler as C# requires; a command exception ends
                // polling with VerifyDHOBFailed.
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
                // Any other exception ends polling with GenericExceptionErrorCode and the
                // exception's message.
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
                // Runs on every exit, including the early returns from inside the loop.
                Logger.LogMessage(LogGroup,
                                            thisMethodName,
                                            "exit...",
                                            System.Diagnostics.TraceEventType.Information,
                                            AddTimeToLogMessage);
            }
            // Reached either by the break after a match, with result DefaultSuccessCode from the
            // last send, or by timeout, with result still the mismatch code and ErrorMessage left
            // unset.
            return result;
        }
    }
}
