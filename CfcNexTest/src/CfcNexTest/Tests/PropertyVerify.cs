/*
 * Four property tests, each built on PropertyReadTest, read a property from the device through
 * base.Execute and judge the response left in PropertyCommandResponse. Three compare it for exact,
 * case-sensitive equality with an expected value from the unit data set, from the download set row
 * whose CATEGORY matches a parameter, or from a recipe parameter, optionally regrouping that value
 * into colon-separated pairs first. The fourth fails when the response equals one of a
 * comma-separated list of forbidden values. The download-set and not-equal tests repeat the read
 * until it passes or a time budget runs out, while the other two read once. All require
 * PropertyCommandData, and all map TestCommandException to PropertyVerifyFailForRecipe and other
 * exceptions to TestFailed.
 */
#region

using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using CfcNexTest;
using testcommandsharp;

#endregion

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Looks up the field named by UnitDataSetField in CurrentPhoneUnitData and requires the
    /// device's property value to equal it, reading the device once.
    /// </summary>
    [Test(Code = "PVFUDS", Name = "PROPERTY_VERIFY_FROM_UNIT",
        Group = "PROPERTY", CqaGroup = "Factory Verification", Description = "Verifies property in device matches data from unit data set")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false)]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = false)]
    [UnitDataSet(FieldName = "CHANNEL_ID", IsValueRequired = false)]
    public class PropertyVerifyFromUnitDataSet : PropertyReadTest
    {
        /// <summary>
        /// Same PreCondition layout as the other tests here: TestPassed is 0 and TestSkipped is 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        /// <summary>
        /// Field initializer runs during construction, so this resolves to the class name and
        /// becomes the log group.
        /// </summary>
        private string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Default is empty; the name is handed to GetUnitDataSetData, whose non-pass result ends
        /// the test before the device is read.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField
        {
            get; set;
        }
        /// <summary>
        /// When true, the expected value is split into two-character groups joined by colons before
        /// comparison, for example 001122AABBCC becomes 00:11:22:AA:BB:CC.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon
        {
            get;set;
        }
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        //------------------------------------------------------------------
        /// <summary>
        /// execute the test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand object</param>
        /// <param name="parametricdata">output parametric data where DataValue1, DataValue2, DataValue3, DataValue4, DataValue5 and ErrorMessage may be filled</param>
        /// <returns>CfcNexTestErrorCodes.TestPassed none zero on failure</returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts as TestNotImplementedYet but is replaced on every path through the try and in
            // each handler before it is returned.
            Int32 errorCode = (Int32)CfcNexTestErrorCodes.TestNotImplementedYet;
            string businessValue = string.Empty;

            try
            {
                // Without PropertyCommandData the test stops before any lookup or device command,
                // reporting PropertyDataNotSetInRecipe by its enum name.
                if (string.IsNullOrEmpty(PropertyCommandData))
                {
                    errorCode = (Int32)CfcNexTestErrorCodes.PropertyDataNotSetInRecipe;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)errorCode);
                    return errorCode;
                }

                // The lookup writes the found value to businessValue and may update parametricdata
                // through the ref; any code other than TestPassed is returned unchanged.
                errorCode = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField,
                    CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out businessValue);
                if (errorCode != (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    return errorCode;
                }

                // send test command and read the response
                errorCode = (Int32)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // If base.Execute fails, its code is returned as it is and no comparison takes
                // place.
                if (errorCode == (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    // Both sides are normalized from null to empty, so a missing value on each
                    // side compares equal and businessValue.Equals is never called on null.
                    if (string.IsNullOrEmpty(businessValue))
                    {
                        businessValue = string.Empty;
                    }
                    if (string.IsNullOrEmpty(PropertyCommandResponse))
                    {
                        PropertyCommandResponse = string.Empty;
                    }

                    // Regex .{2} takes consecutive character pairs from the start, so an odd
                    // trailing character is left out: ABCDE becomes AB:CD. An empty value skips
                    // this step.
                    if (!string.IsNullOrEmpty(businessValue) && IncludeMacAddressColon)
                    {
                        businessValue = string.Join(":",
                            Regex.Matches(businessValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());
                        string logMessage = string.Format("value from business system with : inserted is {0}", businessValue);
                        Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // match against the business system value
                    if(!businessValue.Equals(PropertyCommandResponse))
                    {
                        // String.Equals is ordinal and case-sensitive, so aa:bb does not match
                        // AA:BB; the message records the property, the device value and the
                        // expected value.
                        string errorMessage = string.Format("Property field {0} : Phone value {1} does not match business system value {2}", PropertyCommandData, PropertyCommandResponse, businessValue);
                        parametricdata.ErrorMessage = errorMessage;
                        Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                        return errorCode;
                    }
                }
            }
            catch (TestCommandException ex)
            {
                // A command exception counts as a verification failure rather than TestFailed.
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // After a successful comparison this returns the TestPassed left by base.Execute.
            return errorCode;	// CfcNexTestErrorCodes.TestPassed(0)
        }   // Execute()
    }   // class PropertyVerifyFromUnitDataSet


    /// <summary>
    /// Takes the expected value from the download set row whose CATEGORY column equals
    /// DownloadSetCategoryColumnValue, reading the column named by DownloadSetFieldToGetValueFrom,
    /// and can reread the device until the values match.
    /// </summary>
    [Test(Code = "PVFDOW", Name = "PROPERTY_VERIFY_FROM_DOWNLOAD",
        Group = "PROPERTY", CqaGroup = "Factory Verification", Description = "Verifies property in device matches data from download set")]
    public class PropertyVerifyFromDownloadSet : PropertyReadTest
    {

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        private string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        [TestParameter(DefaultValue = "", Description = "download set category value to find row")]
        public string DownloadSetCategoryColumnValue
        {
            get; set;
        }
        [TestParameter(DefaultValue = "", Description = "download set column to get comparison value from")]
        public string DownloadSetFieldToGetValueFrom
        {
            get; set;
        }
        /// <summary>
        /// Default 0: the loop continues only while elapsed time is at most this value, so with 0
        /// it normally runs once, and no pause happens because the sleep also needs this to be
        /// positive.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "time to test before failing")]
        public Int32 TimeToWaitInMilliSecondsForPropertyToBePopulated
        {
            get; set;
        }
        /// <summary>
        /// Pause between attempts; a value of 0 or less removes the pause and the attempts run back
        /// to back.
        /// </summary>
        [TestParameter(DefaultValue = "2000", Description = "time to wait between retries")]
        public Int32 TimeToWaitInMilliSecondsBetweenRetries
        {
            get; set;
        }
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon
        {
            get;
            set;
        }

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        //------------------------------------------------------------------
        /// <summary>
        /// execute the test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand object</param>
        /// <param name="parametricdata">output parametric data where DataValue1, DataValue2, DataValue3, DataValue4, DataValue5 and ErrorMessage may be filled</param>
        /// <returns>CfcNexTestErrorCodes.TestPassed none zero on failure</returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 errorCode = (Int32)CfcNexTestErrorCodes.TestNotImplementedYet;
            string businessValue = string.Empty;
            // Fixed name of the column used with DownloadSetCategoryColumnValue to pick the row.
            const string downloadSetCategoryColumnName = "CATEGORY";
            // Guards the colon insertion so it runs once across all attempts; repeating it on
            // 00:11:22 would regroup the pairs as 00, :1, 1: and 22 and give 00::1:1::22.
            bool macColonInserted = false;
            // Started before the lookup, so the lookup's time also counts against
            // TimeToWaitInMilliSecondsForPropertyToBePopulated.
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                if (string.IsNullOrEmpty(PropertyCommandData))
                {
                    errorCode = (Int32)CfcNexTestErrorCodes.PropertyDataNotSetInRecipe;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)errorCode);
                    return errorCode;
                }

                errorCode = (Int32)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadSetCategoryColumnName,
                    DownloadSetCategoryColumnValue, DownloadSetFieldToGetValueFrom,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    ref parametricdata, out businessValue);

                // Any non-pass result from the lookup is returned before the device is read.
                if (errorCode != (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    return errorCode;
                }

                // Whitespace is trimmed only from the expected value; the device response is
                // compared as base.Execute leaves it.
                if (!string.IsNullOrEmpty(businessValue))
                {
                    businessValue = businessValue.Trim();
                }

                // Each attempt rereads the device through base.Execute and compares again; the
                // loop ends on the first match or once the stopwatch passes the wait budget.
                do
                {
                    // send test command and read the response
                    errorCode = (Int32)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // When the read fails, errorCode keeps base.Execute's code and the comparison
                    // is skipped; that code then drives the sleep and the loop test just as a
                    // mismatch does.
                    if (errorCode == (Int32)CfcNexTestErrorCodes.TestPassed)
                    {
                        if (string.IsNullOrEmpty(businessValue))
                        {
                            businessValue = string.Empty;
                        }
                        if (string.IsNullOrEmpty(PropertyCommandResponse))
                        {
                            PropertyCommandResponse = string.Empty;
                        }

                        if (!string.IsNullOrEmpty(businessValue) && IncludeMacAddressColon && !macColonInserted)
                        {
                            macColonInserted = true;
                            businessValue = string.Join(":",
                                Regex.Matches(businessValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());
                            string logMessage = string.Format("value from business system with : inserted is {0}", businessValue);
                            Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Information, AddTimeToLogMessage);
                        }

                        // match against the business system value
                        if(!businessValue.Equals(PropertyCommandResponse))
                        {
                            // A mismatch does not return; it leaves PropertyVerifyFailForRecipe in
                            // errorCode so the loop can try again, and that code is returned if
                            // time runs out.
                            string errorMessage = string.Format("Property field {0} : Phone value {1} does not match business system value {2}", PropertyCommandData, PropertyCommandResponse, businessValue);
                            parametricdata.ErrorMessage = errorMessage;
                            Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                        }
                        else
                        {
                            string logMessage = string.Format("Property field {0} : Phone value {1} matches business system value {2}",
                                PropertyCommandData, PropertyCommandResponse, businessValue);
                            Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Information, AddTimeToLogMessage);
                            // Clears any mismatch message from an earlier attempt so a late match
                            // leaves no stale error text.
                            parametricdata.ErrorMessage = string.Empty;
                        }
                    }

                    // The sleep needs a failing attempt and both times positive; with a 5000 ms
                    // budget and a 2000 ms pause, attempts repeat about every 2000 ms plus read
                    // time until a match or more than 5000 ms have elapsed.
                    if ((errorCode != (Int32)CfcNexTestErrorCodes.TestPassed) &&
                        (TimeToWaitInMilliSecondsForPropertyToBePopulated > 0) && 
                        (TimeToWaitInMilliSecondsBetweenRetries > 0))
                    {
                        System.Threading.Thread.Sleep(TimeToWaitInMilliSecondsBetweenRetries);
                    }
                } while ((errorCode != (Int32)CfcNexTestErrorCodes.TestPassed) && 
                         (sw.ElapsedMilliseconds <= TimeToWaitInMilliSecondsForPropertyToBePopulated));                
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException on any attempt ends the loop at once, without waiting out
                // the time budget.
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // On timeout this is the last attempt's failing code, either from base.Execute or
            // PropertyVerifyFailForRecipe.
            return errorCode;	// CfcNexTestErrorCodes.TestPassed(0)
        }   // Execute()
    }   // class PropertyVerifyFromDownloadSet
    
    /// <summary>
    /// Compares the device value with the fixed ExpectedPropertyValue parameter, reading the device
    /// once.
    /// </summary>
    [Test(Code = "PVFREC", Name = "PROPERTY_VERIFY_FROM_RECIPE",
        Group = "PROPERTY", CqaGroup = "Factory Verification", Description = "Verifies property in device matches value from recipe")]
    public class PropertyVerifyFromRecipe : PropertyReadTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        private string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Default empty, which passes only when the device response is also null or empty.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "expected value")]
        public string ExpectedPropertyValue
        {
            get; set;
        }
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon
        {
            get;
            set;
        }
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        //------------------------------------------------------------------
        /// <summary>
        /// execute the test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand object</param>
        /// <param name="parametricdata">output parametric data where DataValue1, DataValue2, DataValue3, DataValue4, DataValue5 and ErrorMessage may be filled</param>
        /// <returns>CfcNexTestErrorCodes.TestPassed none zero on failure</returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Replaced on every path through the try and in each handler before it is returned.
            Int32 errorCode = (Int32)CfcNexTestErrorCodes.TestNotImplementedYet;
            string businessValue = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(PropertyCommandData))
                {
                    errorCode = (Int32)CfcNexTestErrorCodes.PropertyDataNotSetInRecipe;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)errorCode);
                    return errorCode;
                }

                // The recipe value goes through the same normalization and colon grouping as the
                // looked-up values in the other tests.
                businessValue = ExpectedPropertyValue;

                // send test command and read the response
                errorCode = (Int32)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A failed read returns base.Execute's code unchanged, with no comparison.
                if (errorCode == (Int32)CfcNexTestErrorCodes.TestPassed)
                {
                    if (string.IsNullOrEmpty(businessValue))
                    {
                        businessValue = string.Empty;
                    }
                    if (string.IsNullOrEmpty(PropertyCommandResponse))
                    {
                        PropertyCommandResponse = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(businessValue) && IncludeMacAddressColon)
                    {
                        businessValue = string.Join(":",
                            Regex.Matches(businessValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());
                        string logMessage = string.Format("value from business system with : inserted is {0}", businessValue);
                        Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // match against the recipe value
                    if(!businessValue.Equals(PropertyCommandResponse))
                    {
                        // The same mismatch check as the other tests, but the message names the
                        // recipe value as the expected side.
                        string errorMessage = string.Format("Property field {0} : Phone value {1} does not match recipe value {2}",
                            PropertyCommandData, PropertyCommandResponse, businessValue);
                        parametricdata.ErrorMessage = errorMessage;
                        Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                        return errorCode;
                    }
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command exceptions are reported as PropertyVerifyFailForRecipe, the same code as
                // a mismatch.
                errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;	// CfcNexTestErrorCodes.TestPassed(0)
        }   // Execute()
    }   // class PropertyVerifyFromRecipe
    
    
    /// <summary>
    /// Passes as long as the device value is not one of the listed invalid values, retrying only
    /// while the read itself fails.
    /// </summary>
    [Test(Code = "PVFREC", Name = "PROPERTY_VERIFY_NOT_EQUAL",
        Group = "PROPERTY", CqaGroup = "Factory Verification", Description = "Verifies property in device does not match specific values")]
    public class PropertyVerifyDoesNotEqualTo : PropertyReadTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        private string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Split on commas without trimming, so "A, B" yields "A" and " B" and a device value of B
        /// is not caught; empty means no value is rejected.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "comma separated invalid value")]
        public string InvalidPropertyValues
        {
            get; set;
        }
        /// <summary>
        /// Budget for repeated reads while base.Execute keeps failing; with the default 0 the loop
        /// normally stops after the first failed read and its pause.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "time to test before failing")]
        public Int32 TimeToWaitInMilliSecondsForPropertyToBePopulated
        {
            get; set;
        }
        /// <summary>
        /// Slept after every failed read, even when the budget is 0, unlike the download-set test.
        /// </summary>
        [TestParameter(DefaultValue = "2000", Description = "time to wait between retries")]
        public Int32 TimeToWaitInMilliSecondsBetweenRetries
        {
            get; set;
        }

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        //------------------------------------------------------------------
        /// <summary>
        /// execute the test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommand object</param>
        /// <param name="parametricdata">output parametric data where DataValue1, DataValue2, DataValue3, DataValue4, DataValue5 and ErrorMessage may be filled</param>
        /// <returns>CfcNexTestErrorCodes.TestPassed none zero on failure</returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 errorCode = (Int32)CfcNexTestErrorCodes.TestNotImplementedYet;
            // Stays null when InvalidPropertyValues is empty, which turns the rejection check off.
            string[] propertyValues = null;
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                if (string.IsNullOrEmpty(PropertyCommandData))
                {
                    errorCode = (Int32)CfcNexTestErrorCodes.PropertyDataNotSetInRecipe;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), (Int32)errorCode);
                    return errorCode;
                }

                if (!string.IsNullOrEmpty(InvalidPropertyValues))
                {
                    propertyValues = InvalidPropertyValues.Split(',');
                }

                do 
                {
                    // send test command and read the response
                    errorCode = (Int32)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (errorCode == (Int32)CfcNexTestErrorCodes.TestPassed)
                    {
                        // A successful read clears the error message before the check, so only a
                        // rejection writes one.
                        parametricdata.ErrorMessage = string.Empty;
                        if (string.IsNullOrEmpty(PropertyCommandResponse))
                        {
                            PropertyCommandResponse = string.Empty;
                        }

                        // match against the invalid values
                        if ((null != propertyValues) && (!string.IsNullOrEmpty(PropertyCommandResponse)) && (propertyValues.Contains(PropertyCommandResponse)))
                        {
                            // An empty response is never rejected, even if the list holds an empty
                            // entry from a trailing comma; Enumerable.Contains matches whole
                            // entries exactly and case-sensitively.
                            string errorMessage = string.Format("Property field {0} : Phone value {1} contains invalid value(s) {2}",
                                          PropertyCommandData, PropertyCommandResponse, InvalidPropertyValues);
                            parametricdata.ErrorMessage = errorMessage;
                            Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                            return errorCode;
                        }
                        // continue jumps to the while condition, which sees TestPassed and ends
                        // the loop, skipping the sleep.
                        continue;
                    }
                    // Reached only after a failed read, before the budget is checked again.
                    System.Threading.Thread.Sleep(TimeToWaitInMilliSecondsBetweenRetries);
                } while ((errorCode != (Int32)CfcNexTestErrorCodes.TestPassed) &&
                         (sw.ElapsedMilliseconds <= TimeToWaitInMilliSecondsForPropertyToBePopulated));
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.PropertyVerifyFailForRecipe;
                string logMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                errorCode = (Int32)CfcNexTestErrorCodes.TestFailed;      // default error code for this test
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // On timeout this is the last failing code from base.Execute; after a successful read
            // with no rejection it is TestPassed.
            return errorCode;	// CfcNexTestErrorCodes.TestPassed(0)
        }   // Execute()
    }   // class PropertyVerifyDoesNotEqualTo

}       // namespace CfcNexTest.Tests
