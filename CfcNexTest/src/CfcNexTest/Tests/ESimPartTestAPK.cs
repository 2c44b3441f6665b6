/*
 * Runs an eSIM part test on an Android device through an APK activity called ESIM, which it drives
 * with START, TELL and STOP commands. Execute first reads the ESIM_PROFILE_ENABLED and
 * ESIM_DELETED_PROF_LIST download-set categories. These fill the instance fields
 * NumberOfEnabledProfile, ExpectEnabledProfile, NumberOfDeletedProfiles and ExpectDeletedProfiles,
 * and the device methods read those fields later, so the two readers must run first. Under
 * _apklock it connects over the port's network interface, sets LPA test mode, and reads the EID,
 * the enabled ICCID and the profile list. It then deletes the listed profiles, switches to the
 * target profile and re-reads the list to verify. On a pass it writes unit data, then turns LPA
 * test mode off when the recipe asks for that or the run failed, and stops the activity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using PnPDeviceManagement;
using testcommandsharp;
using Pritatro.AndroidInterface;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The UnitDataSet entries name ESIM_EID and SIM, the two unit-data fields that Execute reads
    /// and then overwrites on a pass. The DownloadSet entries name the two categories that the
    /// GetConfigured readers look up.
    /// </summary>
    [Test(Code = "ESPTTS", Name = "ESIM_PART_TEST_APK", Group = "APK", CqaGroup = "ESIM", Description = "Enable ESim Profile using APK ESIM command")]
    [UnitDataSet(FieldName = "ESIM_EID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.ESimUnitDataSetEidFieldMissing)]
    [UnitDataSet(FieldName = "SIM", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSIMFieldMissing)]
    [DownloadSet(CategoryName = "ESIM_PROFILE_ENABLED", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    [DownloadSet(CategoryName = "ESIM_DELETED_PROF_LIST", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ESimPartTestAPK : BaseTest
    {
        /// <summary>
        /// On a pass, Execute stores one of four of these values as a double in
        /// parametricdata.ResultReading: ESimProfileEnabled (2), ESimProfileDeleted (6),
        /// ESimProfilesNotEnabledDeleted (7) or ESimProfilesEnabledAndDeleted (9). The choice
        /// depends on whether a switch target, a delete list, both or neither were configured.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Enum values are numbered by hand. 4 and 8 are unused, and 7 and 9 are set
            /// explicitly, so other steps may depend on these exact numbers. Do not renumber them.
            /// </summary>
            TestPassed = 0,
            ESimProfileNotEnabled,
            /// <summary>
            /// This is implicitly 2. It is written when only a switch target is configured, even if
            /// the target was already enabled and no SWITCH was sent.
            /// </summary>
            ESimProfileEnabled,
            TestSkipped,

            ESimProfileNotDeleted = 5,
            /// <summary>
            /// This is implicitly 6, one more than the explicit 5. It is written when only a delete
            /// list is configured, whether or not any profile matched it.
            /// </summary>
            ESimProfileDeleted,

            /// <summary>
            /// This is written when both COMMENT fields are 0, so the run only read the EID, the
            /// ICCID and the profile list.
            /// </summary>
            ESimProfilesNotEnabledDeleted = 7,
            /// <summary>
            /// This is written when both a switch target and a delete list with a non-zero count
            /// are configured.
            /// </summary>
            ESimProfilesEnabledAndDeleted = 9,
        }

        /// <summary>
        /// In a field initializer, GetCurrentMethod returns the constructor. DeclaringType.Name
        /// therefore gives this class's own name, and that name becomes the log group of every
        /// message here.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// The name this step's log calls give BaseTest.AddTimeToLogMessage.
        /// </summary>
        private static class Test
        {
            /// <summary>
            /// The getter reads BaseTest on each access and keeps no copy, so a change to
            /// BaseTest.AddTimeToLogMessage applies from the next log call.
            /// </summary>
            internal static bool AddTimeToLogMessage { get { return BaseTest.AddTimeToLogMessage; } }
        }

        /// <summary>
        /// Every START, STOP and TELL in this class targets this activity name. Only the command
        /// text sent with it changes.
        /// </summary>
        string ActivityName = "ESIM";
        /// <summary>
        /// This default is used only while ESIM_PROFILE_ENABLED COMMENT is 0. With COMMENT 1 it is
        /// replaced by the VERSION field. "none" is a reserved name that means no enabled profile.
        /// </summary>
        string ExpectEnabledProfile = "NO_SWITCH";
        /// <summary>
        /// Execute overwrites this from MinNumberOfRequiredProfle before any profile list is read.
        /// During Execute, the recipe value, not this 1, sets the smallest list length that
        /// ReadESimProfileList accepts.
        /// </summary>
        int NumberOfMinimumProfiles = 1;
        /// <summary>
        /// This list holds names or ICCIDs in lower case, from ESIM_DELETED_PROF_LIST VERSION. It
        /// is never cleared, so each test instance must run only once.
        /// </summary>
        List<string> ExpectDeletedProfiles = new List<string>();

        /// <summary>
        /// ReadESimEidIccid accepts only an EID of exactly this length. With the default of 32, a
        /// 31- or 33-character EID counts as not read, and it is requested again in the next round.
        /// </summary>
        [TestParameter(DefaultValue = "32", Description = "Expected Length in characters of eSim EID")]
        public int ExpectedEidLength { get; set; }

        /// <summary>
        /// This length is used three ways. An enabled ICCID must have exactly this length, a delete
        /// entry this long or longer is logged as an ICCID, and SwitchToTargetedProfile refuses a
        /// named target whose ICCID length differs.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }

        /// <summary>
        /// Any non-zero value is put in front of every TELL command as
        /// TELL_PARAM_RX_TIMEOUT_MS=&lt;value&gt;. For example, 5000 turns GET_ESIM_EID into
        /// TELL_PARAM_RX_TIMEOUT_MS=5000 GET_ESIM_EID. START and STOP never get the prefix.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Execute passes this to AndroidAPI.SetConnectTimeout just before ConnectToDevice.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// This is checked only around the STOP in Execute's normal cleanup. The STOP sent from
        /// Execute's exception handler only logs its own exception, and the result there is already
        /// UnhandledException.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// This delay comes before most TELL commands and between retries, so raising it lengthens
        /// every polling loop. ReadESimProfileList sleeps it after GET_ESIM_PROFILE_LIST instead of
        /// before.
        /// </summary>
        [TestParameter(DefaultValue = "100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }

        /// <summary>
        /// Inside the two LPA mode methods, a local TELL named SetLpaTestMode hides this property,
        /// so the property is read there as this.SetLpaTestMode. When it is false, a non-zero
        /// delete count and a minimum of more than one profile are both refused as configuration
        /// errors.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "Set LPA Test Mode enalbe for Profile List, SWITCH or DELETE, DELETE must have SetLpaTestMode=true")]
        public bool SetLpaTestMode { get; set; }

        /// <summary>
        /// Execute keeps the mode on at the end only when this is true and the run passed. Any
        /// failure turns the mode off whatever this says.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "Stay in LPA Test Mode after testing completed, it works only with SetLpaTestMode=true")]
        public bool StayInLpaTestMode { get; set; }

        /// <summary>
        /// This is copied into NumberOfMinimumProfiles at the start of Execute. Values above 1 also
        /// need SetLpaTestMode.
        /// </summary>
        [TestParameter(DefaultValue = "1", Description = "The minimum number of the proifles are left on eSIM part after Delete test")]
        public int MinNumberOfRequiredProfle { get; set; }

        /// <summary>
        /// This stays true once the device reports mode 1. A later Enable call then skips its first
        /// blind SET, and the disable path uses it to send SET once before polling.
        /// </summary>
        private bool FlagLpaTestModeSet;
        /// <summary>
        /// This holds the ESIM_PROFILE_ENABLED COMMENT value once it is 1, and stays 0 when COMMENT
        /// is 0. A value above 0 turns on target matching, the switch stage, the target check in
        /// list reads and the SIM write.
        /// </summary>
        private int NumberOfEnabledProfile;
        /// <summary>
        /// This holds the ESIM_DELETED_PROF_LIST COMMENT count once it is not 0. A positive value
        /// turns on delete matching, the delete stage and the deleted-profile checks during
        /// verification.
        /// </summary>
        private int NumberOfDeletedProfiles;

        /// <summary>
        /// ProfileData is a struct, so assigning one copies all four strings. In this class its
        /// fields are filled from GET_ESIM_PROFILE_LIST response parameters or from the none/-1
        /// placeholder. An instance that is never filled keeps null strings.
        /// </summary>
        public struct ProfileData
        {
            /// <summary>
            /// This is the device-side ID, sent as the ESIM_ID argument of SWITCH_TO_PROFILE and
            /// DELETE_PROFILE.
            /// </summary>
            public string ProfileID { get; set; }
            public string ProfileIccid { get; set; }
            public string ProfileName { get; set; }
            /// <summary>
            /// Every check in this class compares this to "enabled" case-insensitively. Any other
            /// value counts as not enabled.
            /// </summary>
            public string ProfileStatus { get; set; }
        }

        /// <summary>
        /// COMMENT must be 0 or 1. With 0, nothing is switched and the class fields keep their
        /// defaults. With 1, VERSION names the target profile, or "none" to disable all.
        /// </summary>
        internal int GetConfiguredEnabledProfileFromDownloadSet(ref ParametricDataStruct parametricdata)
        {
            // Reflection gives this method's own name for its log entries, the same pattern every
            // method here follows.
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            // This local hides the field of the same name. The field is written only through
            // this., and only once COMMENT is known to be 1.
            int NumberOfEnabledProfile =0;
            string EnabledProfileComment = string.Empty;
            string NameOfEnabledProfile = string.Empty;


            /*  ESIM_PROFILE_ENABLED
                COMMENT: 1
                VERSION: PROFILE_NAME
            */


            Status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                "CATEGORY", "ESIM_PROFILE_ENABLED", "COMMENT",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out EnabledProfileComment);


            // The lookup above reads the COMMENT column of the ESIM_PROFILE_ENABLED row. The two
            // error codes passed to it cover a missing column and a missing category. When the
            // helper's status is not Passed, it is returned as it is.
            if (Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Logger.LogMessage(LogGroup, MethodName,
                    string.Format("Looking for Category ESIM_PROFILE_ENABLED failed, status = {0}", Status)
                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }
            Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED has COMMENT field = {0}", EnabledProfileComment)
                , TraceEventType.Information, Test.AddTimeToLogMessage);

            // An empty COMMENT is a configuration error. It is not taken as a default of 0.
            if (string.IsNullOrEmpty(EnabledProfileComment))
            {
                parametricdata.ErrorMessage = string.Format("ESIM_PROFILE_ENABLED COMMENT field is mandatory: 0 or 1");
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                Status = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn;
                return Status;
            }

            // int.TryParse with its default styles allows surrounding white space and a sign, so "
            // 1 " and "+1" both parse to 1. Text such as "one" or "1.0" fails here.
            if (!int.TryParse(EnabledProfileComment, out NumberOfEnabledProfile))
            {
                Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                parametricdata.ErrorMessage = string.Format("VERSION field value of ESIM_PROFILE_ENABLED is not a number, 0 or 1, status= {0}",
                                                        Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            // Any other number, for example 2 or -1, is refused, so only the two modes remain
            // after this check.
            if ( NumberOfEnabledProfile != 0  && NumberOfEnabledProfile != 1 )
            {
                Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                parametricdata.ErrorMessage = string.Format("ESIM_PROFILE_ENABLED COMMENT field value is invalid, must be either 0 or 1");
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            // With COMMENT 0 the method returns before VERSION is read. The field
            // NumberOfEnabledProfile stays 0, ExpectEnabledProfile keeps NO_SWITCH, and VERSION
            // may be empty or missing without harm.
            if (NumberOfEnabledProfile == 0)
            {
                Status = (int)CfcNexTestErrorCodes.Passed;
                Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED has COMMENT field = 0, No Profile Enable is required. Simply read out eSIM information!"),
                                        TraceEventType.Information, Test.AddTimeToLogMessage);
                return Status;
            }

            // The field is set before VERSION is read, so a VERSION failure still leaves
            // NumberOfEnabledProfile at 1. Execute returns on that failure anyway.
            this.NumberOfEnabledProfile = NumberOfEnabledProfile;

            // VERSION is read only when COMMENT is 1. Its text is the target profile name, which
            // later steps compare to list names case-insensitively.
            Status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                "CATEGORY", "ESIM_PROFILE_ENABLED", "VERSION",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out NameOfEnabledProfile);


            if (Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Logger.LogMessage(LogGroup, MethodName,
                    string.Format("Looking for Category ESIM_PROFILE_ENABLED VERSION failed, status = {0}", Status)
                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            if (NumberOfEnabledProfile == 1)
            {
                // A present but empty VERSION gives DownloadSetIsMissingCategoryColumn, the same
                // code as a missing column.
                if (string.IsNullOrEmpty(NameOfEnabledProfile))
                {
                    Status = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn;
                    parametricdata.ErrorMessage = string.Format("ESIM_PROFILE_ENABLED VERSION field is mandatory if COMMENT field value is 1, status= {0}"
                        , Status);
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage
                        , TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED has VERSION field = {0}", NameOfEnabledProfile)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                if (string.IsNullOrEmpty(NameOfEnabledProfile))
                {
                    Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                    parametricdata.ErrorMessage = string.Format("ESIM_PROFILE_ENABLED COMMENT field config is not right, status= {0}"
                        , Status);
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_PROFILE_ENABLED name is {0}", NameOfEnabledProfile),
                                        TraceEventType.Information, Test.AddTimeToLogMessage);

                // The name is kept with its original case, and all later comparisons lower both
                // sides. The value none, in any case, asks for no enabled profile, and Execute
                // turns that into a switch with ID -1.
                this.ExpectEnabledProfile = NameOfEnabledProfile;
            }


            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            return Status;
        }

        /// <summary>
        /// COMMENT holds the number of profiles to delete, and VERSION holds that many
        /// comma-separated names or ICCIDs. For example, COMMENT "2" with VERSION "Test1,8901..."
        /// deletes two profiles.
        /// </summary>
        internal int GetConfiguredDeletedProfileListFromDownloadSet(ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            // Status starts as Passed. Every return below sets it from a lookup or from an
            // explicit error.
            int Status = (int)CfcNexTestErrorCodes.Passed;
            // This local hides the field of the same name. The field is set only after the count
            // is known to be non-zero.
            int NumberOfDeletedProfiles=0;
            string message = string.Empty;
            string DeleteProfileNames = string.Empty;
            string[] ProfileNames = null;

            // The same string variable takes the COMMENT text here and the VERSION text later.
            // Once VERSION is read, the count is no longer in it and only the parsed number
            // remains.
            Status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                "CATEGORY", "ESIM_DELETED_PROF_LIST", "COMMENT",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out DeleteProfileNames);


            if (Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Logger.LogMessage(LogGroup, MethodName,
                    string.Format("Looking for Category ESIM_DELETED_PROF_LIST failed, status = {0}", Status)
                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            // An empty COMMENT is refused. The count must be given, even when it is 0.
            if (string.IsNullOrEmpty(DeleteProfileNames))
            {
                Status = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn;
                parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST COMMENT field is mandatory, must be a number, status= {0}",
                                                        Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_DELETED_PROF_LIST has COMMENT field = {0}", DeleteProfileNames)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

            // TryParse accepts a sign, so a COMMENT of -1 passes here. It then skips the LPA mode
            // check, which needs a count above 0. A non-empty VERSION then fails the entry count
            // check, because splitting always gives at least one entry.
            if (! int.TryParse(DeleteProfileNames, out NumberOfDeletedProfiles))
            {
                Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                parametricdata.ErrorMessage = string.Format("COMMENT field value of ESIM_DELETED_PROF_LIST is not a number, status= {0}",
                                                        Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            // With COMMENT 0, the VERSION column is not read at all and ExpectDeletedProfiles
            // stays empty.
            if ( NumberOfDeletedProfiles == 0)
            {
                Status = (int)CfcNexTestErrorCodes.Passed;
                message = string.Format("ESIM_DELETED_PROF_LIST COMMENT field has value 0, No need to delete any profile");
                
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Information, Test.AddTimeToLogMessage);
                return Status;
            }


            // The field is written before VERSION is validated. If a later check fails, Execute
            // returns on that status before anything reads the field.
            this.NumberOfDeletedProfiles = NumberOfDeletedProfiles;

            // Deleting profiles requires LPA test mode, so this is rejected as a configuration
            // error.
            if (this.NumberOfDeletedProfiles > 0 && !SetLpaTestMode )
            {
                Status = (int)CfcNexTestErrorCodes.ESimConfigureErrorProfileDeleteLpaTestMode;
                parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST has profiles to delete, configure recipe to have SetLpaTestMode as true, nstaus={0}",Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage
                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            Status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                "CATEGORY", "ESIM_DELETED_PROF_LIST", "VERSION",
                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                CfcNexTestErrorCodes.DownloadSetIsMissing,
                ref parametricdata, out DeleteProfileNames);


            // The helper's status is returned here with no extra log line of its own.
            if (Status != (int)CfcNexTestErrorCodes.Passed)
            {
                return Status;
            }

            // An empty VERSION with a non-zero count gives DownloadSetInvalidDataFormat. The
            // COMMENT check uses the missing-column code instead.
            if (string.IsNullOrEmpty(DeleteProfileNames))
            {
                Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                message = string.Format("ESIM_DELETED_PROF_LIST VERSION field is mandatory if COMMENT field value is not 0, status= {0}",
                    Status);
                parametricdata.ErrorMessage = message;
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                return Status;
            }

            Logger.LogMessage(LogGroup, MethodName, string.Format("ESIM_DELETED_PROF_LIST has VERSION field = {0}", DeleteProfileNames)
                , TraceEventType.Information, Test.AddTimeToLogMessage);

            // The names are lower-cased and split on ',' with no trimming. "a, b" keeps a leading
            // space in " b", and "a,,b" fails on the empty entry.
            ProfileNames = DeleteProfileNames.ToLower().Split(',');

            // The entry count must equal COMMENT exactly. COMMENT 3 with VERSION "a,b" fails. So
            // does COMMENT 2 with "a,b,", which splits into three entries, the last one empty.
            if (ProfileNames.Length != this.NumberOfDeletedProfiles)
            {
                message = string.Format("ESIM_DELETED_PROF_LIST: the number of eSIM cards does not match the number of profile names!");
                parametricdata.ErrorMessage = message;
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                return Status;
            }
            Logger.LogMessage(LogGroup, MethodName, string.Format("Expected Profile Name is {0}", DeleteProfileNames)
                , TraceEventType.Information, Test.AddTimeToLogMessage);

            // Each entry is added as soon as it passes the empty check. Entries before an empty
            // one are therefore already in ExpectDeletedProfiles when the method fails.
            foreach (string one in ProfileNames)
            {
                if (string.IsNullOrEmpty(one))
                {
                    Status = (int)CfcNexTestErrorCodes.DownloadSetInvalidDataFormat;
                    parametricdata.ErrorMessage = string.Format("ESIM_DELETED_PROF_LIST: a profile name in the eSIM profile list is empty!");
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, 
                        TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                ExpectDeletedProfiles.Add(one);

                // An entry at least as long as an ICCID is only logged as an ICCID. Matching later
                // tries both name and ICCID either way.
                if (one.Length < ExpectedSimLength)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Deleted Profile Name is {0}", one)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Deleted Profile ICCID is {0}", one)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);
                }
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            return Status;
        }



        /// <summary>
        /// EID and ICCID are each retried until read, up to 3 rounds. The EID must have exactly
        /// ExpectedEidLength characters, and the ICCID exactly ExpectedSimLength.
        /// </summary>
        internal int ReadESimEidIccid(ref string esimeid, ref string esimiccid, ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;
            int RetryCount = 0;
            // Each round sends at most one GET_ESIM_EID and one GET_ENABLED_PROFILE_ICCID, and
            // skips whichever value has already been read.
            int RetryLimit = 3;
            int StatusEid = (int)CfcNexTestErrorCodes.UnexpectedError;
            bool FlagEidRead = false;
            bool FlagIccidRead = false;

            string CommandName1 = "GET_ESIM_EID";
            string CommandName2 = "GET_ENABLED_PROFILE_ICCID";
            // When Internal_TimeoutIn_ms is not 0, the prefix is put in front of the command text.
            // Leaving it at 0 sends the command without the option.
            string CommandPreFix = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            //command with internal timeout option
            if (Internal_TimeoutIn_ms != 0)
            {
                CommandName1 = CommandPreFix + CommandName1;
                CommandName2 = CommandPreFix + CommandName2;
            }

            // The two TELL objects are built once and executed again in each round. Each has a 20
            // s command timeout.
            TELL Command1 = new TELL(ActivityName, CommandName1);
            TELL Command2 = new TELL(ActivityName, CommandName2);
            Command1.CommandTimeout = 20000;
            Command2.CommandTimeout = 20000;

            // Both outputs are cleared first, so a value that is never read comes back as an empty
            // string.
            esimeid = string.Empty;
            esimiccid = string.Empty;
            do
            {
                // A sleep of WaitForTellCmdExecute_ms starts each round, and another comes before
                // the ICCID command.
                Thread.Sleep(WaitForTellCmdExecute_ms);
                if (!FlagEidRead)
                {
                    ApkResult = Command1.Execute();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM ESIM_EID, apkstatus={0}", ApkResult)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);

                    string apkResult = Command1.GetResponseParameterValue("RESULT");
                    // A read counts only when Execute returns 0 and the RESULT parameter is PASS
                    // in any case. Anything else leaves the flag false for the next round.
                    if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string result = Command1.GetResponseParameterValue("ESIM_EID");
                        // A value of the wrong length is dropped without a log line, and the EID
                        // is asked for again in the next round.
                        if (!string.IsNullOrEmpty(result) && result.Length == ExpectedEidLength)
                        {
                            esimeid = result;
                            FlagEidRead = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM EID is {0}", result)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                    }
                }
                if (!FlagIccidRead)
                {
                    Thread.Sleep(WaitForTellCmdExecute_ms);
                    ApkResult = Command2.Execute();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM ESIM_ICCID, apkstatus={0}", ApkResult)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);

                    string apkResult = Command2.GetResponseParameterValue("RESULT");
                    if (ApkResult == 0 && apkResult.Equals("PASS",StringComparison.InvariantCultureIgnoreCase))
                    {
                        string result = Command2.GetResponseParameterValue("ENABLED_PROFILE_ICCID");
                        Logger.LogMessage(LogGroup, MethodName, string.Format("GET_ENABLED_PROFILE_ICCID returned <{0}>", string.IsNullOrEmpty(result)?"null":result)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        // An ICCID of any length other than ExpectedSimLength, or no ICCID at all,
                        // is not stored.
                        if (!string.IsNullOrEmpty(result) && result.Length == ExpectedSimLength)
                        {
                            esimiccid = result;
                            FlagIccidRead = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Default Enabled ICCID is {0}", result)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                        else if ( ExpectEnabledProfile.ToLower().Equals("none") )
                        {
                            // With target none, a PASS reply without a usable ICCID ends the ICCID
                            // reads and leaves esimiccid empty. ExpectEnabledProfile comes from
                            // GetConfiguredEnabledProfileFromDownloadSet, which Execute runs
                            // before this method.
                            FlagIccidRead = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM has no Enabled ICCID, this is fine on re-run units for profile <{0}>", ExpectEnabledProfile)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                    }
                }
                RetryCount++;
                // Both values must be in hand to pass inside the loop. Each one is kept once read,
                // so they may arrive in different rounds.
                if (FlagEidRead & FlagIccidRead)
                {
                    StatusEid = (int)CfcNexTestErrorCodes.Passed;
                }

            } while (StatusEid != (int)CfcNexTestErrorCodes.Passed && RetryCount < RetryLimit);

            if (StatusEid != (int)CfcNexTestErrorCodes.Passed )
            {
                // A missing ICCID after all rounds is allowed, because the profile list is checked
                // next. A missing EID with a read ICCID still fails.
                if ( FlagEidRead && !FlagIccidRead && RetryCount >= RetryLimit )
                {
                    // With RetryLimit 3, take an EID read in round 1 and no ICCID in rounds 1 to
                    // 3. RetryCount ends at 3, and the method returns Passed with esimiccid left
                    // empty.
                    StatusEid = (int)CfcNexTestErrorCodes.Passed;
                    Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM No Default Enabled ICCID is available. Check it in Profile List."),
                                   TraceEventType.Information, Test.AddTimeToLogMessage);

                }
                else
                {
                    // Every other shortfall, including a missing EID, gives
                    // ESimProfileFailedReadEidIccid and sets the error message.
                    StatusEid = (int)CfcNexTestErrorCodes.ESimProfileFailedReadEidIccid;
                    parametricdata.ErrorMessage = string.Format("Failed to read ESIM EID or ENABLED_PROFILE_ICCID from phone, nstatus = {0}", StatusEid);
                
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage
                        , TraceEventType.Error, Test.AddTimeToLogMessage);
                }
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            return StatusEid;
        }


        /// <summary>
        /// Drives the device toward the mode the recipe asks for. With SetLpaTestMode true, it
        /// sends SET_LPA_TEST_MODE and polls GET_LPA_TEST_MODE until TEST_MODE_STATUS reads 1. With
        /// SetLpaTestMode false, it sends no SET and only polls until the status reads 0. In that
        /// case a device that keeps reading 1 is never changed here, so the ten polls run out and
        /// the method returns ESimConfigureErrorSetLpaTestMode.
        /// </summary>
        internal int EnableEsimLpaTestMode(ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information
                        , Test.AddTimeToLogMessage);
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;
            int LoopCount = 0;
            // Up to 10 polls, each with at least a 1 s gap, plus 2 s for each extra SET.
            int LoopLimit = 10;
            string CommandName1 = "GET_LPA_TEST_MODE";
            string CommandName2 = "SET_LPA_TEST_MODE";
            string CommandPreFix = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            //command with internal timeout option
            if (Internal_TimeoutIn_ms != 0)
            {
                CommandName1 = CommandPreFix + CommandName1;
                CommandName2 = CommandPreFix + CommandName2;
            }

            // The local SetLpaTestMode TELL hides the recipe property of the same name, which is
            // why this method reads the property as this.SetLpaTestMode.
            TELL GetLpaTestMode = new TELL(ActivityName, CommandName1);
            TELL SetLpaTestMode = new TELL(ActivityName, CommandName2);
            // Both commands get a 30 s command timeout.
            GetLpaTestMode.CommandTimeout = 30000;
            SetLpaTestMode.CommandTimeout = 30000;

            // Mode is set once without checking first. The poll below confirms it and sends SET
            // again when the mode is still wrong.
            if (this.SetLpaTestMode && !FlagLpaTestModeSet)
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                ApkResult = SetLpaTestMode.Execute();
                string rsp = SetLpaTestMode.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}, result is {1}", ApkResult, rsp)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

                // The device gets 2 s to apply the mode change before it is polled.
                Thread.Sleep(2000); 
            }

            do
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                ApkResult = GetLpaTestMode.Execute();
                string apkResult = GetLpaTestMode.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM GET_LPA_TEST_MODE, apkstatus={0}, result is {1}", ApkResult, apkResult)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    string testmode = GetLpaTestMode.GetResponseParameterValue("TEST_MODE_STATUS");
                    if (!string.IsNullOrEmpty(testmode))
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Get TEST_MODE_STATUS status={0}", testmode),
                            TraceEventType.Information,Test.AddTimeToLogMessage);

                        // Success sets FlagLpaTestModeSet. That flag later makes
                        // DisableEsimLpaTestMode send its first SET before polling.
                        if (this.SetLpaTestMode && testmode.Equals("1"))
                        {
                            FlagLpaTestModeSet = true;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("LPA Test Mode is enabled"), 
                                TraceEventType.Information,Test.AddTimeToLogMessage);

                            Status = (int)CfcNexTestErrorCodes.Passed;
                            break;
                        }
                        else if( ! this.SetLpaTestMode && testmode.Equals("0") )
                        {
                            // Clearing the flag here means a later DisableEsimLpaTestMode call
                            // sends no SET before its first poll.
                            FlagLpaTestModeSet = false;

                            Logger.LogMessage(LogGroup, MethodName, string.Format("LPA Test Mode is disabled"),
                                TraceEventType.Information, Test.AddTimeToLogMessage);

                            Status = (int)CfcNexTestErrorCodes.Passed;
                            break;
                        }
                        else if (this.SetLpaTestMode && testmode.Equals("0") || this.SetLpaTestMode && testmode.Equals("1"))
                        {                            
                            // When this.SetLpaTestMode is true, a reading of 1 has already passed
                            // above, so only a reading of 0 arrives here. SET is sent again with
                            // no argument, and the device gets 2 s before the next poll. Any other
                            // reading, such as 2, sends nothing and is simply polled again.
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            ApkResult = SetLpaTestMode.Execute();
                            apkResult = SetLpaTestMode.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}, result is {1}", ApkResult, apkResult)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);

                            Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        // An empty TEST_MODE_STATUS in a PASS reply counts as a failed poll and
                        // uses up one of the ten.
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Failed to get TEST_MODE_STATUS data"), 
                            TraceEventType.Information,Test.AddTimeToLogMessage);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("GET_LPA_TEST_MODE command failed"),
                        TraceEventType.Information,Test.AddTimeToLogMessage);
                }

                // The 1 s pause follows every poll that does not pass, and LoopCount counts polls,
                // not SET commands. With WaitForTellCmdExecute_ms at 100, ten polls that each
                // resend SET take about 10 x (0.1 + 0.1 + 2 + 1) = 32 s, plus command time.
                Thread.Sleep(1000);
                LoopCount++;
            } while (Status != (int)CfcNexTestErrorCodes.Passed && LoopCount < LoopLimit);


            // Only the timeout error is written here. A pass leaves parametricdata.ErrorMessage as
            // it was.
            if (Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Status = (int)CfcNexTestErrorCodes.ESimConfigureErrorSetLpaTestMode;
                parametricdata.ErrorMessage = string.Format("Timeout to set proper LPA Test Mode with  nstatus={0}", Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information
                        , Test.AddTimeToLogMessage);

            return Status;
        }



        /// <summary>
        /// Always aims for TEST_MODE_STATUS 0, whatever SetLpaTestMode says. It polls
        /// GET_LPA_TEST_MODE up to ten times and sends SET_LPA_TEST_MODE each time the status reads
        /// 1. Execute calls it during cleanup and does not use its return value, but a timeout
        /// still writes parametricdata.ErrorMessage.
        /// </summary>
        internal int DisableEsimLpaTestMode(ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information
                        , Test.AddTimeToLogMessage);
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;
            int LoopCount = 0;
            int LoopLimit = 10;
            string CommandName1 = "GET_LPA_TEST_MODE";
            string CommandName2 = "SET_LPA_TEST_MODE";
            string CommandPreFix = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            //command with internal timeout option
            if (Internal_TimeoutIn_ms != 0)
            {
                CommandName1 = CommandPreFix + CommandName1;
                CommandName2 = CommandPreFix + CommandName2;
            }

            // These TELL objects are separate from the ones in EnableEsimLpaTestMode and are built
            // fresh on every call. The local SetLpaTestMode again hides the recipe property.
            TELL GetLpaTestMode = new TELL(ActivityName, CommandName1);
            TELL SetLpaTestMode = new TELL(ActivityName, CommandName2);
            GetLpaTestMode.CommandTimeout = 30000;
            SetLpaTestMode.CommandTimeout = 30000;

            // The SET command is sent with no argument, and the same command is used for enabling.
            // It is sent blind only when this run turned the mode on, and the poll sends it again
            // while the mode reads 1.
            if (this.SetLpaTestMode && FlagLpaTestModeSet)
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                ApkResult = SetLpaTestMode.Execute();
                string rsp = SetLpaTestMode.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Enable, apkstatus={0}, result is {1}", ApkResult, rsp)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

                Thread.Sleep(2000);
            }

            do
            {
                Thread.Sleep(WaitForTellCmdExecute_ms);
                ApkResult = GetLpaTestMode.Execute();
                string apkResult = GetLpaTestMode.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM GET_LPA_TEST_MODE, apkstatus={0}, result is {1}", ApkResult, apkResult)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    string testmode = GetLpaTestMode.GetResponseParameterValue("TEST_MODE_STATUS");
                    if (!string.IsNullOrEmpty(testmode))
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Get TEST_MODE_STATUS data = {0}", testmode), 
                            TraceEventType.Information,Test.AddTimeToLogMessage);

                        // A reading of 0 ends the loop at once, so a device already out of test
                        // mode costs a single poll.
                        if (testmode.Equals("0"))
                        {
                            // Clearing the flag means a second call, such as the one in Execute's
                            // exception handler, sends no SET before its first poll.
                            FlagLpaTestModeSet = false;

                            Logger.LogMessage(LogGroup, MethodName, string.Format("LPA Test Mode is disabled"),
                                TraceEventType.Information,Test.AddTimeToLogMessage);

                            Status = (int)CfcNexTestErrorCodes.Passed;
                            break;
                        }
                        else if (testmode.Equals("1"))
                        {
                            // Unlike EnableEsimLpaTestMode, this method resends SET on a reading
                            // of 1 even when SetLpaTestMode is false.
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            ApkResult = SetLpaTestMode.Execute();
                            apkResult = SetLpaTestMode.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM SET_LPA_TEST_MODE for Disable, apkstatus={0}, result is {1}", ApkResult, apkResult)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);

                            Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Failed to get TEST_MODE_STATUS data"), 
                            TraceEventType.Information,Test.AddTimeToLogMessage);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("GET_LPA_TEST_MODE command failed"), 
                        TraceEventType.Information,Test.AddTimeToLogMessage);
                }

                // As in EnableEsimLpaTestMode, each poll that does not pass costs at least 1 s
                // plus WaitForTellCmdExecute_ms, and 2 s more when SET is resent.
                Thread.Sleep(1000);
                LoopCount++;
            } while (Status != (int)CfcNexTestErrorCodes.Passed && LoopCount < LoopLimit);


            if ( Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Status = (int)CfcNexTestErrorCodes.ESimConfigureErrorSetLpaTestMode;
                parametricdata.ErrorMessage = string.Format("Timeout to disable LPA Test Mode with  nstatus={0}", Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information
                        , Test.AddTimeToLogMessage);

            return Status;
        }


        /// <summary>
        /// This fills profilelist afresh on each try. enabledprofile gets the last profile whose
        /// status is "enabled", or the "none"/-1 placeholder when no enabled profile is found.
        /// </summary>
        internal int ReadESimProfileList(ref ProfileData enabledprofile, ref List<ProfileData> profilelist, ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            // FlagEnabled records that some profile in this read is enabled. FlagExpectedEnabled
            // records that a profile named ExpectEnabledProfile is present, whatever its status.
            // Both are reset at the start of each try.
            bool FlagEnabled = false;
            bool FlagExpectedEnabled = false;
            int LoopCount = 0;
            // The list is read up to three times. REFRESH is sent after a PASS read that does not
            // meet the pass rules.
            int LoopLimit = 3;
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;
            string ProfileListLen = string.Empty;
            string CmdRefresh = "REFRESH";
            string CmdProfileList = "GET_ESIM_PROFILE_LIST";
            string ApkFixCommand = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            //command with internal timeout option
            if ( Internal_TimeoutIn_ms != 0 )
            {
                CmdRefresh = ApkFixCommand+CmdRefresh;
                CmdProfileList = ApkFixCommand+ CmdProfileList;
            }

            // REFRESH is sent only when a PASS read fails the pass rules below. A reply that is
            // not a PASS never triggers it.
            TELL Rfrsh = new TELL(ActivityName, CmdRefresh);
            TELL GetProfileList = new TELL(ActivityName, CmdProfileList);
            Rfrsh.CommandTimeout = 30000;
            GetProfileList.CommandTimeout = 30000;
            do
            {
                FlagExpectedEnabled = false;
                FlagEnabled = false;
                // The list is cleared on every try, so entries from a failed read never mix with a
                // retry.
                profilelist.Clear();
                // There is 500 ms before each read. WaitForTellCmdExecute_ms is slept after
                // Execute, before the RESULT parameter is read.
                Thread.Sleep(500);
                ApkResult = GetProfileList.Execute();
                Thread.Sleep(WaitForTellCmdExecute_ms);
                string apkResult = GetProfileList.GetResponseParameterValue("RESULT");
                Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM GET_ESIM_PROFILE_LIST, apkstatus={0}, result is {1}", ApkResult, apkResult)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    int ProfileNumber = 0;
                    // An empty PROFILE_LIST_LEN leaves ProfileNumber at 0 and the list empty. No
                    // pass rule accepts that until the last try.
                    ProfileListLen = GetProfileList.GetResponseParameterValue("PROFILE_LIST_LEN");
                    if (!string.IsNullOrEmpty(ProfileListLen))
                    {
                        // Convert.ToInt32 throws on a length that is not numeric. The exception is
                        // not caught here and reaches Execute's handler.
                        ProfileNumber = Convert.ToInt32(ProfileListLen);
                        Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Profile List Length is {0}", ProfileListLen)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);

                        // Profiles are numbered from 1. A length of 3 reads PROFILE1 to PROFILE3,
                        // each through its _ID, _ICCID, _NAME and _STATUS parameters, such as
                        // PROFILE2_ICCID.
                        for (int i = 1; i <= ProfileNumber; i++)
                        {
                            ProfileData profile = new ProfileData();
                            string ProfilePrefix = string.Format("PROFILE{0}", i);
                            profile.ProfileID = GetProfileList.GetResponseParameterValue(ProfilePrefix + "_ID");
                            profile.ProfileIccid = GetProfileList.GetResponseParameterValue(ProfilePrefix + "_ICCID");
                            profile.ProfileName = GetProfileList.GetResponseParameterValue(ProfilePrefix + "_NAME");
                            profile.ProfileStatus = GetProfileList.GetResponseParameterValue(ProfilePrefix + "_STATUS");

                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Profile {0}: ID={1}, Status={2}, Name={3}, Iccid={4}",
                                i, profile.ProfileID, profile.ProfileStatus, profile.ProfileName, profile.ProfileIccid)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);

                            profilelist.Add(profile);

                            // A profile field missing from the response would make ToLower throw
                            // here. Status is compared case-insensitively.
                            if (profile.ProfileStatus.ToLower().Equals("enabled"))
                            {
                                FlagEnabled = true;
                                enabledprofile.ProfileID = profile.ProfileID;
                                enabledprofile.ProfileIccid = profile.ProfileIccid;
                                enabledprofile.ProfileName = profile.ProfileName;
                                enabledprofile.ProfileStatus = profile.ProfileStatus;
                            }

                            // Only the name is compared, and only when a switch target is
                            // configured. A match sets FlagExpectedEnabled even when that profile
                            // is disabled, because the switch comes later.
                            if (NumberOfEnabledProfile > 0 && profile.ProfileName.ToLower().Equals(this.ExpectEnabledProfile.ToLower()))
                            {
                                FlagExpectedEnabled = true;
                            }
                        }
                    }
                    // LoopCount rises on every try. A failed response is counted in the else
                    // branch below, so the loop ends at LoopLimit.
                    LoopCount++;
                    // With nothing to switch or delete, any non-empty list passes.
                    if (NumberOfEnabledProfile == 0 && NumberOfDeletedProfiles == 0 && profilelist.Count > 0)
                    {
                        Status = (int)CfcNexTestErrorCodes.Passed;
                    }
                    else if (NumberOfEnabledProfile > 0 && profilelist.Count >= NumberOfMinimumProfiles && FlagExpectedEnabled)
                    {
                        // With a target configured, the list passes once it is long enough and
                        // holds a profile with the target name, enabled or not.
                        Status = (int)CfcNexTestErrorCodes.Passed;
                    }
                    else if (profilelist.Count >= NumberOfMinimumProfiles && !FlagExpectedEnabled && ExpectEnabledProfile.ToLower().Equals("none"))
                    {
                        //test script won't configure this case when SWITCH is configured
                        //profile List must be with at leat more than 1 profiles left.
                        Status = (int)CfcNexTestErrorCodes.Passed;
                        Logger.LogMessage(LogGroup, MethodName, string.Format("No Enabled profile found, this is fine on re-run for targeted profile {0}",ExpectEnabledProfile), 
                            TraceEventType.Information,Test.AddTimeToLogMessage);
                    }
                    else if (profilelist.Count >= NumberOfMinimumProfiles && NumberOfEnabledProfile == 0 || LoopCount >= LoopLimit)
                    {
                        // && binds before ||, so the condition reads as (count at or above the
                        // minimum and no target) or LoopCount at the limit. The third try
                        // therefore accepts any PASS reply, even an empty list. For example, take
                        // MinNumberOfRequiredProfle 2, a delete list, no target and a one-profile
                        // list. The first try fails and sends REFRESH, and the third try passes
                        // once LoopCount reaches 3.
                        Status = (int)CfcNexTestErrorCodes.Passed;
                        Logger.LogMessage(LogGroup, MethodName, string.Format("retry {0} times to pass reading profile list", LoopCount), 
                            TraceEventType.Information,Test.AddTimeToLogMessage);
                    }
                    else
                    {
                        // REFRESH is sent once, and once more if the first reply is not a PASS.
                        // The 2 s wait follows either way, before the next read.
                        ApkResult = Rfrsh.Execute();
                        apkResult = Rfrsh.GetResponseParameterValue("RESULT");
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}, result is {1}", ApkResult, apkResult)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);

                        if ( ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH passed")
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH failed and send again")
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                            ApkResult = Rfrsh.Execute();
                            apkResult = Rfrsh.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM REFRESH, apkstatus={0}, result is {1}", ApkResult, apkResult)
                                , TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                        Thread.Sleep(2000);
                    }
                }
                else
                {
                    // A reply that is not a PASS also uses up a try. It sends no REFRESH and adds
                    // no wait beyond the 500 ms before the next read.
                    LoopCount++;
                }
            } while (Status != (int)CfcNexTestErrorCodes.Passed && LoopCount < LoopLimit) ;
           
            // Only the last try decides this. Values copied into enabledprofile on an earlier try
            // are replaced by the placeholder when the last try found no enabled profile.
            if (FlagEnabled)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM current Enabled Profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                enabledprofile.ProfileID, enabledprofile.ProfileStatus, enabledprofile.ProfileName, enabledprofile.ProfileIccid)
                , TraceEventType.Information, Test.AddTimeToLogMessage);
            }
            else
            {
                // The "-1"/"none" values are the same placeholders Execute and
                // SwitchToTargetedProfile use to mean no enabled profile.
                enabledprofile.ProfileID = "-1";
                enabledprofile.ProfileIccid = "";
                enabledprofile.ProfileName = "none";
                enabledprofile.ProfileStatus = "disabled";
            }

            // Status can fail here only when the reply that brought LoopCount to 3 was not a PASS,
            // because a PASS reply on the third try is always accepted.
            if ( Status != (int)CfcNexTestErrorCodes.Passed)
            {
                Status = (int)CfcNexTestErrorCodes.ESimProfileFailedReadProfileList;
                parametricdata.ErrorMessage = string.Format("ESim Profile List failed to retrieve, nstatus = {0}", Status);
                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, MethodName, "exit..." , TraceEventType.Information
                        , Test.AddTimeToLogMessage);
            return Status;
        }


        /// <summary>
        /// Checks the target and then, unless it is already enabled, sends SWITCH_TO_PROFILE
        /// ESIM_ID=&lt;ProfileID&gt; up to four times. On success, simserialnumber is set to the
        /// target ICCID. The checks run in this order: a bad ICCID for a named target, the target
        /// none with an ID other than -1, an ICCID of the wrong length, then status. For the target
        /// none (ID -1, status disabled), the command is sent once and success is taken whatever
        /// the reply.
        /// </summary>
        internal int SwitchToTargetedProfile(ProfileData switchedprofile, ref string simserialnumber, ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            int RetryLimit = 4;
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;
            // With ProfileID 3 and Internal_TimeoutIn_ms 5000, the command becomes
            // TELL_PARAM_RX_TIMEOUT_MS=5000 SWITCH_TO_PROFILE ESIM_ID=3. With the timeout at 0, it
            // is just SWITCH_TO_PROFILE ESIM_ID=3.
            string AcitytyName = "SWITCH_TO_PROFILE ESIM_ID=";
            string ApkFixCommand = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            // An ICCID of twenty zeros is treated the same as an empty ICCID and rejected for a
            // real target.
            if (!switchedprofile.ProfileName.ToLower().Equals("none") && (string.IsNullOrEmpty(switchedprofile.ProfileIccid) ||
                        string.Compare(switchedprofile.ProfileIccid, "00000000000000000000") == 0))
            {
                string message = string.Format("Expected Profile ICCID is not valid: {0}", switchedprofile.ProfileIccid);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                parametricdata.ErrorMessage = message;
                Status = (int)CfcNexTestErrorCodes.ESimProfileNotFoundForSwitch;
            }
            else if (switchedprofile.ProfileName.ToLower().Equals("none") && !switchedprofile.ProfileID.Equals("-1"))
            {

                // Suppose the target is none and a disabled list profile is really named None in
                // any case. Execute's name match then gives SwitchedProfile that profile's own ID
                // instead of -1, so it lands here as a recipe configuration error.
                string message = string.Format("Profile name {0} ICCID {1}, should be null and -1 to disable profile", 
                    switchedprofile.ProfileName, switchedprofile.ProfileID);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                parametricdata.ErrorMessage = message;
                Status = (int)CfcNexTestErrorCodes.ESimProfileListRecipeConfigError;
            }
            else if (!switchedprofile.ProfileName.ToLower().Equals("none") &&ExpectedSimLength != switchedprofile.ProfileIccid.Length)
            {

                // For a named target, the ICCID must be exactly ExpectedSimLength long. With the
                // default of 20, a 19-digit ICCID is refused before anything is sent. The none
                // target has an empty ICCID and skips this check.
                string message = string.Format("Expected Profile ICCID length is {0} and expected to be {1}",
                    switchedprofile.ProfileIccid.Length, ExpectedSimLength);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                parametricdata.ErrorMessage = message;
                Status = (int)CfcNexTestErrorCodes.ESimProfileListRecipeConfigError;
            }
            else if (!switchedprofile.ProfileStatus.ToLower().Equals("enabled"))
            {
                // A target that is not enabled is switched to. This includes the none placeholder,
                // whose status is disabled.
                AcitytyName = AcitytyName + switchedprofile.ProfileID;

                if ( Internal_TimeoutIn_ms !=0 )
                {
                    AcitytyName = ApkFixCommand + AcitytyName;
                }

                TELL SwitchProfile = new TELL(ActivityName, AcitytyName);
                // The switch gets a 90 s command timeout, the longest of the commands in this
                // class.
                SwitchProfile.CommandTimeout = 90000;
                int LoopCount = 0;
                // Status is reset so that only a reply inside the loop can pass. The none case is
                // the exception: it is marked passed without a usable reply.
                Status = (int)CfcNexTestErrorCodes.UnexpectedError;
                Logger.LogMessage(LogGroup, MethodName, string.Format("Switch to targeted Profile: ID={0}, Status={1}, Name={2}, Iccid=<{3}> ...",
                    switchedprofile.ProfileID, switchedprofile.ProfileStatus, switchedprofile.ProfileName, switchedprofile.ProfileIccid)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                try
                {
                    do
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Sending TELL ESIM {0} for profile <{1}>", AcitytyName, 
                            switchedprofile.ProfileName)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                        // There is 500 ms before and after each SWITCH, and then the reply is
                        // read.
                        Thread.Sleep(500);
                        ApkResult = SwitchProfile.Execute();
                        Thread.Sleep(500);
                        // For target "none" the switch is sent with ID -1, and success is assumed
                        // whatever the response. Verification later confirms that no profile is
                        // enabled.
                        if (switchedprofile.ProfileName.ToLower().Equals("none"))
                        {
                            Status = (int)CfcNexTestErrorCodes.Passed;
                            Logger.LogMessage(LogGroup, MethodName,
                                string.Format("SWITCH command will be timeout for invalid <ID=-1> to disable an enabled profile"),
                                TraceEventType.Information, Test.AddTimeToLogMessage);
                            Thread.Sleep(2000);
                        }
                        string apkResult = SwitchProfile.GetResponseParameterValue("RESULT");
                        Logger.LogMessage(LogGroup, MethodName, string.Format("TELL ESIM {0} switch profile {1}, apkstatus={2}, result={3}",
                            AcitytyName, switchedprofile.ProfileName, ApkResult, apkResult),
                            TraceEventType.Information, Test.AddTimeToLogMessage);
                        if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string switchresult = SwitchProfile.GetResponseParameterValue("SWITCH_RESULT");
                            if (!string.IsNullOrEmpty(switchresult))
                            {
                                Logger.LogMessage(LogGroup, MethodName, string.Format("SWITCH_RESULT = {0}", switchresult), 
                                    TraceEventType.Information, Test.AddTimeToLogMessage);
                                // Precedence makes this "0", or "2" only after the first try, or
                                // any SWITCH_RESULT on the last allowed try. With RetryLimit 4,
                                // the last try is LoopCount 3, so that try is always taken as
                                // switched.
                                if (switchresult.Equals("0") || switchresult.Equals("2") && LoopCount > 0 || LoopCount >= RetryLimit-1)
                                {
                                    // simserialnumber is set from the target's ICCID as taken from
                                    // the profile list, not from any value in the switch reply.
                                    simserialnumber = switchedprofile.ProfileIccid;
                                    Status = (int)CfcNexTestErrorCodes.Passed;
                                    Logger.LogMessage(LogGroup, MethodName,string.Format("eSIM Profile Switched for <ID={0}, Name={1}, Iccid={2}>", 
                                        switchedprofile.ProfileID, switchedprofile.ProfileName, switchedprofile.ProfileIccid),
                                        TraceEventType.Information, Test.AddTimeToLogMessage);
                                    // The break skips the LoopCount increment, so a switch
                                    // accepted on the first try logs a loop count of 0 below.
                                    break;
                                }
                                else
                                {
                                    Logger.LogMessage(LogGroup, MethodName, string.Format("Switch is not successful, wait for retry ..."),
                                        TraceEventType.Warning, Test.AddTimeToLogMessage);
                                }
                            }
                            else
                            {
                                Logger.LogMessage(LogGroup, MethodName, string.Format("Failed to get SWITCH_RESULT data, wait for retry ..."),
                                    TraceEventType.Warning, Test.AddTimeToLogMessage);
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, MethodName, string.Format("Failed to get RESULT data, wait for retry ..."),
                                TraceEventType.Warning, Test.AddTimeToLogMessage);
                        }

                        // The "none" case is marked passed again after the response checks, so a
                        // failed or timed-out reply still ends the loop after one try.
                        if (switchedprofile.ProfileName.ToLower().Equals("none") )
                        {
                            simserialnumber = switchedprofile.ProfileIccid;
                            Status = (int)CfcNexTestErrorCodes.Passed;
                            Logger.LogMessage(LogGroup, MethodName, 
                                string.Format("This is for disable profile case, which will ignor error"),
                                TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                        LoopCount++;
                    } while (Status != (int)CfcNexTestErrorCodes.Passed && LoopCount < RetryLimit);

                    // After four tries without an accepted reply, the result is
                    // ESimProfileSwitchFailed.
                    if (Status != (int)CfcNexTestErrorCodes.Passed)
                    {
                        Status = (int)CfcNexTestErrorCodes.ESimProfileSwitchFailed;
                        parametricdata.ErrorMessage = string.Format("Timeout to SWITCH to configured profile with nstatus={0}", Status);
                        Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("eSIM Profile Switche completed with loop count {0}", LoopCount), TraceEventType.Information, Test.AddTimeToLogMessage);
                        // There is 2 s more after a switch before Execute starts verification.
                        // Verification then adds 3 s before each read, and 10 s first only when
                        // deletes were sent.
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the SWITCH loop is logged and not rethrown, and no error
                    // message is set. The method returns Status as it stood when the exception was
                    // thrown: UnexpectedError, unless the none case had already marked it Passed.
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised in executing SWITCH command"), TraceEventType.Error, Test.AddTimeToLogMessage);
                    string message = string.Format("Exception Message {0}, Stack Trace {1}",
                        ex.Message, ex.StackTrace);
                    Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                }
            }
            else if (!(switchedprofile.ProfileIccid.Equals(simserialnumber)))
            {
                // This is reached only for an enabled target. Its ICCID must equal simserialnumber
                // exactly, case included. In Execute, simserialnumber is the ICCID that
                // GET_ENABLED_PROFILE_ICCID returned.
                Status = (int)CfcNexTestErrorCodes.ESimProfileNotFoundForSwitch;
                string message = string.Format("Expected Switched ICCID <{0}> mis-match the Enabled in profile list <{1}>, nstatus = {2}",
                    simserialnumber, switchedprofile.ProfileIccid, Status);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                parametricdata.ErrorMessage = message;
            }
            else
            {
                // An enabled target whose ICCID matches needs no command and passes at once.
                Status = (int)CfcNexTestErrorCodes.Passed;
                simserialnumber = switchedprofile.ProfileIccid;
                Logger.LogMessage(LogGroup, MethodName, string.Format("targeted profile {0} is already enabled", switchedprofile.ProfileName),
                TraceEventType.Information, Test.AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            return Status;
        }

        /// <summary>
        /// Sends DELETE_PROFILE ESIM_ID=&lt;ProfileID&gt; for each profile in the order given, with
        /// up to three tries each. It stops at the first profile that fails and leaves the rest
        /// untouched. An empty list passes without sending any command.
        /// </summary>
        internal int DeleteTargetedProfileList(List<ProfileData> deletedprofilelist, ref ParametricDataStruct parametricdata)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);
            int RetryLimit = 3;
            int Status = (int)CfcNexTestErrorCodes.UnexpectedError;
            int ApkResult = (int)CfcNexTestErrorCodes.UnexpectedError;

            string ApkCommand = "DELETE_PROFILE ESIM_ID=";
            string ApkFixCommand = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            if (deletedprofilelist.Count > 0){
                foreach ( ProfileData deleteprofile in deletedprofilelist)
                {
                    Thread.Sleep(500);
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Delete Profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                        deleteprofile.ProfileID, deleteprofile.ProfileStatus, deleteprofile.ProfileName, deleteprofile.ProfileIccid)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);

                    // An enabled profile is refused only when it is also the switch target. Other
                    // enabled profiles are sent the delete command.
                    if (deleteprofile.ProfileStatus.ToLower().Equals("enabled") && deleteprofile.ProfileName.ToLower().Equals(this.ExpectEnabledProfile.ToLower()))
                    {
                        Status = (int)CfcNexTestErrorCodes.ESimProfileDeleteEnabledProfile;
                        string message = string.Format("ESim Profile Deleted included the enabled one, nstatus = {0}", Status);
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        // The refusal ends the whole loop. Profiles later in the list are not
                        // deleted, and the method returns ESimProfileDeleteEnabledProfile.
                        break;
                    }
                    else 
                    {
                        // With ProfileID 2 the command is DELETE_PROFILE ESIM_ID=2. It gets the
                        // TELL_PARAM_RX_TIMEOUT_MS=<value> prefix when that parameter is not 0.
                        string DeleteCommand = ApkCommand + deleteprofile.ProfileID;

                        if (Internal_TimeoutIn_ms != 0)
                        {
                            DeleteCommand = ApkFixCommand + DeleteCommand;
                        }

                        int LoopCount = 0;
                        // Status is reset for each profile, so a pass on the previous profile
                        // cannot end this profile's retry loop.
                        Status = (int)CfcNexTestErrorCodes.UnexpectedError;
                        do
                        {
                            Thread.Sleep(500);
                            // A new TELL is built on each retry, so a response from an earlier
                            // attempt is not read again.
                            TELL DeleteProfile = new TELL(ActivityName, DeleteCommand);
                            // Each delete gets a 50 s command timeout.
                            DeleteProfile.CommandTimeout = 50000;
                            ApkResult = DeleteProfile.Execute();
                            Thread.Sleep(500);
                            string apkResult = DeleteProfile.GetResponseParameterValue("RESULT");
                            Logger.LogMessage(LogGroup, MethodName,
                                string.Format("TELL {0} delete profile {1}, apkstatus={2}, result={3}",
                                DeleteCommand, deleteprofile.ProfileName, ApkResult, apkResult),
                                TraceEventType.Information, Test.AddTimeToLogMessage);
                            if (ApkResult == 0 && apkResult.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A DELETE_RESULT other than 0 or 2, such as 1, is not accepted.
                                // The delete is then sent again on the next try, up to three
                                // tries.
                                string deleteresult = DeleteProfile.GetResponseParameterValue("DELETE_RESULT");
                                if (!string.IsNullOrEmpty(deleteresult))
                                {
                                    Logger.LogMessage(LogGroup, MethodName, string.Format("DELETE_RESULT = {0}", deleteresult), 
                                            TraceEventType.Information, Test.AddTimeToLogMessage);
                                    // DELETE_RESULT "0" and "2" both count as done. "2" is
                                    // accepted so a retried delete of a profile that is already
                                    // gone still passes.
                                    if (deleteresult.Equals("0") || deleteresult.Equals("2"))
                                    {
                                        Status = (int)CfcNexTestErrorCodes.Passed;
                                        break;
                                    }
                                }
                                else
                                {
                                    // When a PASS reply has no DELETE_RESULT, the command is sent
                                    // a second time within the same try. The profile then counts
                                    // as deleted whatever that reply holds, and Execute's
                                    // verification read is what checks that the profile is gone.
                                    Thread.Sleep(WaitForTellCmdExecute_ms);
                                    ApkResult = DeleteProfile.Execute();
                                    apkResult = DeleteProfile.GetResponseParameterValue("RESULT");
                                    Logger.LogMessage(LogGroup, MethodName,
                                        string.Format("TELL {0} delete profile {1}, apkstatus={2}, result={3}",
                                        DeleteCommand, deleteprofile.ProfileName, ApkResult, apkResult),
                                        TraceEventType.Information, Test.AddTimeToLogMessage);
                                    deleteresult = DeleteProfile.GetResponseParameterValue("DELETE_RESULT");
                                    Status = (int)CfcNexTestErrorCodes.Passed;
                                }
                            }
                            // A try waits WaitForTellCmdExecute_ms here, on top of the 500 ms
                            // sleeps around the command, before the next try starts.
                            Thread.Sleep(WaitForTellCmdExecute_ms);
                            LoopCount++;
                        } while (Status != (int)CfcNexTestErrorCodes.Passed && LoopCount < RetryLimit);

                        // A profile that still fails after three tries gives
                        // ESimProfileDeletedFailed and stops the remaining deletes.
                        if (Status != (int)CfcNexTestErrorCodes.Passed)
                        {
                            Status = (int)CfcNexTestErrorCodes.ESimProfileDeletedFailed;
                            string message = string.Format("Timeout to DETLET profile failed, nstatus = {0}", Status);
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = message;
                            break;
                        }
                    }
                }

                if (Status == (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Deleting profiles are completed!"), TraceEventType.Information, Test.AddTimeToLogMessage);
                    // There is 1 s after the last delete, before Execute's 10 s settle wait and
                    // its verification reads.
                    Thread.Sleep(1000);
                }
            }
            else
            {
                Status = (int)CfcNexTestErrorCodes.Passed;
                Logger.LogMessage(LogGroup, MethodName, string.Format("No Deleted profiles are found so that no Delete executed")
                    , TraceEventType.Information, Test.AddTimeToLogMessage);
            }

            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            return Status;
        }
        /// <summary>
        /// Runs the whole test. Configuration checks come first and can return before any device
        /// contact. Then, under _apklock, the device steps run in a fixed order: LPA mode, EID and
        /// ICCID, profile list, delete, switch, verification, unit-data writes, and cleanup. Status
        /// holds the first failure and each stage runs only while it is Passed, so cleanup sees the
        /// final result. Any exception ends in the catch block with UnhandledException.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, Test.AddTimeToLogMessage);

            int Status = (int)CfcNexTestErrorCodes.Passed;
            int ApkResult = 0;
            bool FlagConnected = false;
            // FlagSwitch marks that a SWITCH is needed. FlagDelete first marks a delete entry that
            // matches the switch target. FlagProfile marks that deletes were actually sent.
            bool FlagSwitch = false;
            bool FlagDelete = false;
            bool FlagProfile = false;
            bool FlagExpectedEnabledFound = false;
            string SimSerialNumber = string.Empty;
            string EsimId = string.Empty;
            ProfileData CurrentEnabledProfile = new ProfileData();
            ProfileData SwitchedProfile = new ProfileData();

            // EnabledProfileList holds every profile from the first list read, whatever its
            // status. EnabledCheckList keeps only the enabled ones, DeletedProfileList the ones
            // matching a delete entry, and VerifiedProfileList each verification read.
            List<ProfileData> EnabledProfileList = new List<ProfileData>();
            List<ProfileData> EnabledCheckList = new List<ProfileData>();
            List<ProfileData> DeletedProfileList = new List<ProfileData>();
            List<ProfileData> VerifiedProfileList = new List<ProfileData>();


            // The flag is passed by ref to Monitor.Enter, so the finally block releases _apklock
            // only when it was actually taken. The early returns before the lock leave it false.
            bool apkLockTaken = false;
            try
            {
                // This is copied before any list read, because ReadESimProfileList compares the
                // list length against NumberOfMinimumProfiles.
                NumberOfMinimumProfiles = MinNumberOfRequiredProfle;
                Logger.LogMessage(LogGroup, MethodName, string.Format("Recipe configured MinNumberOfRequiredProfle = {0} so profile list length >= {1}", MinNumberOfRequiredProfle, NumberOfMinimumProfiles)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

                // A required minimum of two or more profiles is accepted only with LPA test mode
                // on.
                if (MinNumberOfRequiredProfle > 1 && !SetLpaTestMode )
                {
                    Status = (int)CfcNexTestErrorCodes.ESimConfigureErrorProfileDeleteLpaTestMode;
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Recipe must configure SetLpaTestMode=true for profile list length >= 2")
                        , TraceEventType.Error, Test.AddTimeToLogMessage);
                    // This return, like the other configuration returns before the lock, comes
                    // before any connection, so no cleanup command is sent.
                    return Status;
                }

                // The enabled-profile reader runs first. ReadESimEidIccid and ReadESimProfileList
                // use its ExpectEnabledProfile value, and the list pass rules use both counts.
                Status = GetConfiguredEnabledProfileFromDownloadSet(ref parametricdata);
                if (Status != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName,
                        string.Format("Failed to get ESIM_PROFILE_ENABLED information from Download Set Data, nstatus = {0}", Status),
                        TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                Status = GetConfiguredDeletedProfileListFromDownloadSet(ref parametricdata);
                if (Status != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName,
                        string.Format("Failed to get ESIM_DELETED_PROF_LIST information from Download Set Data, nstatus = {0}", Status),
                        TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                // The device's IP address comes from the network interface found for this port. A
                // missing interface or network configuration fails with ESimMissingDeviceInfo
                // before the lock is taken.
                PnPDeviceInterface selectednicdevice = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if (selectednicdevice == null || selectednicdevice.NetworkConfiguration == null)
                {
                    Status = (int)CfcNexTestErrorCodes.ESimMissingDeviceInfo;
                    if (selectednicdevice == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                    return Status;
                }

                string ipaddress = selectednicdevice.NetworkConfiguration.IPAddress;
                // UpdateTestProgress is optional and is checked for null before each progress
                // report.
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, MethodName, "waiting for APK execute lock...", TraceEventType.Information, Test.AddTimeToLogMessage);
                // This blocks until _apklock is free, so only one holder runs the APK steps below
                // at a time. The wait is reported first, so a waiting port shows why it is idle.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, MethodName, string.Format("using IP Address {0} to connect APK", ipaddress), TraceEventType.Information, Test.AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }
                // Connect_TimeoutIn_ms is set just before connecting to the IP address found
                // above.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipaddress);

                // The START result is logged but not checked. FlagConnected is set after START so
                // the cleanup below sends STOP and restores LPA mode even when later steps fail.
                ApkResult = new START(ActivityName) { CommandTimeout = 30000 }.Execute();
                Thread.Sleep(500); //wait for APK execution
                FlagConnected = true;
                Logger.LogMessage(LogGroup, MethodName, string.Format("START ESIM, apkstatus={0}", ApkResult)
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

                Thread.Sleep(WaitForTellCmdExecute_ms);//wait for APK execution
                Logger.LogMessage(LogGroup, MethodName, string.Format("set LPA Test Mode as recipe configured {0}",this.SetLpaTestMode?"true":"false")
                    , TraceEventType.Information, Test.AddTimeToLogMessage);

                // EnableEsimLpaTestMode also runs when SetLpaTestMode is false. In that case it
                // only waits until the device reports mode 0.
                Status = EnableEsimLpaTestMode(ref parametricdata);
                if (Status == (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("read eSIM EID and ICCID")
                        , TraceEventType.Information, Test.AddTimeToLogMessage);
                    // Each later step runs only if every earlier step passed, and Status carries
                    // the first failure through to cleanup.
                    Status = ReadESimEidIccid(ref EsimId, ref SimSerialNumber, ref parametricdata);
                }

                if (Status == (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("read profile list")
                        , TraceEventType.Information, Test.AddTimeToLogMessage);
                    Status = ReadESimProfileList(ref CurrentEnabledProfile, ref EnabledProfileList, ref parametricdata);
                }

                if (Status == (int)CfcNexTestErrorCodes.Passed)
                {
                    // With neither a target nor a delete list, the list is only read and this
                    // matching stage is skipped.
                    if (NumberOfDeletedProfiles > 0 || NumberOfEnabledProfile > 0)
                    {
                        Logger.LogMessage(LogGroup, MethodName, 
                            string.Format("identify Deleted profiles or Switch profile if needed ..."), TraceEventType.Information, Test.AddTimeToLogMessage);
                        // One pass over the list collects the enabled profiles, the first name
                        // match for the target and the delete matches.
                        foreach (ProfileData one in EnabledProfileList)
                        {
                            if (one.ProfileStatus.ToLower().Equals("enabled"))
                            {
                                EnabledCheckList.Add(one);
                                Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Default Enabled Profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                    one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                            }

                            // Only the first profile whose name matches ExpectEnabledProfile
                            // becomes the switch target.
                            if (NumberOfEnabledProfile > 0 && !FlagExpectedEnabledFound && ExpectEnabledProfile.ToLower().Equals(one.ProfileName.ToLower()))
                            {
                                SwitchedProfile.ProfileID = one.ProfileID;
                                SwitchedProfile.ProfileName = one.ProfileName;
                                SwitchedProfile.ProfileIccid = one.ProfileIccid;
                                SwitchedProfile.ProfileStatus = one.ProfileStatus;
                                FlagExpectedEnabledFound = true;
                                Logger.LogMessage(LogGroup, MethodName, string.Format("Switch Profile is found: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                    one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                                // A target that is already enabled needs no switch. It is then
                                // only verified in SwitchToTargetedProfile's sense by later steps.
                                if (!SwitchedProfile.ProfileStatus.ToLower().Equals("enabled"))
                                {
                                    FlagSwitch = true;
                                    Logger.LogMessage(LogGroup, MethodName, 
                                        string.Format("Enabled profile is not the Switched one, SWITCH execution is needed."), TraceEventType.Information, Test.AddTimeToLogMessage);
                                }
                            }

                            if (NumberOfDeletedProfiles > 0)
                            {
                                foreach (string willDeleteOne in ExpectDeletedProfiles)
                                {
                                    // Each delete entry may be a profile name or an ICCID, and
                                    // both are compared case-insensitively. The inner break stops
                                    // after the first matching entry, so a profile is added to
                                    // DeletedProfileList at most once.
                                    if (willDeleteOne.ToLower().Equals(one.ProfileIccid.ToLower()) || willDeleteOne.ToLower().Equals(one.ProfileName.ToLower()))
                                    {
                                        Logger.LogMessage(LogGroup, MethodName,
                                            string.Format("This is a deleted profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                            one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                                        // This test uses SwitchedProfile only after it is found. A
                                        // delete entry naming the target is caught only when the
                                        // target comes earlier in the list than, or is, this
                                        // profile.
                                        if ( FlagExpectedEnabledFound && one.ProfileIccid.ToLower().Equals(SwitchedProfile.ProfileIccid.ToLower()))
                                        {
                                            FlagDelete = true;
                                            Logger.LogMessage(LogGroup, MethodName, string.Format("Target to delete an switched profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                            one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid), TraceEventType.Error, Test.AddTimeToLogMessage);
                                        }

                                        DeletedProfileList.Add(one);
                                        break;
                                    }
                                }
                            }
                        }
                        // "none" is a reserved target name. It asks that no profile be enabled, so
                        // the switch disables the current one by using ID "-1".
                        if (NumberOfEnabledProfile > 0 && !FlagExpectedEnabledFound)
                        {
                            if (ExpectEnabledProfile.ToLower().Equals("none"))
                            {
                                SwitchedProfile.ProfileName = "none";
                                SwitchedProfile.ProfileIccid = "";
                                SwitchedProfile.ProfileID = "-1";
                                SwitchedProfile.ProfileStatus = "disabled";
                                FlagExpectedEnabledFound = true;
                                Logger.LogMessage(LogGroup, MethodName, string.Format("Enabled configured to <{0}>: NO enabled profile allowed", ExpectEnabledProfile)
                                    , TraceEventType.Information, Test.AddTimeToLogMessage);
                                // With target none, a switch is needed only when some profile is
                                // enabled. When none is enabled, the device already matches and no
                                // SWITCH is sent.
                                if (EnabledCheckList.Count > 0)
                                {
                                    FlagSwitch = true;
                                    Logger.LogMessage(LogGroup, MethodName, string.Format("Need to disable the current enabled profile")
                                        , TraceEventType.Information, Test.AddTimeToLogMessage);
                                }
                            }
                            else
                            {
                                // A named target missing from the list sets only Status. Every
                                // later stage is then skipped, so cleanup follows directly.
                                Status = (int)CfcNexTestErrorCodes.ESimProfileNotFoundForSwitch;
                                Logger.LogMessage(LogGroup, MethodName, 
                                    string.Format("Failed to find configured enabled profile = {0}, nstatus = {1}", ExpectEnabledProfile, Status)
                                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                            }
                        }

                        // A delete entry that names the switch target is refused before anything
                        // is sent to the device.
                        if ((Status == (int)CfcNexTestErrorCodes.Passed && NumberOfDeletedProfiles > 0 ) && FlagDelete )
                        {
                            Status = (int)CfcNexTestErrorCodes.ESimProfileDeletedFailed;
                            Logger.LogMessage(LogGroup, MethodName, string.Format("Deleted profiles target an enabled one, nstatus = {0}", Status)
                                , TraceEventType.Error, Test.AddTimeToLogMessage);
                        }

                    }
                }

                if ( Status == (int)CfcNexTestErrorCodes.Passed && NumberOfDeletedProfiles >0 )
                {
                    Logger.LogMessage(LogGroup, MethodName,
                       string.Format("doing Delete profiles if needed ..."), TraceEventType.Information, Test.AddTimeToLogMessage);
                    if ( FlagDelete)
                    {
                        Status = (int)CfcNexTestErrorCodes.ESimProfileDeleteEnabledProfile;
                        string message = string.Format("ESim Profile Deleted included an enabled one, status = {0}", Status);
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                    }
                    else if (DeletedProfileList.Count > NumberOfDeletedProfiles )
                    {
                        // More matches than configured fail before any delete. For example,
                        // COMMENT 1 with VERSION test1 and two profiles named Test1 gives 2
                        // matches against 1. Fewer matches pass, so an entry already gone from a
                        // re-run unit is simply skipped.
                        Status = (int)CfcNexTestErrorCodes.ESimProfileDeletedFailed;
                        string message = string.Format("found deleted profile count {0} more than configured number {1}", 
                            DeletedProfileList.Count, NumberOfDeletedProfiles);
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                    }

                    else if (DeletedProfileList.Count>0)
                    {
                        // The matching profiles are deleted in the reverse of their order in the
                        // profile list.
                        DeletedProfileList.Reverse();
                        // FlagProfile records that deletes were sent. This later makes
                        // verification run and adds its 10 s settle wait.
                        FlagProfile = true;
                        Status = DeleteTargetedProfileList(DeletedProfileList, ref parametricdata);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("no Delete is needed!"), TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                }

                // Deletes run before the switch. A delete failure leaves Status failed, so no
                // SWITCH is sent after it.
                if ( Status == (int)CfcNexTestErrorCodes.Passed && NumberOfEnabledProfile > 0 )
                {
                    Logger.LogMessage(LogGroup, MethodName,
                       string.Format("doing Enable profile if needed ..."), TraceEventType.Information, Test.AddTimeToLogMessage);

                    if (!FlagExpectedEnabledFound)
                    {
                        Status = (int)CfcNexTestErrorCodes.ESimProfileNotFoundForSwitch;
                        string message = string.Format("ESim Profile Enabled <{0}> is not found in Profile List, nstatus = {1}",ExpectEnabledProfile, Status);
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                    }
                    else if (EnabledCheckList.Count>1)
                    {
                        // Two or more enabled profiles fail this stage even when the target is one
                        // of them. This is checked before FlagSwitch, so no SWITCH is sent.
                        Status = (int)CfcNexTestErrorCodes.ESimProfileNotFoundForSwitch;
                        string message = string.Format("ESim more than one enabled files are found in Profile List, nstatus = {1}", ExpectEnabledProfile, Status);
                        Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                    }
                    else if (FlagSwitch)
                    {
                        // SwitchToTargetedProfile may update SimSerialNumber. The SIM write below
                        // uses SwitchedProfile's ICCID instead.
                        Status = SwitchToTargetedProfile(SwitchedProfile, ref SimSerialNumber, ref parametricdata);
                    }
                    else
                    {
                        // This is reached when the target is already enabled, or when the target
                        // is none and nothing is enabled.
                        Logger.LogMessage(LogGroup, MethodName, string.Format("current Enabled Profile state is expected, no Switch execution is needed!"), 
                            TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                }

                if ( Status == (int)CfcNexTestErrorCodes.Passed )
                {
                    if (NumberOfEnabledProfile > 0 || NumberOfDeletedProfiles > 0)
                    {
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("Verification reads Profile List if SWITCH or DELETE executed"), TraceEventType.Information, Test.AddTimeToLogMessage);

                        // Verification runs only when a SWITCH or deletes were actually sent.
                        // Otherwise the first list read already showed the device in the wanted
                        // state.
                        if (FlagSwitch || FlagProfile)
                        {
                            bool FlagEnableFound = false;
                            bool FlagDeletedFound = false;
                            // FlagDelete is reused here. It was true only for a pre-check failure
                            // that already stopped the run, so it is cleared before it takes its
                            // new meaning: a deleted profile that is still enabled.
                            FlagDelete = false;
                            // Up to 15 reads, each at least 3 s apart with a 1 s extra wait after
                            // a miss. After a delete there is also a 10 s wait first, so
                            // verification can take over a minute.
                            int Tries = 15;
                            int TriesCount =0;
                            ProfileData FinalEnabledProfile = new ProfileData();
                            // Status is reset so the loop below must earn a pass from a fresh
                            // profile list read.
                            Status = (int)CfcNexTestErrorCodes.UnexpectedError;
                            if ( FlagProfile )
                            {
                                // After a delete, the device gets 10 s to settle before the first
                                // verification read.
                                Thread.Sleep(10000);
                            }
                            do
                            {
                                Thread.Sleep(3000);//if current sim session changed, apk needs time to re-sync with SIM
                                FlagEnableFound = false;
                                FlagDeletedFound = false;
                                // A failed list read only uses up a try, and both flags stay false
                                // for it. A message that ReadESimProfileList writes on failure is
                                // cleared later if the run passes.
                                if (ReadESimProfileList(ref FinalEnabledProfile, ref VerifiedProfileList, ref parametricdata)
                                    == (int)CfcNexTestErrorCodes.Passed)
                                {
                                    foreach (ProfileData one in VerifiedProfileList)
                                    {
                                        if (one.ProfileStatus.ToLower().Equals("enabled"))
                                        {
                                            Logger.LogMessage(LogGroup, MethodName, string.Format("eSIM Profile Enabled: ID={0}, Status={1}, Name={2}, Iccid={3}"
                                            , one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                                            // With target "none", any enabled profile leaves
                                            // FlagEnableFound false, so the loop keeps reading
                                            // until the profile is gone or the tries run out.
                                            if (string.Equals(SwitchedProfile.ProfileName, "none", StringComparison.OrdinalIgnoreCase))
                                            {
                                                Logger.LogMessage(LogGroup, MethodName, 
                                                    string.Format("current enabled profile is not the targeted one, check again ...")
                                                    , TraceEventType.Error, Test.AddTimeToLogMessage);
                                            }
                                            else 
                                            {
                                                // After a SWITCH, an enabled profile counts only
                                                // when both its name and its ICCID match the target,
                                                // case-insensitively.
                                                if(FlagSwitch)
                                                {
                                                    if (SwitchedProfile.ProfileName.ToLower().Equals(one.ProfileName.ToLower())
                                                        && SwitchedProfile.ProfileIccid.ToLower().Equals(one.ProfileIccid.ToLower()))
                                                    {
                                                        FlagEnableFound = true;
                                                        SimSerialNumber = SwitchedProfile.ProfileIccid;
                                                        Logger.LogMessage(LogGroup, MethodName,
                                                            string.Format("Verified Eabled is Switched: ID={0}, Name={1}, Iccid={2}",
                                                            SwitchedProfile.ProfileID, SwitchedProfile.ProfileName, SwitchedProfile.ProfileIccid), TraceEventType.Information, Test.AddTimeToLogMessage);
                                                    }
                                                }                                                       
                                                else
                                                {
                                                    // Without a SWITCH, any enabled profile counts; this
                                                    // covers a delete-only run or a target that was
                                                    // already enabled. A device with no enabled profile
                                                    // at all therefore never passes this verification.
                                                    FlagEnableFound = true;
                                                }
                                            }
                                        }

                                        // After deletes, every listed profile is compared to the
                                        // delete entries by ICCID or by name. Any match means a
                                        // deleted profile is still listed, and this read does not
                                        // pass.
                                        if (FlagProfile)
                                        {
                                            foreach (string willDeleteOne in ExpectDeletedProfiles)
                                            {
                                                if (willDeleteOne.ToLower().Equals(one.ProfileIccid.ToLower()) || willDeleteOne.ToLower().Equals(one.ProfileName.ToLower()))
                                                {
                                                    FlagDeletedFound = true;
                                                    Logger.LogMessage(LogGroup, MethodName,
                                                        string.Format("This deleted one is not gone: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                                        one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                                        , TraceEventType.Error, Test.AddTimeToLogMessage);
                                                    if (one.ProfileStatus.ToLower().Equals("enabled"))
                                                    {
                                                        // When a listed profile is still present and
                                                        // enabled, TriesCount is set to 99 so the retry loop
                                                        // ends after this pass, since waiting cannot fix it.
                                                        // FlagDelete is set so the final check fails.
                                                        TriesCount = 99;
                                                        FlagDelete = true;
                                                        Logger.LogMessage(LogGroup, MethodName,
                                                            string.Format("Target to delelte an enabled profile: ID={0}, Status={1}, Name={2}, Iccid={3}",
                                                            one.ProfileID, one.ProfileStatus, one.ProfileName, one.ProfileIccid)
                                                            , TraceEventType.Error, Test.AddTimeToLogMessage);
                                                    }
                                                    // Only the first matching entry is reported for each
                                                    // profile.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // When the target is "none", no enabled profile is the success
                                    // state. FinalEnabledProfile.ProfileName is "none" only when
                                    // ReadESimProfileList found no enabled entry.
                                    if ( !FlagEnableFound && string.Equals(SwitchedProfile.ProfileName, "none", StringComparison.OrdinalIgnoreCase) && FinalEnabledProfile.ProfileName.ToLower().Equals("none"))
                                    {
                                        Logger.LogMessage(LogGroup, MethodName,
                                                            string.Format("eSIM configured profile enabled to none, no enabled profile found is good"),
                                                            TraceEventType.Information, Test.AddTimeToLogMessage);
                                        FlagEnableFound = true;
                                        SimSerialNumber = SwitchedProfile.ProfileIccid;
                                    }

                                    // A read passes only when the enabled state is right and no
                                    // deleted profile is left. Otherwise there is 1 s more before
                                    // the next of the 15 tries.
                                    if (FlagEnableFound && !FlagDeletedFound)
                                    {
                                        Logger.LogMessage(LogGroup, MethodName,
                                            string.Format("enablecompleted=true and deletednotcompleted=false, successful done"),
                                            TraceEventType.Information, Test.AddTimeToLogMessage);
                                        Status = (int)CfcNexTestErrorCodes.Passed;
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }
                                }
                                // A TriesCount of 99, set for a still-enabled deleted profile,
                                // becomes 100 here and ends the loop at once.
                                TriesCount++;
                            } while (Status != (int)CfcNexTestErrorCodes.Passed && TriesCount < Tries);
                            // Any of four conditions fails the stage with
                            // ESimProfileVerificationFailed: no passing read, no correct enabled
                            // state, a deleted profile still listed, or a deleted profile still
                            // enabled.
                            if (Status != (int)CfcNexTestErrorCodes.Passed || !FlagEnableFound || FlagDeletedFound || FlagDelete )
                            {
                                Status = (int)CfcNexTestErrorCodes.ESimProfileVerificationFailed;
                                parametricdata.ErrorMessage = string.Format("Failed to verify Enabled or Deleted in eSIM part testing, status = {0}", Status);
                                Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, Test.AddTimeToLogMessage);
                            }
                        }
                        else
                        {
                            Status = (int)CfcNexTestErrorCodes.Passed;
                            string message = string.Format("No ESim Profile Switch and Deleted were executed, status = {0}", Status);
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Information, Test.AddTimeToLogMessage);
                        }
                    }       
                }

                // The unit-data writes run only on a pass, so a failed run leaves ESIM_EID and SIM
                // unchanged.
                if ( Status == (int)CfcNexTestErrorCodes.Passed )
                {
                    string OldEsimIccidInSystem = "";
                    // The EID field is read first only to log the old value and to check that the
                    // field exists. A failure there skips the write.
                    Status = (int)CfcTestUtilities.GetUnitDataSetData(base.CurrentPhoneUnitData,
                            "ESIM_EID",
                            CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing,
                            ref parametricdata,
                            out OldEsimIccidInSystem);

                    Logger.LogMessage(LogGroup, MethodName, string.Format("old eSIM EID in system is <{0}>", OldEsimIccidInSystem)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);

                    if (Status == (int)CfcNexTestErrorCodes.Passed)
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("set eSIM EID is <{0}>", EsimId)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);

                        // The EID written is the value ReadESimEidIccid returned. That value
                        // always has ExpectedEidLength characters, because a shorter or longer one
                        // never passes that step.
                        Status = (int)CfcTestUtilities.SetUnitDataSetData(base.CurrentPhoneUnitData,
                            "ESIM_EID",
                            EsimId,
                            CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing,
                            ref parametricdata);

                        // TestTextValue gets the EID here. The SIM step replaces it with the
                        // target ICCID when a target is configured.
                        parametricdata.TestTextValue = EsimId;
                    }
                }

                if ( Status == (int)CfcNexTestErrorCodes.Passed )
                {
                    string OldEsimSimserialInSystem = "";
                    // SIM is read first for the log and to check that the field exists. A read
                    // failure skips the write and fails the test.
                    Status = (int)CfcTestUtilities.GetUnitDataSetData(base.CurrentPhoneUnitData,
                            "SIM",
                            CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing,
                            ref parametricdata,
                            out OldEsimSimserialInSystem);

                    Logger.LogMessage(LogGroup, MethodName, string.Format("old SIM ICCID in system is <{0}>", OldEsimSimserialInSystem)
                        , TraceEventType.Information, Test.AddTimeToLogMessage);

                    // SIM is written only when a switch target was configured. For target "none",
                    // SIM is written as an empty string.
                    if (Status == (int)CfcNexTestErrorCodes.Passed && NumberOfEnabledProfile>0 )
                    {
                        if (ExpectEnabledProfile.ToLower().Equals("none"))
                        {
                            SwitchedProfile.ProfileIccid = "";
                        }

                        Logger.LogMessage(LogGroup, MethodName, string.Format("set eSIM Profiile ICCID is <{0}>", SwitchedProfile.ProfileIccid)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);

                        // SIM receives SwitchedProfile's ICCID from the first profile list read,
                        // not SimSerialNumber from the ICCID command. When the target was already
                        // enabled and no SWITCH was sent, this is that profile's listed ICCID.
                        Status = (int)CfcTestUtilities.SetUnitDataSetData(base.CurrentPhoneUnitData,
                            "SIM",
                            SwitchedProfile.ProfileIccid,
                            CfcNexTestErrorCodes.UnitDataSIMFieldMissing,
                            ref parametricdata);

                        parametricdata.TestTextValue = SwitchedProfile.ProfileIccid;
                    }
                }

                Logger.LogMessage(LogGroup, MethodName,
                           string.Format("disable LPA test mode if needed and stop ESIM")
                           , TraceEventType.Information, Test.AddTimeToLogMessage);
                             
                // Cleanup runs only once START was sent. A failure before START leaves nothing to
                // turn off or stop.
                if (FlagConnected)
                {
                    // LPA test mode is turned off after any failure, even when the recipe asks to
                    // stay in it. Errors from turning it off do not change Status.
                    if ( ! StayInLpaTestMode || Status != (int)CfcNexTestErrorCodes.Passed )
                    {
                        Logger.LogMessage(LogGroup, MethodName,
                           string.Format("Disable LPA test mode as recipe configured: StayInLpaTestMode=false or test failed, status = {0}",Status)
                           , TraceEventType.Information, Test.AddTimeToLogMessage);

                        // The return value is not used, so a timeout here changes only
                        // parametricdata.ErrorMessage, not Status. On a passing run that message
                        // is cleared further on.
                        DisableEsimLpaTestMode(ref parametricdata);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName,
                           string.Format("Stay in LPA test mode as recipe configured: StayInLpaTestMode=true")
                           , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }


                    try
                    {
                        // STOP is sent whether the run passed or failed, and its apkstatus is only
                        // logged.
                        STOP act = new STOP(ActivityName);
                        ApkResult = act.Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("STOP ESIM, apkstatus={0}", ApkResult)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                    catch (Exception ex)
                    {
                        // With IgnoreStopFailures set, a STOP exception is dropped and a passing
                        // result stays a pass.
                        if (!IgnoreStopFailures)
                        {
                            string message = string.Format("StopActivity Exception Message {0}, Stack Trace {1}",
                               ex.Message, ex.StackTrace);
                            Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = ex.Message;
                            Status = (int)CfcNexTestErrorCodes.ApkError;
                        }
                    }
                }

                if ( Status == (int)CfcNexTestErrorCodes.Passed)
                {
                    // Clearing the message drops any text left by steps that failed and then
                    // passed on retry, such as a verification list read or a disable timeout.
                    parametricdata.ErrorMessage = string.Empty;
                    // ResultReading holds a PreConditionEnum value that reflects the
                    // configuration, whether or not a switch or delete was needed.
                    if ( NumberOfEnabledProfile >0 && NumberOfDeletedProfiles > 0)
                    {
                        // For example, ESIM_PROFILE_ENABLED COMMENT 1 with ESIM_DELETED_PROF_LIST
                        // COMMENT 2 stores 9.0. COMMENT 1 with 0 stores 2.0, 0 with 2 stores 6.0,
                        // and both 0 stores 7.0.
                        parametricdata.ResultReading = (double)PreConditionEnum.ESimProfilesEnabledAndDeleted;
                        Logger.LogMessage(LogGroup, MethodName, 
                            string.Format("ESIM testing has Switch and Delete executed.")
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                    else if (NumberOfEnabledProfile > 0)
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.ESimProfileEnabled;
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("ESIM testing has Switch but no Delete executed.")
                            , TraceEventType.Information, Test.AddTimeToLogMessage);

                    }
                    else if (NumberOfDeletedProfiles >0 )
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.ESimProfileDeleted;
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("ESIM has Delete but no Switch executed.")
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.ESimProfilesNotEnabledDeleted;
                        Logger.LogMessage(LogGroup, MethodName,
                            string.Format("ESIM has no Switch and no Delete executed.")
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                }
 
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here and forces UnhandledException,
                // including one thrown during the normal cleanup. LPA mode is then turned off and
                // STOP is sent, each in its own try, whatever StayInLpaTestMode says.
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, Test.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}",
                    ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, Test.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                Status = (int)CfcNexTestErrorCodes.UnhandledException;
                if (FlagConnected)
                {
                    try
                    {
                        DisableEsimLpaTestMode(ref parametricdata);
                    }
                    catch (Exception disableex)
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("Disable LPA test mode Exception Message {0}", disableex.Message), TraceEventType.Error, Test.AddTimeToLogMessage);
                    }
                    try
                    {
                        ApkResult = new STOP(ActivityName).Execute();
                        Logger.LogMessage(LogGroup, MethodName, string.Format("STOP ESIM, apkstatus={0}", ApkResult)
                            , TraceEventType.Information, Test.AddTimeToLogMessage);
                    }
                    catch (Exception stopex)
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("StopActivity Exception Message {0}", stopex.Message), TraceEventType.Error, Test.AddTimeToLogMessage);
                    }
                    // The exception message is written again, because DisableEsimLpaTestMode may
                    // have replaced ErrorMessage with its timeout text.
                    parametricdata.ErrorMessage = ex.Message;
                }
                // The return inside catch still runs the finally block, which releases _apklock.
                return Status;
            }
            finally
            {
                // The finally block runs on every exit from the try, including the early
                // configuration returns, where the lock was never taken.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, Test.AddTimeToLogMessage);
            }
            // This is the normal exit after cleanup. Status is the first stage failure or Passed,
            // unless a STOP exception replaced it with ApkError.
            return Status;
        }
    }
}
