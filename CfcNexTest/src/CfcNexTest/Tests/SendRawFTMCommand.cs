/*
 * Sends a configured raw FTM command string and, when an expected response is set, checks that the
 * reply matches it ignoring letter case. RawFTMCommand is passed unchanged to QualcommRawCommand.
 * A failed send returns its status as is, and a mismatch returns the invalid-response code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using QualcommCommands;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code="SRWFTM", Name="SEND_RAW_FTM_COMMAND",
        Group="FTM", CqaGroup="FTM", 
        Description = "Executes a raw FTM Command")]

    public class SendRawFTMCommand : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Passed to the raw command unchanged; the default is empty.
        /// </summary>
        [TestParameter(DefaultValue = (""), Description = "Raw FTM Command to Send")]
        public string RawFTMCommand { get; set; }

        /// <summary>
        /// Null or empty turns the response check off.
        /// </summary>
        [TestParameter(DefaultValue = (""), Description = "Raw FTM Response to Validate (leave empty if not needed)")]
        public string RawFTMResponse { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns 0 only when the command is sent fine and any configured response matches.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = 0;
            string errorMessage = string.Empty;
            QualcommRawCommand MyQualcommRawCommand = new QualcommRawCommand();

            try
            {
                #region Raw FTM command

                // Set before the send so that if Execute throws, status is already nonzero and the
                // catch keeps this code.
                status = (int)CfcNexTestErrorCodes.RawFTMCommandFailed;
                
                string strRawCommandToSend = RawFTMCommand;

                status = MyQualcommRawCommand.Execute(strRawCommandToSend, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (status != 0)
                {
                    errorMessage = string.Format("Raw FTM command failed, return status: {0}", status);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return status;
                }

                // The whole reply must equal the expected text after both are upper-cased with the
                // invariant culture, e.g. "0a1b" matches "0A1B" but "0A1B00" does not.
                if (!string.IsNullOrEmpty(RawFTMResponse))
                {
                    if (!MyQualcommRawCommand.ResponseData.ToUpperInvariant().Equals(RawFTMResponse.ToUpperInvariant()))
                    {
                        status = (int)CfcNexTestErrorCodes.RawFTMInvalidResponse;
                        errorMessage = string.Format("Response data does not match expected response: {0}", RawFTMResponse);
                        Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errorMessage;
                        return status;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("response matches expected string", new Object[] { }), TraceEventType.Information, AddTimeToLogMessage);
                    }
                }
                #endregion
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Replaces only a zero status, so a failure code already set is kept; either way
                // the result is nonzero.
                if(status == 0)
                    status = (int)CfcNexTestErrorCodes.RawFTMCommandFailed; // Test Command Exception
                string exceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised", new Object[] { }), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception ends with UnableToCheckTDD.
                status = (int)CfcNexTestErrorCodes.UnableToCheckTDD;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached with 0 on success, or after either catch with its code.
            return status;
        }
    }
}
