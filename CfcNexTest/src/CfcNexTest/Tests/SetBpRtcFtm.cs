/*
 * Writes the current time to the phone's BP real-time clock with a raw FTM command sent through
 * QualcommRawCommand. Execute shifts the current UTC time forward by a fixed span and packs month,
 * day, year, hour, minute and second as hex. It appends them to a fixed command prefix and sends
 * the result on the FTM interface type. The command's return code becomes the test status. A
 * TestCommandException maps to testFailed and any other exception to testUnknownError.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(
       Code = "SBPRTC",
       Name = "SET_BP_RTC_FTM",
       Group = TESTGROUPS.RTC,
       CqaGroup = TESTCQAGROUP.PROGRAMMING_ISSUE,
       Description = "sets the BP RTC clock time through a FTM command")]
    public class SetBpRtcFtm : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(
                                   string testname,
                                   int portNumber,
                                   testcommandsharp.testcommandclass testcommandsharp,
                                   ref DataAccess.ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", TraceEventType.Information,
                                  AddTimeToLogMessage);

            int testStatus = testPassed;
            string strLogMessage = string.Empty;

            QualcommCommands.QualcommRawCommand QualcommRawCommand = new QualcommCommands.QualcommRawCommand();

            try
            {
                DateTime CompareTime = new DateTime(1970, 1, 1, 0, 0, 0);
                DateTime QcomCompareTime = new DateTime(1980, 1, 6, 0, 0, 0);
                // The span from 1970-01-01 to 1980-01-06 is 3657 days: ten years of 365 days is
                // 3650, plus leap days for 1972 and 1976, plus 5 more days. It is added to the
                // current UTC time below.
                TimeSpan TimeComparedToCompareTime = QcomCompareTime.Subtract(CompareTime);

                // DateTime.Now is converted to UTC, so the fields sent do not depend on the PC's
                // time zone.
                DateTime currentTime = DateTime.Now.ToUniversalTime();

                currentTime = currentTime.Add(TimeComparedToCompareTime);
                
                // These fields are read after the 3657-day shift, so any rollover of month, day or
                // year that the shift causes is already applied.
                int tempSecond = currentTime.Second;
                int tempMinute = currentTime.Minute;
                int tempHour = currentTime.Hour;
                int tempDay = currentTime.Day;
                int tempMonth = currentTime.Month;
                int tempYear = currentTime.Year;

                testStatus = (int)CfcNexTestErrorCodes.CFCNEX_ERROR_QCOM_SET_BP_TIME_FAILED;

                // Each field becomes uppercase hex. Month, day, hour, minute and second use two
                // digits each, and the year uses four digits with its two bytes swapped. For
                // 2024-03-15 10:30:45, the year 2024 is 07E8, which becomes E807, and the whole
                // string is 030FE8070A1E2D.
                string strRequestCommand = string.Format("{0}{1}{2}{3}{4}{5}",
                                                 (tempMonth.ToString("X2")),
                                                 (tempDay.ToString("X2")),
                                                 (tempYear.ToString("X4").Substring(2,2) + tempYear.ToString("X4").Substring(0, 2)),
                                                 (tempHour.ToString("X2")),
                                                 (tempMinute.ToString("X2")),
                                                 (tempSecond.ToString("X2")));
                // The fixed prefix is sent unchanged ahead of the 14 hex digits of the time
                // fields.
                string strTestCommand = "4B0B0B00000000000000000002" +
                                        strRequestCommand;

                // The returned code becomes the test status directly, replacing the failure code
                // set above.
                testStatus = QualcommRawCommand.Execute(strTestCommand,
                                                        portNumber,
                                                        SetProductAttributes.FtmInterfaceType,
                                                        WriteTimeOutInMilliseconds,
                                                        ReadTimeOutInMilliseconds);
                // Any code other than testPassed is returned as it is, and the same log text is
                // stored as the error message.
                if (testStatus != testPassed)
                {
                    // Test commmand returned a failure status, return failure status
                    strLogMessage = String.Format("RTC FTM command failed, return status: {0}", testStatus);
                    Logger.LogMessage(LogGroup, thisMethodName,
                                          strLogMessage, TraceEventType.Error,
                                          AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogMessage;
                    return testStatus;
                }

                string strTestResults = string.Empty;
                // The response is compared case-insensitively only when strTestResults holds text.
                if (!string.IsNullOrEmpty(strTestResults))
                {
                    if (!QualcommRawCommand.ResponseData.ToUpperInvariant().Equals(strTestResults.ToUpperInvariant()))
                    {
                        testStatus = (int)CfcNexTestErrorCodes.CFCNEX_ERROR_QCOM_SET_BP_TIME_FAILED_EXPECTED_RESPONSE;
                        strLogMessage = String.Format("Response data does not match expected response: {0}", strTestResults);
                        Logger.LogMessage(LogGroup, thisMethodName, strLogMessage,
                                              TraceEventType.Information,
                                              AddTimeToLogMessage);
                        parametricdata.ErrorMessage = strLogMessage;
                        return testStatus;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, String.Format("response matches expected string"), TraceEventType.Error,
                                           AddTimeToLogMessage);
                    }
                }
            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                parametricdata.ErrorMessage = tsExc.Message;
                // A TestCommandException maps to testFailed here, unlike the raw nonzero return
                // code, which is passed back unchanged.
                testStatus = testFailed;
                string buf = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tsExc.ErrorCode, tsExc.Message, tsExc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Exception raised"), TraceEventType.Error,
                                      AddTimeToLogMessage);
                string buf = String.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                testStatus = testUnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
            return testStatus;
        }


        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
