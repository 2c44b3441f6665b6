/*
 * Checks a UTAG item on the phone against the matching field from the unit's business-system data.
 * Execute first checks that ItemField is set, then fetches the unit value for UnitDataSetField,
 * then runs the inherited UTAGRead.Execute to fill ItemData. When the read passes, the phone value
 * is normalised: an empty, "(null)" or default value becomes empty unless IsMandatory makes it a
 * failure. The unit value is normalised too, with an optional Luhn digit for IMEI or MEID and
 * optional colons. The two strings must then be exactly equal.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using PnPDeviceManagement;
using testcommandsharp;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Every unit-data field this test may be pointed at is declared here as optional, so an empty
    /// business value reaches the comparison instead of being rejected up front.
    /// </summary>
    [Test(Code = "UTVUDS", Name = "UTAG_VERIFY_FROM_UNIT",
        Group = "UTAG", CqaGroup = "Factory Verification",
        Description = "verifies utag")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = false)]
    [UnitDataSet(FieldName = "DMEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "SKU", IsValueRequired = false)]
    [UnitDataSet(FieldName = "DATE_CODE", IsValueRequired = false)]
    [UnitDataSet(FieldName = "AFX_MD5", IsValueRequired = false)]
    [UnitDataSet(FieldName = "SIM", IsValueRequired = false)]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false)]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = false)]
    [UnitDataSet(FieldName = "FSG_CARRIER_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "CHANNEL_ID", IsValueRequired = false)]
    public class UTAGVerifyFromUnitDataSet : UTAGRead
    {
        #region Parameters

        //#Parameters

        /// <summary>
        /// the item field name
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; } //Since UTAGRead has ItemField and this inherits from it

        /// <summary>
        /// the default value for the item field
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "default value set by bootloader for utag item field")]
        public string ItemFieldDefaultValue { get; set; }

        /// <summary>
        /// the name of unitdataset field to be compared 
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }

        /// <summary>
        /// When true, an empty, "(null)" or default phone value fails at once, even if the business
        /// value is also empty; when false, such a value is treated as empty.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// When true, a colon is inserted between every two characters of the business value before
        /// the comparison, so that it matches a phone value stored in colon-separated form.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon { get; set; }
        #endregion

        #region internal variables
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #endregion

        #region internal properties

        /// <summary>
        /// Declares only the passed and skipped values; Execute assigns neither of them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : Int32
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion

        /// <summary>
        /// exposed method
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(String testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 returnErrorCode = (Int32)CfcNexTestErrorCodes.PASS;
            string unitDataSetFieldValue = string.Empty;

            try
            {
                // Checked first so that no unit-data lookup or phone command is made without an
                // item to read.
                if (String.IsNullOrEmpty(ItemField))
                {
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.UTAGItemFieldMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }


                // A non-PASS result from the lookup is returned unchanged; the utility is given
                // the reference to parametricdata, so it can set the error message.
                returnErrorCode = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out unitDataSetFieldValue);
                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    return returnErrorCode;
                }

                // The inherited read fills ItemData and handles its own test-command and other
                // exceptions, returning a code instead of throwing.
                returnErrorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // Any non-PASS code from the read skips the comparison and is returned at the end
                // of the method.
                if (returnErrorCode == (Int32)CfcNexTestErrorCodes.PASS)
                {
                    // This also turns a null business value into an empty string, so the Length,
                    // Equals and regex calls below do not fail on null.
                    if (String.IsNullOrEmpty(unitDataSetFieldValue))
                    {
                        unitDataSetFieldValue = string.Empty; // @# Before the precondition, we could have an NA value in some columns This will normalize it to an empty string
                    }


                    // The default-value test is an exact, case-sensitive match with
                    // ItemFieldDefaultValue; only the "(null)" marker ignores case.
                    if (String.IsNullOrEmpty(ItemData) || ItemData.Equals("(null)", StringComparison.InvariantCultureIgnoreCase) || ItemData.Equals(ItemFieldDefaultValue))
                    {
                        if (IsMandatory)
                        {
                            string message = string.Format("UTAG field {0} is mandatory: Phone value {1} and/or business system value {2} is empty/default value", ItemField, ItemData, unitDataSetFieldValue);
                            parametricdata.ErrorMessage = message;
                            Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                            returnErrorCode = (Int32)CfcNexTestErrorCodes.UTAGVerifyFailure;
                            return returnErrorCode;
                        }
                        else
                        {
                            // Once cleared, the phone value matches only an empty business value.
                            ItemData = string.Empty;
                        }
                    }

                    // The check is case-sensitive against the exact names "MEID" and "IMEI".
                    if (UnitDataSetField.Equals("MEID") || UnitDataSetField.Equals("IMEI"))
                    {
                        // The check digit is added only when the business value has exactly
                        // IMEI_COMPARE_LENGTH characters; values of any other length are compared
                        // as they are.
                        if (unitDataSetFieldValue.Length == CfcNexTestConstants.IMEI_COMPARE_LENGTH)
                        {
                            string luhnDigit = "0";
                            // luhnDigit is an out argument, so the callee always assigns it and
                            // the initial "0" is not used.
                            CfcTestUtilities.CalculateLuhnChecksum(unitDataSetFieldValue, out luhnDigit);
                            // Substring keeps the whole value, because its length equals the
                            // constant, so the result is one character longer: the business digits
                            // followed by the computed check digit.
                            unitDataSetFieldValue = unitDataSetFieldValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH) + luhnDigit;
                        }
                    }

                    // The regex takes non-overlapping pairs, so "A1B2C3D4E5F6" becomes
                    // "A1:B2:C3:D4:E5:F6"; an odd final character is dropped, so "ABC" becomes
                    // "AB".
                    if (!String.IsNullOrEmpty(unitDataSetFieldValue) && IncludeMacAddressColon)
                    {
                        //http://stackoverflow.com/questions/5687017/how-to-insert-charactor-into-a-string-at-positions-every-2-characters
                        unitDataSetFieldValue = string.Join(":", Regex.Matches(unitDataSetFieldValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());

                        string message = String.Format("value from business system with : inserted is {0}", unitDataSetFieldValue);
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // The comparison is ordinal and case-sensitive, so a hex value stored in lower
                    // case on one side and upper case on the other does not match.
                    if (!unitDataSetFieldValue.Equals(ItemData))
                    {
                        //override the return error code with error
                        string message = string.Format("UTAG field {0} : Phone value {1} does not match business system value {2}", ItemField, ItemData, unitDataSetFieldValue);
                        parametricdata.ErrorMessage = message;
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        returnErrorCode = (Int32)CfcNexTestErrorCodes.UTAGVerifyFailure;
                        return returnErrorCode;
                    }
                }
            }
            catch (TestCommandException testCommandOrValidationException)
            {
                // The inherited read catches its own test-command exceptions, so this handler only
                // sees ones thrown elsewhere in this method.
                parametricdata.ErrorMessage = testCommandOrValidationException.Message;
                returnErrorCode = (Int32)CfcNexTestErrorCodes.ReadUTAGFailure;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCommandOrValidationException.ErrorCode, testCommandOrValidationException.Message, testCommandOrValidationException.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // A null UnitDataSetField or other unexpected error ends here as UnknownException.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }

            // Only a passed read with equal values, or a non-PASS code from the read, reaches this
            // point with no early return.
            return returnErrorCode;
        }
    }
}
