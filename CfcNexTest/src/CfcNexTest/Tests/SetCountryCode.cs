/*
 * Walks an Android phone over ADB to its country code programming screen, then hands the final
 * choice to the operator. Each step sets the inherited Command and calls the ADBSHELL base
 * Execute, and any non-Success result returns at once; fixed sleeps after most steps give the
 * phone time to react. The display power state is checked twice, with key event 26 sent each time
 * it reads as off. The code then swipes twice, sends key event 3, opens the dialer, taps it and
 * types KeySequence as a single keyevent command. A modal message box then blocks until the
 * operator has selected the country code on the phone and closed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Threading;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "LENSCOCO", Name = "EVRITRA_SET_COUNTRY_CODE", Group = "", CqaGroup = "", Description = "Evritra Set Country Code")]
    public class SetCountryCode : ADBSHELL
    {
        /// <summary>
        /// Resolves to SetCountryCode because the running initializer belongs to this class; unlike
        /// the other tests, it is an instance field.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,
        }

        [TestParameter(DefaultValue = "", Description = "Country code to set to")]
        public string CountryCode { get; set; }

        [TestParameter(DefaultValue = "####682#", Description = "Key sequence to activate country code programming")]
        public string KeySequence { get; set; }

        /// <summary>
        /// Maps each KeySequence character to the key event code passed to input keyevent;
        /// characters missing from this table are skipped when the command is built.
        /// </summary>
        private static Dictionary<char, string> mKeyToKeyEvent = new Dictionary<char, string>
        {
            {'0', "7"},
            {'1', "8"},
            {'2', "9"},
            {'3', "10"},
            {'4', "11"},
            {'5', "12"},
            {'6', "13"},
            {'7', "14"},
            {'8', "15"},
            {'9', "16"},
            {'#', "26"},
            {'*', "17"}
        };

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int resultCode = (int)CfcNexTestErrorCodes.Success;
            
            try
            {
                // wake up phone
                Command = "shell dumpsys power";
                // The base call runs Command and leaves the output in CommandResponse, which the
                // power check below parses.
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // 21 is the length of "Display Power: state=", so Substring takes the first two
                // characters of the state value; a value starting with OF triggers key event 26.
                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    Command = "shell input keyevent 26";
                    resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(1000);
                    if (resultCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        return resultCode;
                    }
                }

                Command = "shell dumpsys power";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // The same check is repeated after the first key event, so a second one is sent if
                // the display still reads as off.
                if (CommandResponse.Substring(CommandResponse.IndexOf("Display Power: state=") + 21, 2) == "OF")
                {
                    Command = "shell input keyevent 26";
                    resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(1000);
                    if (resultCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        return resultCode;
                    }
                }
                
                Command = "shell input swipe 200 850 200 50";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // The swipe from y 850 to y 50 is sent twice, each followed by a one-second wait.
                Command = "shell input swipe 200 850 200 50";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // Close power off menu
                Command = "shell input keyevent 3";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // dial for country code programming
                Command = "shell am start -a android.intent.action.DIAL";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Waits three seconds for the dialer to open before tapping it.
                Thread.Sleep(3000);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // Tap the dialler to focus
                Command = "shell input tap 400 300";
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(1000);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // All keys go in one command, e.g. the default "####682#" gives "shell input
                // keyevent 26 26 26 26 13 15 9 26".
                Command = "shell input keyevent";
                foreach (char key in KeySequence.ToCharArray())
                {
                    if (mKeyToKeyEvent.ContainsKey(key))
	                {
                        Command += " " + mKeyToKeyEvent[key];
	                }
                }

                Logger.LogMessage(LogGroup, methodName, "Command: adb " + Command, TraceEventType.Verbose, AddTimeToLogMessage);
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(100);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return resultCode;
                }

                // Waits seven seconds after the key sequence before prompting the operator.
                Thread.Sleep(7000);

                string strPrompt;

                // An empty CountryCode gives a generic prompt; otherwise the code is named in the
                // text.
                if (CountryCode == string.Empty)
                {
                    strPrompt = "Please go to the phone screen, select the country code that you are instructed to program to the phone and touch OK. Then click the OK button of this dialog to close it.";
                }
                else
                {
                    strPrompt = string.Format("Please go to the phone screen, select the country code {0} and touch OK. Then click the OK button of this dialog to close it.", CountryCode);
                }

                // The dialog blocks this thread until OK is clicked, and its title carries the
                // port, e.g. "CC Programming - Device 3"; the method then returns the result of
                // the last ADB step.
                System.Windows.Forms.MessageBox.Show(strPrompt, string.Concat("CC Programming - Device ", portNumber), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }

            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // Exceptions, including one from parsing CommandResponse, become PELRIVEXException
                // with the message in ErrorMessage.
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultCode;
        }
    }
}
