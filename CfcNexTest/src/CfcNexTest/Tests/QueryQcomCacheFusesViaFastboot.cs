/*
 * Reads a device's cache fuse state by sending the fastboot OEM command "cache_fuse read", cutting
 * the reply between the first "INFO" and the first "OKAY", and reporting fused or unfused through
 * parametricdata.ResultReading. A failed command and a reply that cannot be parsed each return
 * early with their own error code. After a successful parse the status stays 0, so the reading,
 * not the status, carries the result.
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
    [Test(Code = "QQCFVF", Name = "QUERY_QCOM_CACHE_FUSES_VIA_FASTBOOT",
        Group = "FLASH", CqaGroup = "Reflash",
        Description = "queries cache fuses on qcom chips via fastboot")]
    public class QueryQcomCacheFusesViaFastboot : BaseTest
    {
        /// <summary>
        /// The initializer runs in the constructor, so DeclaringType resolves to this class and its
        /// name becomes the log group.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        /// <summary>
        /// Execute writes only fused (5) and unfused (4), cast to double as the reading.
        /// </summary>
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
                // The wrapper's own non-zero code is logged and then replaced by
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
                    // Both searches take the first occurrence. If either marker is missing,
                    // IndexOf gives -1. If "OKAY" comes before "INFO", the length goes negative.
                    // Either way Substring throws and the inner catch reports an invalid response.
                    int startPoint = response_data.IndexOf("INFO", 0);
                    int endPoint = response_data.IndexOf("OKAY", 0);
                    string response_data_preparse = response_data;
                    response_data = response_data.Substring(startPoint, endPoint - startPoint);
                    // For example, "INFO [0x00001c00] OKAY" gives start 0 and end 18, so the slice
                    // is "INFO [0x00001c00] ", which becomes " [0x00001c00] ".
                    response_data = response_data.Replace("INFO", "");

                    // These lines run only after slicing succeeds, so a reply that fails to parse
                    // is not logged here.
                    Logger.LogMessage(LogGroup, apiname, $"start index: {startPoint}, end index: {endPoint}, pre-parse string: {response_data_preparse}",
                        TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, apiname, $"phone OEM response: {response_data}",
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                catch (Exception)
                {
                    // A null OemResponse also lands here, because IndexOf on null throws.
                    Logger.LogMessage(LogGroup, apiname, $"fastboot OEM response is invalid",
                        TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FastbootOEMInvalidReponse;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // This is a case-sensitive match on the exact bracketed token. Any other text,
                // including an empty slice, counts as unfused.
                if (response_data.Contains("[0x00001c00]"))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.fused;
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.unfused;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the parsing block. Here the error message is the
                // exception text, not an enum name.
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
            return status;
        }
    }
}
