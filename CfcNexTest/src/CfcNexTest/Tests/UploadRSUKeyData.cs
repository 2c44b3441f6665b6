/*
 * Uploads RSU key data for the current phone by collecting values from the unit data set and the
 * download set and passing them to CyvaTec.Rsu in one call. The device key and RSU UID must be
 * present. IMEI, MEID and track id are also read, but their lookup codes are ignored. The device
 * ID is the IMEI unless that is an empty string, in which case the MEID is used. Download-set
 * versions are looked up by category name through the CATEGORY and VERSION columns. Any exception
 * becomes UnknownError, with its message in ErrorMessage.
 */
using EllaNo;
using System;
using System.Reflection;

namespace CfcNexTest.Tests
{
    using static CfcTestUtilities;

    /// <summary>
    /// Upload RSU key data
    /// </summary>
    [Test(Code = "URSUKD",
        Name = "UPLOAD_RSU_KEY_DATA",
        Group = "PKI",
        CqaGroup = "PKI",
        Description = "Upload RSU key data")]
    [DownloadSet(CategoryName = "RSU_DEVICE_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    [DownloadSet(CategoryName = "RSU_OPERATOR", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    [DownloadSet(CategoryName = "RSU_SOC_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    [DownloadSet(CategoryName = "RSU_SIP", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class UploadRSUKeyData : BaseTest
    {
        /// <summary>
        /// Resolved by reflection to the declaring type's name, UploadRSUKeyData, and used as the
        /// logging group for every message.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Gathers unit data and download-set versions and sends them in one RSU call; a missing
        /// device key, RSU UID, or device model, SIP or SoC download-set entry stops the step early.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            int retVal = (int)CfcNexTestErrorCodes.Success;
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, TraceComment.ENTERING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                string deviceKey = string.Empty;
                // The returned code is compared with Success. Any other value ends the step with
                // that code, and none of the later lookups is attempted.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRUSTONIC_RSU_DEVICE_KEY", CfcNexTestErrorCodes.UnitDataSetRSUDeviceKeyFieldMissing, ref parametricdata, out deviceKey);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return retVal;
                }

                string rsuUid = string.Empty;
                // Same rule for the RSU UID, with its own missing-field code.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRUSTONIC_RSU_UID", CfcNexTestErrorCodes.UnitDataSetRSUUidFieldMissing, ref parametricdata, out rsuUid);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return retVal;
                }

                string imei = string.Empty;
                // The IMEI and MEID lookup codes are discarded, so a missing field does not stop
                // the step; only the out values are used.
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                string meid = string.Empty;
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);

                string deviceId;
                // Example: an IMEI of "" and a MEID of "A1B2" give deviceId "A1B2". Any non-empty
                // IMEI is used instead, and the MEID is then ignored.
                if (imei != string.Empty)
                {
                    deviceId = imei;
                }
                else
                {
                    deviceId = meid;
                }

                // Column names handed to GetDownloadSetData for matching the category and reading
                // its version, shared by all four lookups below.
                string CategoryColumnName = "CATEGORY";
                string VersionColumnName = "VERSION";

                string deviceModelVersion = string.Empty;
                string categoryName = "RSU_DEVICE_MODEL";
                // A failed device model, SIP or SoC lookup returns its error code at once; the
                // RSU_OPERATOR result is kept in retVal and does not stop the upload.
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, categoryName, VersionColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnRSU_DEVICE_MODEL, ref parametricdata, out deviceModelVersion);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return retVal;
                }

                string sipVersion = string.Empty;
                // categoryName is reused for each lookup, and each lookup passes its own
                // category-specific missing code alongside the shared missing-column code.
                categoryName = "RSU_SIP";
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, categoryName, VersionColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnRSU_SIP, ref parametricdata, out sipVersion);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return retVal;
                }
                string socVersion = string.Empty;
                categoryName = "RSU_SOC_MODEL";
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, categoryName, VersionColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnRSU_SOC_MODEL, ref parametricdata, out socVersion);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return retVal;
                }

                string operatorVersion = string.Empty;
                categoryName = "RSU_OPERATOR";
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, categoryName, VersionColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnRSU_OPERATOR, ref parametricdata, out operatorVersion);

                string trackId = string.Empty;
                // The track id lookup code is ignored as well; trackId is passed on as returned.
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackId);

                // Arguments are positional and in a different order from the lookups above: device
                // ID, SoC version, RSU UID, device key, SIP version, device model version,
                // operator version, track id. The call's result is not read, so only an exception
                // marks the upload as failed.
                CyvaTec.Rsu(deviceId, socVersion, rsuUid, deviceKey, sipVersion, deviceModelVersion, operatorVersion, trackId);
            }
            catch (Exception exp)
            {
                // Exceptions from any lookup or from the RSU call land here.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var logMsg = string.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exp.Message;
                retVal = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Runs on the early returns too, so every exit is logged.
                Logger.LogMessage(LogGroup, methodName, TraceComment.EXITING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // If nothing threw, this is the RSU_OPERATOR lookup's code, not a value from the
            // upload.
            return retVal;
        }

        #region PreCondition

        /// <summary>
        /// Precondition outcomes for this step: passed and skipped.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedBecauseOfPreCondition
        }
        #endregion
    }
}
