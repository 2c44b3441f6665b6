using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test to verify getvar data from unitdataset is same as value from phone
    /// </summary>
    ///
    /// <remarks>
    /// MetaData
    /// <constant name="FGVUDS-000">TESTSTART</constant>
    /// <constant name="FGVUDS-111, Get Var Data same">GetVarDataSame</constant>
    /// <constant name="FGVUDS-333, Get Var Data invalid">GetVarDataInvalid</constant>
    /// <constant name="FGVUDS--127, Test Skipped">TESTSKIPPED</constant>
    /// <constant name="FGVUDS-999">TESTPASS</constant>
    /// </remarks>
    [Test(
     Code = "FGVUDS",
     Name = "FASTBOOT_GETVAR_VERIFY_FROM_UNIT",
     Group = "UTAG",
     CqaGroup = "Factory Verification",
     Description = "verifies getvar")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "DMEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "SKU", IsValueRequired = false)]
    [UnitDataSet(FieldName = "DATE_CODE", IsValueRequired = false)]
    [UnitDataSet(FieldName = "AFX_MD5", IsValueRequired = false)]
    [UnitDataSet(FieldName = "SIM", IsValueRequired = false)]
    [UnitDataSet(FieldName = "UID1", IsValueRequired = false)]
    public class FastbootVerifyGetVarFromUnitDataSet : FastBootReadUsingGetVar
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Execute Get Var and compares with expected data
        /// </summary>
        /// <remarks>
        /// If <code>GetVarFieldDefaultValue</code> is getvar field not set by bootloader, <code>IsMandatory</code> could be set to false
        /// <code>IncludeMacAddressColon</code> should be used for getvar fields that are mac addresses
        /// </remarks>
        /// <param name="testName">Name of the test</param>
        /// <param name="portNumber">Pnp Port Number</param>
        /// <param name="testCommand">An object of Testtool API that allows interaction with tests</param>
        /// <param name="parametricData">parametric data structure updated by the test executives</param>
        /// <returns>A result structure populated with all the results of this test execution</returns>
        /// <remarks>
        /// Result initially defaults to testcommandsharp.testpass
        /// Result should be set to testcommandsharp.testfail if the test has failed.
        /// if retrying is desired, then the resolution_response should be set to retest otherwise
        /// it is up to the sequence to decide on what action to take.  The Sequence must be set to retry
        /// mode in the initial Start TestUtility before this test can be retried programatically.
        /// </remarks>
        ///

        /// <constant name="FGVUDS-000">TESTSTART</constant>
        /// <constant name="FGVUDS-111, Get Var Data same">GetVarDataSame</constant>
        /// <constant name="FGVUDS-333, Get Var Data invalid">GetVarDataInvalid</constant>
        /// <constant name="FGVUDS--127, Test Skipped">TESTSKIPPED</constant>
        /// <constant name="FGVUDS-999">TESTPASS</constant>
        public override int Execute(string testName,
                                      int portNumber,
                                      testcommandclass testCommandSharp,
                                      ref CfcNexTest.DataAccess.ParametricDataStruct parametricData)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int resultValue = 0;
            string unitDataSetFieldValue = string.Empty;

            try
            {
                // Without a configured field name there is nothing to read, so the phone is not
                // contacted at all.
                if (string.IsNullOrEmpty(this.GetVarField))
                {
                    resultValue = (int)CfcNexTestErrorCodes.GetVarFieldMissing;
                    parametricData.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultValue);
                    return resultValue;
                }

                // The business-system value is fetched before the phone is read, so a missing
                // record fails the test without a fastboot round trip.
                resultValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricData, out unitDataSetFieldValue);
                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    return resultValue;
                }

                // Comparison happens only when the read succeeded; otherwise the base error code
                // is returned as it stands.
                resultValue = base.Execute(testName, portNumber, testCommandSharp, ref parametricData);

                if (resultValue == (int)CfcNexTestErrorCodes.Sucess)
                {
                    if (string.IsNullOrEmpty(unitDataSetFieldValue))
                    {
                        unitDataSetFieldValue = string.Empty;
                    }

                    // An empty value, the bootloader's "(null)" text, or the configured default
                    // all mean the field is unset; a mandatory field fails here, otherwise the
                    // phone value becomes empty and must then match an empty business value.
                    if (string.IsNullOrEmpty(GetVarData) || GetVarData.Equals("(null)", System.StringComparison.InvariantCultureIgnoreCase) || GetVarData.Equals(GetVarFieldDefaultValue))
                    {
                        if (IsMandatory)
                        {
                            string message = string.Format("GetVar field {0} is mandatory: Phone value {1} and/or business system value {2} is empty/default value", GetVarField, GetVarData, unitDataSetFieldValue);
                            parametricData.ErrorMessage = message;
                            BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            resultValue = (int)CfcNexTestErrorCodes.GetVarMismatchBusinessData;
                            return resultValue;
                        }
                        // Unset phone value is normalised to empty so the comparison below only
                        // passes when the business system also has no value.
                        this.GetVarData = string.Empty;
                    }

                    if (UnitDataSetField.Equals("MEID") || UnitDataSetField.Equals("IMEI"))
                    {
                        // A business IMEI or MEID of exactly IMEI_COMPARE_LENGTH digits gets its
                        // Luhn check digit appended, so it can match the full value read from the
                        // phone.
                        if (unitDataSetFieldValue.Length == CfcNexTestConstants.IMEI_COMPARE_LENGTH)
                        {
                            string imeiChecksum = "0";
                            CfcTestUtilities.CalculateLuhnChecksum(unitDataSetFieldValue, out imeiChecksum);
                            unitDataSetFieldValue = unitDataSetFieldValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH) + imeiChecksum;
                        }
                    }

                    if (!string.IsNullOrEmpty(unitDataSetFieldValue) && IncludeMacAddressColon)
                    {
                        // Inserts a colon after every two characters, so "A1B2C3" becomes
                        // "A1:B2:C3"; an odd trailing character is dropped because the pattern
                        // needs two characters.
                        unitDataSetFieldValue = string.Join(":", Regex.Matches(unitDataSetFieldValue, ".{2}").OfType<Match>().Select(m => m.Value).ToArray());
                        string message = string.Format("value from business system with : inserted is {0}", unitDataSetFieldValue);
                        BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    }

                    parametricData.TestTextValue = GetVarData;

                    // Case-sensitive ordinal match; the phone value is already upper-cased, so the
                    // business value must be upper case too.
                    if (!unitDataSetFieldValue.Equals(GetVarData))
                    {
                        string message = string.Format("GetVar field {0} : Phone value {1} does not match business system value {2}", GetVarField, GetVarData, unitDataSetFieldValue);
                        parametricData.ErrorMessage = message;
                        BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        resultValue = (int)CfcNexTestErrorCodes.GetVarMismatchBusinessData;
                        return resultValue;
                    }
                }
            }
            catch (TestCommandException tce)
            {
                parametricData.ErrorMessage = tce.Message;
                resultValue = (int)CfcNexTestErrorCodes.TestCommandInterfaceError;
                string errormessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricData.ErrorMessage = e.Message;
                resultValue = (int)CfcNexTestErrorCodes.UnexpectedError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return resultValue;
        }

        /// <summary>
        /// Pre conditions for test <code>FastbootVerifyGetVarFromUnitDataSet</code>
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <constant name="0">Pass</constant>
            TestPassed = 0,
            /// <constant name="3">Skip</constant>
            TestSkipped = 3
        }

        #region Test Parameters

        /// <constant name="" >Example or NONE</constant>
        [TestParameter(DefaultValue = "", Description = "getvar item field")]
        public override string GetVarField { get; set; }

        /// <constant name="" >Example or NONE</constant>
        [TestParameter(DefaultValue = "", Description = "default value set by bootloader for getvar item field")]
        public string GetVarFieldDefaultValue { get; set; }

        /// <constant name="" >Example or NONE</constant>
        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }

        /// <constant name="false" >true or false</constant>
        [TestParameter(DefaultValue = "false", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <constant name="false" >true or false</constant>
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon { get; set; }

        #endregion
    }
}
