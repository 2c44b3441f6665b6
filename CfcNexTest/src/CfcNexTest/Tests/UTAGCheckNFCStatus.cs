/*
 * Classifies the phone as NFC or non-NFC by reading one UTAG field through the UTAGRead base test
 * and mapping its text to a result reading. Execute sets the field id before delegating, then
 * inspects ItemData after base.Execute returns and writes PreConditionEnum.PhoneNFC or PhoneNonNFC
 * into parametricdata.ResultReading. The return code itself only reports whether the read worked;
 * the NFC answer travels in ResultReading.
 */
using System;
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
    /// UTAG check NFC Status
    /// - check if the phone is NFC
    /// </summary>
    [Test(Code = "UTCNFCS",
          Name = "UTAG_CHECK_NFC_STATUS",
          Group = "UTAG",
          CqaGroup = "Factory Verification",
          Description = "check utag nfc status")]
    public class UTAGCheckNFCStatus : UTAGRead
    {
        /// <summary>
        /// Initialized during construction, so the log group is this class's name.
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
        /// Overwritten with "001A" on every Execute, so any value assigned beforehand has no effect
        /// on which field is read.
        /// </summary>
        public override string ItemField { get; set; }

        /// <summary>
        /// Reset to empty on each run and not read anywhere in this class.
        /// </summary>
        public string ItemFieldDefaultValue { get; set; }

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
            /// <summary>
            /// Readings 4 and 5 carry the classification, while 0 and 3 keep the same meanings as
            /// in the other tests.
            /// </summary>
            PhoneNFC = 4,
            PhoneNonNFC = 5,
        };
        #endregion

        /// <summary>
        /// check NFC status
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
            //NFC field 0x1A NFC Status
            ItemField = "001A";
            ItemFieldDefaultValue = string.Empty;
            try
            {
                nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Only a passed read sets a reading; on any failure ResultReading is left as the
                // base call left it.
                if (nRet == (int)CfcNexTestErrorCodes.TestPassed)
                {
                    // Case-insensitive, so "TRUE" or "True" count as NFC; any other text,
                    // including an empty string, gives PhoneNonNFC.
                    if (ItemData.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.PhoneNFC;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.PhoneNonNFC;
                    }
                }
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                parametricdata.ErrorMessage = tcex.Message;
                // Command failures raised during the base read are reported as UTAGPhoneReadError
                // with the command's message.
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
