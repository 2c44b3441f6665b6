/*
 * Checks an NXP smart amplifier on a phone over the APK connection. It starts a tone generator
 * feature, then repeatedly reads an amplifier status word while pulsing a tone on and off. Execute
 * takes the shared APK lock on the first attempt and holds it until its finally block. Each
 * attempt connects, configures and starts the tone, runs a timed read loop, classifies two status
 * bits from the last reading, then stops the tone. A mixed pair of bits ends the attempts with a
 * failure code; other outcomes move on to the next attempt, and the finally block tries to stop
 * any tone still flagged as playing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Diagnostics.Contracts;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;

namespace CfcNexTest.Tests
{
    [Test(Code = "VERNXP",
    Name = "VERIFY_NXP_STATUS_APK",
    Group = "APK",
    CqaGroup = "Cfc Verification",
    Description = "Verify NXP amplifier is good using APK command")]

    public class VerifyNXPStatusAPK : BaseTest
    {
        /// <summary>
        /// This runs inside the static initializer, so GetCurrentMethod returns the type
        /// initializer and its DeclaringType is this class. The log group is therefore
        /// "VerifyNXPStatusAPK".
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Passed to SetConnectTimeout before every ConnectToDevice call in this test: at the start
        /// of each attempt, at each tone stop, and in the finally block.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "1000", Description = "Delay in ms before initial ADC NX amp reading after tone startup")]
        public int Initial_reading_delay_ms { get; set; }

        /// <summary>
        /// The sleep between the tone-on and tone-off commands in each reading cycle. Together with
        /// DelayBeforeNextReading_ms it sets the minimum cycle time: 20 + 5 = 25 ms with both
        /// defaults, not counting command round trips.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Delay in ms between turning the amplifier off and on")]
        public int Amp_Off_On_delay_ms { get; set; }

        [TestParameter(DefaultValue = "5", Description = "Delay in ms before next reading")]
        public int DelayBeforeNextReading_ms { get; set; }

        /// <summary>
        /// Bounds each attempt's read loop only. That loop is a do-while, so at least one reading
        /// is taken even when this value is zero or negative.
        /// </summary>
        [TestParameter(DefaultValue = "15000", Description = "timeout before NXP amplifier state change, default 15 seconds")]
        public int nNxpMaxTimerInMilliSeconds { get; set; }

        /// <summary>
        /// Upper bound of the outer attempt loop. At zero or below no attempt runs, no tone is
        /// started and Execute returns TestNotRun. With the defaults the read loops add up to
        /// roughly 8 × 15000 = 120000 ms, plus setup and sleeps.
        /// </summary>
        [TestParameter(DefaultValue = "8", Description = "Attempts for NXP amplifier failure, default 8 attempts to get 120 seconds")]
        public int nNxpAmpLoopAttempts { get; set; }  // Newer phones should have NXP ADC restablized by ~108 second mark (s/w tolerance setting to now ~5 seconds on 1/27/2018)


        /// <summary>
        /// Each member's value equals the matching CfcNexTestErrorCodes value, cast to int.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }

        /// <summary>
        /// Returns a CfcNexTestErrorCodes value as an int and also reports through parametricdata.
        /// It sets ErrorMessage on failure and ResultReading to 5.0 when a read loop ran out of
        /// time with both flags true. Each command or amplifier-state failure gets its own negative
        /// reading.
        /// </summary>
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Stays TestNotRun if no attempt runs. After that it holds either the last command
            // result or the outcome chosen after a read loop.
            int returnCode = (int)CfcNexTestErrorCodes.TestNotRun;
            // Set right after START and cleared only after a STOP that did not throw. The cleanup
            // blocks below read it to decide whether the feature still needs stopping.
            bool tone_playing = false;
            string myFeature = "AUDIO_TONEGEN";
            string testapkcommands = String.Empty;

            string apkTimeout = String.Format("{0}{1}", "TELL_PARAM_RX_TIMEOUT_MS=" + Internal_TimeoutIn_ms, " ");
            if (Internal_TimeoutIn_ms != 0)
            {
                testapkcommands = apkTimeout + testapkcommands;
            }

            // Both flags are reset at the top of every read cycle. Together they decide whether
            // the read loop continues and which result the attempt gets.
            bool ampBrokeOut = false;
            bool ampBrokeOut12 = false;  // tolerance over after approximately 120 seconds
            string resultMessage = String.Empty;

            // One command object is reused for the status read and both tone commands, and each
            // Build is followed directly by its Execute.
            testcommandclass apkNxpCommand = new testcommandclass();
            string ipAddress = String.Empty;
            // Monitor.Enter sets this only when the lock is actually obtained, so finally calls
            // Exit only if this call owns the monitor.
            bool apkLockTaken = false;

            try
            {
                // get ip address only for connection to APK
                PnPDeviceInterface apkNetworkIf;
                // Only the device's network address is used. A missing interface or configuration
                // returns DeviceIsOff before the lock is taken or any tone starts, so finally only
                // logs the exit.
                apkNetworkIf = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if ((apkNetworkIf == null) || (apkNetworkIf.NetworkConfiguration == null))
                {
                    returnCode = (int)CfcNexTestErrorCodes.ADBCommandWithResponse_DeviceIsOff;
                    if (apkNetworkIf == null)
                    {
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returnCode;
                }
                ipAddress = apkNetworkIf.NetworkConfiguration.IPAddress;

                int attempts = 0;  // 18jan18 new attempt to loop on failed amp
                // Each attempt runs a full start, read and stop cycle. The loop leaves early only
                // through a break on a mixed bit state, a return on a failed command, or an
                // exception.
                for (attempts = 1; attempts <= nNxpAmpLoopAttempts; attempts++) 
                { 

                Logger.LogMessage(LogGroup, methodName, "Loop attempt " + attempts.ToString() + " max loops " + nNxpAmpLoopAttempts.ToString(),
                                                        TraceEventType.Error, AddTimeToLogMessage);

                //start a log timer here to pair with later timers

                Stopwatch loopStopwatch = Stopwatch.StartNew();

                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...",
                                      TraceEventType.Information, AddTimeToLogMessage);
                // Monitor.Enter throws ArgumentException when its flag is already true, and a
                // repeated Enter would need a second Exit. So the lock is entered once, on the
                // first attempt, and kept through every later attempt until finally.
                if (!apkLockTaken)
                {
                    System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                }
                Logger.LogMessage(LogGroup, methodName, "using IP Address " + ipAddress + " to connect APK",
                                      TraceEventType.Information, AddTimeToLogMessage);

                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }

                // The timeout is set first so it applies to the connect call that follows.
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                Logger.LogMessage(LogGroup, methodName,
                                             String.Format("Start audio"),
                                              TraceEventType.Error, AddTimeToLogMessage);

                // The feature is opened before any TELL, and every TELL below is addressed to the
                // same feature name.
                START myStart = new START(myFeature);

                myStart.Execute();
                // Flagged before any TELL, so a failing configuration command still leaves the
                // tone marked for a cleanup STOP.
                tone_playing = true;

                // The four TELLs run in a fixed order: tone shape, audio path, volume, and
                // switching the mono tone on last, after all settings are in place.
                testapkcommands = "SET_AUDIO_TONE_SETTINGS TONE_LENGTH=16 SAMPLE_RATE=44100 NUMBER_OF_LOOPS=-1 START_FREQ=100 STOP_FREQ=1000 VOLUME=0 LOG_SCALE=0";
                TELL myTell2 = new TELL(myFeature, testapkcommands);
                myTell2.Execute();

                testapkcommands = "SET_AUDIO_PATH_SETTINGS AUDIO_MODE=NORMAL SPEAKERPHONE=ON STREAM_TYPE=MUSIC";
                TELL myTell3 = new TELL(myFeature, testapkcommands);
                myTell3.Execute();

                testapkcommands = "SET_VOLUME_SETTINGS VOICE_CALL_VOLUME=15";
                TELL myTell4 = new TELL(myFeature, testapkcommands);
                myTell4.Execute();

                testapkcommands = "TURN_ON_MONO_TONE";
                TELL myTell5 = new TELL(myFeature, testapkcommands);
                myTell5.Execute();

                loopStopwatch.Stop();  // Just have this running for the amp OFF/ON transition and stop it before entering the audio tone loop.

                Logger.LogMessage(LogGroup, methodName,
                                             String.Format("Start audio elapsed time {0} ms", loopStopwatch.ElapsedMilliseconds),
                                              TraceEventType.Error, AddTimeToLogMessage);

                Thread.Sleep(Initial_reading_delay_ms);  // default 1000 ms

                // Counts read cycles in this attempt only, for the summary log line.
                int counter = 0;
                // Started once here. The Stop at the end of each cycle and the Start at the top of
                // the next only pause it across the loop test. ElapsedMilliseconds is therefore
                // the total time of all cycles in this attempt, which is what gets compared with
                // nNxpMaxTimerInMilliSeconds.
                Stopwatch NxpPerLoopStopWatch = Stopwatch.StartNew();
                do
                {
                    ampBrokeOut = false;
                    ampBrokeOut12 = false;

                    NxpPerLoopStopWatch.Start();
                    apkNxpCommand.Build("0063", "0A0300340001000002");   //GET_MONO_SMART_PAA_STATUS
                    returnCode = apkNxpCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                       WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    // A non-zero result ends the test immediately. The finally block still tries
                    // to stop the tone and releases the lock.
                    if (returnCode != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, "test command failed with return code " + returnCode,
                                                         TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.APK_NXP_StatusFailure;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                        // Each failure path writes a different negative ResultReading, so the
                        // recorded reading shows which step failed.
                        parametricdata.ResultReading = -7739470.0;
                        return returnCode;
                    }

                    // The reply is a hex string parsed one character, or nibble, at a time. The
                    // parsing below needs at least eight characters; shorter non-empty data throws
                    // inside Substring and ends in the general exception handler. Empty data
                    // leaves both flags false, which ends the loop.
                    string adc_data = apkNxpCommand.GetTestCommandDataStringHex();

                    if (adc_data.Length > 0)
                    {
                        byte adcChar8 = Convert.ToByte(adc_data.Substring(5, 1), 16);
                        byte adcChar7 = Convert.ToByte(adc_data.Substring(4, 1), 16);
                        // Keeps characters 4 to 7 of the latest reading, which become the reason
                        // text of the BadAmpState results.
                        resultMessage = "NXP AMP substring " + adc_data.Substring(4, 4) + ": nibble for bit 11 " + adc_data.Substring(5, 1) + " nibble for bit 12 " + adc_data.Substring(4, 1);

                        // Bit 11 is the high bit (0x8) of hex character 5; ampBrokeOut is set
                        // when that bit is clear.
                        if ((adcChar8 & 0x08) == 0)
                        {
                            ampBrokeOut = true;
                        }

                        // Bit 0x1 of hex character 4 sets ampBrokeOut12. Example: if characters 4
                        // to 7 are "1800", character 4 is 1, so ampBrokeOut12 becomes true.
                        // Character 5 is 8, whose 0x8 bit is set, so ampBrokeOut stays false. That
                        // mixed state ends the loop and gives BadAmpStateY.
                        if ((adcChar7 & 0x001) == 0x001)
                        {
                            ampBrokeOut12 = true;
                        }

                    }

                    // After each reading the tone is pulsed: on, a pause of Amp_Off_On_delay_ms,
                    // off, then DelayBeforeNextReading_ms before the next status read.
                    apkNxpCommand.Build("0063", "0A010034000309827D"); // TURN_ON_DTMF_TONE_1

                    returnCode = apkNxpCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                       WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    if (returnCode != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, "test command failed with return code " + returnCode,
                                                        TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.APK_NXP_ToneGenFailure;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                        parametricdata.ResultReading = -7739469.0;
                        return returnCode;
                    }

                    Thread.Sleep(Amp_Off_On_delay_ms);

                    apkNxpCommand.Build("0063", "0A010034000309827C"); // TURN_OFF

                    returnCode = apkNxpCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                           WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    if (returnCode != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, "test command failed with return code " + returnCode,
                                                        TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.APK_NXP_ToneGenOffFailure;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                        parametricdata.ResultReading = -7739468.0;
                        return returnCode;
                    }

                    Thread.Sleep(DelayBeforeNextReading_ms);

                    counter++;
                    NxpPerLoopStopWatch.Stop();
                } while ((NxpPerLoopStopWatch.ElapsedMilliseconds < nNxpMaxTimerInMilliSeconds) && (ampBrokeOut && ampBrokeOut12));

                Logger.LogMessage(LogGroup, methodName,
                                             String.Format("{0} readings taken in elapsed time {1} ms", counter.ToString(), NxpPerLoopStopWatch.ElapsedMilliseconds),
                                              TraceEventType.Error, AddTimeToLogMessage);  //FYI current test cycle is ~10 ms

                // ampBrokeOut alone gives BadAmpStateZ and ampBrokeOut12 alone gives BadAmpStateY.
                // Both break out of the attempt loop with the tone still flagged, so the stop
                // block after the loop handles it.
                if ((ampBrokeOut) && (!ampBrokeOut12))
                {
                    returnCode = (int)CfcNexTestErrorCodes.APK_NXP_BadAmpStateZ;
                    Logger.LogMessage(LogGroup, methodName,
                            String.Format("Post while-loop break out for badAmp12"),
                            TraceEventType.Error, AddTimeToLogMessage);  
                    parametricdata.ErrorMessage = String.Format("{0} due to {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode),resultMessage);
                    parametricdata.ResultReading = -7739466.0;
                    break;
                }

                if ((!ampBrokeOut) && (ampBrokeOut12))
                {
                    returnCode = (int)CfcNexTestErrorCodes.APK_NXP_BadAmpStateY;
                    Logger.LogMessage(LogGroup, methodName,
                            String.Format("Post while-loop break out for badAmp11"),
                            TraceEventType.Error, AddTimeToLogMessage);

                    parametricdata.ErrorMessage = String.Format("{0} due to {1}", Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode), resultMessage);
                    parametricdata.ResultReading = -7739467.0;
                    break;  // last escape....break out of for loop
                }

                // Both flags still true means the loop ran out of time, and the attempt is
                // recorded as Success with reading 5.0. The outer loop still moves on, so a later
                // attempt can replace this result. When both flags are false no branch matches,
                // returnCode keeps the 0 from the last command, and the next attempt starts.
                if ((ampBrokeOut) && (ampBrokeOut12))
                {
                    returnCode = (int)CfcNexTestErrorCodes.Success;
                    parametricdata.ResultReading = 5.0;
                }

                // Stops the tone at the end of each attempt that did not break, so the next
                // attempt begins again with START. The lock is still held here, so no Enter is
                // made. A STOP that throws is ignored and leaves tone_playing true, so a later
                // stop block tries again.
                if (tone_playing)
                {
                    Stopwatch apkStopWatch = Stopwatch.StartNew();
                    try
                    {
                        // update status
                        if (UpdateTestProgress != null)
                        {
                            UpdateTestProgress(portNumber, "waiting for APK lock");
                        }

                        Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...",
                                              TraceEventType.Information, AddTimeToLogMessage);

                        Logger.LogMessage(LogGroup, methodName,
                                             String.Format("Stop audio in loop"),
                                              TraceEventType.Error, AddTimeToLogMessage);

                        // update status
                        if (UpdateTestProgress != null)
                        {
                            UpdateTestProgress(portNumber, "executing APK test");
                        }


                        Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                        Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                        STOP mySTOP = new STOP(myFeature);

                        mySTOP.Execute();
                        tone_playing = false;
                    }
                    catch (Exception)
                    {
                    }
                    apkStopWatch.Stop();

                    Logger.LogMessage(LogGroup, methodName,
                                 String.Format("Stop audio elapsed time {0} ms", apkStopWatch.ElapsedMilliseconds),
                                  TraceEventType.Error, AddTimeToLogMessage);
                }

            }  // attempts outer loop that holds a NXP stop and start audio before the timer loop for the ADC reads

            // Runs after the attempt loop when a mixed bit state broke out before the in-loop
            // stop, or when the last in-loop STOP threw.
            if (tone_playing)
            {
                Stopwatch apkStopWatch = Stopwatch.StartNew();
                try
                {
                    // update status
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "waiting for APK lock");
                    }

                    Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...",
                                          TraceEventType.Information, AddTimeToLogMessage);

                    Logger.LogMessage(LogGroup, methodName,
                                         String.Format("Stop audio outside loop"),
                                          TraceEventType.Error, AddTimeToLogMessage);

                    // update status
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "executing APK test");
                    }


                    Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                    Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                    STOP mySTOP = new STOP(myFeature);

                    mySTOP.Execute();
                    tone_playing = false;
                }
                catch (Exception)
                {
                }
                apkStopWatch.Stop();

                Logger.LogMessage(LogGroup, methodName,
                             String.Format("Stop audio elapsed time {0} ms", apkStopWatch.ElapsedMilliseconds),
                              TraceEventType.Error, AddTimeToLogMessage);
            }

            } //try
            catch (TestCommandException testcommandExcept)
            {
                // A TestCommandException gets the APK_NXP_Exception code and its message is
                // reported; any other exception maps to GeneralException below.
                parametricdata.ErrorMessage = testcommandExcept.Message;
                returnCode = (int)CfcNexTestErrorCodes.APK_NXP_Exception;
                resultMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandExcept.ErrorCode, testcommandExcept.Message, testcommandExcept.StackTrace);
                Logger.LogMessage(LogGroup, methodName, resultMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                resultMessage = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, resultMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returnCode = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                // Covers early returns and exceptions while the tone is flagged. Errors here are
                // swallowed, so the returnCode already chosen stands, and the lock is released
                // after the stop attempt.
                if (tone_playing)
                {
                    try
                    {
                        Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                        Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);
                        STOP mySTOP = new STOP(myFeature);
                        mySTOP.Execute();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }  // end of Execute
    }   // end class VerifyNXPStatusAPK
}   // end namespace CfcNexTest.Tests
