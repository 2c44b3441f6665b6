/*
 * Writes the unit data set's WLAN and WLAN2 addresses into one UTAG item and delegates the device
 * write to UTAGWrite's Execute. Both fields must be retrievable, and a failed lookup ends the test
 * with the helper's code. If either address is not 12 hex characters, IsMandatory fails the test;
 * otherwise a single zero byte ("00", length "0001") is written instead. Valid addresses are
 * optionally colon-separated, joined with a comma and converted to hex text, and their character
 * count becomes a four-digit hex length. The parametric text value records the two addresses
 * separated by a semicolon.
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
    Code = "UTWMVUDS",
    Name = "UTAG_WRITE_MULTIPLE_VALUES_FROM_UNIT_DS",
    Group = "UTAG",
    CqaGroup = "Factory Verification",
    Description = "writes utag using unit data set field"),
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
    public class UTAGWriteMultipleValuesFromUnitDataSet : UTAGWrite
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
        /// Empty by default; an empty value fails Execute with
        /// UnitDataSetFieldMissingFromCollection before the lookups.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        override public string ItemField { get; set; }

        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }
        
        
        /// <summary>
        /// When true, a badly formatted business system address fails the test instead of falling
        /// back to a zero-byte write.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// When true, each address is written in colon-separated pairs instead of as 12 bare hex
        /// characters.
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
                // Either lookup failing returns the helper's code unchanged, and nothing is
                // written to the device.
                if (returnCode != (int)CfcNexTestErrorCodes.Ok)
                {
                    return returnCode;
                }
                returnCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN2", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan2);
                if (returnCode != (int)CfcNexTestErrorCodes.Ok)
                {
                    return returnCode;
                }
                // Both addresses must be exactly 12 hex characters, for example "001122AABBCC"; if
                // either fails, the other is not written either.
                if (!CfcTestUtilities.ValidateLength(wlan1, 12, 12) || !CfcTestUtilities.IsHex(wlan1)  ||
                     !CfcTestUtilities.ValidateLength(wlan2, 12, 12) || !CfcTestUtilities.IsHex(wlan2) )
                {
                    if (IsMandatory)
                    {
                        string message = string.Format("invalid wlan from business system {0} {1}", wlan1,wlan2);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        // This path returns UnitDataSetIMEIorESNFormatInvalid without writing
                        // anything.
                        return (int)CfcNexTestErrorCodes.UnitDataSetIMEIorESNFormatInvalid;
                    }
                    else
                    {
                        //update test command data and test command data length 
                        ItemData = "00";
                        // The fallback writes the same single zero byte that UTAGErase writes, and
                        // the parametric text value is left unset.
                        ItemLength = "0001";
                    }
                }
                else
                {                   
                    // Pairs are taken with the regex ".{2}", so "001122AABBCC" becomes
                    // "00:11:22:AA:BB:CC".
                    if (!string.IsNullOrEmpty(wlan1) && IncludeMacAddressColon)
                    {
                        wlan1 = string.Join(":", Regex.Matches(wlan1, ".{2}")
                        .OfType<Match>()
                        .Select(m => m.Value)
                        .ToArray());
                        string message = string.Format("value from business system with : inserted is {0}", wlan1);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // Formatted independently of wlan1, with the same pairing.
                    if (!string.IsNullOrEmpty(wlan2) && IncludeMacAddressColon)
                    {
                        wlan2 = string.Join(":", Regex.Matches(wlan2, ".{2}")
                        .OfType<Match>()
                        .Select(m => m.Value)
                        .ToArray());
                        string message = string.Format("value from business system with : inserted is {0}", wlan2);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Information, AddTimeToLogMessage);
                    }

                    // Without colons, "001122AABBCC,66778899AABB" is 25 characters, so the length
                    // is "0019". With colons each address is 17 characters, giving 35 characters
                    // and "0023".
                    multipleValue = wlan1 + "," + wlan2;
                    // The parametric record uses a semicolon, while the value written to the
                    // device uses a comma.
                    parametricdata.TestTextValue = wlan1 + ";" + wlan2;

                    //update test command data and test command data length                    
                    ItemData = Conversion.AsciiStringToHexString(multipleValue);
                    // X4 writes the character count as four uppercase hex digits, for example 25
                    // becomes "0019".
                    ItemLength = multipleValue.Length.ToString("X4");

                }
                

                //call base test
                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Both branches above leave ItemData and ItemLength set before this call, and the
                // base result is returned unchanged.
                return returnCode;
            }
            catch (TestCommandException tce)
            {
                //set parmetric data errormessage
                parametricdata.ErrorMessage = tce.Message;
                // A command exception during the write is reported as WriteUTAGCommandFailed, with
                // its message as the error text.
                returnCode = (int)CfcNexTestErrorCodes.WriteUTAGCommandFailed;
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
                // Logged on every path, including the early returns.
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }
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
