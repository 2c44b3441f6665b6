/*
 * Sets the phone's system time with test command "0029". Each class turns a time into whole days
 * plus seconds since midnight, measured from a reference date. The payload is "02", then the day
 * count as four hex digits, then the seconds as eight hex digits, sent over the NETWORK interface.
 * SetPhoneSystemTime uses the current UTC or local clock from 2000-01-01.
 * SetPhoneSystemTimeAdd2Days measures from 1999-12-30, which puts the day count two days ahead.
 * SetAlternatePhoneSystemTime parses a fixed date taken from its parameters. In all three classes,
 * a nonzero return code becomes testFailed.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Reflection;
    using System.Diagnostics;
    using testcommandsharp;
    using DataAccess;
    using System.Globalization;

    [Test(
        Code = "SPHSTM",
        Name = "SET_PHONE_SYSTEM_TIME",
        Group = TESTGROUPS.RTC,
        CqaGroup = TESTCQAGROUP.PROGRAMMING_ISSUE,
        Description = "sets the phone system time")]
    public class SetPhoneSystemTime : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string _usegmt;
        /// <summary>
        /// Only "Yes", in any letter case, selects UTC; any other text selects local time. A null
        /// value makes the Equals call below throw, and the general catch then reports
        /// testUnknownError.
        /// </summary>
        [TestParameter(DefaultValue = "Yes", Description = "Use GMT - No will use local time")]
        public string UseGMT
        {
            get
            {
                return _usegmt;
            }

            set
            {
                _usegmt = value;
            }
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
            testcommandclass testcommandsharp2 = new testcommandclass();

            try
            {
                // Day and second counts are measured from this midnight. DateTime subtraction
                // compares ticks and ignores Kind, so whichever clock reading is chosen is used
                // exactly as it reads.
                DateTime CompareTime = new DateTime(2000, 1, 1, 0, 0, 0);
                DateTime currentTimeUtc = DateTime.Now.ToUniversalTime();
                DateTime currentTime = DateTime.Now.ToLocalTime();
                TimeSpan TimeComparedToCompareTime;

                // For the same instant, the UTC and local spans differ by the PC's UTC offset, so
                // the choice can change both nDays and the seconds.
                if (UseGMT.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    TimeComparedToCompareTime = currentTimeUtc.Subtract(CompareTime);
                }
                else
                {
                    TimeComparedToCompareTime = currentTime.Subtract(CompareTime);
                }
     
                Int64 TotalSecondsElapsedSinceCompareTime = (Int64)TimeComparedToCompareTime.TotalSeconds;
                Int64 nDays = (Int64)TimeComparedToCompareTime.TotalDays;
                // TotalDays is truncated toward zero, which leaves the seconds since midnight as
                // the remainder. For UTC 2000-01-03 01:00:30, TotalSeconds is 176430, nDays is 2,
                // and nSecondsFromMidnight is 176430 - 172800 = 3630.
                Int64 nSecondsFromMidnight = TotalSecondsElapsedSinceCompareTime - (nDays * 24 * 60 * 60);

                // X4 and X8 pad with zeros to at least four and eight hex digits, but they do not
                // truncate longer values. With the numbers above, the payload is "02" + "0002" +
                // "00000E2E".
                testcommandsharp2.Build(
                                "0029",
                                "02" +
                                nDays.ToString("X4", CultureInfo.InvariantCulture) +
                                nSecondsFromMidnight.ToString("X8", CultureInfo.InvariantCulture));

                testStatus = testcommandsharp2.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds,
                                      ReadTimeOutInMilliseconds);
                // The computed values are logged after the command has run, whatever its return
                // code.
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Phone system time nDays Elapsed {0} nSecondsFromMidnight {1}", nDays, nSecondsFromMidnight), TraceEventType.Information,
                                      AddTimeToLogMessage);

                if (testStatus != 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, String.Format("set system time failed with test command return code {0}", testStatus), TraceEventType.Error,
                                          AddTimeToLogMessage);
                    // The raw return code appears only in the log. ErrorMessage becomes the name
                    // of the CfcNexTestErrorCodes member whose value equals testFailed, or null if
                    // there is none.
                    testStatus = testFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testStatus);
                    // exit if a test command failure occurs
                    return testStatus;
                }
            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                parametricdata.ErrorMessage = tsExc.Message;
                // Both a TestCommandException and a nonzero return code yield testFailed. Other
                // exceptions yield testUnknownError below.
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

    /// <summary>
    /// This class has the same Code value, SPHSTM, as the other two classes in this file; only Name
    /// and Description differ.
    /// </summary>
    [Test(
        Code = "SPHSTM",
        Name = "SET_PHONE_SYSTEM_TIME_ADD2DAYS",
        Group = TESTGROUPS.RTC,
        CqaGroup = TESTCQAGROUP.PROGRAMMING_ISSUE,
        Description = "sets the phone system time 2 DAYS AHEAD")]
    public class SetPhoneSystemTimeAdd2Days : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string _usegmt;
        [TestParameter(DefaultValue = "Yes", Description = "Use GMT - No will use local time")]
        public string UseGMT
        {
            get
            {
                return _usegmt;
            }

            set
            {
                _usegmt = value;
            }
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
            testcommandclass testcommandsharp2 = new testcommandclass();

            try
            {
                // This reference is two days before 2000-01-01. For the same instant, nDays is 2
                // larger than SetPhoneSystemTime sends, while nSecondsFromMidnight stays the same.
                DateTime CompareTime = new DateTime(1999, 12, 30, 0, 0, 0);
                DateTime currentTimeUtc = DateTime.Now.ToUniversalTime();
                DateTime currentTime = DateTime.Now.ToLocalTime();
                TimeSpan TimeComparedToCompareTime;

                if (UseGMT.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    TimeComparedToCompareTime = currentTimeUtc.Subtract(CompareTime);
                }
                else
                {
                    TimeComparedToCompareTime = currentTime.Subtract(CompareTime);
                }
     
                Int64 TotalSecondsElapsedSinceCompareTime = (Int64)TimeComparedToCompareTime.TotalSeconds;
                Int64 nDays = (Int64)TimeComparedToCompareTime.TotalDays;
                // For UTC 2000-01-03 01:00:30, this gives nDays 4 and 3630 seconds, so the payload
                // is "02" + "0004" + "00000E2E".
                Int64 nSecondsFromMidnight = TotalSecondsElapsedSinceCompareTime - (nDays * 24 * 60 * 60);

                testcommandsharp2.Build(
                                "0029",
                                "02" +
                                nDays.ToString("X4", CultureInfo.InvariantCulture) +
                                nSecondsFromMidnight.ToString("X8", CultureInfo.InvariantCulture));

                testStatus = testcommandsharp2.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds,
                                      ReadTimeOutInMilliseconds);
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Phone system time nDays Elapsed {0} nSecondsFromMidnight {1}", nDays, nSecondsFromMidnight), TraceEventType.Information,
                                      AddTimeToLogMessage);

                if (testStatus != 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, String.Format("set system time failed with test command return code {0}", testStatus), TraceEventType.Error,
                                          AddTimeToLogMessage);
                    // A nonzero return code becomes testFailed, with the matching enum name as the
                    // error message, as in SetPhoneSystemTime.
                    testStatus = testFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testStatus);
                    // exit if a test command failure occurs
                    return testStatus;
                }
            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                parametricdata.ErrorMessage = tsExc.Message;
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


    [Test(
        Code = "SPHSTM",
        Name = "SET_ALT_PHONE_SYSTEM_TIME",
        Group = TESTGROUPS.RTC,
        CqaGroup = TESTCQAGROUP.PROGRAMMING_ISSUE,
        Description = "sets the phone system time")]
    public class SetAlternatePhoneSystemTime : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// This value must match AlternateRtcTimeFormat exactly, because DateTime.ParseExact
        /// rejects any other layout.
        /// </summary>
        [TestParameter(DefaultValue = "2013/12/01", Description = "alternate time")]
        public string AlternateRtcTime { get; set; }

        [TestParameter(DefaultValue = "yyyy/MM/dd", Description = "alternate time format")]
        public string AlternateRtcTimeFormat { get; set; }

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
            testcommandclass testcommandsharp2 = new testcommandclass();

            try
            {
                DateTime CompareTime = new DateTime(2000, 1, 1, 0, 0, 0);
                // ParseExact with no style flags gives a value of Kind Unspecified, and
                // ToUniversalTime treats that as local time. For the default 2013/12/01, a UTC PC
                // gets midnight, with nDays 5083 (0x13DB) and 0 seconds. A PC at UTC+1 gets
                // 2013-11-30 23:00, with nDays 5082 (0x13DA) and 82800 seconds (0x14370).
                DateTime currentTime = DateTime.ParseExact(AlternateRtcTime, AlternateRtcTimeFormat, CultureInfo.InvariantCulture).ToUniversalTime();
                // This class always measures from the parsed date; it has no GMT choice.
                TimeSpan TimeComparedToCompareTime = currentTime.Subtract(CompareTime);
     
                Int64 TotalSecondsElapsedSinceCompareTime = (Int64)TimeComparedToCompareTime.TotalSeconds;
                Int64 nDays = (Int64)TimeComparedToCompareTime.TotalDays;
                // A date before 2000-01-01 makes both counts zero or negative. X formatting
                // renders a negative Int64 as 16 hex digits in two's complement.
                Int64 nSecondsFromMidnight = TotalSecondsElapsedSinceCompareTime - (nDays * 24 * 60 * 60);

                testcommandsharp2.Build(
                                "0029",
                                "02" +
                                nDays.ToString("X4", CultureInfo.InvariantCulture) +
                                nSecondsFromMidnight.ToString("X8", CultureInfo.InvariantCulture));

                testStatus = testcommandsharp2.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds,
                                      ReadTimeOutInMilliseconds);

                if (testStatus != 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, String.Format("set system time failed with test command return code {0}", testStatus), TraceEventType.Error,
                                          AddTimeToLogMessage);
                    testStatus = testFailed;
                    // A nonzero return code becomes testFailed, with the matching enum name as the
                    // error message, as in the other two classes.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testStatus);
                    // exit if a test command failure occurs
                    return testStatus;
                }
            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                parametricdata.ErrorMessage = tsExc.Message;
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
                // A null or badly formatted AlternateRtcTime or format string makes ParseExact
                // throw, and that exception lands here as testUnknownError.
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
