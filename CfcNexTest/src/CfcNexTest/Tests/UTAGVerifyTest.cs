/*
 * Checks that a UTAG field stored on the phone matches the VERSION the download set holds for a
 * category. Both classes follow the same order: look up the download set value with
 * CfcTestUtilities.GetDownloadSetData, read the field through the UTAGRead base Execute, then
 * compare ItemData with the looked-up value. A phone value that is empty, the text "(null)" or
 * equal to ItemFieldDefaultValue counts as unset: it fails when IsMandatory is true and is
 * otherwise treated as an empty string. UTAGVerifyFromDownloadSet takes field, category and flags
 * from test parameters, while UTAGVerifyCARRIERSKUFromDownloadSet fixes them to field 0022 and
 * category CARRIER_SKU.
 */
using System;
using System.Linq;
using testcommandsharp;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// UTAGVerifyFromDownloadSet 
    /// - use case 
    /// verify utag
    /// </summary>
    [Test(Code = "UTVFDS",
          Name = "UTAG_VERIFY_FROM_DOWNLOADSET",
          Group = "UTAG",
          CqaGroup = "Factory Verification",
          Description = "verifies utag from downloadset")]
    public class UTAGVerifyFromDownloadSet : UTAGRead
    {
        /// <summary>
        /// Set by a field initializer, which runs in the constructor, so the group is this class's
        /// name.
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
        /// Required; Execute fails with TestParametersNotSetInConfig before any lookup or phone
        /// access when it is null or empty.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// A phone value equal to this string is treated like an empty one; with the default ""
        /// this adds nothing beyond the empty check.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "default value set by bootloader for utag item field")]
        public string ItemFieldDefaultValue { get; set; }

        /// <summary>
        /// Passed as the CATEGORY value to match in the download set; the VERSION of that row is
        /// what the phone must hold.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "download set category name")]
        public string DownloadSetCategory { get; set; }

        /// <summary>
        /// When false, an unset phone value is accepted as long as the download set value is empty
        /// too.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        #region TestCommandPreConditions enum
        /// <summary>
        /// Lists the different TEST_RESULTS that this test can pass with.
        /// Everytime the test runs successfully,
        /// the value of the result is assigned to a results field in the data capture of Config Ctrl/SF.
        /// </summary> 
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };
        #endregion

        /// <summary>
        /// utag verification
        /// - get utag from bootloader
        /// - compare the value from phone with download set
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">test command instance</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int nRet = 0;
            // Filled by the download set lookup and compared with the phone value at the end.
            string value = string.Empty;
            try
            {
                // Checked first so a misconfigured test fails without touching the phone.
                if (string.IsNullOrEmpty(ItemField))
                {
                    nRet = (int)CfcNexTestErrorCodes.TestParametersNotSetInConfig;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nRet);
                    return nRet;
                }

                // The download set is queried before the phone read, so a missing category or
                // column fails fast, and the helper's code is passed straight back.
                nRet = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetCategory, "VERSION",
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                                                           ref parametricdata, out value);
                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                // The base read runs only after the lookup passed; a failing read code is returned
                // unchanged because the comparison block is skipped.
                nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (nRet == (int)CfcNexTestErrorCodes.TestPassed)
                {
                    // Turns a null lookup result into an empty string so value.Equals below cannot
                    // throw.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = string.Empty;
                    }

                    // "(null)" is matched case-insensitively, so "(NULL)" also counts as unset;
                    // the default-value match is exact.
                    if (string.IsNullOrEmpty(ItemData) || ItemData.Equals("(null)", StringComparison.InvariantCultureIgnoreCase)
                        || ItemData.Equals(ItemFieldDefaultValue))
                    {
                        if (IsMandatory)
                        {
                            string strMessage = string.Format("UTAG field {0} is mandatory: Phone value {1} is empty/default value", ItemField, ItemData);
                            parametricdata.ErrorMessage = strMessage;
                            Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            nRet = (int)CfcNexTestErrorCodes.UTAGFromPhoneMismatch;
                            return nRet;
                        }

                        // Folding every unset form to empty lets a non-mandatory field pass when
                        // the download set is also empty. Example: download set "" and phone
                        // "(null)" both end as "" and the test passes.
                        ItemData = string.Empty;
                    }

                    // Ordinal, case-sensitive comparison: download set "ABC" against phone "abc"
                    // is reported as a mismatch.
                    if (!value.Equals(ItemData))
                    {
                        string strMessage = string.Format("UTAG field {0} : Phone value {1} does not match business system value {2}", ItemField, ItemData, value);
                        parametricdata.ErrorMessage = strMessage;
                        Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        nRet = (int)CfcNexTestErrorCodes.UTAGFromPhoneMismatch;
                        return nRet;
                    }
                }
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                parametricdata.ErrorMessage = tcex.Message;
                // Command exceptions from the base read map to UTAGPhoneReadError rather than to
                // the mismatch code.
                nRet = (int)CfcNexTestErrorCodes.UTAGPhoneReadError;
                string strMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage,
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return nRet;
                #endregion
            }
            catch (Exception ex)
            {
                #region catch - Exception
                Logger.LogMessage(LogGroup, strMethodName, string.Format("Exception raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage,
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Anything else maps to the generic execution error, keeping the exception message
                // for the operator.
                nRet = (int)CfcNexTestErrorCodes.ExceptionThrownDuringTestExceution;
                return nRet;
                #endregion
            }
            finally
            {
                Logger.LogMessage(LogGroup, strMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }

    /// <summary>
    /// CARRIER SKU verification
    /// </summary>
    /// <remarks>
    /// utag for CARRIER SKU(utag 0x0022 and 0x00c6)
    /// </remarks>
    // utag for CARRIER SKU
    [Test(Code = "UTVFCS",
          Name = "UTAG_VERIFY_CARRIER_SKU",
          Group = "UTAG",
          CqaGroup = "Factory Verification",
          Description = "verifies utag from downloadset")]
    public class UTAGVerifyCARRIERSKUFromDownloadSet : UTAGRead
    {
        #region members
        /// <summary>
        /// Same construction-time log group as above, here giving this class's name.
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
        /// These members carry no TestParameter attributes; Execute assigns all four at the start
        /// of each run, so values set from outside are replaced.
        /// </summary>
        public override string ItemField { get; set; }

        public string ItemFieldDefaultValue { get; set; }

        public string DownloadSetCategory { get; set; }

        public bool IsMandatory { get; set; }

        #endregion

        #region TestCommandPreConditions enum
        /// <summary>
        /// Lists the different TEST_RESULTS that this test can pass with.
        /// Everytime the test runs successfully,
        /// the value of the result is assigned to a results field in the data capture of Config Ctrl/SF.
        /// </summary> 
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };
        #endregion

        /// <summary>
        /// carrier sku utag verification
        /// - get utag from bootloader
        /// - compare the value from phone with download set
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">test command instance</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int nRet = 0;
            string value = string.Empty;
            // Fixed to the carrier SKU field and made mandatory, so an empty, "(null)" or default
            // phone value fails here.
            ItemField = "0022";
            DownloadSetCategory = "CARRIER_SKU";
            IsMandatory = true;
            // With an empty default, only the empty and "(null)" checks decide whether the phone
            // value is unset.
            ItemFieldDefaultValue = string.Empty;
            try
            {
                // Same lookup as the configurable class, by CATEGORY CARRIER_SKU; no ItemField
                // check precedes it because the field was just assigned.
                nRet = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetCategory, "VERSION",
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                                                           ref parametricdata, out value);
                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (nRet == (int)CfcNexTestErrorCodes.TestPassed)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = string.Empty;
                    }

                    if (string.IsNullOrEmpty(ItemData) || ItemData.Equals("(null)", StringComparison.InvariantCultureIgnoreCase)
                        || ItemData.Equals(ItemFieldDefaultValue))
                    {
                        // IsMandatory was set true at the start of this Execute, so an unset phone
                        // value fails with UTAGFromPhoneMismatch.
                        if (IsMandatory)
                        {
                            string strMessage = string.Format("UTAG field {0} is mandatory: Phone value {1} is empty/default value", ItemField, ItemData);
                            parametricdata.ErrorMessage = strMessage;
                            Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            nRet = (int)CfcNexTestErrorCodes.UTAGFromPhoneMismatch;
                            return nRet;
                        }

                        ItemData = string.Empty;
                    }

                    // Ordinal, case-sensitive match against the download set VERSION.
                    if (!value.Equals(ItemData))
                    {
                        string strMessage = string.Format("UTAG field {0} : Phone value {1} does not match business system value {2}", ItemField, ItemData, value);
                        parametricdata.ErrorMessage = strMessage;
                        Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        nRet = (int)CfcNexTestErrorCodes.UTAGFromPhoneMismatch;
                        return nRet;
                    }
                }
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                parametricdata.ErrorMessage = tcex.Message;
                // Read command failures are reported as UTAGPhoneReadError with the command's
                // message.
                nRet = (int)CfcNexTestErrorCodes.UTAGPhoneReadError;
                string strMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage,
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return nRet;
                #endregion
            }
            catch (Exception ex)
            {
                #region catch - Exception
                Logger.LogMessage(LogGroup, strMethodName, string.Format("Exception raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage,
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Other exceptions become the generic execution error.
                nRet = (int)CfcNexTestErrorCodes.ExceptionThrownDuringTestExceution;
                return nRet;
                #endregion
            }
            finally
            {
                Logger.LogMessage(LogGroup, strMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
