/*
 * Polls the phone with a fixed raw Qualcomm FTM request until the reply equals a fixed expected
 * string or the retry count runs out. Only a case-insensitive exact match ends the loop, with
 * NoError. A command that fails to execute and a reply that does not match are both treated as
 * failed attempts. Each failed attempt sets NotCommandResponseDataError, decrements retrytimes and
 * makes the next attempt wait 5 seconds first. A TestCommandException ends polling as
 * TestCommandExecutionError, and any other exception ends it as UnexpectedExceptionError.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using CfcNexTest.DataAccess;
    using global::testcommandsharp;

    [Test(Code = "VAPDHOB",
        Name = "VERIFY_DHOB_TO_AP",
        Group = "HOB",
        CqaGroup = "Factory Verification",
        Description = "Wait for DHOB to AP")]
    public class VERIFYDHOBToAP : BaseTest
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup
        {
            get { return loggroup; }
        }
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Counted down in place during Execute, so after a run the property holds the tries that
        /// were left, not the value it started with.
        /// </summary>
        [TestParameter(DefaultValue = "2", Description = "retry times")]
        public int retrytimes { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            QualcommCommands.QualcommRawCommand qualcommRawCommand = new QualcommCommands.QualcommRawCommand();
            // Because this starting code is not NotCommandResponseDataError, the first attempt is
            // sent without the 5 second wait.
            int retValue = (int)CfcNexTestErrorCodes.TestCommandExecutionError;
            string errorMessage = string.Empty;
            string ReceivedResponseString;
            string DHOB_ToAP_Fini_response = "4B0B008040401600000000651C7E";
            string DHOB_ToAp_Fini_Request = "4B0B008040401600000000";

            Stopwatch DownloadProgressReadStopWatch = new Stopwatch();
            DownloadProgressReadStopWatch.Start();

            try
            {
                // A do-while, so one attempt is made even when retrytimes is 0 or less. With the
                // default of 2 and no match, attempt 1 fails and leaves 1, the loop sleeps 5 s,
                // attempt 2 fails and leaves 0, and Execute returns NotCommandResponseDataError.
                do
                {
                    if(retValue==(int)CfcNexTestErrorCodes.NotCommandResponseDataError)//DHOB_TO_AP is still in progress
                    {
                        Thread.Sleep(5000);
                    }
                    retValue = qualcommRawCommand.Execute(DHOB_ToAp_Fini_Request, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    //FTM command ret=0 means command is executed and getting response data from command
                    if (retValue != (int)CfcNexTestErrorCodes.NoError)
                    {
                        errorMessage = string.Format("pending DHOB FTM command failed, return status: {0}", retValue);
                        Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errorMessage;
                        retValue = (int)CfcNexTestErrorCodes.NotCommandResponseDataError;
                        retrytimes--;
                    }
                    //FTM command ret=0 means command is executed hence lets check if response data was returned
                    else
                    {
                        //Lets check what command response data received
                        ReceivedResponseString = qualcommRawCommand.ResponseData;
                    
                        //Lets check if we did not get response data or NOT matching response data was returned!
                        //If so - Fail
                        if (!string.IsNullOrEmpty(ReceivedResponseString) && ReceivedResponseString.ToUpperInvariant().Equals(DHOB_ToAP_Fini_response))
                        {
                            // The reply is upper-cased before the comparison, so a lowercase hex
                            // reply still matches, while a null or empty reply counts as a
                            // mismatch. Breaking here leaves retValue at the NoError returned by
                            // the command.
                            break;
                        }
                        else
                        {
                            retValue = (int)CfcNexTestErrorCodes.NotCommandResponseDataError;
                            errorMessage = string.Format("Response data {0} does not match expected response: {1}", ReceivedResponseString, DHOB_ToAP_Fini_response);
                            // Unlike an execution failure, a mismatch is logged at Information
                            // level and does not write parametricdata.ErrorMessage.
                            Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                            retrytimes--;
                        }
                    }
                
                }while (retrytimes > 0);
               

            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A TestCommandException ends polling at once, without using the remaining
                // retries.
                retValue = (int)CfcNexTestErrorCodes.TestCommandExecutionError;
                errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retValue;
        }       
    }
}
