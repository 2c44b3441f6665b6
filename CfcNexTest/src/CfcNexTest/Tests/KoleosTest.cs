/*
 * Test steps that check or change an Android device over adb, each returning 0 on success or a
 * CfcNexTestErrorCodes value. Most classes inherit ADBSHELL: they put a shell command into the
 * inherited Command, call base.Execute, then read the inherited CommandResponse, copying out any
 * response needed later before the next command. The absence and flag tests judge one or two
 * responses, the factory reset and country code tests replay fixed key, swipe and tap scripts, and
 * WaitForAdbDeviceAuthenticated polls "adb devices" until the port's serial is listed as
 * authorized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using CfcNexTest.DataAccess;


using testcommandsharp;

using PnPDeviceManagement;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// This Function Verifies if Sim is Present
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "LNSIMABS", Name = "EVRITRA_SIM_ABSENCE", Group = "", CqaGroup = "", Description = "Verify SIMCARD Absence")]
    public class VerifySIMAbsence : ADBSHELL
    {
        /// <summary>
        /// Returns the class name captured when the instance was built; every log line of this
        /// class is filed under it.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType.Name yields "VerifySIMAbsence".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Sim Number
        /// </summary>
        [TestParameter(DefaultValue = "1", Description = "SIM Number")]
        public string SIMNumber { get; set; }

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Zero is the same value Execute returns when the check passes.
            /// </summary>
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        ///
        ///<response value="seeerrorcodes.xls">
        ///See documentation in class ADBSHELL
        ///</response>
        ///<response value="NRfail"/>
        ///<response value="NCfail"/>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Resolves to "Execute" and tags the entry, error and exit log lines of this run.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            // Stays 0 on the passing path; any nonzero value is an error code handed back to the
            // caller.
            int retVal = 0;
            try
            {
                Command = "shell getprop gsm.sim.state";
                // base.Execute sends Command over adb for this port and fills CommandResponse; a
                // nonzero code means the command itself failed and is passed straight back without
                // reading the response.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Short 10 ms pause before the response is inspected.
                Thread.Sleep(10);
                if (retVal != 0)
                {
                    return retVal;
                }
                // The property is treated as one state per slot, separated by commas; for example
                // "READY,ABSENT" splits into "READY" and "ABSENT".
                string[] simstate = CommandResponse.Split(',');
                // SIMNumber is 1-based, so slot n is element n-1: with "READY,ABSENT", SIMNumber
                // "2" reads "ABSENT" and passes while "1" reads "READY" and fails. NOT_READY also
                // counts as absent. A non-numeric SIMNumber, or one larger than the number of
                // states, throws and ends in the catch block below.
                if ((simstate[Convert.ToInt32(SIMNumber) - 1] != "ABSENT") && (simstate[Convert.ToInt32(SIMNumber) - 1] != "NOT_READY"))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("SimCard <{0}> PRESENT !!", SIMNumber), TraceEventType.Error, AddTimeToLogMessage);
                    // Reported when the chosen slot shows any state other than ABSENT or
                    // NOT_READY.
                    retVal = (int)CfcNexTestErrorCodes.SimCardPRESENT;
                }
                else
                {
                    retVal = 0;
                }

                // Returning from inside try still runs the finally block, so the exit line is
                // logged.
                return retVal;
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace go into one log line so the failing step can be found
                // from the log alone.
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                // The exception text travels back to the caller in the parametric data, next to
                // the error code.
                parametricdata.ErrorMessage = ex.Message;
                // Every exception, a bad SIMNumber included, maps to this single code.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Runs on every way out of the try block, including the early returns.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block, since every path through the try block returns
            // on its own.
            return retVal;
        }
    }

    /// <summary>
    /// This Function Checks if Koleos Sd Card is Present
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "KOLSDABS", Name = "KOLEOS_SDCARD_ABSENCE", Group = "", CqaGroup = "", Description = "Verify SDCARD Absence")]
    public class KolSDCardAbsence : ADBSHELL
    {
        /// <summary>
        /// Same pattern as in VerifySIMAbsence: a read-only view of the captured class name.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "KolSDCardAbsence", because the initializer runs inside this class's constructor.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region properties

        #endregion properties

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Exceute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        ///
        ///<response value="NRfail"/>
        ///<response value="NCfail"/>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Tags this test's log lines with "Execute".
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            int retVal = 0;
            try
            {
                // Holds the mount point from the first response so it can be built into the second
                // command.
                string sdCardPath = string.Empty;
                // The response gives the mount point of removable storage. The mkdir below
                // succeeds only if that path is writable, so a successful mkdir is taken to mean a
                // card is present, as is a mkdir that fails because an earlier run left the folder.
                // Any other failed mkdir, including one where the variable is empty, passes the test
                // as card absent; a failure with no text from the phone (adb itself failed) is
                // returned as it is.
                Command = "shell echo $SECONDARY_STORAGE";
                // A nonzero code here means the echo itself failed, and the test stops before any
                // mkdir is attempted.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // 10 ms pause before the response is copied.
                Thread.Sleep(10);
                if (retVal != 0)
                {
                    return retVal;
                }
                // Example: a response of "/storage/sdcard1" gives the command "shell mkdir
                // /storage/sdcard1/SDCard".
                sdCardPath = CommandResponse;
                Command = "shell mkdir " + sdCardPath + "/SDCard";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(10);
                // Zero means mkdir created the folder; the "File exists" text is matched with
                // exact case and spacing.
                if (retVal == 0 || CommandResponse.Contains("File exists"))
                {
                    Logger.LogMessage(LogGroup, methodName, "SdCard PRESENT !!", TraceEventType.Error, AddTimeToLogMessage);
                    // Either branch above counts as a card being present, which fails this absence
                    // test.
                    retVal = (int)CfcNexTestErrorCodes.SdCardPRESENT;
                }
                else if (CommandResponse != string.Empty)
                {
                    retVal = 0;
                }
                // The finally block still logs the exit line before this value reaches the caller.
                return retVal;

            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace are logged together for the failing step.
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                // The exception text is passed back in the parametric data along with the code
                // below.
                parametricdata.ErrorMessage = ex.Message;
                // Any exception in either command step ends here with this single code.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Logged on every exit from the try block, early returns included.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block, as every path through try returns.
            return retVal;
        }
    }

    /// <summary>
    /// This Function check SDCard Absence
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "ADBSTOR", Name = "ADB_SDCARD_ABSENCE", Group = "", CqaGroup = "", Description = "Check SDCARD Absence")]
    public class ADBSDCardAbsence : ADBSHELL
    {
        /// <summary>
        /// Read-only view of the class name used as the log group.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "ADBSDCardAbsence" for the same reason as in the classes above.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// sdc path
        /// </summary>
        [TestParameter(DefaultValue = "/SDCard", Description = "SDCard Path")]
        public string sdcPath { get; set; }

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        ///
        ///<response value="NRfail"/>
        ///<response value="NCfail"/>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Tags this test's log lines with "Execute".
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            // Unlike the other absence tests, a nonzero code from mkdir is not final on its own;
            // the response text decides.
            int retVal = 0;
            try
            {
                // Here presence is judged by output, not by return code. A card is counted as
                // absent only when mkdir prints nothing. Any text, including an error, counts as
                // present; a failure with no text (adb itself failed) is returned as it is. The
                // folder name is appended to sdcPath, so a trailing slash in the parameter is
                // harmless.
                Command = "shell mkdir " + sdcPath + "/DummyFolder";
                // base.Execute runs the mkdir and leaves whatever it printed in CommandResponse.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // 10 ms pause before the code and response are judged.
                Thread.Sleep(10);
                // Both parts must hold: a nonzero code that came with text falls through and is
                // judged by that text below.
                if (retVal != 0 && CommandResponse == string.Empty)
                {
                    return retVal;
                }
                // Because a created folder is left behind, a later run prints the standard mkdir
                // error for an existing folder and so reports SdCardPRESENT.
                if (CommandResponse != string.Empty)
                {
                    Logger.LogMessage(LogGroup, methodName, "SdCard PRESENT !!", TraceEventType.Error, AddTimeToLogMessage);
                    // Reported for any non-empty response, whatever the code from mkdir was.
                    retVal = (int)CfcNexTestErrorCodes.SdCardPRESENT;
                }
                else
                {
                    retVal = 0;
                }
                // The finally block still logs the exit line.
                return retVal;
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace are logged together.
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                // The exception text is passed back to the caller in the parametric data.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Logged on every exit from the try block.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block.
            return retVal;
        }
    }

    /// <summary>
    /// This Function Performs Factory Reset
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "KOLFTRST", Name = "KOLEOS_FACTORY_RESET", Group = "", CqaGroup = "", Description = "Koleos Factory Reset")]
    public class KolFactReset : ADBSHELL
    {
        /// <summary>
        /// Read-only view of the class name used as the log group.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "KolFactReset" when the instance is built.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #region properties

        #endregion properties

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        ///
        ///<response value="NRfail"/>
        ///<response value="NCfail"/>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            // Entry line for this run, grouped under the class name.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            // Each step below overwrites retVal, so after the last tap it holds that tap's code.
            int retVal = 0;
            try
            {
                //Check display state
                Command = "shell dumpsys power";
                // First read of the power state; the response text is searched for the display
                // state just below.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }

                // The marker "Display Power: state=" is 21 characters long, so adding 21 lands on
                // the first letter of the state and two letters are compared: "OFF" gives "OF" and
                // triggers a power press, "ON" gives "ON" and skips it. If the marker is missing,
                // IndexOf returns -1 and the letters at offsets 20 and 21 are compared instead; a
                // response shorter than 22 characters throws into the catch block.
                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    // Keycode 26 is the Android power key, pressed here to wake the display.
                    Command = "shell input keyevent 26";
                    retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // One second for the display to come on before the state is read again.
                    Thread.Sleep(1000);

                    if (retVal != 0)
                    {
                        return retVal;
                    }
                }

                //Check display state
                Command = "shell dumpsys power";
                // Second read after the possible press; if the display is still off, power is sent
                // once more, so at most two presses happen.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }

                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    Command = "shell input keyevent 26";
                    retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(1000);

                    if (retVal != 0)
                    {
                        return retVal;
                    }
                }

                // Keycode 3 is the Android home key, leaving whatever screen was in front.
                Command = "shell input keyevent 3";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Swipes from y 850 up to y 50 at x 200; input coordinates are screen pixels, so
                // this swipe and every tap below assume one screen size and layout.
                Command = "shell input swipe 200 850 200 50";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Same upward swipe again, with one second after each.
                Command = "shell input swipe 200 850 200 50";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Home again after the swipes, so the dialer is started from the home screen.
                Command = "shell input keyevent 3";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Opens the dialer through the standard DIAL intent; the three-second wait lets it
                // reach the front before the tap.
                Command = "shell am start -a android.intent.action.DIAL";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(3000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Taps at pixel 400,300 before keys are typed into the dialer.
                Command = "shell input tap 400 300";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Sends a fixed key sequence in one input command; each token, key name or numeric
                // keycode, is pressed in order.
                Command = "shell input keyevent KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND 14 14 14 14  KEYCODE_POUND";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(500);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Together with the 500 ms above, gives the screen opened by the key sequence 5.5
                // seconds to appear before the tap below.
                Thread.Sleep(5000);

                //Confirm factory reset
                Command = "shell input tap 720 1300";
                // Last command of the script; when no earlier step failed, its code becomes the
                // test's result.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Short 50 ms pause after the final tap.
                Thread.Sleep(50);

                if (retVal != 0)
                {
                    return retVal;
                }
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                // The exception text is passed back in the parametric data.
                parametricdata.ErrorMessage = ex.Message;
                // Any exception during the script, including one from the power-state parsing,
                // ends here with this code.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Logged on both the early returns and the normal end of the script.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // On the normal path the try block ends without returning, so the code of the final
            // tap is returned here.
            return retVal;
        }
    }

    /// <summary>
    /// This Function Sets Contry Code
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "KOLSCOCO", Name = "KOLEOS_SET_COUNTRY_CODE", Group = "", CqaGroup = "", Description = "Koleos Set Contry Code")]
    [DownloadSet(CategoryName = "COUNTRY_CODE_XY", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE)]
    public class KolSetContryCode : ADBSHELL
    {
        /// <summary>
        /// Read-only view of the class name used as the log group.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "KolSetContryCode" when the instance is built.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region properties

        #endregion properties

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            // Entry line for this run.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            //DownloadSet
            int retVal = 0;
            // Names passed to GetDownloadSetData; both reads use the same category and differ only
            // in the key, VERSION or COMMENT.
            string pCategory = "CATEGORY";
            string categoryName = "COUNTRY_CODE_XY";
            string pKey = "VERSION";
            string comment = "COMMENT";
            // Both values are appended to "shell input tap" further down, so to produce a tap each
            // must read as x and y, for example "300 500" giving "shell input tap 300 500".
            string countryCode = string.Empty;
            string vendorComment = string.Empty;

            try
            {
                // First read, key VERSION, into countryCode; a nonzero result is returned before
                // any adb command runs.
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, pCategory, categoryName, pKey, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE, ref parametricdata, out countryCode);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Second read, key COMMENT, into vendorComment, with the same error codes as the
                // first.
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, pCategory, categoryName, comment, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE, ref parametricdata, out vendorComment);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Both values are recorded under CATEGORY on the unit data before the device is
                // touched.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, pCategory, countryCode);
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, pCategory, vendorComment);

                // Same wake-up sequence as the factory reset: read the power state, press power if
                // the display is off, then check once more.
                Command = "shell dumpsys power";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }

                // As there, offset 21 is the length of the marker and "OF" is the first two
                // letters of "OFF".
                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    Command = "shell input keyevent 26";
                    retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(1000);

                    if (retVal != 0)
                    {
                        return retVal;
                    }
                }

                Command = "shell dumpsys power";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }

                // Second check; a display still off gets one more power press.
                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    Command = "shell input keyevent 26";
                    retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(1000);
                    if (retVal != 0)
                    {
                        return retVal;
                    }
                }

                // Two upward swipes then home; unlike the factory reset there is no home press
                // before the swipes.
                Command = "shell input swipe 200 850 200 50";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                Command = "shell input swipe 200 850 200 50";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Home key, so the dialer below opens from the home screen.
                Command = "shell input keyevent 3";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Opens the dialer and waits three seconds for it.
                Command = "shell am start -a android.intent.action.DIAL";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(3000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Same tap at 400,300 as the factory reset, before the key sequence.
                Command = "shell input tap 400 300";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                // A fixed key sequence, different from the factory reset one, typed into the
                // dialer in a single input command.
                Command = "shell input keyevent KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND 13 15 9 KEYCODE_POUND";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(100);

                if (retVal != 0)
                {
                    return retVal;
                }

                // Seven seconds plus the 100 ms above pass before the first coordinate tap.
                Thread.Sleep(7000);

                //tap on language
                Command = "shell input tap " + countryCode;
                // Taps at the point read from the VERSION cell; an empty value leaves the command
                // text as "shell input tap " with nothing after it.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(500);

                if (retVal != 0)
                {
                    return retVal;
                }

                //tap on region
                Command = "shell input tap " + vendorComment;
                // Taps at the point from the COMMENT cell, half a second after the first tap.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);

                if (retVal != 0)
                {
                    return retVal;
                }

                //tap on exit icon
                Command = "shell input tap 1375 740";
                // Fixed pixel 1375,740; when every earlier step succeeded, its code becomes the
                // test's result.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(50);

                if (retVal != 0)
                {
                    return retVal;
                }
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                // The exception text is passed back in the parametric data.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Logged on every exit from the try block.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // On the normal path this returns the code from the last tap.
            return retVal;
        }
    }

    /// <summary>
    /// This Function Remove CQA APK
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "KOLRMAPK", Name = "KOLEOS_REMOVE_CQAAPK", Group = "", CqaGroup = "", Description = "Remove CQA APK Folder")]
    public class KolRMCQAAPK : ADBSHELL
    {
        /// <summary>
        /// Read-only view of the class name used as the log group.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "KolRMCQAAPK" when the instance is built.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #region properties

        #endregion properties

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Stays 0 unless the command or an exception sets it.
            int retVal = 0;
            try
            {
                // Recursive delete of the CQATest folder under /sdcard; the code of this single
                // command is the test's result.
                Command = "shell rm -r /sdcard/CQATest";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(10);
                // Returned as is; CommandResponse is not read.
                return retVal;

            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception maps to this single code.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after the catch block.
            return retVal;
        }

    }

    /// <summary>
    /// This Function Verifies the Secure Boot Flag
    /// </summary>
    ///See Documentation in class ADBSHELL
    [Test(Code = "ADBVRSEC", Name = "ADB_VERIFY_SECURE_BOOT", Group = "", CqaGroup = "", Description = "Verify Secure Boot Flag")]
    public class ADBVerifySecureBoot : ADBSHELL
    {
        /// <summary>
        /// Read-only view of the class name used as the log group.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "ADBVerifySecureBoot" when the instance is built.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #region properties

        #endregion properties

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        ///
        ///<response value="NRfail"/>
        ///<response value="NCfail"/>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            int retVal = 0;
            // Position of "Yes" in the file's contents, or -1 when it does not occur.
            int retIndex = 0;
            try
            {
                // Reads the flag file; a nonzero code from the read ends the test with that code.
                Command = "shell cat /data/system/fuse_flag";
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(10);
                if (retVal != 0)
                {
                    return retVal;
                }
                // Case-sensitive search anywhere in the output, so "Yes" on any line passes while
                // "yes" or "YES" alone does not.
                retIndex = CommandResponse.IndexOf("Yes");
                if (-1 == retIndex)
                {
                    // Without "Yes" the flag counts as not set; with it retVal stays 0 and the
                    // test passes.
                    retVal = (int)CfcNexTestErrorCodes.SecureBootDisabled;
                }
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            // There is no finally block here, so no exit line is logged on any path.
            return retVal;
        }
    }

    /// <summary>
    /// This Function Waits for ADB Device to be authenticated
    /// Also verifies that the dedicated Serial Number is there !
    /// </summary>
    [Test(Code = "WFADBA", Name = "WAIT_FOR_ADB_DEVICE_TO_BE_AUTHENTICATED", Group = "ADB", CqaGroup = "ADB", Description = "waits for the adb device to be authenticated")]
    public class WaitForAdbDeviceAuthenticated : BaseTest
    {
        /// <summary>
        /// Static, so every instance shares one log group name.
        /// </summary>
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// A static initializer runs in the static constructor, whose declaring type is still this
        /// class, giving "WaitForAdbDeviceAuthenticated".
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// number of miliseconds to wait before returning with failure
        /// </summary>
        [TestParameter(DefaultValue = "200000", Description = "ms to wait for")]
        public int waitTimeout { get; set; }

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Holds the latest code from adb devices; it also decides whether the loop continues.
            int result = 0;
            string outString = string.Empty;

            // "\r\n" is listed first so a Windows line end splits as one break; RemoveEmptyEntries
            // drops blank lines either way.
            string[] splitString = new string[] { "\r\n", "\r", "\n" };

            // Looks up the ADB interface on this port through the shared device manager.
            PnPDeviceInterface devIntface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
            if (devIntface != null)
            {
                // The interface's USB serial number is what each adb devices line is matched
                // against below.
                CurrentPhoneIdentifiers.UsbSerialNumber = devIntface.AdbConfiguration.UsbSerialNumber;
            }
            else
            {
                outString = string.Format("no adb interface is available on this port");
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);

                // Returned before the try block, so neither the exit line nor the catch block
                // applies on this path.
                return (int)CfcNexTestErrorCodes.AdbInterfaceNotAvailable;
            }

            // Runs adb directly rather than through ADBSHELL; UpdateFrom(this) is called before
            // the command is set.
            AdbCommand adbcmd = new AdbCommand();
            adbcmd.UpdateFrom(this);
            // "devices" lists each attached serial with its state on its own line.
            adbcmd.adbCommand = "devices";

            try
            {
                // Started just before the first poll; elapsed time is compared with waitTimeout
                // after each pass.
                System.Diagnostics.Stopwatch stop = System.Diagnostics.Stopwatch.StartNew();
                do
                {
                    // A nonzero code skips parsing and, through the loop condition, stops the
                    // polling with that code.
                    result = adbcmd.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (result == 0)
                    {
                        // Example output: "List of devices attached", then lines such as
                        // "ABC123\tdevice" or "ABC123\tunauthorized".
                        string[] adb_devices = adbcmd.commandOutput.Split(splitString, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string str in adb_devices)
                        {
                            // Only lines containing this port's serial are examined, so other
                            // devices and the header line are skipped.
                            if (str.Contains(CurrentPhoneIdentifiers.UsbSerialNumber))
                            {
                                outString = string.Format("this is the device we are looking for");
                                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);

                                // "device" is checked first; the states "unauthorized" and
                                // "offline" do not contain it and fall to the branches below.
                                if (str.Contains("device"))
                                {
                                    outString = string.Format("this device is authorized");
                                    Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);
                                    // Returns 0 at once; the finally block still logs exit.
                                    return result;
                                }
                                else if (str.Contains("unauthorized"))
                                {
                                    // Logged only; polling continues.
                                    outString = string.Format("waiting for device to be authorized");
                                    Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);
                                }
                                else if (str.Contains("offline"))
                                {
                                    // Logged only; polling continues.
                                    outString = string.Format("device is offline, ");
                                    Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);
                                }
                                else
                                {
                                    // Any other state is logged with its full line for diagnosis.
                                    outString = string.Format("unknown device state <{0}>", str);
                                    Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Information, AddTimeToLogMessage);
                                }
                            }
                        }
                    }

                    // Five seconds between polls, also after the last one, so a run can last
                    // waitTimeout plus one sleep plus command time; with the default 200000 ms
                    // that is about 40 polls.
                    System.Threading.Thread.Sleep(5000);

                } while (stop.ElapsedMilliseconds < waitTimeout && result == 0);
            }
            catch (System.Exception ex)
            {
                outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);

                // The exception text is passed back in the parametric data.
                parametricdata.ErrorMessage = ex.Message;

                // An exception during polling maps to this single code.
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                // Logged after the loop ends, on a match, and after an exception.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }

    /// <summary>
    /// This Function sets the Country Code on the device via ADB Shell
    /// </summary>
    [Test(Code = "STLNCC", Name = "SET_COUNTRY_CODE_ADB", Group = "ADB", CqaGroup = "ADB", Description = "Set Evritra Country Code via ADB")]
    public class SetCountryCodeAdb : ADBSHELL
    {
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Yields "SetCountryCodeAdb" when the instance is built.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Preconditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);


            //DownloadSet
            int retVal = 0;
            // Same lookup pattern as the other country code test, but from category COUNTRY_CODE
            // with key VERSION only.
            string pCategory = "CATEGORY";
            string categoryName = "COUNTRY_CODE";
            string pKey = "VERSION";
            // Filled by the download set read below.
            string code = string.Empty;

            // Prepare command to set country code
            Command = "shell am start -a com.evritra.easyimage.start -e selected_cc ";

            try
            {
                // A nonzero result is returned before any adb command is sent.
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, pCategory, categoryName, pKey, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE, ref parametricdata, out code);

                if (retVal != 0)
                {
                    return retVal;
                }

                // An empty or null code stops the test with AuxiliaryTestFailed rather than
                // starting the activity with no value.
                if (string.IsNullOrEmpty(code))
                {
                    return (int)CfcNexTestErrorCodes.AuxiliaryTestFailed;
                }

                // Completes the command prepared before the try block; for a code "XY" it ends in
                // "-e selected_cc XY", which am passes to the activity as a string extra named
                // selected_cc.
                Command += code;
                // The code is recorded on the unit data before it is sent.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, pCategory, code);


                // The single adb call; its code is the test's result.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (System.Exception ex)
            {
                /** protection code, it should never be executed **/
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string outString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, outString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, from the read or the adb call, maps to this code.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Holds the adb code, or the exception code from the catch block.
            return retVal;
        }
    }
}
