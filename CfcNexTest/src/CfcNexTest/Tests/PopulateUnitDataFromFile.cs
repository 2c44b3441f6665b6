/*
 * Copies lock code values from a comma-separated file into the unit data set for the current unit.
 * Execute finds the file's name and folder in the download set row whose CATEGORY matches
 * LockcodeFileTag, then joins them. For each tag in Lockcodes, it asks LookupElementValue for the
 * value in that tag's column on the row whose TRACK_ID matches the unit's track id. Every tag must
 * be found; the first missing value or failed write ends the test, and tags written before it stay
 * in place. Found values are written even when the field already holds one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    [Test(
        Code = "POUDFF",
        Name = "POPULATE_UNIT_DATA_FROM_FILE",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "Standalone",
        Description = "populates unit data from a file")]
    public class PopulateUnitDataFromFile : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        /// <summary>
        /// Initialized in the constructor, so this resolves to the class name.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "", Description = "Lockcodes to populate in format 'uda tag, uda tag,...'")]
        public string Lockcodes { get; set; }

        [TestParameter(DefaultValue = "LOCK_CODE_FILE", Description = "download set tag name with lockcode file path")]
        public string LockcodeFileTag { get; set; }

        /// <summary>
        /// The first row is the header. The column whose name equals locktype exactly, case
        /// included, and the column named TRACK_ID are located there. The first row whose track id
        /// matches the unit's, ignoring case, then supplies the result. A missing column or
        /// matching row gives an empty string.
        /// </summary>
        private string LookupElementValue(string locktype, string file)
        {
            string trackid = CurrentPhoneIdentifiers.PhoneTrackId;
            string retval = string.Empty;

            string content = string.Empty;
            // A missing or unreadable file throws here, which Execute reports as
            // UnhandledException.
            content = File.ReadAllText(file);

            // Rows are split on CRLF only, so a file with bare LF line endings reads as a single
            // header row and no unit can match.
            string[] rows = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[] headercolumns = rows[0].Split(',');
            int lockindex = -1;
            int trackindex = -1;

            for (int i = 0; i < headercolumns.Length; i++)
            {
                if (locktype.Equals(headercolumns[i]))
                {
                    lockindex = i;
                    break;
                }
            }

            for (int i = 0; i < headercolumns.Length; i++)
            {
                if (headercolumns[i].Equals("TRACK_ID"))
                {
                    trackindex = i;
                    break;
                }
            }

            // Header cells are not trimmed, so a header written as "A, TRACK_ID" holds " TRACK_ID"
            // and the track column is not found.
            if (lockindex >= 0 && trackindex >= 0)
            {
                // The header row is scanned too, but it matches only if the track id itself reads
                // TRACK_ID; short rows are skipped rather than indexed out of range.
                foreach (string row in rows)
                {
                    var cols = row.Split(',');
                    if (cols.Length > trackindex && cols.Length > lockindex &&
                        cols[trackindex].Equals(trackid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retval = cols[lockindex];
                        break;
                    }
                }
            }

            return retval;
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int result = (int)CfcNexTestErrorCodes.Success;
            string resultstring = string.Empty;
            try
            {

                string MbnFileName = string.Empty;
                string MbnFolderPath = string.Empty;
                // FILE_NAME and FILE_PATH come from the same download set row, selected by
                // LockcodeFileTag, which defaults to LOCK_CODE_FILE.
                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    "CATEGORY", LockcodeFileTag, "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out MbnFileName);
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }
                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    "CATEGORY", LockcodeFileTag, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out MbnFolderPath);
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }
                string MbnFile = MbnFileName;
                if (!string.IsNullOrEmpty(MbnFolderPath))
                {
                    // For example, a path of D:\Locks and a name of codes.csv give
                    // D:\Locks\codes.csv; with no path, the name is used as given.
                    MbnFile = MbnFolderPath + @"\" + MbnFileName;
                }

                // Spaces around commas are trimmed, so "A, B" looks for a column named "B"; the file
                // is read again for every tag.
                string[] lockitems = Lockcodes.Split(',');
                foreach (string item in lockitems)
                {
                    string udatag = item.Trim().ToUpperInvariant();
                    string udavalue = LookupElementValue(udatag, MbnFile);
                    // An empty cell counts as not found, so every listed tag needs a non-empty
                    // value for this unit. With the default empty Lockcodes, the single empty tag
                    // is found only if the header has an empty column name.
                    if (string.IsNullOrEmpty(udavalue))
                    {
                        Logger.LogMessage(LogGroup, logmethod, string.Format("Unit Data Not Found In File"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        result = (int)CfcNexTestErrorCodes.UnitDataNotFoundInFile;
                        return result;
                    }

                    // Writes unconditionally, replacing any value already in the unit data set.
                    result = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                        udatag, udavalue, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata);
                    if (result != (int)CfcNexTestErrorCodes.Success)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as one from a missing file, become UnhandledException with the
                // exception text as the error message.
                Logger.LogMessage(LogGroup, logmethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }

    }

}
