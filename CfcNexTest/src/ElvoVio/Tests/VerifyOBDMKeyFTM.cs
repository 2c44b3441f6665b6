/*
 * Verifies a programmed key with two reads over the FTM interface. ReadOBDMKey sends a fixed raw
 * command and checks a status field in the response, waiting for a delayed response when the
 * device reports the read still in progress, and sets ResultReading to OBDMKeyProgrammed or
 * OBDMKeyProgramFailed. Execute calls it first and, only when it returns 0, checks NV item 8401
 * through ReadAuthenticationCookieProvisionStatus. The test passes only when both succeed and the
 * NV data starts with "01". Exceptions that neither helper catches land in the catch blocks of
 * Execute.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using testcommandsharp;
using System.Linq;

namespace ElvoVio.Tests
{
    [Test(
           Code = "VOBFTM",
            Name = "VERIFY_OBDM",
            Group = "FTM",
            CqaGroup = "FTM",
            Description = "verifies obdm key programmed")
        ]

    public class VerifyOBDMKeyFTM : BaseTest
    {
        /// <summary>
        /// This class sets ResultReading to OBDMKeyProgrammed (5) or OBDMKeyProgramFailed (6); the
        /// values are explicit and must keep their numbers.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        }
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Has no catch block, so exceptions from the raw command propagate to Execute. It returns
        /// 0 on a verified read, the command's own non-zero status, or ReadNVFailure.
        /// </summary>
        private int ReadOBDMKey(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            int returnStatus = (int)ElvoVioErrorCodes.GeneralFailure;

            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            string rawCmd = "80560700010000000200000000000000";
            QualcommCommands.QualcommRawCommand qcomRawCommand = new QualcommCommands.QualcommRawCommand();
            string message = string.Empty;

            try
            {
                returnStatus = qcomRawCommand.Execute(rawCmd, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A non-zero status from the raw command is returned unchanged, with a message
                // quoting it as ErrorMessage.
                if (returnStatus != 0)
                {
                    message = string.Format("Read OBDM Key Raw command failed, return status: {0}", returnStatus);
                    Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return returnStatus;
                }
                int indx = qcomRawCommand.ResponseDataList.Count - 1;

                // A single response starting with "805607" is judged at once by the 8 characters
                // from offset 24. "00000000" returns 0 immediately with OBDMKeyProgrammed.
                // "01000000" is logged as in progress and leads to a wait for a further response.
                if (indx == 0 && qcomRawCommand.ResponseDataList[indx].StartsWith("805607"))
                {
                    if (qcomRawCommand.ResponseDataList[indx].Substring(24, 8).Equals("00000000"))
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, string.Format("reading success, response returned {0}", qcomRawCommand.ResponseDataList[indx]), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        returnStatus = 0;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;
                        return returnStatus;
                    }
                    else if (qcomRawCommand.ResponseDataList[indx].Substring(24, 8).Equals("01000000"))
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, string.Format("reading in progress, response returned {0}", qcomRawCommand.ResponseDataList[indx]), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // Waits on the port for another response, with 15000 as the limit
                        // argument. A non-zero status is returned with a message naming the
                        // program command.
                        returnStatus = qcomRawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);
                        if (returnStatus != 0)
                        {
                            message = string.Format("Program OBDM Key Raw command failed, return status: {0}", returnStatus);
                            Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = message;
                            return returnStatus;
                        }
                    }
                }

                // Final check on the entry at indx: "805607" with "00000000" at offset 24 gives 0
                // and OBDMKeyProgrammed, and any other code there gives ReadNVFailure and
                // OBDMKeyProgramFailed. For example, "805607" followed by 18 more characters and
                // then "02000000" fails.
                if (qcomRawCommand.ResponseDataList[indx].StartsWith("805607"))
                {
                    if (qcomRawCommand.ResponseDataList[indx].Substring(24, 8).Equals("00000000"))
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, string.Format("reading success, response returned {0}", qcomRawCommand.ResponseDataList[indx]), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        returnStatus = 0;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, string.Format("reading failed, response returned {0}", qcomRawCommand.ResponseDataList[indx]), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        returnStatus = (int)ElvoVioErrorCodes.ReadNVFailure;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    }
                }
                
                return returnStatus;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// Reads NV item 8401 and sets provisionstatus to true only when its data, converted by
        /// AsciiBytesToHexString, starts with "01". On every other path provisionstatus stays
        /// false. Exceptions other than TestCommandException propagate to the caller.
        /// </summary>
        protected int ReadAuthenticationCookieProvisionStatus(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, out bool provisionstatus)
        {
            int returnStatus = (int)ElvoVioErrorCodes.GeneralFailure;
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            provisionstatus = false;
            try
            {
                QualcommCommands.NvItemRead nvitem = new QualcommCommands.NvItemRead();
                nvitem.NvItem = 8401;
                returnStatus = nvitem.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-zero command status is replaced by FtmTestCommandFailure, and that code's
                // enum name becomes the ErrorMessage.
                if (returnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("ftm test command return fail code {0}", returnStatus), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)ElvoVioErrorCodes.FtmTestCommandFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnStatus);
                    return returnStatus;
                }

                // Only the first two characters matter: converted text "01..." gives true, while
                // "00..." or "10..." leaves false.
                if (Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(nvitem.ItemData, nvitem.ItemData.Count).StartsWith("01"))
                    provisionstatus = true;
            }
            catch (TestCommandException cmdEx)
            {
                // An inactive NV item is treated as not provisioned and returned as Success.
                // Execute then fails it as an unprovisioned key rather than as a command error.
                if (cmdEx.CmdSpecificErrorCode == TestCommandErrorCode.ReadWriteNVResponseVariableWasNotActiveError05)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("variable not active, so assuming not provisionied"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    provisionstatus = false;
                    returnStatus = (int)ElvoVioErrorCodes.Success;
                    return returnStatus;
                }

                parametricdata.ErrorMessage = cmdEx.Message;
                // If the exception came from nvitem.Execute, returnStatus is still GeneralFailure
                // and is kept. If it came after a successful status, that Success is replaced by
                // FtmResponseCodeNot0x00.
                if (returnStatus == (int)ElvoVioErrorCodes.Success)
                {
                    returnStatus = (int)ElvoVioErrorCodes.FtmResponseCodeNot0x00;
                }
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", cmdEx.ErrorCode, cmdEx.Message, cmdEx.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returnStatus;
        }

        /// <summary>
        /// Runs ReadOBDMKey and then the NV provisioning check, stopping at the first non-zero
        /// status. It returns Success only when both pass and the NV data marks the key as
        /// provisioned.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)ElvoVioErrorCodes.Success;
            string readOBDMKeyResult = string.Empty;
            bool keyStatus = false;

            try
            {
                // Any ResultReading set by ReadOBDMKey is kept when the later steps also pass.
                returnStatus = ReadOBDMKey(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnStatus != 0)
                    return returnStatus;

                returnStatus = ReadAuthenticationCookieProvisionStatus(testname, portNumber, testcommandsharp, ref parametricdata, out keyStatus);
                if (returnStatus != 0)
                    return returnStatus;
                                            
                // A readable but unprovisioned NV item, including the inactive-variable case,
                // fails as ReadNVFailure and overwrites ResultReading with OBDMKeyProgramFailed.
                if (!keyStatus)
                { 
                    Logger.LogMessage(LogGroup, thisMethodName, string.Format("key not provisioned"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnStatus = (int)ElvoVioErrorCodes.ReadNVFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnStatus);
                    parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    return returnStatus;

                }
            }
            catch (TestCommandException cmdEx)
            {
                parametricdata.ErrorMessage = cmdEx.Message;
                // A command exception thrown inside either helper leaves returnStatus at its
                // previous value. If that value is still Success, it is replaced by
                // FtmResponseCodeNot0x00.
                if (returnStatus == (int)ElvoVioErrorCodes.Success)
                {
                    returnStatus = (int)ElvoVioErrorCodes.FtmResponseCodeNot0x00;
                }
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", cmdEx.ErrorCode, cmdEx.Message, cmdEx.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception, including those ReadOBDMKey does not catch, maps to
                // GeneralException with its message in ErrorMessage.
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached on the pass path and after either catch block. The early returns inside the
            // try skip this line but still run the finally.
            return returnStatus;
        }
    }
}
