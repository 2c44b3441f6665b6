/*
 * Checks that the eSIM profiles listed for deletion in the download set are gone from the phone,
 * by sending commands to an ESIM activity on an Android device over the network. Execute first
 * reads the expected count and the comma-separated names or ICCIDs from the ESIM_DELETED_PROF_LIST
 * category. It then finds the port's network interface, takes the shared APK lock, connects and
 * starts the activity. Next it turns LPA test mode on, reads the EID and enabled ICCID, reads the
 * profile list, and fails if any listed profile still appears. The class fields carry state
 * between these steps: the expected list, the minimum profile count and whether test mode was
 * confirmed on.
 */
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet attribute names the same ESIM_DELETED_PROF_LIST category that
    /// GetConfiguredDeletedProfileListFromDownloadSet reads, with DownloadSetIsMissing as its error
    /// code.
    /// </summary>
    [Test(Code = "ESVRDE", Name = "ESIM_VERIFY_DELETED_PROFILE_APK", Group = "APK", CqaGroup = "ESIM", Description = "Delete ESim Profile using APK ESIM_ALL command")]
    [DownloadSet(CategoryName = "ESIM_DELETED_PROF_LIST", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ESimVerifyDeletedProfileAPK : BaseTest
    {
        /// <summary>
        /// Each outcome carries an explicit number, so the declaration order does not set the
        /// values; 1, 2 and 4 belong to no member.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            ESimProfileNotDeleted = 5,
            ESimProfileDeleted = 6

        }
        /// <summary>
        /// Reflection yields the class name, ESimVerifyDeletedProfileAPK, and every log call in
        /// this class uses it as its group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        // get - only property returns logger group name
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Fixed at true here. It decides whether EnableEsimLpaTestMode drives test mode to 1 by
        /// sending SET_LPA_TEST_MODE or only waits for it to read 0. It also decides whether the
        /// download set may list any profiles at all.
        /// </summary>
        private bool SetLpaTestMode = true;
        /// <summary>
        /// Set true only after GET_LPA_TEST_MODE reports 1 in EnableEsimLpaTestMode, and false
        /// after a reported 0. EnableEsimLpaTestMode skips its initial SET while it is true, and
        /// DisableEsimLpaTestMode sends its initial SET only when it is true.
        /// </summary>
        private bool FlagLpaTestModeSet = false;
        /// <summary>
        /// Activity name passed to every START, STOP and TELL object, so all commands in this class
        /// go to the same activity on the device.
        /// </summary>
        private string ActivityName = "ESIM";

        /// <summary>
        /// Compared for exact equality with the length of the ESIM_EID response; an EID of any
        /// other length counts as not read and is asked for again.
        /// </summary>
        [TestParameter(DefaultValue = "32", Description = "Expected Length in characters of eSim EID")]
        public int ExpectedEidLength { get; set; }

        /// <summary>
        /// Used as the exact length an ENABLED_PROFILE_ICCID must have. During download set parsing
        /// it is also the threshold that labels a listed entry as an ICCID rather than a name in
        /// the log.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }

        /// <summary>
        /// When non-zero, every TELL command is prefixed with TELL_PARAM_RX_TIMEOUT_MS=value and a
        /// space; for 5000 the EID command becomes TELL_PARAM_RX_TIMEOUT_MS=5000 GET_ESIM_EID.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Passed to AndroidAPI.SetConnectTimeout before ConnectToDevice in Execute.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// When true, an exception from disabling test mode or stopping the activity is swallowed
        /// and the earlier result is kept. When false, the exception replaces the result with
        /// ApkStopActivityTimeout.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// Slept before each TELL command, and in the test mode loops also after each read. Every
        /// poll pass therefore costs this delay once or twice on top of the command time.
        /// </summary>
        [TestParameter(DefaultValue = "100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }

        /// <summary>
        /// Read only by EnableEsimLpaTestMode. When false, and test mode is wanted but not yet
        /// confirmed, SET_LPA_TEST_MODE is sent once before the first GET. When true, the method
        /// reads the state first and sends SET only if it reads 0.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "If ESimPartTestAPK requires Delete and stay in Test Mode, so check first test mode status before sending set to save time")]
        public bool CheckLpaTestModeStatus { get; set; }


        /// <summary>
        /// Copied into NumberOfMinimumProfiles at the start of Execute. ReadESimProfileList keeps
        /// refreshing until at least this many profiles are listed, but stops insisting after its
        /// third attempt.
        /// </summary>
        [TestParameter(DefaultValue = "1", Description = "The minimum number of the proifles are left on eSIM part after Delete test")]
        public int MinNumberOfRequiredProfle { get; set; }

        /// <summary>
        /// Working copy of MinNumberOfRequiredProfle that ReadESimProfileList compares the list
        /// count against; 0 accepts the first successful read even if the list is empty.
        /// </summary>
        private int NumberOfMinimumProfiles = 1;
        /// <summary>
        /// Count taken from the COMMENT field and left untouched when that field is 0. Execute
        /// compares profiles against ExpectDeletedProfiles only when this is above 0.
        /// </summary>
        private int NumberOfDeletedProfiles = 0;
        // DataStruct to handle all data retrieved from ESIM
        public struct ProfileData
        {
            /// <summary>
            /// Each property holds the raw string from the matching PROFILEn_ response key. Because
            /// this is a struct, each copy added to a list or assigned field by field through ref
            /// is independent of the others.
            /// </summary>
            public string ProfileID { get; set; }

            public string ProfileIccid { get; set; }

            public string ProfileName { get; set; }

            public string ProfileStatus { get; set; }

        };

        /// <summary>
        /// Lowercased entries from the VERSION field, each either a profile name or an ICCID.
        /// Execute matches every entry against both the name and the ICCID of each listed profile.
        /// </summary>
        List<string> ExpectDeletedProfiles = new List<string>();
        /// <summary>
        /// Reads and validates the deletion list, filling NumberOfDeletedProfiles and
        /// ExpectDeletedProfiles. The COMMENT column holds the count and the VERSION column the
        /// comma-separated entries; COMMENT 2 with VERSION ProfA,ProfB gives the entries profa and
        /// profb. Returns 0 on success or when the count is 0, otherwise an error code.
        /// </summary>
        internal int GetConfiguredDeletedProfileListFromDownloadSet(ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ResultX = 0;

            int iNumberOfDeletedProfiles = 0;
            string strNumberOfDeletedProfiles = string.Empty;
            string strListOfDeletedProfiles = string.Empty;
            string[] arrayOfDeletedProfiles = null;

            /* Get the Category Mapping*/
            ResultX = (int)CfcTestUtilities.GetDownloadSetData(
                CurrentPhoneUnitData, "CATEGORY", "ESIM_DELETED_PROF_LIST", "COMMENT",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out strNumberOfDeletedProfiles);
            // A lookup failure returns the status from GetDownloadSetData unchanged, with whatever
            // message that call left in parametricdata.
            if (ResultX != 0)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName,
                    string.Format("Looking for Category ESIM_DELETED_PROF_LIST failed, status = {0}", ResultX),
                    TraceEventType.Error, AddTimeToLogMessage);
                return ResultX;
            }

            // An empty COMMENT is rejected before parsing, with its own numeric status written
            // into the message.
            if (string.IsNullOrEmpty(strNumberOfDeletedProfiles))
            {
                ResultX = -7739916;
                parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST COMMENT field is mandatory, must be a number, status= {0}", ResultX);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                return ResultX;
            }

            Logger.LogMessage(LogGroup, CurrentMethodName,
                string.Format("ESIM_DELETED_PROF_LIST has COMMENT field = {0}", strNumberOfDeletedProfiles),
                TraceEventType.Information, AddTimeToLogMessage);

            // int.TryParse accepts a leading sign, so a negative count passes here. It then fails
            // at the VERSION checks below, because Split always returns at least one element and
            // so never matches a negative count.
            if (!int.TryParse(strNumberOfDeletedProfiles, out iNumberOfDeletedProfiles))
            {
                ResultX = (int)CfcNexTestErrorCodes.DownloadsetParameter_ValueIsNotRight;
                parametricdata.ErrorMessage = string.Format("COMMENT field value of ESIM_DELETED_PROF_LIST is not a number, status= {0}", ResultX);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                return ResultX;
            }

            // A count of 0 succeeds without reading VERSION, so no expected list is built and
            // Execute skips the comparison while NumberOfDeletedProfiles stays 0.
            if (iNumberOfDeletedProfiles == 0)
            {
                ResultX = 0;
                string strMsg = string.Format("ESIM_DELETED_PROF_LIST COMMENT field has value 0, No need to delete any profile");
                Logger.LogMessage(LogGroup, CurrentMethodName, strMsg, TraceEventType.Information, AddTimeToLogMessage);
                return ResultX;
            }

            NumberOfDeletedProfiles = iNumberOfDeletedProfiles;
            // A non-empty deletion list requires SetLpaTestMode to be true; otherwise the recipe
            // is reported as misconfigured.
            if (NumberOfDeletedProfiles > 0 && !SetLpaTestMode)
            {
                ResultX = (int)CfcNexTestErrorCodes.ESimRecipeConfigParmeterWrong;
                parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST has profiles to delete, configure recipe to have <SetLpaTestMode=ture>, nstaus={0}", ResultX);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                return ResultX;
            }
            /* Get the Category Mapping*/
            ResultX = (int)CfcTestUtilities.GetDownloadSetData(
                CurrentPhoneUnitData, "CATEGORY", "ESIM_DELETED_PROF_LIST", "VERSION",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out strListOfDeletedProfiles);
            if (ResultX != 0)
            {
                return ResultX;
            }

            // With a non-zero count the VERSION column must name the profiles.
            if (string.IsNullOrEmpty(strListOfDeletedProfiles))
            {
                ResultX = (int)CfcNexTestErrorCodes.DownloadsetParameter_ValueIsNotRight;
                string strMsg = string.Format("ESIM_DELETED_PROF_LIST VERSION field is mandatory if COMMENT field value is not 0, status= {0}", ResultX);
                parametricdata.ErrorMessage = strMsg;
                Logger.LogMessage(LogGroup, CurrentMethodName, strMsg, TraceEventType.Error, AddTimeToLogMessage);
                return ResultX;
            }

            Logger.LogMessage(LogGroup, CurrentMethodName,
                string.Format("ESIM_DELETED_PROF_LIST has VERSION field = {0}", strListOfDeletedProfiles),
                TraceEventType.Information, AddTimeToLogMessage);

            // Lowercasing here and in Execute makes matching case-insensitive. Entries are not
            // trimmed, so a space after a comma stays part of the following name or ICCID.
            arrayOfDeletedProfiles = strListOfDeletedProfiles.ToLower().Split(',');
            // The count in COMMENT must equal the number of comma-separated entries; ProfA,ProfB
            // with COMMENT 3 fails here.
            if (arrayOfDeletedProfiles.Length != NumberOfDeletedProfiles)
            {
                string strMsg = string.Format("ESIM_DELETED_PROF_LIST: the number of eSIM cards does not match the number of profile names!");
                parametricdata.ErrorMessage = strMsg;
                Logger.LogMessage(LogGroup, CurrentMethodName, strMsg, TraceEventType.Error, AddTimeToLogMessage);
                ResultX = (int)CfcNexTestErrorCodes.DownloadsetParameter_ValueIsNotRight;
                return ResultX;
            }

            Logger.LogMessage(LogGroup, CurrentMethodName,
                string.Format("Expected Profile Name is {0}", strListOfDeletedProfiles),
                TraceEventType.Information, AddTimeToLogMessage);

            foreach (string oneitem in arrayOfDeletedProfiles)
            {
                // An empty entry, such as one from a doubled or trailing comma, is rejected;
                // entries before it have already been added to ExpectDeletedProfiles.
                if (string.IsNullOrEmpty(oneitem))
                {
                    ResultX = (int)CfcNexTestErrorCodes.DownloadsetParameter_ValueIsNotRight;
                    parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST: a profile name in the eSIM profile list is empty!");
                    Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return ResultX;
                }
                ExpectDeletedProfiles.Add(oneitem);
                // Length only picks the log wording; Execute compares every entry with both the
                // ICCID and the name.
                if (oneitem.Length < ExpectedSimLength)
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName,
                        string.Format("Deleted Profile Name is {0}", oneitem),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName,
                        string.Format("Deleted Profile ICCID is {0}", oneitem),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
            }

            Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return ResultX;
        }
        /// <summary>
        /// Reads the eSIM EID and the ICCID of the enabled profile through two TELL commands. Each
        /// is retried until it returns PASS with a value of the expected length, and a value
        /// already read is not asked for again. Execute calls this only after EnableEsimLpaTestMode
        /// succeeds.
        /// </summary>
        internal int ReadESimEidIccid(ref string esimeid, ref string esimiccid, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int iRetry = 0;
            // The loop condition iRetry++ < iMaxRetry is tested after each pass, so with 2 the
            // body runs up to three times and iRetry ends at 3 when no pass succeeds.
            int iMaxRetry = 2;


            // NResult becomes 0 only once both values are read; NLastResult holds the socket
            // status of the latest command.
            int NResult = (int)CfcNexTestErrorCodes.UnknownError;
            int NLastResult = (int)CfcNexTestErrorCodes.UnknownError;

            bool bFlagEid = false;
            bool bFlagIccid = false;

            string commandstring = "GET_ESIM_EID";
            string commandstring1 = "GET_ENABLED_PROFILE_ICCID";

            // prepend timeout setting to command if requested
            string strExtraSetting = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                commandstring = strExtraSetting + commandstring;
                commandstring1 = strExtraSetting + commandstring1;
            }
            // setup TELL object
            Pritatro.AndroidInterface.TELL tell = new TELL(ActivityName, commandstring);
            Pritatro.AndroidInterface.TELL tell1 = new TELL(ActivityName, commandstring1);
            // Each TELL here waits up to 20 seconds for the device's response.
            tell.CommandTimeout = 20000;
            tell1.CommandTimeout = 20000;
            // Cleared first, so a value that is not read by the end stays empty.
            esimeid = string.Empty;
            esimiccid = string.Empty;
            do
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                if (!bFlagEid)
                {
                    NLastResult = tell.Execute();
                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM ESIM_EID, apkstatus={0}", NLastResult), TraceEventType.Information, AddTimeToLogMessage);
                    // get overall result to determine success or fail
                    string commandstatus = tell.GetResponseParameterValue("RESULT");
                    // Both the socket status and the RESULT parameter must report success. Even
                    // then, an EID of the wrong length counts as not read and is retried on the
                    // next pass.
                    if (NLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string strEsimEID = tell.GetResponseParameterValue("ESIM_EID");
                        if (!string.IsNullOrEmpty(strEsimEID) && strEsimEID.Length == ExpectedEidLength)
                        {
                            esimeid = strEsimEID;
                            bFlagEid = true;
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("eSIM EID is {0}", strEsimEID), TraceEventType.Information, AddTimeToLogMessage);
                        }
                    }
                }

                if (!bFlagIccid)
                {
                    // A second sleep separates the ICCID command from the EID command within the
                    // same pass.
                    Thread.Sleep(WaitForTellCmdExecute_ms);
                    NLastResult = tell1.Execute();
                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM ESIM_ICCID, apkstatus={0}", NLastResult), TraceEventType.Information, AddTimeToLogMessage);
                    // get overall result to determine success or fail
                    string commandstatus1 = tell1.GetResponseParameterValue("RESULT");
                    if (NLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus1.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string strEsimEnabledIccid = tell1.GetResponseParameterValue("ENABLED_PROFILE_ICCID");
                        if (!string.IsNullOrEmpty(strEsimEnabledIccid) && strEsimEnabledIccid.Length == ExpectedSimLength)
                        {
                            esimiccid = strEsimEnabledIccid;
                            bFlagIccid = true;
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("eSIM Default Enabled ICCID is {0}", strEsimEnabledIccid), TraceEventType.Information, AddTimeToLogMessage);
                        }
                    }
                }

                // Success needs both flags; breaking here skips the remaining passes and their
                // sleeps.
                if (bFlagEid & bFlagIccid)
                    NResult = 0;


                if (NResult == 0)
                    break;

            } while (iRetry++ < iMaxRetry);

            if (NResult != 0)
            {
                // After all passes fail, iRetry is 3, so a missing enabled ICCID is accepted and
                // only logged. The error below is reached only when the ICCID was read but no EID
                // of the expected length came back.
                if (!bFlagIccid && iRetry >= iMaxRetry)
                {
                    // If no enabled ICCID, just print it.
                    NResult = 0;
                    Logger.LogMessage(LogGroup, CurrentMethodName,
                        string.Format("eSIM No Default Enabled ICCID is available. Check it in Profile List."),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    NResult = (int)CfcNexTestErrorCodes.ESimVerifiedFailedVerifiedEidIccid;
                    parametricdata.ErrorMessage = string.Format("Failed to read ESIM EID or ENABLED_PROFILE_ICCID from phone, nstatus = {0}", NResult);
                    Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                }
            }

            Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return NResult;
        }

        /// <summary>
        /// Brings LPA test mode to the state SetLpaTestMode asks for and confirms it by reading it
        /// back with GET_LPA_TEST_MODE, up to ten passes. SET_LPA_TEST_MODE results are only
        /// logged; success comes only from a later GET returning PASS with TEST_MODE_STATUS 1, or 0
        /// when SetLpaTestMode is false. Execute calls it right after START.
        /// </summary>
        internal int EnableEsimLpaTestMode(ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nresult = (int)CfcNexTestErrorCodes.UnknownError;
            int nLastResult = (int)CfcNexTestErrorCodes.UnknownError;

            int iTimes = 0;
            int iMaxTimes = 10;


            string commandstring = "GET_LPA_TEST_MODE";
            string commandstring1 = "SET_LPA_TEST_MODE";

            // prepend timeout setting to command if requested
            string strExtraSetting = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                commandstring = strExtraSetting + commandstring;
                commandstring1 = strExtraSetting + commandstring1;
            }
            // setup TELL object
            Pritatro.AndroidInterface.TELL tell = new TELL(ActivityName, commandstring);

            Pritatro.AndroidInterface.TELL tell1 = new TELL(ActivityName, commandstring1);

            // Test mode commands get 30 seconds each, longer than the 20 seconds used for the EID
            // and ICCID reads.
            tell.CommandTimeout = 30000;
            tell1.CommandTimeout = 30000;

            // With CheckLpaTestModeStatus false, SET is sent before any read when test mode is
            // wanted and not yet confirmed. The 2 second sleep that follows every SET in this
            // class gives the device time before the next read.
            if (SetLpaTestMode && !CheckLpaTestModeStatus && !FlagLpaTestModeSet)
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                nLastResult = tell1.Execute();

                string commandstatus0 = tell1.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}, result is {1}", nLastResult, commandstatus0), TraceEventType.Information, AddTimeToLogMessage);
                Thread.Sleep(2000);
            }

            // Each pass sleeps WaitForTellCmdExecute_ms twice plus 1 second. With the default 100
            // ms, ten passes take at least 12 seconds plus command time, and 2 seconds more for
            // each SET sent.
            do
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                nLastResult = tell.Execute();
                // get overall result to determine success or fail
                string commandstatus = tell.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM GET_LPA_TEST_MODE, apkstatus={0}, result is {1}", nLastResult, commandstatus), TraceEventType.Information, AddTimeToLogMessage);
                Thread.Sleep(WaitForTellCmdExecute_ms);
                if (nLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    string strLpaTestMode = tell.GetResponseParameterValue("TEST_MODE_STATUS");
                    if (!string.IsNullOrEmpty(strLpaTestMode))
                    {
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Get TEST_MODE_STATUS status={0}", strLpaTestMode), TraceEventType.Information, AddTimeToLogMessage);
                        // The comparison is exact, so only the strings 1 and 0 count as states;
                        // any other value is logged and polled again without a SET.
                        if (SetLpaTestMode && strLpaTestMode.Equals("1"))
                        {
                            FlagLpaTestModeSet = true;
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("LPA Test Mode is enabled"), TraceEventType.Information, AddTimeToLogMessage);
                            nresult = 0;
                            break;
                        }
                        else if (!SetLpaTestMode && strLpaTestMode.Equals("0"))
                        {
                            FlagLpaTestModeSet = false;
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("LPA Test Mode is disabled"), TraceEventType.Information, AddTimeToLogMessage);
                            nresult = 0;
                            break;
                        }
                        else if ((SetLpaTestMode && strLpaTestMode.Equals("0")) || (SetLpaTestMode && strLpaTestMode.Equals("1")))
                        {
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            nLastResult = tell1.Execute();

                            commandstatus = tell1.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}, result is {1}", nLastResult, commandstatus), TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Failed to get TEST_MODE_STATUS data"), TraceEventType.Information, AddTimeToLogMessage);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("GET_LPA_TEST_MODE command failed"), TraceEventType.Information, AddTimeToLogMessage);
                }

                Thread.Sleep(1000);
                iTimes++;
            } while (nresult != 0 && iTimes < iMaxTimes);

            // After ten passes without the wanted state the result becomes
            // ESimFailedToSetLpaTestMode, and Execute then skips the EID, ICCID and profile reads.
            if (nresult != 0)
            {
                nresult = (int)CfcNexTestErrorCodes.ESimFailedToSetLpaTestMode;
                parametricdata.ErrorMessage = string.Format("Timeout to set proper LPA Test Mode with  nstatus={0}", nresult);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return nresult;
        }

        /// <summary>
        /// Turns LPA test mode off and confirms it by reading TEST_MODE_STATUS 0, up to five
        /// passes. It sends the same SET_LPA_TEST_MODE command string as EnableEsimLpaTestMode,
        /// once up front and again after any reading of 1. Execute ignores its return value, so a
        /// failure here only leaves a message in parametricdata.ErrorMessage.
        /// </summary>
        internal int DisableEsimLpaTestMode(ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nresult = (int)CfcNexTestErrorCodes.UnknownError;
            int nLastResult = (int)CfcNexTestErrorCodes.UnknownError;

            int iTimes = 0;
            int iMaxTimes = 5;


            string commandstring = "GET_LPA_TEST_MODE";
            string commandstring1 = "SET_LPA_TEST_MODE";

            // prepend timeout setting to command if requested
            string strExtraSetting = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                commandstring = strExtraSetting + commandstring;
                commandstring1 = strExtraSetting + commandstring1;
            }
            // setup TELL object
            Pritatro.AndroidInterface.TELL tell = new TELL(ActivityName, commandstring);

            Pritatro.AndroidInterface.TELL tell1 = new TELL(ActivityName, commandstring1);

            tell.CommandTimeout = 30000;
            tell1.CommandTimeout = 30000;

            // The up-front SET is sent only when EnableEsimLpaTestMode confirmed the mode on
            // during this test; otherwise the loop reads the state first.
            if (SetLpaTestMode && FlagLpaTestModeSet)
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                nLastResult = tell1.Execute();

                string commandstatus0 = tell1.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={0}, result is {1}", nLastResult, commandstatus0), TraceEventType.Information, AddTimeToLogMessage);
                Thread.Sleep(2000);
            }

            do
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                nLastResult = tell.Execute();

                // get overall result to determine success or fail
                string commandstatus0 = tell.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM GET_LPA_TEST_MODE, apkstatus={0}, result is {1}", nLastResult, commandstatus0), TraceEventType.Information, AddTimeToLogMessage);
                Thread.Sleep(WaitForTellCmdExecute_ms);
                if (nLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus0.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    string strLpaTestMode = tell.GetResponseParameterValue("TEST_MODE_STATUS");
                    if (!string.IsNullOrEmpty(strLpaTestMode))
                    {
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Get TEST_MODE_STATUS data = {0}", strLpaTestMode), TraceEventType.Information, AddTimeToLogMessage);
                        // A reading of 0 ends the loop at once. A reading of 1 triggers another
                        // SET and a 2 second wait, and any other value is logged and polled again.
                        if (strLpaTestMode.Equals("0"))
                        {
                            FlagLpaTestModeSet = false;
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("LPA Test Mode is disabled"), TraceEventType.Information, AddTimeToLogMessage);
                            nresult = 0;
                            break;
                        }
                        else if (strLpaTestMode.Equals("1"))
                        {
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            nLastResult = tell1.Execute();

                            commandstatus0 = tell1.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={0}, result is {1}", nLastResult, commandstatus0), TraceEventType.Information, AddTimeToLogMessage);
                            Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Failed to get TEST_MODE_STATUS data"), TraceEventType.Information, AddTimeToLogMessage);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("GET_LPA_TEST_MODE command failed"), TraceEventType.Information, AddTimeToLogMessage);
                }

                // Each pass costs two WaitForTellCmdExecute_ms sleeps plus 1 second, about 6
                // seconds over five passes at the default 100 ms, before command time and SET
                // waits.
                Thread.Sleep(1000);
                iTimes++;
            } while (nresult != 0 && iTimes < iMaxTimes);

            // On timeout the code becomes ESimFailedToSetLpaTestMode and the message is written to
            // parametricdata.ErrorMessage.
            if ((nresult != 0) && (nresult != (int)Pritatro.AndroidInterface.SocketStatus.Success))
            {
                nresult = (int)CfcNexTestErrorCodes.ESimFailedToSetLpaTestMode;
                parametricdata.ErrorMessage = string.Format("Timeout to disable LPA Test Mode with  nstatus={0}", nresult);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return nresult;
        }

        /// <summary>
        /// Reads the profile list with GET_ESIM_PROFILE_LIST in up to eight attempts, filling
        /// profilelist and copying the profile whose status is enabled into enabledprofile. If a
        /// successful read lists fewer than NumberOfMinimumProfiles, REFRESH is sent and the list
        /// read again. From the fourth attempt any successful read is accepted, even an empty one.
        /// A failed read gets no REFRESH and only uses up an attempt.
        /// </summary>
        internal int ReadESimProfileList(ref ProfileData enabledprofile, ref List<ProfileData> profilelist, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            bool bflagenabled = false;
            int iRetry = 0;
            int iMaxRetry = 8;


            int NResult = (int)CfcNexTestErrorCodes.UnknownError;
            int NLastResult = (int)CfcNexTestErrorCodes.UnknownError;

            string strProfileListLen = string.Empty;
            string commandstring0 = "REFRESH";
            string commandstring = "GET_ESIM_PROFILE_LIST";

            // prepend timeout setting to command if requested
            string strExtraSetting = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                commandstring0 = strExtraSetting + commandstring0;
                commandstring = strExtraSetting + commandstring;
            }
            // setup TELL object
            Pritatro.AndroidInterface.TELL tell0 = new TELL(ActivityName, commandstring0);
            Pritatro.AndroidInterface.TELL tell = new TELL(ActivityName, commandstring);
            tell0.CommandTimeout = 30000;
            tell.CommandTimeout = 30000;
            do
            {
                // Clearing on each attempt keeps only the entries of the latest read, and the
                // enabled flag is reset for the same reason. enabledprofile keeps fields from an
                // earlier attempt until they are overwritten or replaced by the placeholders
                // below.
                profilelist.Clear();
                bflagenabled = false;
                Thread.Sleep(500);
                NLastResult = tell.Execute();
                // About one second plus WaitForTellCmdExecute_ms is spent around each list read.
                Thread.Sleep(500);
                Thread.Sleep(WaitForTellCmdExecute_ms);
                // get overall result to determine success or fail
                string commandstatus = tell.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM GET_ESIM_PROFILE_LIST, apkstatus={0}, result is {1}", NLastResult, commandstatus), TraceEventType.Information, AddTimeToLogMessage);
                if (NLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    int iProfileListLen = 0;

                    strProfileListLen = tell.GetResponseParameterValue("PROFILE_LIST_LEN");
                    if (!string.IsNullOrEmpty(strProfileListLen))
                    {
                        // Convert.ToInt32 throws on a non-numeric length, and Execute's catch
                        // turns that into UnhandledExceptionError. A missing length leaves the
                        // count at 0.
                        iProfileListLen = Convert.ToInt32(strProfileListLen);
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("eSIM Profile List Length is {0}", strProfileListLen), TraceEventType.Information, AddTimeToLogMessage);
                        // Responses number profiles from 1. With PROFILE_LIST_LEN 2, the keys read
                        // are PROFILE1_ID, PROFILE1_ICCID, PROFILE1_NAME and PROFILE1_STATUS, then
                        // the same four for PROFILE2.
                        for (int i = 1; i <= iProfileListLen; i++)
                        {
                            ProfileData proData;
                            proData = new ProfileData();
                            string strProfileItemName = string.Format("PROFILE{0}", i);
                            proData.ProfileID = tell.GetResponseParameterValue(strProfileItemName + "_ID");
                            proData.ProfileIccid = tell.GetResponseParameterValue(strProfileItemName + "_ICCID");
                            proData.ProfileName = tell.GetResponseParameterValue(strProfileItemName + "_NAME");
                            proData.ProfileStatus = tell.GetResponseParameterValue(strProfileItemName + "_STATUS");

                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("eSIM Profile {0}: ID={1}, Status={2}, Name={3}, Iccid={4}", i, proData.ProfileID, proData.ProfileStatus, proData.ProfileName, proData.ProfileIccid), TraceEventType.Information, AddTimeToLogMessage);
                            profilelist.Add(proData);
                            // The status match ignores case; if more than one profile reports
                            // enabled, the last one in the list is kept.
                            if (proData.ProfileStatus.ToLower().Equals("enabled"))
                            {
                                bflagenabled = true;
                                enabledprofile.ProfileIccid = proData.ProfileIccid;
                                enabledprofile.ProfileID = proData.ProfileID;
                                enabledprofile.ProfileName = proData.ProfileName;
                                enabledprofile.ProfileStatus = proData.ProfileStatus;
                            }
                        }
                    }

                    // Example with NumberOfMinimumProfiles 2: a read listing one profile triggers
                    // REFRESH on attempts one to three, but on attempt four, where iRetry is 3, it
                    // is accepted.
                    if (profilelist.Count >= NumberOfMinimumProfiles || iRetry > 2)
                    {
                        NResult = 0;
                    }
                    else
                    {
                        // REFRESH is retried once on failure. Its outcome is only logged, and the
                        // next attempt re-reads the list either way.
                        NLastResult = tell0.Execute();
                        // get overall result to determine success or fail
                        commandstatus = tell0.GetResponseParameterValue("RESULT");
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}, result is {1}", NLastResult, commandstatus), TraceEventType.Information, AddTimeToLogMessage);
                        if (NLastResult == (int)Pritatro.AndroidInterface.SocketStatus.Success && commandstatus.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM REFRESH passed"), TraceEventType.Information, AddTimeToLogMessage);
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM REFRESH failed and send again"), TraceEventType.Information, AddTimeToLogMessage);
                            NLastResult = tell0.Execute();
                            // get overall result to determine success or fail
                            commandstatus = tell0.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}, result is {1}", NLastResult, commandstatus), TraceEventType.Information, AddTimeToLogMessage);
                        }
                        // A 1 second pause after REFRESH comes before the next read of the list.
                        Thread.Sleep(1000);
                    }
                }

                iRetry++;
            } while (NResult != 0 && iRetry < iMaxRetry);


            if (bflagenabled)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("eSIM current Enabled Profile: ID={0}, Status={1}, Name={2}, Iccid={3}", enabledprofile.ProfileID, enabledprofile.ProfileStatus, enabledprofile.ProfileName, enabledprofile.ProfileIccid), TraceEventType.Information, AddTimeToLogMessage);
            }
            else
            {
                // When no profile is enabled, enabledprofile gets placeholder values: ID -1, name
                // none, status disabled and an empty ICCID.
                enabledprofile.ProfileIccid = "";
                enabledprofile.ProfileID = "-1";
                enabledprofile.ProfileName = "none";
                enabledprofile.ProfileStatus = "disabled";
            }
            if (NResult != 0)
            {
                NResult = (int)CfcNexTestErrorCodes.ESimFailedToRetrieveProfileList;
                parametricdata.ErrorMessage = string.Format("ESim Profile List failed to retrieve, nstatus = {0}", NResult);
                Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return NResult;
        }

        /// <summary>
        /// Runs the test for the phone on portNumber and returns 0 when none of the listed profiles
        /// remains on the eSIM, otherwise an error code. It returns before taking the APK lock when
        /// the download set is invalid or the port has no configured network interface.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string CurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int iResult = 0;
            int iResult1 = 0;
            bool bStarted = false;
            bool bFlagDeletedProfile = false;
            string strEsimEID = string.Empty;
            string strEsimIccid = string.Empty;
            ProfileData profileData = new ProfileData();
            List<ProfileData> profiles = new List<ProfileData>();
            List<ProfileData> deletedprofilelist = new List<ProfileData>();
            bool apkLockTaken = false;
            try
            {
                // Must come before ReadESimProfileList, which reads NumberOfMinimumProfiles.
                NumberOfMinimumProfiles = MinNumberOfRequiredProfle;
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Recipe configured MinNumberOfRequiredProfle = {0} so profile list length >= {1}", MinNumberOfRequiredProfle, NumberOfMinimumProfiles), TraceEventType.Information, AddTimeToLogMessage);

                // Validating the configuration before any device contact means a bad download set
                // fails without waiting for the lock.
                iResult = GetConfiguredDeletedProfileListFromDownloadSet(ref parametricdata);
                if (iResult != 0)
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Failed to get ESIM_DELETED_PROF_LIST information from Download Set Data, nstatus = {0}", iResult), TraceEventType.Error, AddTimeToLogMessage);
                    return iResult;
                }

                // fetch the network interface using a known descriptor type
                PnPDeviceManagement.PnPDeviceInterface iface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // make sure the network interface is set up with a valid IP address
                if ((iface == null) || (iface.NetworkConfiguration == null))
                {
                    iResult = (int)CfcNexTestErrorCodes.NoNetworkInterfaceFound;
                    if (iface == null)
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    else
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return iResult;
                }
                // The interface's IP address is the one handed to ConnectToDevice below.
                string strHostIP = iface.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null) UpdateTestProgress(portNumber, "waiting for APK lock");

                Logger.LogMessage(LogGroup, CurrentMethodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Monitor.Enter blocks until _apklock is free, so APK sessions that share that
                // lock run one at a time. apkLockTaken becomes true only once the lock is held,
                // and finally releases it only then, because Monitor.Exit on a lock not held
                // throws.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("using IP Address {0} to connect APK", strHostIP), TraceEventType.Information, AddTimeToLogMessage);

                if (UpdateTestProgress != null) UpdateTestProgress(portNumber, "executing APK test");

                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                AndroidAPI.ConnectToDevice(strHostIP);

                // The START result is only logged. bStarted is set once Execute returns without
                // throwing, so the cleanup below runs even if the activity reported a failure.
                START start1 = new START(ActivityName);
                start1.CommandTimeout = 30000;
                iResult1 = start1.Execute();
                bStarted = true;

                Thread.Sleep(500);
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("START ESIM, apkstatus={0}", iResult1), TraceEventType.Information, AddTimeToLogMessage);

                Thread.Sleep(WaitForTellCmdExecute_ms);

                // Each step runs only if the previous one returned 0, so the first failure's code
                // and message remain unless the cleanup below overwrites them.
                iResult = EnableEsimLpaTestMode(ref parametricdata);
                if (iResult == 0)
                {
                    iResult = ReadESimEidIccid(ref strEsimEID, ref strEsimIccid, ref parametricdata);
                }

                if (iResult == 0)
                {
                    iResult = ReadESimProfileList(ref profileData, ref profiles, ref parametricdata);
                }

                // The comparison runs only when the download set listed profiles; the list is
                // still read when it listed none.
                if (iResult == 0 && NumberOfDeletedProfiles > 0)
                {
                    foreach (var x in profiles)
                    {
                        // Each listed profile is compared, ignoring case, with every expected
                        // entry by both ICCID and name. The break stops at the first match, so a
                        // profile is added at most once. For the entry profa, a listed profile
                        // named ProfA matches whatever its ICCID.
                        foreach (var d in ExpectDeletedProfiles)
                            if (d.ToLower().Equals(x.ProfileIccid.ToLower()) || d.ToLower().Equals(x.ProfileName.ToLower()))
                            {
                                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("This is a deleted profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                    x.ProfileID, x.ProfileStatus, x.ProfileName, x.ProfileIccid), TraceEventType.Error, AddTimeToLogMessage);
                                // A matching profile that is still enabled is also logged as such.
                                if (x.ProfileStatus.ToLower().Equals("enabled"))
                                {
                                    bFlagDeletedProfile = true;
                                    Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Target to delete an switched profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                    x.ProfileID, x.ProfileStatus, x.ProfileName, x.ProfileIccid), TraceEventType.Error, AddTimeToLogMessage);
                                }
                                deletedprofilelist.Add(x);
                                break;
                            }
                    }
                    // Any profile still on the eSIM that appears in the expected list fails the
                    // test with ESimFailedToDeleteProfiles.
                    if (deletedprofilelist.Count > 0)
                    {
                        iResult = (int)CfcNexTestErrorCodes.ESimFailedToDeleteProfiles;
                        parametricdata.ErrorMessage = string.Format("Deleted profiles exist, nstatus = {0}", iResult);
                        Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    }
                    else if (bFlagDeletedProfile)
                    {
                        iResult = (int)CfcNexTestErrorCodes.ESimFailedToDeleteProfiles;
                        parametricdata.ErrorMessage = string.Format("Target to delete an switched profile, nstatus = {0}", iResult);
                        Logger.LogMessage(LogGroup, CurrentMethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    }
                }
                // Reached after every step above, whether it passed or failed, once START has
                // returned. Test mode is disabled before the activity is stopped.
                if (bStarted)
                {
                    try
                    {
                        DisableEsimLpaTestMode(ref parametricdata);
                        STOP stop1 = new STOP(ActivityName);
                        iResult1 = stop1.Execute();
                        Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("STOP ESIM, apkstatus={0}", iResult1), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception exceptD)
                    {
                        // With IgnoreStopFailures false, the exception replaces iResult with
                        // ApkStopActivityTimeout, even if iResult was 0 or an earlier failure
                        // code.
                        if (!IgnoreStopFailures)
                        {
                            string StrMsgTracex = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", exceptD.Message, exceptD.StackTrace);
                            Logger.LogMessage(LogGroup, CurrentMethodName, StrMsgTracex, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = exceptD.Message;
                            iResult = (int)CfcNexTestErrorCodes.ApkStopActivityTimeout;
                        }
                    }
                }

                return iResult;
            }
            catch (Exception except)
            {
                // Any exception from the steps above, such as a non-numeric PROFILE_LIST_LEN, is
                // logged with its stack trace and becomes UnhandledExceptionError.
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string StrMsgTrace = string.Format("Exception Message {0}, Stack Trace {1}", except.Message, except.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, StrMsgTrace, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                return (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs after the return value of try or catch has been computed, so once taken the
                // lock is released on every exit.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
