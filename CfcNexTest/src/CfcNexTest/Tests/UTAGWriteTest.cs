/*
 * Writes a UTAG field on the phone from the VERSION the download set holds for a category, with
 * the UTAGWrite base test doing the actual write. Execute looks up the value, records it with
 * CfcTestUtilities.AddComponentVersion, then sets ItemData to the value as a hex string and
 * ItemLength to its character count as four hex digits before calling base.Execute. An empty value
 * fails when IsMandatory is true and is otherwise written as a single zero byte.
 * UTAGWriteFromDownloadSet takes field, category and flag from test parameters, while
 * UTAGWriteCARRIERSKUFromDownloadSet fixes them to field 0022, category CARRIER_SKU and mandatory.
 */
using System;
using System.Linq;
using testcommandsharp;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// UTAGWriteFromDownloadSet class
    /// - use case 
    /// Reads category and version from download set and writes to phone
    /// </summary>
    [Test(Code = "UTWRDS",
          Name = "UTAG_WRITE_FROM_DOWNLOADSET",
          Group = "UTAG",
          CqaGroup = "Factory Verification",
          Description = "writes utag from info in the download set")]
    public class UTAGWriteFromDownloadSet : UTAGWrite
    {
        /// <summary>
        /// Construction-time initializer, so the log group is this class's name.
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
        /// Required; an empty value fails with TestParametersNotSetInConfig before any lookup.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// CATEGORY to match in the download set; the matching row's VERSION is the value written
        /// to the phone.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "download set category name")]
        public string DownloadSetCategory { get; set; }

        /// <summary>
        /// When false, an empty download set value is written as 0x00 instead of failing the test.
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
        /// utag write 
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
            try
            {
                // Checked first so nothing is looked up or written without a target field.
                if (string.IsNullOrEmpty(ItemField))
                {
                    nRet = (int)CfcNexTestErrorCodes.TestParametersNotSetInConfig;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nRet);
                    return nRet;
                }

                // Any non-passing code from the lookup is returned as is, and no write happens.
                nRet = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetCategory, "VERSION",
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                                                           ref parametricdata, out value);
                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                //used for pass to unique item in uid report
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, ItemField, value);

                Logger.LogMessage(LogGroup, strMethodName, string.Format("value from download set for {0} is {1}", DownloadSetCategory, value), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // The component version was recorded above before this check, so even an empty
                // value is registered under ItemField, whether or not the mandatory check then
                // fails.
                if (string.IsNullOrEmpty(value))
                {
                    // A mandatory field needs a real value from the business system; the write is
                    // skipped and UTagFieldIsMandatoryButBusinessSystemValueMissing returned.
                    if (IsMandatory)
                    {
                        string strMessage = string.Format("UTAG field <{0}> is mandatory: Download set VERSION <{1}> for CATEGORY <{2}> is empty", ItemField, value, DownloadSetCategory);
                        parametricdata.ErrorMessage = strMessage;
                        Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        nRet = (int)CfcNexTestErrorCodes.UTagFieldIsMandatoryButBusinessSystemValueMissing;
                        return nRet;
                    }

                    //write 0x00 to utag
                    ItemData = "00";
                    // Length "0001" matches the one byte held in ItemData "00".
                    ItemLength = "0001";
                }
                else
                {
                    // The ASCII text is handed to the write as a hex string in ItemData.
                    ItemData = Conversion.AsciiStringToHexString(value);
                    // The length is the character count of value in four uppercase hex digits, not
                    // the length of the hex string. Example: a 20-character value gives "0014", a
                    // 300-character value gives "012C".
                    ItemLength = value.Length.ToString("X4");
                }

                // The write's return code is passed back unchanged.
                nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                parametricdata.ErrorMessage = tcex.Message;
                // Command exceptions map to UTAGPhoneWriteError, the write counterpart of the read
                // tests' error code.
                nRet = (int)CfcNexTestErrorCodes.UTAGPhoneWriteError;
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
                // Anything else maps to the generic execution error with the exception message
                // kept.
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
    /// Carrier SKU utag write
    /// </summary>
    /// <remarks>
    /// utag for carrier SKU(utag 0x0022 and 0x00c6)
    /// </remarks>
    // utag for carrier SKU
    [Test(Code = "UTWCSK",
        Name = "UTAG_WRITE_CARRIER_SKU",
        Group = "UTAG",
        CqaGroup = "Factory Verification",
        Description = "writes utag from info in the download set")]

    public class UTAGWriteCARRIERSKUFromDownloadSet : UTAGWrite
    {
        #region members

        /// <summary>
        /// Same construction-time log group, here this class's name.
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
        /// Not exposed as test parameters; Execute assigns the field, category and flag at the
        /// start of each run.
        /// </summary>
        public override string ItemField { get; set; }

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
        /// utag write 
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
            // Fixed target: field 0022 filled from category CARRIER_SKU, always mandatory.
            ItemField = "0022";
            DownloadSetCategory = "CARRIER_SKU";
            IsMandatory = true;
            try
            {
                // Unlike the configurable class, this passes the CARRIER_SKU-specific
                // missing-column code to the lookup; any failure code is returned directly.
                nRet = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetCategory, "VERSION",
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCARRIER_SKU,
                                                           ref parametricdata, out value);
                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                //used for pass to unique item in uid report
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, ItemField, value);


                Logger.LogMessage(LogGroup, strMethodName, string.Format("value from download set for {0} is {1}", DownloadSetCategory, value), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // As in the configurable class, the component version is recorded before this
                // check, even when the value is empty.
                if (string.IsNullOrEmpty(value))
                {
                    // IsMandatory is true on every run of this class, so an empty value fails here
                    // and is not written.
                    if (IsMandatory)
                    {
                        string strMessage = string.Format("UTAG field <{0}> is mandatory: Download set VERSION <{1}> for CATEGORY <{2}> is empty", ItemField, value, DownloadSetCategory);
                        parametricdata.ErrorMessage = strMessage;
                        Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        nRet = (int)CfcNexTestErrorCodes.UTagFieldIsMandatoryButBusinessSystemValueMissing;
                        return nRet;
                    }

                    //write 0x00 to utag
                    ItemData = "00";
                    ItemLength = "0001";
                }
                else
                {
                    // Same encoding as the configurable class: hex text in ItemData and the
                    // character count as four hex digits, e.g. "0007" for a 7-character SKU.
                    ItemData = Conversion.AsciiStringToHexString(value);
                    ItemLength = value.Length.ToString("X4");
                }

                nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                parametricdata.ErrorMessage = tcex.Message;
                // Write command failures map to UTAGPhoneWriteError.
                nRet = (int)CfcNexTestErrorCodes.UTAGPhoneWriteError;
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
                // Other exceptions become the generic execution error with their message kept.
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
