/*
 * Writes test log lines through the shared Moto log, turning an equipment name, log group and
 * TraceEventType into a category and a level. LogHeader records the test start time by test name,
 * then writes a separator line and a summary line. LogFooter takes that start time back out to
 * report the elapsed time, then writes the closing separator. The start-time dictionary is the
 * state the two share, and it is locked around each access. Moto.SetStatic has to have run before
 * any message is written.
 */
using System;
using System.Collections.Generic;
using testapplication;

namespace LoggingLibrary
{
    /// <summary>
    /// class for the LoggingProxy for EllaNo 
    /// </summary>
    public class LoggingProxy
    {

        public static LoggingProxy CreateLoggingProxy()
        {
            return new LoggingProxy();
        }

        Dictionary<string, DateTime> TestStartTimes = new Dictionary<string, DateTime>();

        public string TestName = "";

        public static string DEFAULT_THREAD_SLOT_DATA_NAME = "NexTest2010.LoggingProxy.DataSlot";

        public void LogMessage(String equipmentName, String logGroup, String message, System.Diagnostics.TraceEventType eventType)
        {
            LogMessage(equipmentName, logGroup, message, eventType, true);
        }

        public void LogMessage(String equipmentName, String logGroup, String message, System.Diagnostics.TraceEventType eventType, bool addtimetologmessage)
        {
            // For example, equipment "Bench1" and group "Header" give the category
            // "Cfc.Bench1.Header". The three-argument overload passes an empty group, which gives
            // "Cfc.Bench1.".
            string category = "Cfc." + equipmentName + "." + logGroup;
            IMoto.LogLevel level = IMoto.LogLevel.DEBUG;

            switch (eventType)
            {
                case System.Diagnostics.TraceEventType.Critical:
                    level = IMoto.LogLevel.ERROR;
                    break;

                case System.Diagnostics.TraceEventType.Error:
                    level = IMoto.LogLevel.ERROR;
                    break;

                case System.Diagnostics.TraceEventType.Warning:
                    level = IMoto.LogLevel.WARN;
                    break;

                case System.Diagnostics.TraceEventType.Information:
                    level = IMoto.LogLevel.INFO;
                    break;

                case System.Diagnostics.TraceEventType.Verbose:
                    level = IMoto.LogLevel.DEBUG;
                    break;

                // Start, Stop, Suspend, Resume and Transfer events land here and are logged at
                // TRACE.
                default:
                    level = IMoto.LogLevel.TRACE;
                    break;
            }

            EllaNo.Moto.Log.Log(level, category, message);
        }

        public void LogMessage(String equipmentName, String message, System.Diagnostics.TraceEventType eventType)
        {
            LogMessage(equipmentName, "", message, eventType, true);
        }

        public void LogHeader(IntPtr pCDM, String equipmentName, String testName)
        {
            TestName = testName;
            // The barcode in the header comes from Testapplication.UnitTrackId, not from an
            // argument.
            LogHeader(equipmentName, testName, Testapplication.UnitTrackId);
        }

        private void LogHeader(String equipmentName, String testName, string unitId)
        {
            TestName = testName;

            DateTime StartTime = DateTime.Now;
            lock (TestStartTimes)
            {
                // Removing first lets a second header for the same test name replace its start
                // time. Add alone would throw on the duplicate key.
                TestStartTimes.Remove(testName);
                TestStartTimes.Add(testName, StartTime);
            }
            String Describe = "==========================================================================================================================================================================";
            LogMessage(equipmentName, "Header", Describe, System.Diagnostics.TraceEventType.Information);
            Describe = string.Format("Test = {0}  |  Barcode = {1}  |  Time start = {2}",
                                     testName, unitId, StartTime.ToString("G"));
            LogMessage(equipmentName, "Header", Describe, System.Diagnostics.TraceEventType.Information);
        }

        public void LogFooter(String equipmentName, String testName, String message)
        {
            DateTime FooterTime;
            lock (TestStartTimes)
            {
                // Removing the entry means a later footer for the same test finds nothing. Without
                // a matching header the start is taken as now, so the reported time is about 0 ms.
                if (TestStartTimes.TryGetValue(testName, out FooterTime)) TestStartTimes.Remove(testName);
                else FooterTime = DateTime.Now;
            }
            // For example, a header at 10:00:00.000 and a footer at 10:00:02.500 report 2500 msec.
            double TotalTimeinMS = (DateTime.Now - FooterTime).TotalMilliseconds;
            String Describe = string.Format("Test = {0}  |  Overall Result = {1}  |  Test Time = {2} msec",
                                         testName, message, TotalTimeinMS);
            LogMessage(equipmentName, "Footer", Describe, System.Diagnostics.TraceEventType.Information);
            Describe = "==========================================================================================================================================================================";
            LogMessage(equipmentName, "Footer", Describe, System.Diagnostics.TraceEventType.Information);
        }
    }
}
