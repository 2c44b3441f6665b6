/*
 * Writes a UTAG field on the phone using a value taken from the phone's unit data set. Execute
 * rejects an empty ItemField, fetches UnitDataSetField through
 * CfcTestUtilities.GetUnitDataSetData, and handles an empty value through IsMandatory as the other
 * write tests do. A non-empty value may be reshaped first. An IMEI or MEID of the compare length
 * gets a check digit from CalculateLuhnChecksum appended, and with IncludeMacAddressColon the
 * value is split into colon-separated pairs. The result becomes ItemData and ItemLength for the
 * inherited UTAGWrite Execute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using System.Collections;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
using System.Data;
using PortAudioSharp;
using System.Linq;
using CfcNexTest.DataAccess;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The thirteen UnitDataSet entries below all set IsValueRequired to false; whether an empty
    /// value fails is decided in Execute by IsMandatory.
    /// </summary>
    [Test(Code = "UTWUDS", Name = "UTAG_WRITE_FROM_UNIT", Group = "UTAG", CqaGroup = "Factory Verification", Description = "writes utag using unit data set field")]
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
    public class UTAGWriteFromUnitDataSet : UTAGWrite
    {
        /// <summary>
        /// Log group is this class's name, found by reflection on the running constructor.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// Also steers the reshaping in Execute: only the exact, case-sensitive names "MEID" and
        /// "IMEI" get the check digit.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }

        [TestParameter(DefaultValue = "true", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// When true, the value is rewritten into colon-separated character pairs before it is
        /// converted and written.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon { get; set; }

        /// <summary>
        /// Pre-condition of the test.
        /// </summary>
        [PreCondition]

        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = CfcNexTestConstants.ReturnCodes.TestSkipped
        }

        /// <summary>
        /// Executes the write test
        /// </summary>
        /// <param name="testname">Name of the test</param>
        /// <param name="portNumber">Port Number of the phone</param>
        /// <param name="testcommandsharp">Reference of the testcommandshap object</param>
        /// <param name="parametricdata">Parametric data to write the test result</param>
        /// <returns>Returns Description of the test result</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int errorCode = CfcNexTestConstants.ReturnCodes.TestPass;
            string unitDataSetValue = String.Empty;

            try
            {                
                if(string.IsNullOrEmpty(ItemField))
                {
                    errorCode = CfcNexTestConstants.ReturnCodes.UTAGTagMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out unitDataSetValue);
                // A non-pass code from the lookup ends the test with its code and message before
                // any write.
                if(errorCode != CfcNexTestConstants.ReturnCodes.TestPass)
                {
                    return errorCode;
                }
                
                
                // IsMandatory defaults to true here, so an empty unit value fails unless the
                // recipe turns it off.
                if(String.IsNullOrEmpty(unitDataSetValue))
                {
                    if (this.IsMandatory)
                    {
                        string errorMsg = string.Format("UTAG field {0} is mandatory: Business System Value {1} for Field {2} is empty", this.ItemField, unitDataSetValue, UnitDataSetField);
                        parametricdata.ErrorMessage = errorMsg;
                        Logger.LogMessage(LogGroup, methodName, errorMsg, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = CfcNexTestConstants.ReturnCodes.UTAGMissingTest;
                        return errorCode;
                    }
                    else
                    {
                        // Allowed empty values write the placeholder rather than skipping the
                        // write.
                        ItemData = "00";
                        ItemLength = "0001";
                    }
                }
                else
                {
                    if (this.UnitDataSetField.Equals("MEID") || this.UnitDataSetField.Equals("IMEI"))
                    {
                        // Only values whose length equals IMEI_COMPARE_LENGTH are extended; longer
                        // or shorter ones pass through unchanged.
                        if (unitDataSetValue.Length == CfcNexTestConstants.IMEI_COMPARE_LENGTH)
                        {
                            string imeiChecksum = "0";
                            CfcTestUtilities.CalculateLuhnChecksum(unitDataSetValue, out imeiChecksum);
                            // Since the length already equals IMEI_COMPARE_LENGTH, Substring keeps
                            // the whole value, so this appends the check digit and the written
                            // value is one character longer.
                            unitDataSetValue = unitDataSetValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH) + imeiChecksum;
                        }
                    }

                    if (!string.IsNullOrEmpty(unitDataSetValue) && this.IncludeMacAddressColon)
                    {
                        // Pairs come from the regex ".{2}": "A1B2C3D4E5F6" becomes
                        // "A1:B2:C3:D4:E5:F6", and with an odd length the last character is
                        // dropped, so "ABC" becomes "AB".
                        unitDataSetValue = string.Join(":", Regex.Matches(unitDataSetValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());
                        string log = string.Format("value from business system with : inserted is {0}", unitDataSetValue);
                        Logger.LogMessage(LogGroup, methodName, log, TraceEventType.Information, AddTimeToLogMessage);
                        // The colon form is also recorded as the test text value; without colons,
                        // TestTextValue is not set here.
                        parametricdata.TestTextValue = unitDataSetValue;
                    }
                    this.ItemData = Conversion.AsciiStringToHexString(unitDataSetValue);
                    // The length is taken after any check digit or colons are added: 12 characters
                    // with colons become 17, giving "0011".
                    this.ItemLength = unitDataSetValue.Length.ToString("X4");
                }
                // Runs with the reshaped value; its code becomes the result.
                errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (TestCommandException testCmdExcption)
            {
                parametricdata.ErrorMessage = testCmdExcption.Message;
                // Write command failures map to WriteUTAGFailed with the exception message; this
                // catch must precede the general one.
                errorCode = (int)CfcNexTestErrorCodes.WriteUTAGFailed;
                string log = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCmdExcption.ErrorCode, testCmdExcption.Message, testCmdExcption.StackTrace);
                Logger.LogMessage(LogGroup, methodName, log, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception excp)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string log = string.Format("Exception Message {0}, Stack Trace {1}", excp.Message, excp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, log, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = excp.Message;
                // Any other exception ends as TestGeneralException with its message.
                errorCode = CfcNexTestConstants.ReturnCodes.TestGeneralException;
            }
            finally
            {
                // Logged after every path, including the early returns.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
