/*
 * Checks that a phone's eSIM ends up with the profile its download set asks for, working through
 * an ESIM app on the device. It reads VERSION and COMMENT from the ESIM_PROFILE_ENABLED category
 * and validates them. It then takes the shared APK lock, connects to the device's network address
 * and starts the app. It polls for the EID and enabled ICCID, then for the profile list. For
 * VERSION 1 it finds the profile named in COMMENT, switches to it if it is not enabled, and writes
 * the EID and ICCID into unit data. It restores the LPA mode, stops the app and reports the
 * outcome through ResultReading.
 */
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ESENPF",
    Name = "ESIM_ENABLE_PROFILE_APK",
    Group = "APK",
    CqaGroup = "ESIM",
    Description = "Enable ESim Profile using APK ESIM command")]
    [DownloadSet(CategoryName = "ESIM_PROFILE_ENABLED",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ESimEnableProfileAPK : BaseTest
    {
        /// <summary>
        /// Set in a field initializer, so GetCurrentMethod returns the constructor and
        /// DeclaringType gives this class, making every log line carry "ESimEnableProfileAPK".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        #region Parameters
        /// <summary>
        /// A returned EID counts only when its length equals this value exactly; any other length
        /// is treated as not yet received and is asked for again.
        /// </summary>
        [TestParameter(DefaultValue = "32", Description = "Expected Length in characters of eSim EID")]
        public int ExpectedEidLength { get; set; }

        /// <summary>
        /// Used twice: the ICCID from GET_ENABLED_PROFILE_ICCID must have this length, and so must
        /// the ICCID of the profile picked from the list before it can be accepted.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }


        /// <summary>
        /// When nonzero, every TELL command is prefixed with TELL_PARAM_RX_TIMEOUT_MS; for example,
        /// 3000 turns GET_ESIM_EID into "TELL_PARAM_RX_TIMEOUT_MS=3000 GET_ESIM_EID".
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// Used as the pause after START, after each TELL, and between retry passes, so raising it
        /// lengthens every polling loop.
        /// </summary>
        [TestParameter(DefaultValue = "100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }

        /// <summary>
        /// When true, SET_LPA_TEST_MODE is sent once before the profile list is read and again,
        /// followed by REFRESH, after all checks.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool SetLpaTestMode { get; set; }
        #endregion

        #region Pre Conditions
        /// <summary>
        /// Execute stores ESimProfileNotEnabled or ESimProfileEnabled in
        /// parametricdata.ResultReading on a pass.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed                = 0,
            ESimProfileNotEnabled     = 1,
            ESimProfileEnabled        = 2,
            TestSkipped               = 3,
        }
        #endregion

        /// <summary>
        /// One entry per PROFILEn_* group in the GET_ESIM_PROFILE_LIST response. As a struct it is
        /// copied on assignment, so profiledata keeps its own snapshot of the matched entry.
        /// </summary>
        public struct ProfileData
        {
            public string ProfileID { get; set; }
            public string ProfileIccid { get; set; }
            public string ProfileName { get; set; }
            public string ProfileStatus { get; set; }
        }

        /// <summary>
        /// Returns a CfcNexTestErrorCodes value as int. Passed means the download set was valid,
        /// the device answered, and, for VERSION 1, the named profile is enabled and recorded.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.Passed;
            string eSimProfileVersionValue = string.Empty;
            string eSimProfileCommentValue = string.Empty;
            int eSimProfileVersionSwitch = 0;
            bool needSwitchProfile = false;
            int apkstatus = 0;
            // The prefix is built up front but applied only when Internal_TimeoutIn_ms is nonzero,
            // after the app is started.
            string prefix = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            bool apkStarted = false;

            string apkname = "ESIM";
            string getCmdEID = "GET_ESIM_EID";
            string getCmdICCID = "GET_ENABLED_PROFILE_ICCID";
            string setLpaTestMode = "SET_LPA_TEST_MODE";
            string refreshCmd = "REFRESH";
            string getCmdProfileList = "GET_ESIM_PROFILE_LIST";
            string switchCmd = "SWITCH_TO_PROFILE ESIM_ID=";

            string enabledProfileIccid = null;
            // Stays at this value when VERSION is 0; it is replaced by the first COMMENT entry
            // only for VERSION 1.
            string defaultProfileName = "NO_SWITECH";

            string eSimEID = string.Empty;
            string eSimIccid = string.Empty;
            string tmpprofilelist = string.Empty;
            ProfileData profiledata = new ProfileData();
            List<ProfileData> profilelist = new List<ProfileData>();

            // Passed by ref to Monitor.Enter so the finally block releases the lock only if it was
            // really acquired, even when an exception interrupts the acquire.
            bool apkLockTaken = false;
            try
            {
                result = (int)CfcTestUtilities.GetDownloadSetData(
                    CurrentPhoneUnitData,
                    "CATEGORY", "ESIM_PROFILE_ENABLED", "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissing,
                    ref parametricdata, out eSimProfileVersionValue);
                // A missing category or column returns its own error code here, before any device
                // work or lock is taken.
                if(result != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Looking for Category ESIM_PROFILE_ENABLED failed, status = {0}", result),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return result;
                }

                Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED has VERSION field = {0}", eSimProfileVersionValue),
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // VERSION must be present; an empty value fails with
                // MandatoryDownloasetEntityIsMissing.
                if(string.IsNullOrEmpty(eSimProfileVersionValue))
                {
                    string message = string.Format("ESIM_PROFILE_ENABLED VERSION field is mandatory: 0 or 1");
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.MandatoryDownloasetEntityIsMissing;
                    return result;
                }

                if(!int.TryParse(eSimProfileVersionValue, out eSimProfileVersionSwitch))
                {
                    result = (int)CfcNexTestErrorCodes.ValueIsNotAPositiveInteger;
                    string message = string.Format("VERSION field value of ESIM_PROFILE_ENABLED is not a number, 0 or 1, status= {0}", result);
                    Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return result;
                }

                // Only 0 or 1 is accepted. 0 means read the eSIM data without switching, and 1
                // means make sure the profile named in COMMENT is enabled.
                if(eSimProfileVersionSwitch != 0 && eSimProfileVersionSwitch != 1)
                {
                    result = (int)CfcNexTestErrorCodes.ValueIsNotAPositiveInteger;
                    string message = string.Format("ESIM_PROFILE_ENABLED Version field value is invalid, must be either 0 or 1");
                    Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    return result;
                }

                // COMMENT is read for both VERSION values, so a missing column fails the test even
                // when VERSION is 0.
                result = (int)CfcTestUtilities.GetDownloadSetData(
                    CurrentPhoneUnitData,
                    "CATEGORY", "ESIM_PROFILE_ENABLED", "COMMENT",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissing,
                    ref parametricdata, out eSimProfileCommentValue);
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    return result;
                }
                Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED has COMMENT field = {0}", eSimProfileCommentValue),
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                if (eSimProfileVersionSwitch != 0)
                {
                    if (string.IsNullOrEmpty(eSimProfileCommentValue))
                    {
                        result = (int)CfcNexTestErrorCodes.ValueIsNotAPositiveInteger;
                        string message = string.Format("ESIM_PROFILE_ENABLED COMMENT field is mandatory if VERSION field value is 1, status= {0}", result);
                        parametricdata.ErrorMessage = message;
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }

                    Logger.LogMessage(LogGroup, MethodName, string.Format("Expected Profile Name is {0}", eSimProfileCommentValue),
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // Only the text before the first comma is used, lowercased. "MyProfile,Backup"
                    // gives "myprofile", and ",x" gives an empty name, which is rejected below.
                    defaultProfileName = eSimProfileCommentValue.ToLower().Split(',')[0];
                    if (string.IsNullOrEmpty(defaultProfileName))
                    {
                        result = (int)CfcNexTestErrorCodes.ValueIsNotAPositiveInteger;
                        string message = string.Format("ESIM_PROFILE_ENABLED COMMENT field config is not right, status= {0}", result);
                        parametricdata.ErrorMessage = message;
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }
                }

                // The device's network interface supplies the IP address the app connection uses.
                // With no interface or no configuration, the test returns before the lock is
                // taken.
                PnPDeviceInterface mydevice = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if (mydevice == null || mydevice.NetworkConfiguration == null)
                {
                    result = (int)CfcNexTestErrorCodes.ExpectedValueNotFound;
                    if (mydevice == null)
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    else
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return result;
                }

                string ipaddr = mydevice.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                    UpdateTestProgress((int)portNumber, "waiting for APK lock");

                Logger.LogMessage(LogGroup, MethodName, "waiting for APK execute lock...",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until no other test that uses _apklock is talking to an app. The same
                // lock guards the STOP_ALL test below, so only one APK session is active at a
                // time.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                Logger.LogMessage(LogGroup, MethodName, string.Format("using IP Address {0} to connect APK", ipaddr),
                   System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                if (UpdateTestProgress != null)
                    UpdateTestProgress((int)portNumber, "executing APK test");

                // The timeout is set before ConnectToDevice so that it governs this connection
                // attempt.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipaddr);

                // apkStarted is set only after Execute returns, so the STOP below is sent only
                // when START did not throw. START's status is logged but not tested.
                START cmd0 = new START(apkname);
                apkstatus = cmd0.Execute();
                apkStarted = true;
                Thread.Sleep(WaitForTellCmdExecute_ms);
                Logger.LogMessage(LogGroup, MethodName, string.Format("START ESIM, apkstatus={0}", apkstatus),
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Applied after START, so START and STOP themselves never carry the prefix.
                if (Internal_TimeoutIn_ms != 0)
                {
                    getCmdEID = prefix + getCmdEID;
                    getCmdICCID = prefix + getCmdICCID;
                    refreshCmd = prefix + refreshCmd;
                    getCmdProfileList = prefix + getCmdProfileList;
                    setLpaTestMode = prefix + setLpaTestMode;
                }

                // Each TELL object is built once and re-executed on every retry pass.
                // GetResponseParameterValue then reads fields from its most recent execution.
                TELL cmd1 = new TELL(apkname, getCmdEID);
                TELL cmd2 = new TELL(apkname, getCmdICCID);
                TELL cmd3 = new TELL(apkname, setLpaTestMode);
                TELL cmd4 = new TELL(apkname, refreshCmd);
                TELL cmd5 = new TELL(apkname, getCmdProfileList);

                int cnt = 0;
                bool iseSIMEIDGot = false;
                bool eSimICCalid = false;
                bool setDefaultLpaMode = false;
                bool setProfileName = false;
                bool postcheckLpaMode = false;

                // Starts as a failure code so that only the pass conditions inside the loop can
                // turn it into Passed.
                result = (int)CfcNexTestErrorCodes.DownLoadFTPExecutionFailed;
                // cnt is increased both in the body and in the while test. Trace: body makes 1,
                // test 1<5 makes 2, body 3, test 4, body 5. This allows at most three passes, and
                // the cnt>=5 case is reached on the third.
                do
                {
                    // Each query is skipped once its value has been accepted, so later passes ask
                    // only for what is still missing.
                    if(!iseSIMEIDGot)
                    {
                        apkstatus = cmd1.Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM ESIM_EID, apkstatus={0}", apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Thread.Sleep(WaitForTellCmdExecute_ms);

                        eSimEID = cmd1.GetResponseParameterValue("ESIM_EID");
                        if (!string.IsNullOrEmpty(eSimEID) && eSimEID.Length == ExpectedEidLength)
                        {
                            iseSIMEIDGot = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM EID is {0}", eSimEID),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        }
                    }
                    // The ICCID accepted here becomes enabledProfileIccid. It is later compared
                    // against the listed ICCID of the target profile.
                    if (!eSimICCalid)
                    {
                        apkstatus = cmd2.Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM ESIM_ICCID, apkstatus={0}", apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Thread.Sleep(WaitForTellCmdExecute_ms);

                        eSimIccid = cmd2.GetResponseParameterValue("ENABLED_PROFILE_ICCID");
                        if (!string.IsNullOrEmpty(eSimIccid) && eSimIccid.Length == ExpectedSimLength)
                        {
                            enabledProfileIccid = eSimIccid;
                            eSimICCalid = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Default Enabled ICCID is {0}", eSimIccid),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        }
                    }
                    cnt++;
                    // The EID is always required. VERSION 1 also needs a valid ICCID. VERSION 0
                    // passes without one, but only on the pass where cnt reaches 5, i.e. the
                    // third.
                    if (iseSIMEIDGot){
                        if (eSimICCalid || (eSimProfileVersionSwitch == 0 && cnt >= 5))
                            result = (int)CfcNexTestErrorCodes.Passed;
                    }
                    if(result == (int)CfcNexTestErrorCodes.Passed)
                        break;
                } while (cnt++ < 5);

                if(result == (int)CfcNexTestErrorCodes.Passed)
                {
                    // setDefaultLpaMode records that test mode was set, which triggers REFRESH on
                    // retries and the restore commands after the checks. The fixed 900 ms pause is
                    // not tied to WaitForTellCmdExecute_ms.
                    if (SetLpaTestMode && !setDefaultLpaMode)
                    {
                        apkstatus = cmd3.Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}", apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Thread.Sleep(900);
                        setDefaultLpaMode = true;
                    }
                    // The second loop reuses cnt and the failure preset, and its double increment
                    // gives the same three-pass limit as the first loop.
                    cnt = 0;
                    result = (int)CfcNexTestErrorCodes.DownLoadFTPExecutionFailed;
                    do
                    {
                        // REFRESH is sent only on retries (cnt>0) and only when LPA test mode was
                        // set, so the first listing comes straight after the mode change.
                        if (setDefaultLpaMode && cnt > 0)
                        {
                            apkstatus = cmd4.Execute();
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}", apkstatus),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                        }
                        if (!postcheckLpaMode)
                        {
                            apkstatus = cmd5.Execute();
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM GET_ESIM_PROFILE_LIST, apkstatus={0}", apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            int listCount = 0;
                            // PROFILE_LIST_LEN goes through Convert.ToInt32, so a non-numeric
                            // value throws. The outer catch then reports CatchAllErrorCode.
                            tmpprofilelist = cmd5.GetResponseParameterValue("PROFILE_LIST_LEN");
                            if(!string.IsNullOrEmpty(tmpprofilelist))
                            {
                                // Cleared on each successful read so that a retry does not append
                                // duplicate entries.
                                profilelist.Clear();
                                listCount = Convert.ToInt32(tmpprofilelist);
                                Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Profile List Length is {0}", tmpprofilelist),
                                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                // Profiles are numbered from 1. A length of 2 reads PROFILE1_ID,
                                // PROFILE1_ICCID, PROFILE1_NAME, PROFILE1_STATUS, then the same
                                // for PROFILE2.
                                for (int k = 1; k <= listCount; k++)
                                {
                                    ProfileData profile = new ProfileData();
                                    string prefixString = string.Format("PROFILE{0}", k);
                                    profile.ProfileID = cmd5.GetResponseParameterValue(prefixString + "_ID");
                                    profile.ProfileIccid = cmd5.GetResponseParameterValue(prefixString + "_ICCID");
                                    profile.ProfileName = cmd5.GetResponseParameterValue(prefixString + "_NAME");
                                    profile.ProfileStatus = cmd5.GetResponseParameterValue(prefixString + "_STATUS");
                                    Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Profile {0}: ID={1}, Status={2}, Name={3}, Iccid={4}",
                                        k, profile.ProfileID, profile.ProfileStatus, profile.ProfileName, profile.ProfileIccid),
                                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                    profilelist.Add(profile);

                                    // The match is case-insensitive and checks every entry. If
                                    // several profiles share the name, the last one listed becomes
                                    // profiledata.
                                    if (defaultProfileName.ToLower().Equals(profile.ProfileName.ToLower()))
                                    {
                                        profiledata = profile;
                                        setProfileName = true;
                                    }
                                }
                            }
                        }
                        cnt++;
                        // VERSION 1 stops as soon as the named profile has been seen. VERSION 0
                        // never needs a match and passes when cnt reaches 5. Otherwise it waits
                        // and retries.
                        if (eSimProfileVersionSwitch > 0 & setProfileName)
                        {
                            postcheckLpaMode = true;
                            result = (int)CfcNexTestErrorCodes.Passed;
                        }
                        else if (eSimProfileVersionSwitch == 0 && cnt >= 5)
                        {
                            postcheckLpaMode = true;
                            result = (int)CfcNexTestErrorCodes.Passed;
                        }
                        else
                        {
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                        }
                        if (result == (int)CfcNexTestErrorCodes.Passed)
                            break;
                    } while (cnt++ < 5);
                }

                // Any loop that did not pass ends as FtpOperationError. The message tells a
                // missing target profile (VERSION 1) apart from data that could not be read at
                // all.
                if(result != (int)CfcNexTestErrorCodes.Passed)
                {
                    if(eSimProfileVersionSwitch > 0 && !setProfileName)
                        parametricdata.ErrorMessage = string.Format("ESim Profile Enabled is not found in Profile List");
                    else
                        parametricdata.ErrorMessage = string.Format("Failed to retrieve ESIM EID, ICCID, and Profile List information");
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.FtpOperationError;
                }

                // Checked in order: profile found, ICCID present and not the twenty-zero string,
                // ICCID length, then status. The first failing check sets the result, and later
                // branches are skipped.
                if(result == (int)CfcNexTestErrorCodes.Passed && eSimProfileVersionSwitch > 0)
                {
                    if(!setProfileName)
                    {
                        string message = string.Format("ESim Profile Enabled is not found in Profile List");
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        result = (int)CfcNexTestErrorCodes.FtpOperationError;
                    }
                    else if(string.IsNullOrEmpty(profiledata.ProfileIccid) || string.Compare(profiledata.ProfileIccid, "00000000000000000000") == 0)
                    {
                        string message = string.Format("Expected Profile ICCID is not valid: {0}", profiledata.ProfileIccid);
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        result = (int)CfcNexTestErrorCodes.ValueIsOutsideExpectedValue;
                    }
                    else if(ExpectedSimLength != profiledata.ProfileIccid.Length)
                    {
                        string message = string.Format("Expected Profile ICCID length is {0} and expected to be {1}", profiledata.ProfileIccid.Length, ExpectedSimLength);
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        result = (int)CfcNexTestErrorCodes.DataInputInvalid;
                    }
                    else if (!profiledata.ProfileStatus.ToLower().Equals("enabled"))
                    {
                        // For ID 3 this gives "SWITCH_TO_PROFILE ESIM_ID=3", with the timeout
                        // prefix added in front when it is enabled.
                        switchCmd = switchCmd + profiledata.ProfileID;
                        if (Internal_TimeoutIn_ms != 0)
                        {
                            switchCmd = prefix + switchCmd;
                        }
                        TELL cmdSwitch = new TELL(apkname, switchCmd);
                        apkstatus = cmdSwitch.Execute();
                        Thread.Sleep(WaitForTellCmdExecute_ms);
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL {0} switch profile {1}, apkstatus = {2}", switchCmd, profiledata.ProfileName, apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        // The app answers RESULT=PASS once the profile is switched.
                        if (!cmdSwitch.GetResponseParameterValue("RESULT").Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string message = string.Format("Failed to switch to profile {0}", profiledata.ProfileName);
                            Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = message;
                            result = (int)CfcNexTestErrorCodes.ESimProfileSwitchFailed;
                        }
                        else
                        {
                            // After a confirmed switch, the target's ICCID replaces the one read
                            // earlier and is the value written to the SIM field below.
                            enabledProfileIccid = profiledata.ProfileIccid;
                            needSwitchProfile = true;
                        }
                    }
                    else if(!profiledata.ProfileIccid.Equals(enabledProfileIccid))
                    {
                        string message = string.Format("Enabled Profile ICCID <{0}> mis-match the one got in profile list <{1}>", enabledProfileIccid, profiledata.ProfileIccid);
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        result = (int)CfcNexTestErrorCodes.ValueIsOutsideExpectedValue;
                    }
                    else
                    {
                        needSwitchProfile = true;
                        enabledProfileIccid = profiledata.ProfileIccid;
                        Logger.LogMessage(LogGroup, MethodName, string.Format("targeted profile {0} is already enabled",
                            profiledata.ProfileName),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // The EID is stored in unit data only on the VERSION 1 path. TestTextValue is
                    // set to it here, but is overwritten by the ICCID when the SIM write below
                    // also runs.
                    if(result == (int)CfcNexTestErrorCodes.Passed && iseSIMEIDGot)
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("set eSIM EID is {0}", eSimEID),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        result = (int)CfcTestUtilities.SetUnitDataSetData(
                            CurrentPhoneUnitData,
                            "ESIM_EID", eSimEID,
                            CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing,
                            ref parametricdata);

                        parametricdata.TestTextValue = eSimEID;
                    }

                    // needSwitchProfile is true both after a switch and when the target was
                    // already enabled. Either way, the SIM field receives the target's ICCID.
                    if(result == (int)CfcNexTestErrorCodes.Passed && needSwitchProfile)
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("set eSIM Profiile ICCID is {0}", enabledProfileIccid),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        result = (int)CfcTestUtilities.SetUnitDataSetData(
                            CurrentPhoneUnitData,
                            "SIM", enabledProfileIccid,
                            CfcNexTestErrorCodes.UnitDataSIMFieldMissing,
                            ref parametricdata);

                        parametricdata.TestTextValue = enabledProfileIccid;
                    }
                        
                }
                // The restore runs whether the checks passed or failed, provided no exception
                // occurred earlier. It sends SET_LPA_TEST_MODE again, logged as Disable, followed
                // by REFRESH.
                if (setDefaultLpaMode)
                {
                    apkstatus = cmd3.Execute();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={0}", apkstatus),
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    Thread.Sleep(WaitForTellCmdExecute_ms);

                    apkstatus = cmd4.Execute();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}", apkstatus),
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    Thread.Sleep(WaitForTellCmdExecute_ms);

                    setDefaultLpaMode = false;
                }
                // A STOP failure replaces any earlier result with APKStopCommandFailed unless
                // IgnoreStopFailures is set. In that case the exception is swallowed and the
                // earlier result stands.
                if (apkStarted)
                {
                    try
                    {
                        STOP cmd = new STOP(apkname);
                        apkstatus = cmd.Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("STOP ESIM, apkstatus={0}", apkstatus),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception ex)
                    {
                        if (!IgnoreStopFailures)
                        {
                            string message = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                            Logger.LogMessage(LogGroup, MethodName, message,
                                System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = ex.Message;
                            result = (int)CfcNexTestErrorCodes.APKStopCommandFailed;
                        }
                    }
                }

                // ESimProfileEnabled is reported only when the target profile is confirmed enabled
                // and the EID was read. This requires VERSION 1, so VERSION 0 always reports
                // ESimProfileNotEnabled.
                if(result == (int)CfcNexTestErrorCodes.Passed)
                {
                    parametricdata.ErrorMessage = string.Empty;
                    if(needSwitchProfile && iseSIMEIDGot)
                        parametricdata.ResultReading = (int)PreConditionEnum.ESimProfileEnabled;
                    else
                        parametricdata.ResultReading = (int)PreConditionEnum.ESimProfileNotEnabled;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.CatchAllErrorCode;
            }
            finally
            {
                // Runs on every exit, including the early returns, but releases the lock only if
                // Enter actually acquired it.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
