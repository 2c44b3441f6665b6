/*
 * Deletes named eSIM profiles from a device through its Android APK and reports a status code,
 * where 0 means pass. Execute first reads the ESIM_DELETED_PROF_LIST download set, using VERSION
 * as the number of profiles to delete and COMMENT as a comma-separated list of their names, and
 * stops early if these are invalid or the count is 0. It then takes the shared _apklock, connects
 * to the APK at the device's network interface IP address and starts the ESIM group. It polls for
 * the EID and the enabled ICCID, sends SET_LPA_TEST_MODE, and polls the profile list until every
 * listed name is matched in order. A DELETE_PROFILE command is then sent for each matched profile
 * that is not enabled. The flags doneSwitchingTestMode and StartSucessed tell both the normal path
 * and the exception path whether to send the test-mode command again and STOP, and the finally
 * block releases the lock.
 */
namespace CfcNexTest.Tests
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using CfcNexTest;
    using CfcNexTest.DataAccess;
    using CfcNexTest.Tests;

    using Pritatro.AndroidInterface;
    using PnPDeviceManagement;

    #endregion

    /// <summary>
    /// eSim Delete Profile APK test
    /// Test Steps:
    /// 1. Read the list of profiles to delete from the download set
    /// 2. Get the eSim EID and the enabled profile ICCID
    /// 3. Get the eSim profile list
    /// 4. Delete the listed profiles that are not enabled
    /// </summary>
    [Test(Code = "ESDEPF", Name = "ESIM_DELETE_PROFILE_APK", Group = "APK", CqaGroup = "ESIM", Description = "Delete ESim Profile using APK ESIM_ALL command")]
    [DownloadSet(CategoryName = "ESIM_DELETED_PROF_LIST", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ESimDeleteProfileAPK : BaseTest
    {
        /// <summary>
        /// Status returned when the download set profile list data is invalid
        /// </summary>
        private const int InvalidDeletedProfileListErrorCode = -7739225;

        /// <summary>
        /// Status used while the eSim data has not been retrieved
        /// </summary>
        private const int EsimQueryFailedErrorCode = -7739998;

        #region Test Parameters
        /// <summary>
        /// Evaluated once per instance inside the field initializer, where the current method's
        /// DeclaringType is this class, so every log entry from this test is grouped under the
        /// class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {   
            get { return loggroup; }
        }
        
        // TestParameter options include:
        // DefaultValue="defaultValue" - Optional
        // IsMandatory="true/false" - Optional (default is true if no default value is provided)
        // Description="description[,values]" - Optional (default is empty)
        // Name="variableName" - Optional (uses the property name with spaces added by default)
        /// <summary>
        /// Gets or sets Expected Length of eSim EID.
        /// </summary>
        [TestParameter(DefaultValue = "32", Description = "Expected Length in characters of eSim EID")]
        public int ExpectedEidLength { get; set; }
        /// <summary>
        /// Gets or sets the Expected Length of iccid of eSim profile.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }
        /// <summary>
        /// Gets or sets the internal APK recieve timeout value in ms
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }
        /// <summary>
        /// Gets or sets the Socket Connect Timeout Value
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }
        /// <summary>
        /// Gets or sets the ignoreStopFailures Test Parameter
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }
        /// <summary>
        /// Gets or sets the number of Milliseconds to wait between tell commands
        /// </summary>
        [TestParameter(DefaultValue = "100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }
        #endregion

        /// <summary>
        /// Test Profile Data
        /// </summary>
        public struct ProfileData
        {
            /// <summary>
            /// Gets or sets Profile ID
            /// </summary>
            public string ProfileID { get; set; }

            /// <summary>
            /// Gets or sets Profile ICCID
            /// </summary>
            public string ProfileIccid { get; set; }
                        
            /// <summary>
            /// Profile Name
            /// </summary>
            public string ProfileName { get; set; }
            
            /// <summary>
            /// Profile Status
            /// </summary>
            public string ProfileStatus { get; set; }     
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ESimDeleteProfileAPK"/> class.
        /// Test constructor
        /// </summary>
        public ESimDeleteProfileAPK()
        {

        }

 

        /// <summary>
        /// The main execution method for the test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">the port being tested</param>
        /// <param name="testcommandsharp">the testCommandSharp object, passed in as reference for multithreading test</param>
        /// <param name="parametricdata">The parameteric results object</param>
        /// <returns>return value of the test methods are: int - status code (0 = Pass, Other than 0 = different error conditions) </returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            // Resolves to the name of the running method, so the log entries below are tagged with
            // it.
            string MethodName = MethodBase.GetCurrentMethod().Name;
            // Paired with the "exit..." entry in the finally block, which is logged on every
            // return path, early returns included.
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Overwritten by the first download-set query, or by the catch block if that query
            // throws, so Skipped is never what gets returned.
            int status = (int)BaseTest.TestStatus.Skipped;
            string eSimDeletedProfileListVersion = String.Empty;
            string eSimDeletedProfileListComment = String.Empty;
            // Holds VERSION parsed as an integer and is used as the count of profile names
            // expected in COMMENT, not as a version string.
            int ExpectedNumOfDeletedProfFromList = 0;
            int apkStatus = 0;
            // Set only after START has returned; both cleanup paths read it to decide whether to
            // send STOP.
            bool StartSucessed = false;
            // Records that SET_LPA_TEST_MODE has been sent, so the same command can be sent again
            // during cleanup, even when an exception occurs.
            bool doneSwitchingTestMode = false;

            // Strings for commands
            string Group = "ESIM";

            string TellCommandEid = "GET_ESIM_EID";
            string TellCommandEnabledIccid = "GET_ENABLED_PROFILE_ICCID";
            string TellCommandSwitchTestMode = "SET_LPA_TEST_MODE";

            string TellCommandRefresh = "REFRESH";
            string TellCommandProfileList = "GET_ESIM_PROFILE_LIST";
            // Left without the timeout prefix below because each delete command is built later by
            // appending a profile ID; the prefix is added at that point.
            string TellCommandDeleteProfile = "DELETE_PROFILE ESIM_ID=";

            // Strings for responses
            string rsp_esim_eid_str = "ESIM_EID";
            string rsp_esim_enabled_iccid_str = "ENABLED_PROFILE_ICCID";
            string rsp_esim_list_len_str = "PROFILE_LIST_LEN";

            // Example: with Internal_TimeoutIn_ms = 5000 the EID command becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_ESIM_EID". The trailing space separates the
            // prefix from the command.
            string timeout = $"TELL_PARAM_RX_TIMEOUT_MS={Internal_TimeoutIn_ms} ";
            // With the default of 0 the prefix is never added, so the APK receives the bare
            // commands.
            if (Internal_TimeoutIn_ms != 0)
            {
                TellCommandEid = timeout + TellCommandEid;
                TellCommandEnabledIccid = timeout + TellCommandEnabledIccid;
                TellCommandRefresh = timeout + TellCommandRefresh;
                TellCommandProfileList = timeout + TellCommandProfileList;

                TellCommandSwitchTestMode = timeout + TellCommandSwitchTestMode;
            }

            // main vars

            string[] list_of_expected_prof_to_delete = null;
            string CurrentEimID = String.Empty;
            string CurrentEnabledIccid = String.Empty;
            string ProfileListLength = String.Empty;
            // Rebuilt from scratch on every profile-list attempt, and holds every profile the APK
            // reports.
            List<ProfileData> ProfileDataList = new List<ProfileData> { };
            // Collects the reported profiles whose status reads "enabled", ignoring case.
            List<ProfileData> ProfileDataEnabledList = new List<ProfileData> { };
            // Holds only the profiles whose names matched the expected list, in device order; this
            // is the list the delete step works from.
            List<ProfileData> profileDeletedList = new List<ProfileData> { };
  
            // Monitor.Enter sets this only once the lock is actually held. The finally block exits
            // the monitor only when it is true, so returns made before the lock is taken leave the
            // monitor alone.
            bool apkLockTaken = false;
            try
            {
                // Query version of profile delete list
                status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY",
                    "ESIM_DELETED_PROF_LIST", "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissing, ref parametricdata, out eSimDeletedProfileListVersion);
                // GetDownloadSetData reports success as Passed; any other code it returns is
                // passed back to the caller unchanged.
                if (status != (int)BaseTest.TestStatus.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName, $"Looking for Category ESIM_DELETED_PROF_LIST failed, status = {status}", TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }
                else if (String.IsNullOrEmpty(eSimDeletedProfileListVersion))
                {
                    var message = "ESIM_DELETED_PROF_LIST VERSION field is mandatory";
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                    // A missing or empty VERSION gets a different error code from a VERSION that
                    // is present but not numeric.
                    return (int)CfcNexTestErrorCodes.DownloadSetIsMissingColumnData;
                }
                else if (!int.TryParse(eSimDeletedProfileListVersion, out ExpectedNumOfDeletedProfFromList))
                {
                    // Example: VERSION "two" fails TryParse and ends the test here, before the
                    // device is contacted.
                    status = InvalidDeletedProfileListErrorCode;
                    string message = $"VERSION field value of ESIM_DELETED_PROF_LIST is not a number, status= {status}";
                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return status;
                }
                else if (ExpectedNumOfDeletedProfFromList == 0)
                {
                    // A count of 0 passes without reading COMMENT, connecting to the APK or taking
                    // the lock.
                    status = (int)BaseTest.TestStatus.Passed;
                    string message = "ESIM_DELETED_PROF_LIST Version field value is 0, No need to delete any profile";
                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Information, AddTimeToLogMessage);
                    return status;
                }
                else
                {
                    // Query eSim Deleted Profile List
                    status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY",
                        "ESIM_DELETED_PROF_LIST", "COMMENT",
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissing, ref parametricdata, out eSimDeletedProfileListComment);
                    if (status != (int)BaseTest.TestStatus.Passed)
                    {
                        // COMMENT lookup failures return the helper's own status without setting
                        // an extra message here.
                        return status;
                    }
                    else if (ExpectedNumOfDeletedProfFromList > 0 && string.IsNullOrEmpty(eSimDeletedProfileListComment))
                    {
                        status = InvalidDeletedProfileListErrorCode;
                        string message = $"ESIM_DELETED_PROF_LIST COMMENT field is mandatory if VERSION field value is not 0, status= {status}";
                        parametricdata.ErrorMessage = message;
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    // For a positive count this is always true, because an empty COMMENT has
                    // already returned above.
                    if (!string.IsNullOrEmpty(eSimDeletedProfileListComment))
                    {
                        Logger.LogMessage(LogGroup, MethodName, $"Expected Profile Name is {eSimDeletedProfileListComment}", TraceEventType.Information, AddTimeToLogMessage);
                        // Names are lowercased once here so that later matching ignores case.
                        // Split does not trim, so "p1, p2" yields "p1" and " p2", and the leading
                        // space stays part of the second name when it is compared with device
                        // names.
                        list_of_expected_prof_to_delete = eSimDeletedProfileListComment.ToLower().Split(',');
                        
                        // Example: VERSION 2 with COMMENT "p1,p2,p3" gives three entries, and the
                        // test fails with the invalid-list code.
                        if (list_of_expected_prof_to_delete.Length != ExpectedNumOfDeletedProfFromList)
                        {
                            string message = "ESIM_DELETED_PROF_LIST: the number of eSIM cards does not match the number of profile names!";
                            parametricdata.ErrorMessage = message;
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                            status = InvalidDeletedProfileListErrorCode;
                            return status;
                        }
                        else
                        {
                            foreach (var prof_name in list_of_expected_prof_to_delete)
                            {
                                // Catches doubled or trailing commas: VERSION 3 with "p1,,p2"
                                // passes the count check above but fails here on the empty middle
                                // entry.
                                if (string.IsNullOrEmpty(prof_name))
                                {
                                    string message = "ESIM_DELETED_PROF_LIST: a profile name in the eSIM profile list is empty!";
                                    parametricdata.ErrorMessage = message;
                                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                                    status = InvalidDeletedProfileListErrorCode;
                                    return status;
                                }
                            }
                        }
                    }


                    // Get APK Remote Device Network Information
                    var ni = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                    // The APK is reached over the network interface found for this port. A missing
                    // interface and a missing configuration both return APKAccessFailed, but each
                    // sets its own message.
                    if (ni == null || ni.NetworkConfiguration == null)
                        {
                        status = (int)CfcNexTestErrorCodes.APKAccessFailed;
                        if (ni == null)
                        {
                            parametricdata.ErrorMessage = $"Network Interface not found for port {portNumber}";
                        }
                        else
                        {
                            parametricdata.ErrorMessage = $"Network Configuration not found for port {portNumber}";
                        }

                        Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    //Use the IP for the APK, identified by the fastboot port to target requests
                    string remoteDeviceIpAddr = ni.NetworkConfiguration.IPAddress;
                    // The progress callback is optional, so it is invoked only when one is
                    // attached.
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "waiting for APK lock");
                    }

                    Logger.LogMessage(LogGroup, MethodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                    // Blocks until _apklock is free, so callers that share this lock talk to an
                    // APK one at a time. The lock is held through all the commands below and
                    // released only in the finally block.
                    System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                    Logger.LogMessage(LogGroup, MethodName, $"using IP Address {remoteDeviceIpAddr} to connect APK", TraceEventType.Information, AddTimeToLogMessage);

                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "executing APK test");
                    }

                    // Set before connecting, so that the connect call below runs with this
                    // timeout.
                    AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                    // A failed connection surfaces as an exception, which the outer catch turns
                    // into TestInternalError; StartSucessed is still false at that point, so no
                    // STOP is sent.
                    AndroidAPI.ConnectToDevice(remoteDeviceIpAddr);
                    
                    // minimum start command
                    apkStatus = new START(Group).Execute();
                    // Set as soon as START returns, whatever apkStatus it reports. If START
                    // throws, the flag stays false and neither cleanup path sends STOP.
                    StartSucessed = true;
                    // Each TELL below is followed by the same configurable pause before its
                    // response is read or the next command is sent.
                    Thread.Sleep(WaitForTellCmdExecute_ms);

                    Logger.LogMessage(LogGroup, MethodName, $"START ESIM, apkstgatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);

                    // second build commands for all commands
                    TELL TellEid = new TELL(Group, TellCommandEid);
                    // These TELL objects are built once and reused on every retry, since their
                    // command text does not change between attempts.
                    TELL TellProfileIccid = new TELL(Group, TellCommandEnabledIccid);
                    TELL TellSwitchTestMode = new TELL(Group, TellCommandSwitchTestMode);
                    TELL TellRefresh = new TELL(Group, TellCommandRefresh);
                    TELL TellProfileList = new TELL(Group, TellCommandProfileList);

                    // CURRENT test execution
                    // Query eSim EID and default enabled ICCID
                    // will repeat up to 3 times
                    int loopi = 0;
                    // Counts the expected names matched so far and also serves as the index of the
                    // next expected name to look for.
                    int matchedProfileCount = 0;
                    bool eIdFound = false;
                    bool defaultEnabledIccidFound = false;
                    doneSwitchingTestMode = false;
                    bool listFound = false;
                    // Set when any matched profile is enabled. It is checked only after the scan,
                    // so the scan still completes.
                    bool needDeleteActiveProfile = false;

                    // status doubles as the loop result: it stays at the query-failed code until
                    // both the EID and the ICCID are valid.
                    status = EsimQueryFailedErrorCode;
                    do
                    {
                        // REFRESH is tied to the test-mode flag and is sent only once the LPA test
                        // mode switch has been made.
                        if (doneSwitchingTestMode)
                        {
                            apkStatus = TellRefresh.Execute();
                            Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM REFRESH, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                        }

                        // A value that has been found is not queried again on later attempts; only
                        // the missing one is retried.
                        if (!eIdFound)
                        {
                            apkStatus = TellEid.Execute();
                            Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM ESIM_EID, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            CurrentEimID = TellEid.GetResponseParameterValue(rsp_esim_eid_str);
                            // Accepted only when non-empty and exactly ExpectedEidLength
                            // characters long (default 32). A 31-character reply counts as not
                            // found and is retried.
                            if (string.IsNullOrEmpty(CurrentEimID) == false && CurrentEimID.Length == ExpectedEidLength)
                            {
                                eIdFound = true;
                                Logger.LogMessage(LogGroup, MethodName, $"eSIM EID is {CurrentEimID}", TraceEventType.Information, AddTimeToLogMessage);
                            }
                        }

                        if (!defaultEnabledIccidFound)
                        {
                            apkStatus = TellProfileIccid.Execute();
                            Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM ESIM_ICCID, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            CurrentEnabledIccid = TellProfileIccid.GetResponseParameterValue(rsp_esim_enabled_iccid_str);

                            // The ICCID must be exactly ExpectedSimLength characters long (default
                            // 20), otherwise the next attempt asks again.
                            if (string.IsNullOrEmpty(CurrentEnabledIccid) == false && CurrentEnabledIccid.Length == ExpectedSimLength)
                            {
                                defaultEnabledIccidFound = true;
                                Logger.LogMessage(LogGroup, MethodName, $"eSIM Default Enabled ICCID is {CurrentEnabledIccid}", TraceEventType.Information, AddTimeToLogMessage);
                            }
                        }

                        if (eIdFound && defaultEnabledIccidFound)
                        {
                            status = (int)BaseTest.TestStatus.Passed;
                        }

                        // loopi rises twice per attempt, once here and once in the while
                        // condition. The condition checks 1, 3 and then 5 after the first three
                        // attempts, so a third failure ends the loop.
                        loopi++;
                        if (status == (int)BaseTest.TestStatus.Passed)
                        {
                            break;
                        }
                    }
                    while (loopi++ < 5);

                    // The profile-list phase runs only when both identifiers were found. Otherwise
                    // status keeps the query-failed code and the error is reported after this
                    // block.
                    if (status == (int)BaseTest.TestStatus.Passed)
                    {
                        if (doneSwitchingTestMode == false)
                        {
                            // This first send of SET_LPA_TEST_MODE is followed by a fixed 900 ms
                            // pause rather than the configurable one.
                            apkStatus = TellSwitchTestMode.Execute();
                            Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(900);
                            doneSwitchingTestMode = true;
                        }

                        // The counter and the status are reset so that the profile-list loop gets
                        // its own attempts and its own failure code.
                        loopi = 0;

                        status = EsimQueryFailedErrorCode;
                        do
                        {
                            // Once the list has been matched, later passes skip the query; the
                            // Passed check below breaks out right away.
                            if (listFound == false)
                            {
                                apkStatus = TellProfileList.Execute();
                                Thread.Sleep(WaitForTellCmdExecute_ms);

                                Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM GET_ESIM_PROFILE_LIST, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);

                                int profile_list_len = 0;
                                ProfileListLength = TellProfileList.GetResponseParameterValue(rsp_esim_list_len_str);
                                // An empty length makes the attempt count as failed without
                                // parsing anything, and the loop retries.
                                if (!string.IsNullOrEmpty(ProfileListLength))
                                {
                                    // Convert.ToInt32 throws FormatException on non-numeric text,
                                    // which is handled by the outer catch as TestInternalError.
                                    profile_list_len = Convert.ToInt32(ProfileListLength);

                                    Logger.LogMessage(LogGroup, MethodName, $"eSIM Profile List Length is {ProfileListLength}", TraceEventType.Information, AddTimeToLogMessage);

                                    // Clearing all three lists and the match count on each attempt
                                    // keeps a retry from appending to what the previous attempt
                                    // collected.
                                    ProfileDataList.Clear();
                                    ProfileDataEnabledList.Clear();
                                    profileDeletedList.Clear();
                                    matchedProfileCount = 0;
                                    // Response keys are numbered from 1: a length of 3 reads
                                    // PROFILE1_ID through PROFILE3_STATUS.
                                    for (int prof = 1; prof <= profile_list_len; prof++)
                                    {
                                        var profile = new ProfileData();
                                        var profilestr = $"PROFILE{prof}";
                                        profile.ProfileID = TellProfileList.GetResponseParameterValue(profilestr + "_ID");
                                        profile.ProfileIccid = TellProfileList.GetResponseParameterValue(profilestr + "_ICCID");
                                        profile.ProfileName = TellProfileList.GetResponseParameterValue(profilestr + "_NAME");
                                        profile.ProfileStatus = TellProfileList.GetResponseParameterValue(profilestr + "_STATUS");

                                        Logger.LogMessage(LogGroup, MethodName, $"eSIM Profile {prof}: ID={profile.ProfileID}, Status={profile.ProfileStatus}, Name={profile.ProfileName}, Iccid={profile.ProfileIccid}", TraceEventType.Information, AddTimeToLogMessage);

                                        ProfileDataList.Add(profile);
                                        if (profile.ProfileStatus.ToLower().Equals("enabled"))
                                        {
                                            ProfileDataEnabledList.Add(profile);
                                        }

                                        // Matching is ordered. Each device profile is compared
                                        // only with the next unmatched expected name, and the
                                        // count check stops indexing past the list. Example:
                                        // expected "a,b" with device order b, a gives one match,
                                        // because b is skipped while "a" is still awaited, so the
                                        // list is not accepted.
                                        if (matchedProfileCount < ExpectedNumOfDeletedProfFromList && list_of_expected_prof_to_delete[matchedProfileCount].ToLower().Equals(profile.ProfileName.ToLower()))
                                        {
                                            if (profile.ProfileStatus.ToLower().Equals("enabled"))
                                            {
                                                // The enabled profile is still added and counted;
                                                // the test fails on this flag later, before any
                                                // delete is sent.
                                                needDeleteActiveProfile = true;
                                            }
                                            profileDeletedList.Add(profile);
                                            matchedProfileCount++;
                                        }
                                    }

                                    //profiles may not be in the esim, in which expected profile delete list will be empty
                                    if (ExpectedNumOfDeletedProfFromList == 0 && ProfileDataList.Count > 0)
                                    {
                                        listFound = true;
                                    }
                                    else if (matchedProfileCount == ExpectedNumOfDeletedProfFromList)
                                    {
                                        // Every expected name has been matched in order. A partial
                                        // match falls through to the pause, and the next attempt
                                        // reads the whole list again.
                                        listFound = true;
                                    }
                                    else
                                    {
                                        Thread.Sleep(WaitForTellCmdExecute_ms);
                                    }
                                }
                            }

                            if (listFound == true)
                            {
                                status = (int)BaseTest.TestStatus.Passed;
                            }

                            // Counting as in the first loop, the condition checks 1, 3, 5, 7, 9
                            // and 11, so the list is requested at most six times.
                            loopi++;
                            if (status == (int)BaseTest.TestStatus.Passed)
                            {
                                break;
                            }
                        }
                        while (loopi++ < 10);
                    }

                    // Covers failure in either phase. The message shows the EID and ICCID as last
                    // read, which may be empty or of the wrong length.
                    if (status != (int)BaseTest.TestStatus.Passed)
                    {
                        string message = $"Failed to retrieve eSim profile list info for EID={CurrentEimID} enabled ICCID={CurrentEnabledIccid}";
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                    }
                    else if (ExpectedNumOfDeletedProfFromList > 0)
                    {
                        // A match on an enabled profile fails the whole test before any delete is
                        // sent, so no listed profile is removed.
                        if (needDeleteActiveProfile == true)
                        {
                            status = (int)CfcNexTestErrorCodes.TestFailure;
                            string message = $"ESim Profile Deleted included an enabled one, status = {status}";
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = message;
                        }
                        else if (profileDeletedList.Count != ExpectedNumOfDeletedProfFromList)
                        {
                            // Reports both counts so the mismatch between the matched profiles and
                            // VERSION can be seen in the result.
                            string message = $"number of deleted profile found {profileDeletedList.Count} does not match the expected deleted number {ExpectedNumOfDeletedProfFromList}";
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = message;
                            status = (int)CfcNexTestErrorCodes.DeleteProfileFailed;
                        } else {

                            // Deletes are sent in device order. Each apkStatus is only logged, so
                            // status stays Passed even if the APK reports a delete as failed.
                            foreach (var profilei in profileDeletedList)
                            {
                                // If an enabled profile is found here, the loop stops at once;
                                // deletes already sent for earlier profiles are not undone.
                                if (!profilei.ProfileStatus.ToLower().Equals("enabled"))
                                {
                                    // Example: profile ID "3" with a 5000 ms internal timeout
                                    // gives "TELL_PARAM_RX_TIMEOUT_MS=5000 DELETE_PROFILE
                                    // ESIM_ID=3".
                                    string deleteProfileCommand = TellCommandDeleteProfile + profilei.ProfileID;
                                    if (Internal_TimeoutIn_ms != 0)
                                    {
                                        deleteProfileCommand = timeout + deleteProfileCommand;
                                    }
                                    // A new TELL is built for each profile because the command
                                    // text includes that profile's ID.
                                    TELL TellDeleteProfile = new TELL(Group, deleteProfileCommand);
                                    apkStatus = TellDeleteProfile.Execute();
                                    Thread.Sleep(WaitForTellCmdExecute_ms);
                                    Logger.LogMessage(LogGroup, MethodName, $"TELL {deleteProfileCommand} delete profile {profilei.ProfileName}, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                                }
                                else
                                {
                                    status = (int)CfcNexTestErrorCodes.TestFailure;
                                    string message = $"ESim Profile Deleted included an enabled one, status = {status}";
                                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                                    parametricdata.ErrorMessage = message;
                                    break;
                                }
                            }
                        }
                    }

                    // Sends SET_LPA_TEST_MODE a second time, logged as the disable step. This
                    // happens on every non-exception path after the first send, failures included,
                    // and always before STOP.
                    if (doneSwitchingTestMode == true)
                    {
                        apkStatus = TellSwitchTestMode.Execute();
                        Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                        doneSwitchingTestMode = false;
                        Thread.Sleep(WaitForTellCmdExecute_ms);
                    }

                    // minimum stop
                    if (StartSucessed == true)
                    {
                        // A failing STOP is handled here, so it does not reach the outer catch and
                        // STOP is not sent twice.
                        try
                        {
                            apkStatus = new STOP(Group).Execute();
                            Logger.LogMessage(LogGroup, MethodName, $"STOP ESIM, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                        }
                        catch (Exception e)
                        {
                            // When stop failures are not ignored, STOPCommandFailed replaces
                            // whatever status the test reached, a pass included. When they are
                            // ignored, the exception is dropped and the status stands.
                            if (IgnoreStopFailures == false)
                            {
                                string message = $"StopActivity Exception Message {e.Message}, Stack Trace {e.StackTrace}";
                                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ErrorMessage = e.Message;
                                status = (int)CfcNexTestErrorCodes.STOPCommandFailed;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from connecting, from APK commands or from parsing replaces the
                // status with TestInternalError, whatever was reached before it.
                Logger.LogMessage(LogGroup, MethodName, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                var message = "Exception Message " + e.Message + ", Stack Trace " + e.StackTrace;
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.TestInternalError;

                // Leave the device as it was found: send the test-mode command again and stop the APK activity.
                if (doneSwitchingTestMode == true)
                {
                    // Cleanup exceptions are swallowed so that the status and message of the
                    // original exception are what get reported.
                    try
                    {
                        // A new TELL is built here because the TELL objects from the try block are
                        // out of scope in this handler; the timeout prefix, if any, is already in
                        // the command string.
                        apkStatus = new TELL(Group, TellCommandSwitchTestMode).Execute();
                        Logger.LogMessage(LogGroup, MethodName, $"TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                    }
                }

                // STOP is sent only if START had returned before the exception.
                if (StartSucessed == true)
                {
                    try
                    {
                        apkStatus = new STOP(Group).Execute();
                        Logger.LogMessage(LogGroup, MethodName, $"STOP ESIM, apkstatus={apkStatus}", TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                // Runs after every return inside the try block, including the early download-set
                // returns made before the lock was taken.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached after a normal run or a caught exception; it returns Passed (0) or the error
            // code set along the way.
            return status;
        }

        // Optional - PreCondition Attributes are used to indicate what state the test is in before overall execution
        /// <summary>
        /// Indicates that a test has been explicitly skipped. Used by the Finally condition
        /// and also within a lot of the tests themselves.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Value 0 - Passed/Default - test ready to run
            /// </summary>
            TestPassed = (int)BaseTest.TestStatus.Passed,

            /// <summary>
            /// Value 3
            /// </summary>
            TestSkipped = (int)BaseTest.TestStatus.Skipped,
        }
    }
}
