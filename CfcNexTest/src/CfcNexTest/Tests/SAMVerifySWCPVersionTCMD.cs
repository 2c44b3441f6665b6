using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Read the sw CP version from the phone and compare to the value in the FSG_VERSION download set.
    /// </summary>
    [Test(Code = "SVFSWCP",
        Name = "SAM_VERIFY_SW_CP_VERSION_TCMD",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "verifies the fsg version")]
    [DownloadSet(CategoryName = "FSG_VERSION",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION)]
    public class SamVerifySWCPVersionTCMD : AtCommandTCMD
    {
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return this.loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        ///<summary>
        /// This is the main test method which is re-written.
        /// As we are overriding the base class method.
        /// The return type is int.
        ///</summary>        
        public override int Execute(String testname, int portNumber,
            testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            var retVal = 0;
            const string downloadSetFieldName = "CATEGORY";
            const string downloadSetCategoryName = "FSG_VERSION";
            const string downloadSetFieldValue = "VERSION";
            var downloadSetVal = string.Empty;

            try
            {
                // A missing FSG_VERSION category or VERSION value returns its own error code
                // before the phone is queried.
                retVal = (int)CfcTestUtilities.GetDownloadSetData(this.CurrentPhoneUnitData, downloadSetFieldName, downloadSetCategoryName, downloadSetFieldValue,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION, ref parametricdata,
                    out downloadSetVal);

                if (retVal != 0)
                    return retVal;

                // The null check avoids calling Trim on a null value, which would throw.
                if (!string.IsNullOrEmpty(downloadSetVal))
                {
                    // data read from the download set is assumed to be trimmed at the time of reading
                    downloadSetVal = downloadSetVal.Trim();
                }

                // Add to SingleUnitData List
                CfcTestUtilities.AddComponentVersion(this.CurrentPhoneUnitData, downloadSetCategoryName, downloadSetVal);

                AtCommand = "SAT+CPVERSION";

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // 10 is the length of "CPVERSION:". If the tag is missing, the start index becomes
                // 9.
                var start = AtCommandResponse.IndexOf("CPVERSION:") + 10;
                // The version is the text between the tag and the first "OK". If "OK" is missing
                // or comes before the tag, the length is negative and Substring throws, which ends
                // in the catch with -7739999.
                var stop = AtCommandResponse.IndexOf("OK");

                var phoneFsgValue = AtCommandResponse.Substring(start, (stop - start)).Trim(); // remove stray newlines which can get added.

                // The comparison ignores case, so versions that differ only in letter case still
                // match.
                if (phoneFsgValue.Equals(downloadSetVal, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = 0; // success!
                }
                else
                {
                    var traceMessage = string.Format("business system fsg version value <{0}> does not match phone value <{1}>", downloadSetVal, phoneFsgValue);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.FsgVersionMismatch;
                    parametricdata.ErrorMessage = traceMessage;
                    return retVal;
                }
                
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, currentMethodName, string.Format("Exception raised"), TraceEventType.Error,
                                        AddTimeToLogMessage);

                var traceMessage = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);

                Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exc.Message;

                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            
            return retVal;
        }

    }
}
