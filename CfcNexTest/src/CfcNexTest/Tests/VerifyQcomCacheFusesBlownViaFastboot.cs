/*
 * Sends the fastboot OEM command "cache_fuse read", cuts the reply between the first "INFO" and
 * the first "OKAY", and passes only if that slice contains the expected fuse token. The outcome is
 * carried entirely by the returned status: 0 when the token is present and QcomCacheFusesNotBlown
 * otherwise. A failed command and an unparseable reply return early with their own error codes.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using TestCommand = testcommandsharp.testcommandclass;
using System.Collections.Generic;
using System.Linq;

namespace CfcNexTest.Tests
{
    [Test(Code = "VQCFVF", Name = "VERIFY_QCOM_CACHE_FUSES_BLOWN_VIA_FASTBOOT",
        Group = "FLASH", CqaGroup = "Reflash",
        Description = "verifies cache fuses on qcom chips are blown via fastboot")]
    public class VerifyQcomCacheFusesBlownViaFastboot : BaseTest
    {
        /// <summary>
        /// The initializer runs in the constructor, so DeclaringType resolves to this class and its
        /// name becomes the log group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            unfused = 4,
            fused = 5,
        }

        public override int Execute(string testname, int portNumber, TestCommand testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string apiname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, apiname, $"enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            int status = 0;

            string response_data = "";
            try
            {
                FastBootOEMGetResponseApi fastbootoemapi = new FastBootOEMGetResponseApi();
                fastbootoemapi.UpdateFrom(this);
                fastbootoemapi.OemCommand = "cache_fuse read";
                status = fastbootoemapi.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // The wrapper's non-zero code is logged and then replaced by
                // FastbootOEMCommandFailed, whose enum name becomes the error message.
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, apiname, $"fastboot oem request failed with return code {status}",
                        TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FastbootOEMCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                try
                {
                    // This Block is implemented to separate Phone OEM response from OKAY and extract what we need
                    response_data = fastbootoemapi.OemResponse;
                    // Both markers must be present with "INFO" first. A missing marker makes
                    // IndexOf return -1, and a reversed order makes the length negative, so
                    // Substring throws into the inner catch.
                    int startPoint = response_data.IndexOf("INFO", 0);
                    int endPoint = response_data.IndexOf("OKAY", 0);
                    string response_data_preparse = response_data;
                    response_data = response_data.Substring(startPoint, endPoint - startPoint);
                    // For example, "INFO [0x00001c00] OKAY" gives start 0 and end 18, and the
                    // slice "INFO [0x00001c00] " becomes " [0x00001c00] ".
                    response_data = response_data.Replace("INFO", "");

                    // These lines run only once slicing succeeds, so an unparseable reply is not
                    // logged here.
                    Logger.LogMessage(LogGroup, apiname, $"start index: {startPoint}, end index: {endPoint}, pre-parse string: {response_data_preparse}",
                        TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, apiname, $"phone OEM response: {response_data}",
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                catch (Exception)
                {
                    // A null OemResponse also ends here, because IndexOf on null throws.
                    Logger.LogMessage(LogGroup, apiname, $"fastboot OEM response is invalid",
                        TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FastbootOEMInvalidReponse;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // This is a case-sensitive substring match on the exact bracketed token. Any other
                // reply, including an empty slice, fails.
                if (response_data.Contains("[0x00001c00]"))
                {
                    status = 0;
                }
                else
                {
                    // This failure code goes only into the returned status; ErrorMessage is left
                    // as the fastboot wrapper set it.
                    status = (int)CfcNexTestErrorCodes.QcomCacheFusesNotBlown;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the parsing block. Its error message is the exception
                // text, not an enum name.
                Logger.LogMessage(LogGroup, apiname, "Exception raised",
                                   TraceEventType.Error, AddTimeToLogMessage);
                string msg = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, apiname, msg,
                                   TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.UnknownAndroidOEMCommandsException;
            }
            finally
            {
                // Also runs on the early returns, so every call logs an exit.
                Logger.LogMessage(LogGroup, apiname, $"exit...",
                                  TraceEventType.Information, AddTimeToLogMessage);
            }
            // Returns 0 only when the token was found. Otherwise it returns QcomCacheFusesNotBlown
            // or UnknownAndroidOEMCommandsException.
            return status;
        }
    }
}
