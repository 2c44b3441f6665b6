/*
 * Static helpers for a test run that read and write the order info, download set, unit data set
 * and equipment tables on a NexTestCfcDataToolkit, check phone identifier strings, and keep
 * per-phone template files on disk. The lookup methods share one pattern: each check in turn logs
 * through the shared logger, puts a message into the caller's ParametricDataStruct, and returns an
 * error code, with NoError only once every check passes. The template store and retrieve methods
 * build the same folder from the phone's track id and the template name, so a value saved by one
 * can be read back by the other. CalculateLuhnChecksum computes check digits, and
 * ValidateLuhnDigit uses it to check a whole IMEI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoggingLibrary;
using System.Diagnostics;
using System.Globalization;
using CfcNexTest.DataAccess;
using System.Text.RegularExpressions;
using System.IO;
using CfcNexTest.Hardware;
using System.Reflection;

namespace CfcNexTest.Tests
{
    public class CfcTestUtilities
    {
        /// <summary>
        /// One logger shared by every static method; all of them log under the class-level group
        /// plus their own method name.
        /// </summary>
        protected static readonly LoggingProxy _logger = LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Passed to every LogMessage call, so changing it turns timestamps on or off for all
        /// messages from this class at once.
        /// </summary>
        protected static bool AddTimeToLogMessage = true;
        protected static LoggingProxy Logger { get { return _logger; } }
        /// <summary>
        /// Unit_Data_Set field names of the phone identifiers.
        /// </summary>
        public const string IMEI = "IMEI";
        public const string MEID = "MEID";
        /// <summary>
        /// Status of an FTM NV item read or write; NV_DONE_S is done, with no errors.
        /// </summary>
        public enum Ftm
        {
            NV_DONE_S = 0
        }
        /// <summary>
        /// Set while the type initializes, so it holds this class's name; each method declares its
        /// own local loggroup with the method name, which shadows this field.
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Looks up one field in the order info key/value list and returns it through
        /// valuefrombusinessystem. A missing or empty list gives OrderInfoIsMissing; a missing key,
        /// or an empty value when isnulloremptyvaluevalid is false, gives the caller's
        /// errorcodetoreturn. On failure ErrorMessage is set to the enum name of the returned code,
        /// not to the log text.
        /// </summary>
        public static CfcNexTestErrorCodes GetOrderInfoData(NexTestCfcDataToolkit CurrentOrderData, string orderfieldname, bool isnulloremptyvaluevalid, CfcNexTestErrorCodes errorcodetoreturn, ref ParametricDataStruct parametricdata, out string valuefrombusinessystem)
        {
            string loggroup = System.Reflection.MethodBase.GetCurrentMethod().Name;
            valuefrombusinessystem = string.Empty;
            string logInfo;
            if (CurrentOrderData == null || CurrentOrderData.OrderInfo == null || CurrentOrderData.OrderInfo.KeyValueList.Count == 0)
            {
                logInfo = string.Format("order info is missing or count is 0");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.OrderInfoIsMissing);
                return CfcNexTestErrorCodes.OrderInfoIsMissing;
            }
            // TryGetValue sets the out value to null when the key is absent. When
            // isnulloremptyvaluevalid is true, a present key with a null or empty value still
            // returns NoError.
            if (!CurrentOrderData.OrderInfo.KeyValueList.TryGetValue(orderfieldname, out valuefrombusinessystem) || (!isnulloremptyvaluevalid && string.IsNullOrEmpty(valuefrombusinessystem)))
            {
                logInfo = string.Format("order info is missing {0} field", orderfieldname);
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorcodetoreturn);
                return errorcodetoreturn;
            }
            return CfcNexTestErrorCodes.NoError;
        }

        /// <summary>
        /// Finds the first download set row whose searchfieldname column equals searchfieldvalue,
        /// and returns that row's fieldnametogetvaluefrom value. Unlike GetOrderInfoData, these
        /// failures put the log text itself into ErrorMessage.
        /// </summary>
        public static CfcNexTestErrorCodes GetDownloadSetData(NexTestCfcDataToolkit CurrentOrderData, string searchfieldname, string searchfieldvalue, string fieldnametogetvaluefrom, CfcNexTestErrorCodes missingsearchfielderror, CfcNexTestErrorCodes errorcodetoreturn, ref ParametricDataStruct parametricdata, out string valuefrombusinessystem)
        {
            string loggroup = System.Reflection.MethodBase.GetCurrentMethod().Name;
            valuefrombusinessystem = string.Empty;
            string logInfo;
            IEnumerable<Dictionary<string, string>> rows;
            // With no toolkit, no download set, or zero rows, the result is DownloadSetIsMissing
            // whatever codes the caller passed.
            if (CurrentOrderData == null || CurrentOrderData.DownloadSet == null || CurrentOrderData.DownloadSet.GetRows().Count == 0)
            {
                logInfo = string.Format("download set is missing or row count is 0");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return CfcNexTestErrorCodes.DownloadSetIsMissing;
            }
            // The search column must exist before rows are filtered on it; a missing column gives
            // missingsearchfielderror rather than errorcodetoreturn.
            if (CurrentOrderData.DownloadSet.GetColumns().Where(c => c.Equals(searchfieldname)).Count() == 0)
            {
                logInfo = string.Format("download set is missing {0} field", searchfieldname);
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return missingsearchfielderror;
            }
            // The filter uses exact, case-sensitive string equality. The query is deferred, so
            // Count() and ElementAt each run it again over GetRows().
            rows = CurrentOrderData.DownloadSet.GetRows().Where(d => d[searchfieldname].Equals(searchfieldvalue));
            if (rows.Count() == 0)
            {
                logInfo = string.Format("download set is missing {0} field with value {1}", searchfieldname, searchfieldvalue);
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return errorcodetoreturn;
            }
            // Only the first match is used; any later rows with the same search value are ignored.
            valuefrombusinessystem = rows.ElementAt(0)[fieldnametogetvaluefrom];
            return CfcNexTestErrorCodes.NoError;
        }
        /// <summary>
        /// Reads one field from the first row of the unit data set. The checks run in order:
        /// toolkit or set missing, then column missing (the caller's code), then no rows. So a set
        /// with no rows but a missing column reports the column error.
        /// </summary>
        public static CfcNexTestErrorCodes GetUnitDataSetData(NexTestCfcDataToolkit CurrentPhoneUnitData, string fieldnametogetvaluefrom, CfcNexTestErrorCodes missingfielderror, ref ParametricDataStruct parametricdata, out string valuefrombusinessystem)
        {
            string loggroup = System.Reflection.MethodBase.GetCurrentMethod().Name;
            valuefrombusinessystem = string.Empty;
            string logInfo;
            if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null)
            {
                logInfo = string.Format("unit data set is missing or row count is 0");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return CfcNexTestErrorCodes.UnitDataSetMissing;
            }
            if (CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals(fieldnametogetvaluefrom)).Count() == 0)
            {
                logInfo = string.Format("unit data set is missing {0} field", fieldnametogetvaluefrom);
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return missingfielderror;
            }
            if (CurrentPhoneUnitData.UnitDataSet.RowCount == 0)
            {
                logInfo = string.Format("unit data set does not have any rows");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return CfcNexTestErrorCodes.UnitDataSetHasNoRows;
            }
            // The first row is the only row read; any further rows are not looked at.
            valuefrombusinessystem = CurrentPhoneUnitData.UnitDataSet.GetRows()[0][fieldnametogetvaluefrom];
            return CfcNexTestErrorCodes.NoError;
        }
        /// <summary>
        /// Writes a value into the first unit data set row, using the same three checks, in the
        /// same order, as GetUnitDataSetData.
        /// </summary>
        public static CfcNexTestErrorCodes SetUnitDataSetData(NexTestCfcDataToolkit CurrentPhoneUnitData, string fieldnametosetvalueto, string valuefrombusinesssystem, CfcNexTestErrorCodes missingfielderror, ref ParametricDataStruct parametricdata)
        {
            string loggroup = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logInfo;
            if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null)
            {
                logInfo = string.Format("unit data set is missing or row count is 0");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return CfcNexTestErrorCodes.UnitDataSetMissing;
            }
            if (CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals(fieldnametosetvalueto)).Count() == 0)
            {
                logInfo = string.Format("unit data set is missing {0} field", fieldnametosetvalueto);
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return missingfielderror;
            }
            if (CurrentPhoneUnitData.UnitDataSet.RowCount == 0)
            {
                logInfo = string.Format("unit data set does not have any rows");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = logInfo;
                return CfcNexTestErrorCodes.UnitDataSetHasNoRows;
            }
            // The value is assigned through the row dictionary returned by GetRows()[0].
            CurrentPhoneUnitData.UnitDataSet.GetRows()[0][fieldnametosetvalueto] = valuefrombusinesssystem;
            return CfcNexTestErrorCodes.NoError;
        }
        /// <summary>
        /// Returns one identifier for the phone from the first unit data set row, with no
        /// ParametricDataStruct to fill. All three columns MEID, IMEI and MSN must exist, or the
        /// result is UnitDataSetGenericFieldOrValueMissing.
        /// </summary>
        public static CfcNexTestErrorCodes GetSerialNumberUnitDataSetData(NexTestCfcDataToolkit CurrentPhoneUnitData, out string valuefrombusinessystem)
        {
            string loggroup = System.Reflection.MethodBase.GetCurrentMethod().Name;
            valuefrombusinessystem = string.Empty;
            string logInfo;
            if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null)
            {
                logInfo = string.Format("unit data set is missing or row count is 0");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                return CfcNexTestErrorCodes.UnitDataSetMissing;
            }
            if (CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals("MEID")).Count() == 0 ||
                CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals("IMEI")).Count() == 0 ||
                    CurrentPhoneUnitData.UnitDataSet.GetColumns().Where(c => c.Equals("MSN")).Count() == 0)
            {
                logInfo = "unit data set is missing field MEID or IMEI or MSN";
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                return CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing;
            }
            if (CurrentPhoneUnitData.UnitDataSet.RowCount == 0)
            {
                logInfo = string.Format("unit data set does not have any rows");
                Logger.LogMessage(LogGroup, loggroup, logInfo, TraceEventType.Error, AddTimeToLogMessage);
                return CfcNexTestErrorCodes.UnitDataSetHasNoRows;
            }
            // The order of preference is MEID, then IMEI, then MSN; each later column is read only
            // when the earlier one is null or empty. If all three are empty, the out value is
            // empty or null and the result is still NoError.
            valuefrombusinessystem = CurrentPhoneUnitData.UnitDataSet.GetRows()[0]["MEID"];
            if (string.IsNullOrEmpty(valuefrombusinessystem))
            {
                valuefrombusinessystem = CurrentPhoneUnitData.UnitDataSet.GetRows()[0]["IMEI"];
            }
            if (string.IsNullOrEmpty(valuefrombusinessystem))
            {
                valuefrombusinessystem = CurrentPhoneUnitData.UnitDataSet.GetRows()[0]["MSN"];
            }
            return CfcNexTestErrorCodes.NoError;
        }
        /// <summary>
        /// Both bounds are inclusive: with minlen 14 and maxlen 15, lengths 14 and 15 pass and 13
        /// fails. A null string always fails.
        /// </summary>
        public static bool ValidateLength(string s, int maxlen, int minlen)
        {
            if (s == null)
            {
                return false;
            }
            if (s.Length > maxlen || s.Length < minlen)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Compares two version texts: digit runs by their numeric value, other characters ignoring
        /// case, so "v10" sorts after "v9" and "1.10.0" after "1.9.0".
        /// </summary>
        public static int CompareVersionText(string a, string b)
        {
            // i walks a and j walks b on their own, because a run of digits can have a different
            // length in each string.
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                // Only when both current characters are digits are they compared as numbers. A
                // digit set against a letter falls to the character comparison below.
                if (a[i] >= '0' && a[i] <= '9' && b[j] >= '0' && b[j] <= '9')
                {
                    int si = i, sj = j;
                    while (i < a.Length && a[i] >= '0' && a[i] <= '9') i++;
                    while (j < b.Length && b[j] >= '0' && b[j] <= '9') j++;
                    // Leading zeros are trimmed so that "007" and "7" compare equal. An all-zero
                    // run trims to an empty string, which equals another all-zero run.
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    // Once the leading zeros are gone, the longer digit run is the larger number:
                    // "10" beats "9" on length alone. Runs of equal length then compare ordinally,
                    // digit by digit, which gives the numeric order.
                    if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length);
                    int n = string.CompareOrdinal(na, nb);
                    if (n != 0) return n;
                }
                else
                {
                    // Characters other than digit pairs are compared after ToLowerInvariant, so
                    // "A" and "a" are equal.
                    int c = char.ToLowerInvariant(a[i]).CompareTo(char.ToLowerInvariant(b[j]));
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            // Once one string runs out, whichever has more left over sorts later: "1.2" vs "1.2.3"
            // compares 0 with 2 and returns a negative value. Equal leftovers return 0.
            return (a.Length - i).CompareTo(b.Length - j);
        }
        /// <summary>
        /// True when the string has no character outside ASCII letters and digits; an empty string
        /// is also true.
        /// </summary>
        public static bool IsAlphaNumeric(string s)
        {
            Regex r = new Regex("[^a-zA-Z0-9]");
            return !r.IsMatch(s);
        }
        /// <summary>
        /// AllowHexSpecifier takes only hex digits, with no "0x" prefix, sign or surrounding
        /// spaces. Up to 16 hex digits fit in a long, so longer strings, empty strings and null
        /// give false.
        /// </summary>
        public static bool IsHex(string s)
        {
            long i;
            bool b;

            // The parsed value is thrown away; only the success flag is returned.
            b = long.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out i);
            return b;
        }
        /// <summary>
        /// NumberStyles.Integer allows leading and trailing white space and a leading sign, and the
        /// value must fit in a long. An empty string gives false.
        /// </summary>
        public static bool IsDecimal(string s)
        {
            long i;
            bool b;

            b = long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
            return b;
        }
        /// <summary>
        /// Adds text to the phone's LOCK or IMEI template file. It works only for an order whose
        /// SITE_CODE is one of the three listed codes and a PhoneTrackId of at least three
        /// characters. Any exception is caught and gives false.
        /// </summary>
        public static bool StoreTemplateDataGnpo(NexTestCfcDataToolkit CurrentPhoneUnitData, PhoneIdentifiers CurrentPhoneIdentifiers, string TemplateName, string TemplateData)
        {
            try
            {
                if (CurrentPhoneIdentifiers == null || CurrentPhoneUnitData == null || CurrentPhoneUnitData.OrderInfo == null ||
                    string.IsNullOrEmpty(TemplateName) || string.IsNullOrEmpty(TemplateData) ||
                     !CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SITE_CODE") || string.IsNullOrEmpty(CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"]) ||
                    (!CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("LV")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL93")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL965")))
                {
                    return false;
                }
                // The first three characters of PhoneTrackId name the sub-folder on l:, so shorter
                // ids are turned away here.
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneTrackId) || CurrentPhoneIdentifiers.PhoneTrackId.Length < 3)
                {
                    return false;
                }
                string defaultLogDrive = @"c:\prod\log";
                string logfile = string.Empty;

                // If l: exists, the folder becomes l:\<first three id chars>; otherwise it stays
                // c:\prod\log. For id "ABC123" and template "lock" this gives
                // l:\ABC\LOCK\ABC123_lock.txt.
                if (Directory.Exists(@"l:"))
                {
                    defaultLogDrive = string.Format(@"l:\{0}", CurrentPhoneIdentifiers.PhoneTrackId.Substring(0, 3));
                    if (!Directory.Exists(defaultLogDrive))
                    {
                        Directory.CreateDirectory(defaultLogDrive);
                    }
                }
                // The template folder is named in upper case and created if missing, even for
                // template names that later match no branch.
                defaultLogDrive = string.Format(@"{0}\{1}", defaultLogDrive, TemplateName.ToUpper());
                if (!Directory.Exists(defaultLogDrive))
                {
                    Directory.CreateDirectory(defaultLogDrive);
                }
                // Only LOCK and IMEI are written, matched case-insensitively. Any other name falls
                // through and returns false, after its folder has already been created.
                if (TemplateName.ToUpper().Equals("LOCK"))
                {
                    string ExistingData = string.Empty;
                    logfile = string.Format(@"{0}\{1}_lock.txt", defaultLogDrive, CurrentPhoneIdentifiers.PhoneTrackId);
                    FileInfo f = new FileInfo(logfile);
                    if (f.Exists)
                    {
                        ExistingData = File.ReadAllText(logfile);
                    }
                    // The new data is added after a newline, so the file starts with an empty line
                    // and each later call adds one more line; the whole file is read and written
                    // again each time.
                    ExistingData = ExistingData + Environment.NewLine + TemplateData;
                    File.WriteAllText(logfile, ExistingData);
                    return true;
                }
                else if (TemplateName.ToUpper().Equals("IMEI"))
                {
                    string ExistingData = string.Empty;
                    logfile = string.Format(@"{0}\{1}_imei.txt", defaultLogDrive, CurrentPhoneIdentifiers.PhoneTrackId);
                    FileInfo f = new FileInfo(logfile);
                    if (f.Exists)
                    {
                        ExistingData = File.ReadAllText(logfile);
                    }
                    ExistingData = ExistingData + Environment.NewLine + TemplateData;
                    File.WriteAllText(logfile, ExistingData);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Binary overload: the same site and track id checks and the same folder rules, but any
        /// template name is accepted. The bytes go to &lt;id&gt;_&lt;TEMPLATE&gt;.bin and replace
        /// any earlier file. A null TemplateData throws inside the try, so the result is false.
        /// </summary>
        public static bool StoreTemplateDataGnpo(NexTestCfcDataToolkit CurrentPhoneUnitData, PhoneIdentifiers CurrentPhoneIdentifiers, string TemplateName, byte[] TemplateData)
        {
            try
            {
                if (CurrentPhoneIdentifiers == null || CurrentPhoneUnitData == null || CurrentPhoneUnitData.OrderInfo == null ||
                    string.IsNullOrEmpty(TemplateName) || TemplateData.Length == 0 ||
                     !CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SITE_CODE") || string.IsNullOrEmpty(CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"]) ||
                    (!CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("LV")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL93")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL965")))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneTrackId) || CurrentPhoneIdentifiers.PhoneTrackId.Length < 3)
                {
                    return false;
                }
                string defaultLogDrive = @"c:\prod\log";
                string logfile = string.Empty;

                if (Directory.Exists(@"l:"))
                {
                    defaultLogDrive = string.Format(@"l:\{0}", CurrentPhoneIdentifiers.PhoneTrackId.Substring(0, 3));
                    if (!Directory.Exists(defaultLogDrive))
                    {
                        Directory.CreateDirectory(defaultLogDrive);
                    }
                }
                defaultLogDrive = string.Format(@"{0}\{1}", defaultLogDrive, TemplateName.ToUpper());
                if (!Directory.Exists(defaultLogDrive))
                {
                    Directory.CreateDirectory(defaultLogDrive);
                }

                logfile = string.Format(@"{0}\{1}_{2}.bin", defaultLogDrive, CurrentPhoneIdentifiers.PhoneTrackId, TemplateName.ToUpper());
                File.WriteAllBytes(logfile, TemplateData);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads back what the string overload of StoreTemplateDataGnpo wrote for LOCK or IMEI,
        /// using the same site and track id checks. Unlike the store method, it never creates
        /// folders.
        /// </summary>
        public static bool RetrieveTemplateDataGnpo(NexTestCfcDataToolkit CurrentPhoneUnitData, PhoneIdentifiers CurrentPhoneIdentifiers, string TemplateName, out string TemplateData)
        {
            TemplateData = string.Empty;
            try
            {
                if (CurrentPhoneIdentifiers == null || CurrentPhoneUnitData == null || CurrentPhoneUnitData.OrderInfo == null ||
                    string.IsNullOrEmpty(TemplateName) || !CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SITE_CODE")
                    || string.IsNullOrEmpty(CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"]) ||
                    (!CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("LV")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL93")
                    && !CurrentPhoneUnitData.OrderInfo.KeyValueList["SITE_CODE"].Equals("IL965")))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneTrackId) || CurrentPhoneIdentifiers.PhoneTrackId.Length < 3)
                {
                    return false;
                }

                string defaultLogDrive = @"c:\prod\log";
                string logfile = string.Empty;

                // This path must match the one built by StoreTemplateDataGnpo. Without l:,
                // defaultLogDrive becomes c:\prod\log\<TEMPLATE>, as in the store method.
                if (Directory.Exists(@"l:"))
                {
                    // On l: a missing template folder gives false. On c:, a missing folder or file
                    // is not an error.
                    defaultLogDrive = string.Format(@"l:\{0}\{1}", CurrentPhoneIdentifiers.PhoneTrackId.Substring(0, 3), TemplateName.ToUpper());
                    if (!Directory.Exists(defaultLogDrive))
                    {
                        return false;
                    }
                }
                else
                {
                    defaultLogDrive = string.Format(@"{0}\{1}", defaultLogDrive, TemplateName.ToUpper());
                }
                // A missing file still gives true with an empty TemplateData, so callers cannot
                // tell "never stored" from "stored nothing". Template names other than LOCK and
                // IMEI give false.
                if (TemplateName.ToUpper().Equals("LOCK"))
                {
                    string ExistingData = string.Empty;
                    logfile = string.Format(@"{0}\{1}_lock.txt", defaultLogDrive, CurrentPhoneIdentifiers.PhoneTrackId);
                    FileInfo f = new FileInfo(logfile);
                    if (f.Exists)
                    {
                        ExistingData = File.ReadAllText(logfile);
                    }
                    // Text written by the store method starts with a newline, and that newline is
                    // returned as part of the data.
                    TemplateData = ExistingData;
                    return true;
                }
                else if (TemplateName.ToUpper().Equals("IMEI"))
                {
                    string ExistingData = string.Empty;
                    logfile = string.Format(@"{0}\{1}_imei.txt", defaultLogDrive, CurrentPhoneIdentifiers.PhoneTrackId);
                    FileInfo f = new FileInfo(logfile);
                    if (f.Exists)
                    {
                        ExistingData = File.ReadAllText(logfile);
                    }
                    TemplateData = ExistingData;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// True for a null or empty IMEI, or when its first IMEI_COMPARE_LENGTH characters equal
        /// any of the listed patterns; otherwise false. The match is exact and case-sensitive.
        /// </summary>
        public static bool IsDefaultImei(string IMEI)
        {
            if (!string.IsNullOrEmpty(IMEI) && !IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00000001123456")
                          && !IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00000000000000")
                          && !IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF")
                          && !IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00499901064999")
                          && !IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00499901064000")
                          )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Works the same way as IsDefaultImei, using MEID_COMPARE_LENGTH and two patterns; null or
        /// empty counts as default.
        /// </summary>
        public static bool IsDefaultMEID(string MEID)
        {
            if (!string.IsNullOrEmpty(MEID) &&
                !MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("00000000000000")
                && !MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF")
                )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Unlike the IMEI and MEID checks, null or empty here gives false. It returns true only
        /// when the first MSN_COMPARE_LENGTH characters match the pattern.
        /// </summary>
        public static bool IsDefaultMsn(string MSN)
        {
            if (string.IsNullOrEmpty(MSN))
            {
                return false;
            }
            if (!MSN.Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH).Equals("0000000000"))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Computes the Luhn check digit for up to the first 14 digits of innumber and returns it
        /// as a one-character string. The return value is NoError, or InvalidDataFromPhone for
        /// input that does not parse as a decimal long.
        /// </summary>
        public static int CalculateLuhnChecksum(string innumber, out string checksum)
        {
            // For input that is not decimal, checksum is set to the last character of the input,
            // or "0" if the input is empty, so callers always get a value back.
            if (!IsDecimal(innumber))
            {
                checksum = "0";
                if (innumber.Length > 0)
                {
                    checksum = innumber.Substring(innumber.Length - 1, 1);
                }
                return (int)CfcNexTestErrorCodes.InvalidDataFromPhone;
            }
            string newNumber = innumber;
            // Only the first 14 characters are used, so a full 15-digit IMEI has its existing
            // check digit dropped before the new one is computed.
            if (innumber.Length > 14)
            {
                newNumber = innumber.Substring(0, 14);
            }

            // Each entry is the digit sum of twice the index minus the index: 5 doubles to 10,
            // which sums to 1, so the entry is 1-5 = -4. Adding the digit and then its entry gives
            // the digit sum of the doubled digit.
            int[] deltaArray = { 0, 1, 2, 3, 4, -4, -3, -2, -1, 0 };
            int check_sum = 0;
            bool odd = true;
            char[] digitArray = newNumber.ToCharArray();

            // Walks from the rightmost digit, which is doubled first, as the Luhn rule requires
            // for the digit next to the check digit. For "7992739871" the plain digits sum to 62
            // and the doubled ones add 5, giving 67.
            for (int i = digitArray.Length - 1; i > -1; i--)
            {
                int temp = digitArray[i] - '0';
                check_sum += temp;
                if (odd)
                {
                    check_sum += deltaArray[temp];
                }
                odd = !odd;
            }
            // The outer modulo maps a sum ending in 0 to check digit 0 rather than 10; with 67 the
            // result is (10-7)%10 = 3.
            checksum = string.Format("{0}", (10 - check_sum % 10) % 10);
            return (int)CfcNexTestErrorCodes.NoError;
        }
        /// <summary>
        /// Checks that an IMEI ends in the right Luhn digit. It returns IMEIReadFailure if the IMEI
        /// is shorter than IMEI_LENGTH, and InvalidDataFromPhone if the base is not decimal or the
        /// digit does not match.
        /// </summary>
        public static int ValidateLuhnDigit(string IMEI)
        {
            int result = (int)CfcNexTestErrorCodes.IMEIReadFailure;

            if (IMEI.Length < CfcNexTestConstants.IMEI_LENGTH)
            {
                return result;
            }

            // The base is taken from the first IMEI_COMPARE_LENGTH characters, and
            // CalculateLuhnChecksum itself uses at most 14 of them.
            string baseimei = IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH);
            string luhnDigit = string.Empty;

            result = CalculateLuhnChecksum(baseimei, out luhnDigit);
            if (result != (int)CfcNexTestErrorCodes.NoError)
            {
                return result;
            }
            baseimei = string.Format("{0}{1}", baseimei, luhnDigit);
            // The rebuilt base plus check digit is compared with the whole input, so any extra
            // characters after the check digit also cause InvalidDataFromPhone.
            if (string.Compare(baseimei, IMEI) != 0)
            {
                return (int)CfcNexTestErrorCodes.InvalidDataFromPhone;
            }
            return result;
        }

        /// <summary>
        /// Sets one row per component in the version set: any rows with the same COMPONENT are
        /// deleted before the new row is added, with the label column left empty.
        /// </summary>
        public static bool AddComponentVersion(NexTestCfcDataToolkit toolkit, string componentname, string componentvalue)
        {
            if (toolkit == null || toolkit.VersionSet == null || string.IsNullOrEmpty(componentname))
            {
                return false;
            }
            Dictionary<string, string> columndata = new Dictionary<string, string>();
            columndata.Add("COMPONENT", componentname);
            columndata.Add("CLEARCASE_LABEL", string.Empty);
            columndata.Add("VERSION", componentvalue);
            toolkit.VersionSet.DeleteRows("COMPONENT", componentname);
            toolkit.VersionSet.AddRow(columndata);
            return true;
        }

        /// <summary>
        /// Builds a hardware row with fixed EQUIPMENT and VENDOR texts, componentvalue as MODEL,
        /// and a blank serial number and tags. It replaces rows by deleting on the EQUIPMENT column
        /// and then adding the new row.
        /// </summary>
        public static bool AddHardwareComponent(NexTestCfcDataToolkit toolkit, string componentname, string componentvalue)
        {
            if (toolkit == null || toolkit.HardwareEquipmentDataSet == null || string.IsNullOrEmpty(componentname))
            {
                return false;
            }
            try
            {
                Dictionary<string, string> columndata = new Dictionary<string, string>();
                columndata.Add("EQUIPMENT", "BlackBox");
                columndata.Add("VENDOR", "Beartooth");
                columndata.Add("MODEL", componentvalue);
                columndata.Add("SERIAL_NUMBER", "");
                columndata.Add("TAG_1", "");
                columndata.Add("TAG_2", "");
                columndata.Add("TAG_3", "");
                toolkit.HardwareEquipmentDataSet.DeleteRows("EQUIPMENT", componentname);
                toolkit.HardwareEquipmentDataSet.AddRow(columndata);
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Records the USB hub's vendor and model. Rows with the same MODEL are deleted first, so
        /// each hub model has one row. A null usbhub throws inside the try and is caught there.
        /// </summary>
        public static bool AddUSBCardComponent(NexTestCfcDataToolkit toolkit, USBHub usbhub)
        {
            if (toolkit == null || toolkit.USBCardDataSet == null)
            {
                return false;
            }
            try
            {
                Dictionary<string, string> columndata = new Dictionary<string, string>();
                columndata.Add("EQUIPMENT", "USBCard");
                columndata.Add("VENDOR", usbhub.Vendor);
                columndata.Add("MODEL", usbhub.Model);
                columndata.Add("SERIAL_NUMBER", "");
                columndata.Add("TAG_1", "");
                columndata.Add("TAG_2", "");
                columndata.Add("TAG_3", "");
                toolkit.USBCardDataSet.DeleteRows("MODEL", usbhub.Model);
                toolkit.USBCardDataSet.AddRow(columndata);
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Records the PC's vendor, model, name, serial number, processor and RAM, and replaces any
        /// earlier rows that have the same MODEL.
        /// </summary>
        public static bool AddPCInfoComponent(NexTestCfcDataToolkit toolkit, PCInfo pcinfo)
        {
            if (toolkit == null || toolkit.PCInfoDataSet == null)
            {
                return false;
            }
            try
            {
                Dictionary<string, string> columndata = new Dictionary<string, string>();
                columndata.Add("EQUIPMENT", "PC");
                columndata.Add("VENDOR", pcinfo.Vendor);
                columndata.Add("MODEL", pcinfo.Model);
                columndata.Add("Name", pcinfo.ComputerName);
                columndata.Add("SerialNumber", pcinfo.SerialNumber);
                columndata.Add("Processor", pcinfo.Processor);
                columndata.Add("RAM", pcinfo.RAM);
                columndata.Add("TAG_1", "");
                toolkit.PCInfoDataSet.DeleteRows("MODEL", pcinfo.Model);
                toolkit.PCInfoDataSet.AddRow(columndata);
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Records a port number, as decimal text, with its USB1 and USB2 path prefixes and blank
        /// tags.
        /// </summary>
        public static bool AddPortPathPrefixComponent(NexTestCfcDataToolkit toolkit, int portnumber, PortPathPrefix portpathprefix)
        {
            if (toolkit == null || toolkit.PortPathPrefixDataSet == null)
            {
                return false;
            }
            try
            {
                Dictionary<string, string> columndata = new Dictionary<string, string>();
                columndata.Add("PORTNUMBER", portnumber.ToString());
                columndata.Add("USB1", portpathprefix.USB1);
                columndata.Add("USB2", portpathprefix.USB2);
                columndata.Add("TAG_1", "");
                columndata.Add("TAG_2", "");
                columndata.Add("TAG_3", "");
                columndata.Add("TAG_4", "");

                // Rows are replaced by their USB2 prefix, so a port whose USB2 path is already
                // stored replaces that row, even if its number is different.
                toolkit.PortPathPrefixDataSet.DeleteRows("USB2", portpathprefix.USB2);
                toolkit.PortPathPrefixDataSet.AddRow(columndata);
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
