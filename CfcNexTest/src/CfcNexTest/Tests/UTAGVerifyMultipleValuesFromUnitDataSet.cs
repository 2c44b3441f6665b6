/*
 * Checks that a UTAG item read from the device holds the unit data set's WLAN and WLAN2 addresses,
 * joined by a comma. Execute first fetches both fields, and a failed lookup ends the test with the
 * helper's code. If either address is not 12 hex characters, the test fails when IsMandatory is
 * set and otherwise still goes on to read. It then runs UTAGRead's Execute and inspects ItemData:
 * an empty, "(null)" or default value fails only when IsMandatory, and otherwise passes with
 * ItemData cleared. Any other value must equal the addresses, optionally colon-separated, exactly
 * and with case respected.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using System.Text.RegularExpressions;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(
    Code = "UTVMVUDS",
    Name = "UTAG_VERIFY_MULTIPLE_VALUES_FROM_UNIT_DS",
    Group = "UTAG",
    CqaGroup = "Factory Verification",
    Description = "verifies utag"),     
    UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false),
    UnitDataSet(FieldName = "IMEI", IsValueRequired = false),
    UnitDataSet(FieldName = "IMEI2", IsValueRequired = false),        
    UnitDataSet(FieldName = "MEID", IsValueRequired = false),
    UnitDataSet(FieldName = "DMEID", IsValueRequired = false),    
    UnitDataSet(FieldName = "SKU", IsValueRequired = false),
    UnitDataSet(FieldName = "DATE_CODE", IsValueRequired = false),
    UnitDataSet(FieldName = "AFX_MD5", IsValueRequired = false),
    UnitDataSet(FieldName = "SIM", IsValueRequired = false),
    UnitDataSet(FieldName = "ULMA1", IsValueRequired = false),
    UnitDataSet(FieldName = "WLAN", IsValueRequired = false),
    UnitDataSet(FieldName = "WLAN2", IsValueRequired = false),
    UnitDataSet(FieldName = "WLAN3", IsValueRequired = false),
    UnitDataSet(FieldName = "WLAN4", IsValueRequired = false)
    ]
    public class UTAGVerifyMultipleValuesFromUnitDataSet : UTAGRead
    {
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region TestParameters


        /// <summary>
        /// Empty by default; an empty value ends Execute before the data set lookups.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        override public string ItemField { get; set; }

        /// <summary>
        /// A device value equal to this string is treated the same as an empty or "(null)" value.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "default value set by bootloader for utag item field")]
        public string ItemFieldDefaultValue { get; set; }

        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }
        
        
        /// <summary>
        /// Governs two checks: a badly formatted business system address, and an empty or default
        /// value on the device.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "determines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// When true, each 12-character address is compared in colon-separated form, such as
        /// "00:11:22:AA:BB:CC".
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon { get; set; }

        #endregion TestParameters

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Execute

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnCode = (int)CfcNexTestErrorCodes.Ok;
            string wlan1 = string.Empty;
            string wlan2 = string.Empty;
            string wlan3 = string.Empty;
            string wlan4 = string.Empty;
            string multipleValue = string.Empty;
            try
            {
                //validate required test parameters
                if(string.IsNullOrEmpty(ItemField))
                {
                    returnCode = (int)CfcNexTestErrorCodes.UnitDataSetFieldMissingFromCollection;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                //get the unit data for WLAN field
                returnCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan1);
                // Both lookups pass UnitDataSetWLANFieldMissing, and any non-Ok result from
                // GetUnitDataSetData is returned unchanged.
                if (returnCode != (int)CfcNexTestErrorCodes.Ok)
                {
                    return returnCode;
                }
                returnCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN2", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan2);
                if (returnCode != (int)CfcNexTestErrorCodes.Ok)
                {
                    return returnCode;
                }
                // Each address must be exactly 12 characters, all hex, for example "001122AABBCC".
                // A failure on either one only stops the test when IsMandatory is set; otherwise
                // the read still happens.
                if (!CfcTestUtilities.ValidateLength(wlan1, 12, 12) || !CfcTestUtilities.IsHex(wlan1)  ||
                     !CfcTestUtilities.ValidateLength(wlan2, 12, 12) || !CfcTestUtilities.IsHex(wlan2) )
                {
                    if (IsMandatory)
                    {
                        string message = string.Format("invalid wlan from business system {0} {1}", wlan1,wlan2);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        // The code returned for a bad address is
                        // UnitDataSetIMEIorESNFormatInvalid, and the message lists both addresses.
                        return (int)CfcNexTestErrorCodes.UnitDataSetIMEIorESNFormatInvalid;
                    }
                }
                
                //call base test
                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Verification happens only after a successful read; a non-Ok code from
                // base.Execute is returned untouched.
                if (returnCode == (int)CfcNexTestErrorCodes.Ok)
                {
                    // A null from the lookups is turned into an empty string before the
                    // concatenations below.
                    if (string.IsNullOrEmpty(wlan1))
                    { wlan1 = string.Empty; }
                    if (string.IsNullOrEmpty(wlan2))
                    { wlan2 = string.Empty; }
                    //verify the value written to the unit
                    if (string.IsNullOrEmpty(ItemData) || ItemData.Equals("(null)", StringComparison.InvariantCultureIgnoreCase)
                        || ItemData.Equals(ItemFieldDefaultValue))
                    {
                        //check whether its mandatory value
                        if (IsMandatory)
                        {
                            // The message shows both business system addresses joined by a comma,
                            // alongside the device value.
                            string message = string.Format("UTAG field {0} is mandatory: Phone value {1} and/or business system value {2} is empty/default value",
                                this.ItemField, ItemData, wlan1 + "," + wlan2);
                            parametricdata.ErrorMessage = message;
                            Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                            returnCode = (int)CfcNexTestErrorCodes.UtagVerificationFailed;
                            return returnCode;
                        }
                        else
                        {
                            //atleast one is empty
                            ItemData = string.Empty;
                            // When not mandatory, an unset device value passes with Ok, and
                            // ItemData is left empty for whatever reads it after this test.
                            return returnCode;
                        }
                    }
                    
                    // The regex ".{2}" takes non-overlapping pairs, so "001122AABBCC" becomes
                    // "00:11:22:AA:BB:CC". An odd last character has no pair and is dropped, which
                    // can happen when IsMandatory is false and the length was not enforced.
                    if (!string.IsNullOrEmpty(wlan1) && IncludeMacAddressColon)
                    {
                        wlan1 = string.Join(":", Regex.Matches(wlan1, ".{2}")
                        .OfType<Match>()
                        .Select(m => m.Value)
                        .ToArray());
                        string message = string.Format("value from business system with : inserted is {0}", wlan1);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // Same pairing for the second address; each address is formatted on its own,
                    // so an empty one stays empty.
                    if (!string.IsNullOrEmpty(wlan2) && IncludeMacAddressColon)
                    {
                        wlan2 = string.Join(":", Regex.Matches(wlan2, ".{2}")
                        .OfType<Match>()
                        .Select(m => m.Value)
                        .ToArray());
                        string message = string.Format("value from business system with : inserted is {0}", wlan2);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // With both addresses empty this is ",".
                    multipleValue = wlan1 + "," + wlan2;

                    // The comparison is exact and ordinal. For example, "00:11:22:aa:bb:cc,..." on
                    // the device fails against uppercase business system values.
                    if (!multipleValue.Equals(ItemData))
                    {
                        string message = string.Format("UTAG field {0} : Phone value {1} does not match business system value {2}",
                            this.ItemField, ItemData, multipleValue);
                        parametricdata.ErrorMessage = message;
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.UtagVerificationFailed;
                        return returnCode;
                    }                                   
                }                
                // Reached with Ok after a match, or with the base read's code when that was not
                // Ok.
                return returnCode;
            }
            catch (TestCommandException tce)
            {
                //set parmetric data errormessage
                parametricdata.ErrorMessage = tce.Message;
                // A command exception is reported as a failed UTAG read, with the exception's
                // message as the error text.
                returnCode = (int)CfcNexTestErrorCodes.ReadUTAGCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception maps to GeneralExceptionRaised.
                returnCode = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {

                // Logged on every path, including the early returns above.
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }
            // Reached only after a catch block, since every path through the try returns.
            return returnCode;
        }

        #endregion Execute

        /// <summary>
        /// Marked with PreCondition; 0 is named TestPassed and 3 is named TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
