/*
 * Polls the modem until two characters of a raw command response read "05", retrying the whole
 * check before reporting ModemIsInOfflineState. Execute calls CheckModeFTM up to six times and,
 * after a pass, waits five seconds before returning. CheckModeFTM first sends one raw command
 * through SendRawFTMCommand, which must succeed. It then repeatedly sends a second raw command
 * through QualcommRawCommand, passing SetProductAttributes.FtmInterfaceType, until the response
 * matches or TimeoutInMilliSeconds runs out. Each outcome is returned as an integer
 * CfcNexTestErrorCodes value and also written as the error message in the ref parametric data.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using CfcNexTest;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registered through the Test attribute under code COMFTM; derives from BaseTest and supplies
    /// its own Execute override, with CheckModeFTM doing one attempt of the check.
    /// </summary>
    [Test(Code = "COMFTM", Name = "CHECK_ONLINE_MODE_FTM",
        Group = "MODEM", CqaGroup = "Power Up", Description = "checks the modem is online")]
    public class CheckOnlineModeFtm : BaseTest
    {
        /// <summary>
        /// Marked with the PreCondition attribute; its members reuse result-code names, with
        /// TestPassed as 0 and TestSkipped as 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Initialized while the instance is constructed, so GetCurrentMethod is the constructor
        /// and DeclaringType.Name yields this class's name, which serves as the log group for every
        /// message.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Default 60000 ms; the same value is passed twice to each QualcommRawCommand.Execute call
        /// and also caps how long the polling loop in CheckModeFTM keeps going.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "check modem timeout in ms")]
        public Int32 TimeoutInMilliSeconds
        {
            get;set;
        }
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// One attempt: returns TestPassed as soon as a poll response has "05" at character index
        /// 16, ModemIsInOfflineState when either command fails, a TestCommandException occurs or
        /// the time runs out, and TestFailed for any other exception caught inside its try.
        /// </summary>
        public Int32 CheckModeFTM(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Overwritten by the first command's result before it is ever checked.
            Int32 retVal = (Int32)CfcNexTestErrorCodes.TestPassed;
            QualcommCommands.CmLogStateInfoF cmLogStateInfoF = new QualcommCommands.CmLogStateInfoF();
            SendRawFTMCommand sendRawFTMCommand = new SendRawFTMCommand();
            QualcommCommands.QualcommRawCommand qualcommRawCommand = new QualcommCommands.QualcommRawCommand();

            sendRawFTMCommand.UpdateFrom(this);

            try
            {
                sendRawFTMCommand.RawFTMCommand = "290400";
                sendRawFTMCommand.RawFTMResponse = "290400893E7E";
                // Any non-pass result from the first command ends the attempt at once, before any
                // polling.
                retVal = sendRawFTMCommand.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // The sender's own code is logged and then replaced by ModemIsInOfflineState,
                // whose enum name becomes the error message, so callers see one code for this
                // step.
                if (retVal != (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    string logMessage = string.Format("ftm test command return fail code {0}", (Int32)retVal);
                    Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (Int32)CfcNexTestErrorCodes.ModemIsInOfflineState;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)retVal);
                    return retVal;
                }

                // Started only after the first command succeeds, so the timeout budget covers the
                // polling alone.
                Stopwatch sw = Stopwatch.StartNew();
                do
                {
                    retVal = qualcommRawCommand.Execute("4B0F0000", portNumber, SetProductAttributes.FtmInterfaceType, TimeoutInMilliSeconds, TimeoutInMilliSeconds);
                    // A failed poll command is not repeated here; it returns ModemIsInOfflineState
                    // at once and leaves retrying to the loop in Execute.
                    if (retVal != (Int32)CfcNexTestErrorCodes.TestPassed)
                    {
                        string logMessage = string.Format("ftm test command return fail code {0}", (Int32)retVal);
                        Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                        retVal = (Int32)CfcNexTestErrorCodes.ModemIsInOfflineState;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)retVal);
                        return retVal;
                    }

                    // Compares characters 16 and 17 of the response text with "05"; a response
                    // shorter than 18 characters makes Substring throw
                    // ArgumentOutOfRangeException, which the general catch below turns into
                    // TestFailed.
                    if (qualcommRawCommand.ResponseData.Substring(16, 2).Equals("05"))
                    {
                        return (Int32)CfcNexTestErrorCodes.TestPassed;
                    }
                    // Any other value leaves retVal at ModemIsInOfflineState, which keeps the loop
                    // going; when time runs out this is the code returned below.
                    retVal = (Int32)CfcNexTestErrorCodes.ModemIsInOfflineState;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)retVal);
                }
                while ((retVal != (Int32)CfcNexTestErrorCodes.TestPassed) && (sw.ElapsedMilliseconds <= TimeoutInMilliSeconds));
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException from either command is reported as the offline state,
                // with the exception text as the error message.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (Int32)CfcNexTestErrorCodes.ModemIsInOfflineState;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including the Substring range error, is logged with its
                // stack trace and reported as TestFailed.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                retVal = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after a caught exception or when polling ends on timeout, in which case
            // retVal is still ModemIsInOfflineState.
            return retVal;	// CfcNexTestErrorCodes.TestPassed(0)
        }

        //------------------------------------------------------------------
        /// <summary>
        /// execute the test
        /// </summary>
        /// <returns>CfcNexTestErrorCodes.TestPassed none zero on failure</returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            Int32 retVal = (Int32)CfcNexTestErrorCodes.TestPassed;
            
            try
            {
                // retries-- != 0 is tested after each failed call: the checks see 5, 4, 3, 2 and 1
                // and continue, then 0 stops, so CheckModeFTM runs at most six times.
                Int32 retries = 5;
                do
                {
                    retVal = CheckModeFTM(testname, portNumber, testcommandsharp, ref parametricdata);        
                }while((retries-- != 0) && retVal != (Int32)CfcNexTestErrorCodes.TestPassed);

                if(retVal == (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    // After a pass the test holds for five seconds before returning; a failure
                    // returns without this wait.
                    System.Threading.Thread.Sleep(5000);
                }
            }
            catch (TestCommandException ex)
            {
                // These handlers catch what escapes CheckModeFTM, whose own try starts only after
                // its command objects are created and UpdateFrom is called; they map results the
                // same way it does.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (Int32)CfcNexTestErrorCodes.ModemIsInOfflineState;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                retVal = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Returns the last CheckModeFTM result once the attempts are used up or one passes, or
            // the code set by a handler above.
            return retVal;	// CfcNexTestErrorCodes.TestPassed(0)
        }   // Execute()
    }   // class CheckOnlineModeFtm
}       // namespace CfcNexTest.Tests
