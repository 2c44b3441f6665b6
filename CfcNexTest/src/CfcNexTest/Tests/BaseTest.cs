/*
 * Holds the base class for station tests, the attributes that say what data each test needs, and
 * reflection helpers that find tests in the running assembly. A test class names its required
 * order tags, download-set categories and unit-data fields with class attributes.
 * ValidateDataSetup reads those attributes back and checks them against the order and unit data on
 * the instance, adding one message line per problem. GetAvailableTestAndDetails walks the BaseTest
 * subclasses that carry a TestAttribute, gathers their precondition enums and TestParameter
 * properties, and writes rows into three tables of a DataSet the caller supplies. Tests are
 * created by type name through CreateInstance, take station context through UpdateFrom and run
 * through an overridden Execute; timeouts are kept per thread, while the logger, locks and flags
 * are static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware;
using CfcNexTest.TesterHost;
using LoggingLibrary;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;
using System.Collections;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Marks a public enum nested in a test class as a precondition enum. GetPreconditions and
    /// GetPreconditionName find such enums through GetMembers(), which returns only public members,
    /// so a non-public nested enum is not picked up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class PreConditionAttribute : Attribute
    {

    }
    /// <summary>
    /// Declares one order-info tag a test needs; AllowMultiple lets a class list several tags.
    /// ValidateDataSetup matches it by exact attribute type and reports TagOrValueMissingErrorCode
    /// when the tag is absent from OrderInfo.KeyValueList, or, with IsValueRequired, when its value
    /// is null or empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class OrderInfoAttribute : Attribute
    {
        /// <summary>
        /// Parameterless form for named-argument use: a value is required and the generic
        /// missing-tag code applies unless overridden; TagName stays null until set.
        /// </summary>
        public OrderInfoAttribute()
        {
            IsValueRequired = true;
            TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoGenericTagOrValueMissing;
        }
        /// <summary>
        /// Names the tag, says whether its value must be non-empty, and gives the code reported
        /// when either check fails.
        /// </summary>
        public OrderInfoAttribute(string tagName, bool isValueRequired, CfcNexTestErrorCodes tagOrValueMissingErrorCode)
        {
            TagName = tagName;
            IsValueRequired = isValueRequired;
            TagOrValueMissingErrorCode = tagOrValueMissingErrorCode;
        }
        public string TagName { get; set; }
        public bool IsValueRequired { get; set; }
        public CfcNexTestErrorCodes TagOrValueMissingErrorCode { get; set; }
    }
    /// <summary>
    /// Declares one Unit_Data_Set column a test needs. ValidateDataSetup fails it when the column
    /// is absent, and, with IsValueRequired, when the set has no rows or the first row's value for
    /// the field is null or empty; later rows are not looked at.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UnitDataSetAttribute : Attribute
    {
        public UnitDataSetAttribute()
        {
            IsValueRequired = true;
            FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing;
        }
        public string FieldName { get; set; }
        public bool IsValueRequired { get; set; }
        public CfcNexTestErrorCodes FieldOrValueMissingErrorCode { get; set; }
    }
    /// <summary>
    /// Declares one download-set category a test needs. ValidateDataSetup requires a CATEGORY
    /// column and at least one row whose CATEGORY equals CategoryName exactly, and reports
    /// CategoryMissingErrorCode otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DownloadSetAttribute : Attribute
    {
        public DownloadSetAttribute()
        {
            // Default code for a category with no matching row; a missing CATEGORY column is
            // reported with its own fixed code whatever this holds.
            CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetGenericCategoryColumnMissing;
        }
        public DownloadSetAttribute(string categoryName, CfcNexTestErrorCodes categoryMissingErrorCode)
        {
            CategoryName = categoryName;
            CategoryMissingErrorCode = categoryMissingErrorCode;
        }
        public string CategoryName { get; set; }
        public CfcNexTestErrorCodes CategoryMissingErrorCode { get; set; }
    }
    /// <summary>
    /// Marks a member of a PreCondition enum: the step's result that the member stands for, and the
    /// value the step sets for it, if any.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PreConditionValueAttribute : Attribute
    {
        public BaseTest.TestStatus PreConditionResult { get; set; }
        public string ResultSetValue { get; set; }
    }
    /// <summary>
    /// Orders strings with string.Compare, ignoring case under the current culture;
    /// GetAvailableTests uses it, so for example "Tests.alpha" sorts before "Tests.Beta".
    /// </summary>
    public class CaseInsensitiveComparer : System.Collections.Generic.IComparer<string>
    {
        #region IComparer<string> Members

        public int Compare(string x, string y)
        {
            return string.Compare(x, y, true);
        }

        #endregion
    }
    /// <summary>
    /// Root of all station tests. Static members serve the whole process: the logger, LogGroup, the
    /// lock objects and the setup flags. The instance properties carry per-test station context,
    /// which UpdateFrom passes from one test to the next.
    /// </summary>
    public class BaseTest
    {
        /// <summary>
        /// Chooses which half of ValidateDataSetup runs. OrderData checks order-info tags and
        /// download-set categories, UnitData checks unit-data fields, and ALL runs both.
        /// </summary>
        public enum ValidateDataTypes
        {
            OrderData,
            UnitData,
            ALL
        }
        /// <summary>
        /// Created once per process and shared by every test through Logger; most catch blocks
        /// below log the exception message and stack trace here at Error level.
        /// </summary>
        protected static readonly LoggingLibrary.LoggingProxy _logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Carried from test to test by UpdateFrom; empty until a caller sets it.
        /// </summary>
        public string ProcessoThreadSlotDataName = string.Empty;
        protected static readonly object _apklock = new object();
        protected static readonly object _pkilock = new object();
        /// <summary>
        /// Skip result held as a double; it is the same number as TEST_SKIPPED and
        /// TestStatus.Skipped, which is 3.
        /// </summary>
        public static readonly double SKIPPING_TEST = 3;
        public const int NO_ERROR = 0;
        /// <summary>
        /// Result names the steps use bare: SUCCESS and the test* names are Execute results;
        /// TEST_*, TESTRESULT_* are ResultReading values (0 pass, 1 fail, 3 skip);
        /// ERROR_INITIALIZED_OUTPUT marks a reading not taken yet.
        /// </summary>
        protected const int SUCCESS = 0;
        protected const int DefaultSuccessCode = 0;
        protected const int SUCCESS_RESULT_CODE = 0;
        protected const int testPassed = 0;
        /// <summary>
        /// These two Execute results take their numbers from CfcNexTestErrorCodes, unlike the fixed
        /// 0, 1 and 3 reading values below.
        /// </summary>
        protected const int testFailed = (int)CfcNexTestErrorCodes.TestFailed;
        protected const int testUnknownError = (int)CfcNexTestErrorCodes.UnknownError;
        protected const int TEST_PASSED = 0;
        protected const int TEST_FAILED = 1;
        protected const int TEST_SKIPPED = 3;
        protected const int TESTRESULT_PASS = 0;
        protected const int TESTRESULT_FAIL = 1;
        protected const int ERROR_INITIALIZED_OUTPUT = -1;
        protected const TraceEventType logLevel = TraceEventType.Information;
        protected const TraceEventType logErrorLevel = TraceEventType.Error;
        /// <summary>
        /// The pass and skip results as the PreCondition enums number them.
        /// </summary>
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Passed and Pass are two names for 0. PreConditionValueAttribute.PreConditionResult is of
        /// this type, so a precondition member is tagged as a pass or a skip with these values.
        /// </summary>
        public enum TestStatus
        {
            Passed = 0,
            Pass = 0,
            Skipped = 3
        }
        /// <summary>
        /// Evaluated in the static initializer, where the current method is BaseTest's type
        /// constructor, so loggroup is "BaseTest". Derived tests share this one static value and so
        /// log under the same group.
        /// </summary>
        protected static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        protected static bool AddTimeToLogMessage = true;
        /// <summary>
        /// Static flags shared by all instances and threads; both start false.
        /// </summary>
        protected static bool PkiDongleValidationComplete = false;
        protected static bool SecureAdbKeysSetupComplete = false;
        protected static readonly object _adbserverlock = new object();
        protected static readonly object _genericscreenlock = new object();
        protected static object SwitchLock = new object();
        public CfcNexTest.DataAccess.PhoneIdentifiers CurrentPhoneIdentifiers;
        /// <summary>
        /// A [ThreadStatic] field is separate for each thread, and a field initializer would run
        /// only for the first thread. The timeouts therefore stay nullable, and the getters fill in
        /// the 30000 ms default on the first read in each thread.
        /// </summary>
        [ThreadStatic]
        private static int? _readtimeoutinmilliseconds;
        [ThreadStatic]
        private static int? _writetimeoutinmilliseconds;
        public bool HasVariableResultReading = false;

        /// <summary>
        /// Marked cdecl so the delegate can be marshalled to native code as a function pointer that
        /// calls back with one pointer argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Progress(IntPtr p);
        /// <summary>
        /// Callback for progress text, given a port number and a message; UpdateFrom passes it on
        /// so later tests report to the same place.
        /// </summary>
        public BaseTest.DisplayTestMessage UpdateTestProgress { get; set; }

        public BaseTest.LogBoxUsageDelegate LogBoxUsage { get; set; }

        public CfcNexTest.DataAccess.NexTestCfcDataToolkit CurrentOrderData { get; set; }

        public CfcNexTest.DataAccess.NexTestCfcDataToolkit CurrentPhoneUnitData { get; set; }

        public string SiteCode { get; set; }

        public CfcNexTest.Hardware.CfcPhoneDetector PhoneDetector { get; set; }

        public CfcNexTest.Hardware.CfcBatteryController BatteryController { get; set; }

        public CfcNexTest.DataAccess.CfcDataManager DataManager { get; set; }

        public StationSetupSection StationSetup { get; set; }

        /// <summary>
        /// Per-thread read timeout in milliseconds. A value set on one thread is not seen by other
        /// threads, and a thread that never sets it reads 30000.
        /// </summary>
        public static int ReadTimeOutInMilliseconds
        {
            get
            {
                if (!_readtimeoutinmilliseconds.HasValue)
                {
                    _readtimeoutinmilliseconds = 30000;
                }
                return _readtimeoutinmilliseconds.Value;
            }
            set
            {
                _readtimeoutinmilliseconds = value;
            }
        }

        /// <summary>
        /// Works the same way as ReadTimeOutInMilliseconds, with its own per-thread field and the
        /// same 30000 default.
        /// </summary>
        public static int WriteTimeOutInMilliseconds
        {
            get
            {
                if (!_writetimeoutinmilliseconds.HasValue)
                {
                    _writetimeoutinmilliseconds = 30000;
                }
                return _writetimeoutinmilliseconds.Value;
            }

            set
            {
                _writetimeoutinmilliseconds = value;
            }
        }

        protected static LoggingLibrary.LoggingProxy Logger
        {
            get
            {
                return _logger;
            }
        }

        protected static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Leaves all context unset. CreateInstance reaches derived tests through Activator, so a
        /// derived test needs a public parameterless constructor to be created by name.
        /// </summary>
        public BaseTest()
        {

        }
        /// <summary>
        /// Builds a test that shares the station context of an existing one; a null argument throws
        /// inside UpdateFrom.
        /// </summary>
        public BaseTest(BaseTest basetest)
        {
            UpdateFrom(basetest);
        }

        /// <summary>
        /// Validates a test known only by its type name. CreateInstance builds it, the given order
        /// and unit data are attached, and the instance overload does the checking. A failed
        /// creation and any exception thrown during validation both return
        /// UnableToCreateTestInstance; for the exception case, error gets a generic message and the
        /// exception is logged.
        /// </summary>
        public static CfcNexTestErrorCodes ValidateDataSetup(string type, CfcNexTest.DataAccess.NexTestCfcDataToolkit orderdata, CfcNexTest.DataAccess.NexTestCfcDataToolkit unitdata, BaseTest.ValidateDataTypes validatetype, out string error)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            error = string.Empty;
            try
            {
                BaseTest baseTest;
                baseTest = CreateInstance(type);
                if (baseTest == null)
                {
                    error = string.Format("unable to create test instance {0}", type);
                    return CfcNexTestErrorCodes.UnableToCreateTestInstance;
                }

                // The new instance has no context of its own, so the data must be attached before
                // the attribute checks read it.
                baseTest.CurrentOrderData = orderdata;
                baseTest.CurrentPhoneUnitData = unitdata;

                return baseTest.ValidateDataSetup(validatetype, out error);
            }
            catch (Exception ex)
            {
                error = string.Format("exception while trying to process test {0}", type);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return CfcNexTestErrorCodes.UnableToCreateTestInstance;
        }
        /// <summary>
        /// Checks the data this test declares through its class attributes against CurrentOrderData
        /// and CurrentPhoneUnitData. Each failing check overwrites result, so the returned code is
        /// the one from the last failure found, and NoError means nothing failed. Example: if tags
        /// X and Y are both missing, the message gets "Tag X missing" and "Tag Y missing" lines,
        /// and the code comes from whichever attribute was examined last.
        /// </summary>
        public CfcNexTestErrorCodes ValidateDataSetup(BaseTest.ValidateDataTypes validatetype, out string error)
        {
            CfcNexTestErrorCodes result;
            result = CfcNexTestErrorCodes.NoError;
            StringBuilder stringBuilder;
            stringBuilder = new StringBuilder();
            error = string.Empty;
            // Order-side checks: order-info tags first, then download-set categories.
            if (validatetype == ValidateDataTypes.ALL || validatetype == ValidateDataTypes.OrderData)
            {
                System.Collections.Generic.List<object> orderInfoAttributes;
                // Uses an exact type comparison, so only OrderInfoAttribute itself counts, not a
                // subclass of it.
                orderInfoAttributes = (from p in GetType().GetCustomAttributes(false)
                        where p.GetType().Equals(typeof(OrderInfoAttribute))
                        select p).ToList<object>();
                if (orderInfoAttributes.Count > 0)
                {
                    // With no OrderInfo at all, no per-tag check runs and the single
                    // OrderInfoIsMissing code is used.
                    if (CurrentOrderData == null || CurrentOrderData.OrderInfo == null)
                    {
                        error = "no order data available for the test";
                        result = CfcNexTestErrorCodes.OrderInfoIsMissing;
                    }
                    else
                    {
                        foreach (OrderInfoAttribute orderInfoAttribute in orderInfoAttributes)
                        {
                            // An absent tag always fails. A present tag fails only when
                            // IsValueRequired is set and its value is null or empty. Both failures
                            // report the attribute's own code.
                            if (!CurrentOrderData.OrderInfo.KeyValueList.ContainsKey(orderInfoAttribute.TagName))
                            {
                                stringBuilder.Append(string.Format("Tag {0} missing\r\n", orderInfoAttribute.TagName));
                                result = orderInfoAttribute.TagOrValueMissingErrorCode;
                            }
                            else if (orderInfoAttribute.IsValueRequired && string.IsNullOrEmpty(CurrentOrderData.OrderInfo.KeyValueList[orderInfoAttribute.TagName]))
                            {
                                stringBuilder.Append(string.Format("value missing for Tag {0}\r\n", orderInfoAttribute.TagName));
                                result = orderInfoAttribute.TagOrValueMissingErrorCode;
                            }
                        }
                    }
                }
                System.Collections.Generic.List<object> downloadSetAttributes;
                downloadSetAttributes = (from p in GetType().GetCustomAttributes(false)
                         where p.GetType().Equals(typeof(DownloadSetAttribute))
                         select p).ToList<object>();
                if (downloadSetAttributes.Count > 0)
                {
                    // Without a download set, the CATEGORY and row checks are skipped and
                    // DownloadSetIsMissing is used.
                    if (CurrentOrderData == null || CurrentOrderData.DownloadSet == null)
                    {
                        stringBuilder.Append("no download set available for the test");
                        result = CfcNexTestErrorCodes.DownloadSetIsMissing;
                    }
                    else
                    {
                        foreach (DownloadSetAttribute downloadSetAttribute in downloadSetAttributes)
                        {
                            // The CATEGORY column check does not depend on the attribute, so when
                            // the column is absent it fails once per DownloadSetAttribute and
                            // appends the same line each time.
                            if (CurrentOrderData.DownloadSet.GetColumns().Where((string c) => c.Equals("CATEGORY")).Count<string>() == 0)
                            {
                                stringBuilder.Append(string.Format("Download set is missing CATEGORY column\r\n", new object[0]));
                                result = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn;
                            }
                            else if (CurrentOrderData.DownloadSet.GetRows().Where((Dictionary<string, string> d) => d["CATEGORY"].Equals(downloadSetAttribute.CategoryName)).Count<Dictionary<string, string>>() == 0)
                            {
                                // Reached when the CATEGORY column exists but no row's CATEGORY
                                // equals CategoryName; string.Equals here is ordinal and
                                // case-sensitive.
                                stringBuilder.Append(string.Format("Download set is missing row for CATEGORY = {0}\r\n", downloadSetAttribute.CategoryName));
                                result = downloadSetAttribute.CategoryMissingErrorCode;
                            }
                        }
                    }
                }
            }
            // Unit-side checks run independently of the order checks, so with ALL a unit failure
            // overwrites any order code found above.
            if (validatetype == ValidateDataTypes.ALL || validatetype == ValidateDataTypes.UnitData)
            {
                System.Collections.Generic.List<object> unitDataSetAttributes;
                unitDataSetAttributes = (from p in GetType().GetCustomAttributes(false)
                         where p.GetType().Equals(typeof(UnitDataSetAttribute))
                         select p).ToList<object>();
                if (unitDataSetAttributes.Count > 0)
                {
                    // A null unit data object or a null set gives UnitDataSetMissing without
                    // looking at individual fields.
                    if (CurrentPhoneUnitData == null || CurrentPhoneUnitData.UnitDataSet == null)
                    {
                        error = "no unit data set available for the test";
                        result = CfcNexTestErrorCodes.UnitDataSetMissing;
                    }
                    else
                    {
                        foreach (UnitDataSetAttribute unitDataSetAttribute in unitDataSetAttributes)
                        {
                            // Column names are compared exactly; a missing column fails whether or
                            // not IsValueRequired is set.
                            if (CurrentPhoneUnitData.UnitDataSet.GetColumns().Where((string c) => c.Equals(unitDataSetAttribute.FieldName)).Count<string>() == 0)
                            {
                                stringBuilder.Append(string.Format("Unit_Data_Set is missing column {0}\r\n", unitDataSetAttribute.FieldName));
                                result = unitDataSetAttribute.FieldOrValueMissingErrorCode;
                            }

                            else if (unitDataSetAttribute.IsValueRequired)
                            {
                                // An empty set reports UnitDataSetHasNoRows rather than the
                                // field's own code, once for each required field.
                                if (CurrentPhoneUnitData.UnitDataSet.RowCount == 0)
                                {
                                    stringBuilder.Append(string.Format("Unit_Data_Set has no rows\r\n", new object[0]));
                                    result = CfcNexTestErrorCodes.UnitDataSetHasNoRows;
                                }
                                else
                                {
                                    // Only the first row is checked; a null or empty value there
                                    // for a required field reports the attribute's code.
                                    if (string.IsNullOrEmpty(CurrentPhoneUnitData.UnitDataSet.GetRows()[0][unitDataSetAttribute.FieldName]))
                                    {
                                        stringBuilder.Append(string.Format("Unit_Data_Set column {0} has no value\r\n", unitDataSetAttribute.FieldName));
                                        result = unitDataSetAttribute.FieldOrValueMissingErrorCode;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // error is set from the collected lines, so it is empty when no check appended
            // anything.
            error = stringBuilder.ToString();
            return result;
        }

        /// <summary>
        /// Passes station context from t to this test: detector, order and unit data, identifiers,
        /// site code, data manager, station setup, slot name and both callbacks. BatteryController
        /// and HasVariableResultReading are not assigned here, so they keep this instance's values.
        /// </summary>
        public void UpdateFrom(BaseTest t)
        {
            PhoneDetector = t.PhoneDetector;
            CurrentOrderData = t.CurrentOrderData;
            CurrentPhoneUnitData = t.CurrentPhoneUnitData;
            CurrentPhoneIdentifiers = t.CurrentPhoneIdentifiers;
            SiteCode = t.SiteCode;
            DataManager = t.DataManager;
            StationSetup = t.StationSetup;
            ProcessoThreadSlotDataName = t.ProcessoThreadSlotDataName;
            UpdateTestProgress = t.UpdateTestProgress;
            LogBoxUsage = t.LogBoxUsage;
        }

        /// <summary>
        /// Converts s to T with Convert.ChangeType under the current culture and returns the result
        /// boxed. It returns defaultValue when s is null or empty, or when the conversion throws,
        /// in which case the failure is logged. Example: ConvertToType&lt;int&gt;("42", 0) gives
        /// 42, while "4x" logs a FormatException and gives 0; the caller casts the object back.
        /// </summary>
        public static object ConvertToType<T>(string s, object defaultValue) where T : IConvertible
        {
            string name = MethodBase.GetCurrentMethod().Name;
            object result = defaultValue;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    result = Convert.ChangeType(s, typeof(T));
                }
                catch (Exception ex)
                {
                    string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                    Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                }
            }
            return result;
        }

        /// <summary>
        /// Entry point each test overrides to run its step on a port. The base version throws, so a
        /// test class that does not override it fails when run.
        /// </summary>
        public virtual int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            throw new Exception("Execute not implemented");
        }
        /// <summary>
        /// Collects name-to-number pairs from every public nested enum marked with
        /// PreConditionAttribute in the named type. An exception is logged and the pairs gathered
        /// so far are returned. Causes include an unknown type name, for which Type.GetType gives
        /// null, or the same member name in two such enums, which makes Add throw.
        /// </summary>
        public static Dictionary<string, int> GetPreconditions(string type)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            Dictionary<string, int> preconditions;
            preconditions = new Dictionary<string, int>();
            try
            {
                System.Collections.Generic.IEnumerable<MemberInfo> preconditionEnums;
                // Type.GetType with a name that is not assembly-qualified finds only types in this
                // assembly or the core library, so type should be a full name such as those
                // GetAvailableTests returns.
                preconditionEnums = from m in System.Type.GetType(type).GetMembers()
                             where m.GetCustomAttributes(typeof(PreConditionAttribute), true).Length != 0
                             select m;
                if (preconditionEnums.Count<MemberInfo>() > 0)
                {
                    foreach (MemberInfo memberInfo in preconditionEnums)
                    {
                        System.Type preconditionEnumType;
                        // Nested types are named Outer+Inner at runtime, so the enum type is
                        // rebuilt from the declaring type's full name and the member name.
                        preconditionEnumType = System.Type.GetType(memberInfo.ReflectedType.FullName + "+" + memberInfo.Name);
                        Array values;
                        values = Enum.GetValues(preconditionEnumType);
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Each member is stored under its name with its numeric value; for
                            // example, a member TestSkipped = 3 becomes ("TestSkipped", 3). The
                            // unboxing cast needs the enum's underlying type to be int.
                            preconditions.Add(values.GetValue(i).ToString(), (int)Enum.Parse(preconditionEnumType, values.GetValue(i).ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return preconditions;
        }

        /// <summary>
        /// Returns the TestAttribute declared on this instance's class, or null when there is none
        /// or the lookup throws.
        /// </summary>
        public TestAttribute GetTestAttribute()
        {
            string name = MethodBase.GetCurrentMethod().Name;
            try
            {
                object[] customAttributes;
                customAttributes = GetType().GetCustomAttributes(typeof(TestAttribute), false);
                if (customAttributes.Count<object>() > 0)
                {
                    return customAttributes.ElementAt(0) as TestAttribute;
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return null;
        }

        /// <summary>
        /// Reverse of GetPreconditions: it searches the same enums and returns the name of the
        /// first member whose number equals value. It returns an empty string when nothing matches
        /// or an exception is logged. Example: value 3 with a member TestSkipped = 3 returns
        /// "TestSkipped".
        /// </summary>
        public static string GetPreconditionName(string type, int value)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            string result = string.Empty;
            try
            {
                System.Collections.Generic.IEnumerable<MemberInfo> preconditionEnums;
                preconditionEnums = from m in System.Type.GetType(type).GetMembers()
                             where m.GetCustomAttributes(typeof(PreConditionAttribute), true).Length != 0
                             select m;
                if (preconditionEnums.Count<MemberInfo>() > 0)
                {
                    foreach (MemberInfo memberInfo in preconditionEnums)
                    {
                        System.Type preconditionEnumType;
                        preconditionEnumType = System.Type.GetType(memberInfo.ReflectedType.FullName + "+" + memberInfo.Name);
                        Array values;
                        values = Enum.GetValues(preconditionEnumType);
                        for (int i = 0; i < values.Length; i++)
                        {
                            if ((int)Enum.Parse(preconditionEnumType, values.GetValue(i).ToString()) == value)
                            {
                                return Enum.GetName(preconditionEnumType, values.GetValue(i));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return result;
        }
        /// <summary>
        /// Lists the full names of all types in this assembly that derive from BaseTest, directly
        /// or through another test, sorted ignoring case; BaseTest itself is not included. If the
        /// assembly's types cannot be loaded, the exception is logged and an empty list is
        /// returned.
        /// </summary>
        public static System.Collections.Generic.List<string> GetAvailableTests()
        {
            string name = MethodBase.GetCurrentMethod().Name;
            System.Collections.Generic.List<string> testTypeNames;
            testTypeNames = new System.Collections.Generic.List<string>();
            try
            {
                testTypeNames = Assembly.GetExecutingAssembly().GetTypes().ToList<System.Type>().FindAll((System.Type t) => t.IsSubclassOf(typeof(BaseTest))).Select((System.Type t, int i) => t.FullName).OrderBy((string s) => s, new CaseInsensitiveComparer()).ToList<string>();
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return testTypeNames;
        }
        /// <summary>
        /// Fills the TestInfoTable, TestPreConditionInfoTable and TestParametersInfoTable tables of
        /// the given DataSet, which must already exist with the columns set below. Only BaseTest
        /// subclasses that carry a TestAttribute are listed. Discovery runs inside the try, so an
        /// exception there is logged and the tests gathered up to that point are still written. Row
        /// writing is outside the try, so when there are tests, a missing table or column throws to
        /// the caller.
        /// </summary>
        public static void GetAvailableTestAndDetails(System.Data.DataSet basetestinfodataset)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            System.Collections.Generic.List<BaseTestInfo> testInfoList;
            testInfoList = new System.Collections.Generic.List<BaseTestInfo>();
            try
            {
                foreach (System.Type type in Assembly.GetExecutingAssembly().GetTypes().ToList<System.Type>().FindAll((System.Type t) => t.IsSubclassOf(typeof(BaseTest))))
                {
                    if (type.GetCustomAttributes(typeof(TestAttribute), false).Count<object>() > 0)
                    {
                        TestAttribute testAttribute;
                        testAttribute = (type.GetCustomAttributes(typeof(TestAttribute), false)[0] as TestAttribute);
                        BaseTestInfo baseTestInfo;
                        baseTestInfo = new BaseTestInfo
                        {
                            Code = testAttribute.Code,
                            Description = testAttribute.Description,
                            Group = testAttribute.Group,
                            FullTypeName = type.FullName,
                            TypeName = type.Name,
                            Name = testAttribute.Name
                        };
                        Dictionary<string, int> preconditions;
                        // Precondition pairs come from the nested enums; an empty result leaves
                        // PreConditionInfo null, so no precondition rows are written for this
                        // test.
                        preconditions = GetPreconditions(type.FullName);
                        System.Collections.Generic.List<BaseTestParameterInfo> testParameters;
                        if (preconditions.Count > 0)
                        {
                            System.Collections.Generic.List<BaseTestPreConditionInfo> testPreConditions;
                            testPreConditions = new System.Collections.Generic.List<BaseTestPreConditionInfo>();
                            foreach (string preconditionName in preconditions.Keys)
                            {
                                testPreConditions.Add(new BaseTestPreConditionInfo
                                {
                                    Name = preconditionName,
                                    Value = preconditions[preconditionName].ToString()
                                });
                            }
                            if (testPreConditions.Count > 0)
                            {
                                baseTestInfo.PreConditionInfo = testPreConditions.ToArray();
                            }
                        }
                        else
                        {
                            baseTestInfo.PreConditionInfo = null;
                        }
                        testParameters = new System.Collections.Generic.List<BaseTestParameterInfo>();
                        // GetAvailableTestParameterProperties keeps only properties that carry
                        // TestParameterAttribute, so the index 0 lookup below always finds one.
                        foreach (PropertyInfo propertyInfo in GetAvailableTestParameterProperties(type.FullName))
                        {
                            BaseTestParameterInfo parameterInfo;
                            parameterInfo = new BaseTestParameterInfo
                            {
                                Name = propertyInfo.Name,
                                Type = propertyInfo.PropertyType.FullName
                            };
                            TestParameterAttribute testParameterAttribute;
                            testParameterAttribute = (propertyInfo.GetCustomAttributes(typeof(TestParameterAttribute), false)[0] as TestParameterAttribute);
                            parameterInfo.DefaultValue = testParameterAttribute.DefaultValue;
                            parameterInfo.Description = testParameterAttribute.Description;
                            testParameters.Add(parameterInfo);
                        }
                        if (testParameters.Count > 0)
                        {
                            baseTestInfo.ParametersInfo = testParameters.ToArray();
                        }
                        else
                        {
                            baseTestInfo.ParametersInfo = null;
                        }
                        testInfoList.Add(baseTestInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            BaseTestInfo[] testsInfo;
            testsInfo = testInfoList.ToArray();
            System.Data.DataTable testInfoTable;
            testInfoTable = basetestinfodataset.Tables["TestInfoTable"];

            System.Data.DataTable testPreConditionInfoTable;
            testPreConditionInfoTable = basetestinfodataset.Tables["TestPreConditionInfoTable"];
            System.Data.DataTable testParametersInfoTable;
            testParametersInfoTable = basetestinfodataset.Tables["TestParametersInfoTable"];
            if (testsInfo != null && testsInfo.Length != 0)
            {
                for (int i = 0; i < testsInfo.Length; i++)
                {
                    System.Data.DataRow dataRow;
                    dataRow = testInfoTable.NewRow();
                    // TestCode is cut to its first six characters; for example, "ABC12345" is
                    // stored as "ABC123", while shorter codes are stored unchanged.
                    if (testsInfo[i].Code.Length > 6)
                    {
                        dataRow.SetField<string>("TestCode", testsInfo[i].Code.Substring(0, 6));
                    }
                    else
                    {
                        dataRow.SetField<string>("TestCode", testsInfo[i].Code);
                    }
                    dataRow.SetField<string>("TestName", testsInfo[i].Name);
                    dataRow.SetField<string>("TestApi", testsInfo[i].FullTypeName);
                    dataRow.SetField<string>("ShortTestApi", testsInfo[i].TypeName);
                    // Every test row gets the fixed specs 10 and 0; no per-test values are read
                    // here.
                    dataRow.SetField<string>("HighSpec", "10");
                    dataRow.SetField<string>("LowSpec", "0");
                    dataRow.SetField<string>("TestDescription", testsInfo[i].Description);
                    testInfoTable.Rows.Add(dataRow);
                    // Writes one precondition row per enum member, tied back to the test by its
                    // full type name in TestApi.
                    if (testsInfo[i].PreConditionInfo != null)
                    {
                        foreach (BaseTestPreConditionInfo baseTestPreConditionInfo in testsInfo[i].PreConditionInfo)
                        {
                            dataRow = testPreConditionInfoTable.NewRow();
                            dataRow.SetField<string>("TestApi", testsInfo[i].FullTypeName);
                            dataRow.SetField<string>("Name", baseTestPreConditionInfo.Name);
                            dataRow.SetField<string>("Value", baseTestPreConditionInfo.Value);
                            testPreConditionInfoTable.Rows.Add(dataRow);
                        }
                    }
                    if (testsInfo[i].ParametersInfo != null)
                    {
                        BaseTestParameterInfo[] parametersInfo;
                        parametersInfo = testsInfo[i].ParametersInfo;
                        for (int j = 0; j < parametersInfo.Length; j++)
                        {
                            BaseTestParameterInfo baseTestParameterInfo;
                            baseTestParameterInfo = parametersInfo[j];
                            dataRow = testParametersInfoTable.NewRow();
                            dataRow.SetField<string>("TestApi", testsInfo[i].FullTypeName);
                            dataRow.SetField<string>("Name", baseTestParameterInfo.Name);
                            dataRow.SetField<string>("DefaultValue", baseTestParameterInfo.DefaultValue);
                            // Value starts equal to DefaultValue, so a parameter reads as its
                            // default until a caller changes the row.
                            dataRow.SetField<string>("Value", baseTestParameterInfo.DefaultValue);
                            dataRow.SetField<string>("Description", baseTestParameterInfo.Description);
                            dataRow.SetField<string>("Type", baseTestParameterInfo.Type);
                            testParametersInfoTable.Rows.Add(dataRow);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Names of the named type's TestParameter properties; empty when the type cannot be
        /// resolved, with the exception logged.
        /// </summary>
        public static System.Collections.Generic.List<string> GetAvailableTestParameters(string type)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            System.Collections.Generic.List<string> parameterNames;
            parameterNames = new System.Collections.Generic.List<string>();
            try
            {
                parameterNames = GetAvailableTestParameterProperties(type).Select((PropertyInfo p, int i) => p.Name).ToList<string>();
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return parameterNames;
        }

        /// <summary>
        /// Public properties of the named type, including inherited ones, that carry
        /// TestParameterAttribute. An unresolvable type name is logged and yields an empty list.
        /// </summary>
        public static System.Collections.Generic.List<PropertyInfo> GetAvailableTestParameterProperties(string type)
        {
            string name = MethodBase.GetCurrentMethod().Name;
            System.Collections.Generic.List<PropertyInfo> parameterProperties;
            parameterProperties = new System.Collections.Generic.List<PropertyInfo>();
            try
            {
                parameterProperties = (from p in System.Type.GetType(type).GetProperties()
                        where p.GetCustomAttributes(typeof(TestParameterAttribute), false).Length != 0
                        select p).ToList<PropertyInfo>();
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, name, exceptionMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            return parameterProperties;
        }

        /// <summary>
        /// Adds each OrderInfo tag name declared by the named test to values, skipping names
        /// already there, so calls for several tests build one list of distinct tags. It creates an
        /// instance to read the attributes and has no try, so an unknown type, a non-test type or a
        /// throwing constructor raises an exception to the caller.
        /// </summary>
        public static void GetOrderInfoAttributeNames(string type, ref System.Collections.Generic.List<string> values)
        {
            System.Collections.Generic.List<object> orderInfoAttributes;
            orderInfoAttributes = (from p in (Activator.CreateInstance(System.Type.GetType(type)) as BaseTest).GetType().GetCustomAttributes(false)
                    where p.GetType().Equals(typeof(OrderInfoAttribute))
                    select p).ToList<object>();
            if (orderInfoAttributes.Count > 0)
            {
                foreach (OrderInfoAttribute orderInfoAttribute in orderInfoAttributes)
                {
                    if (!values.Contains(orderInfoAttribute.TagName))
                    {
                        values.Add(orderInfoAttribute.TagName);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for download-set categories: the named test's distinct CategoryName values
        /// are added to values, and creation errors are not caught.
        /// </summary>
        public static void GetDownlodSetAttributeNames(string type, ref System.Collections.Generic.List<string> values)
        {
            System.Collections.Generic.List<object> downloadSetAttributes;
            downloadSetAttributes = (from p in (Activator.CreateInstance(System.Type.GetType(type)) as BaseTest).GetType().GetCustomAttributes(false)
                    where p.GetType().Equals(typeof(DownloadSetAttribute))
                    select p).ToList<object>();
            if (downloadSetAttributes.Count > 0)
            {
                foreach (DownloadSetAttribute downloadSetAttribute in downloadSetAttributes)
                {
                    if (!values.Contains(downloadSetAttribute.CategoryName))
                    {
                        values.Add(downloadSetAttribute.CategoryName);
                    }
                }
            }

        }

        /// <summary>
        /// Same pattern for unit-data fields: the named test's distinct FieldName values are added
        /// to values, and creation errors are not caught.
        /// </summary>
        public static void GetUnitDataSetAttributeNames(string type, ref System.Collections.Generic.List<string> values)
        {
            System.Collections.Generic.List<object> unitDataSetAttributes;
            unitDataSetAttributes = (from p in (Activator.CreateInstance(System.Type.GetType(type)) as BaseTest).GetType().GetCustomAttributes(false)
                    where p.GetType().Equals(typeof(UnitDataSetAttribute))
                    select p).ToList<object>();
            if (unitDataSetAttributes.Count > 0)
            {
                foreach (UnitDataSetAttribute unitDataSetAttribute in unitDataSetAttributes)
                {
                    if (!values.Contains(unitDataSetAttribute.FieldName))
                    {
                        values.Add(unitDataSetAttribute.FieldName);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a test from its full type name with the public parameterless constructor. An
        /// unknown name, a type that is not a BaseTest, or a throwing constructor all give null
        /// instead of an exception, and nothing is logged.
        /// </summary>
        public static BaseTest CreateInstance(string type)
        {
            try
            {
                return (BaseTest)Activator.CreateInstance(System.Type.GetType(type));
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Signature of UpdateTestProgress: the port the test runs on and the text to show.
        /// </summary>
        public delegate void DisplayTestMessage(int portNumber, string message);

        public delegate void LogBoxUsageDelegate();
    }
}
