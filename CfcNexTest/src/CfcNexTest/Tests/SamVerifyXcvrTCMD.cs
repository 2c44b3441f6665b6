/*
 * Checks that the transceiver model stored on the device is one the business-system order data
 * allows. Execute first gathers candidate models from two order-info tags: a comma-separated
 * ALLOWABLE_XCVR_MODEL list plus the single XCVR_MODEL value. It then sends an AT command through
 * the base test and cuts the model out of the text reply. The match is case-insensitive. The model
 * that was read is always published to CurrentPhoneIdentifiers in the finally block, including
 * after early returns and failures.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using testcommandsharp;

    [Test(Code = "SAMVXCVP2",
        Name = "SAM_VERIFY_XCVR_TCMD",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Verify Transceiver using tcmd to send at command")]
    [OrderInfo(TagName = "ALLOWABLE_XCVR_MODEL", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing)]
    [OrderInfo(TagName = "XCVR_MODEL", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing)]
    public class SamVerifyXcvrTCMD : AtCommandTCMD
    { 
        #region PreCondition
        /// <summary>
        /// Predefined PreCondition values for the test. This can be modified if needed.<br/>
        /// The first value will be used as fail pre condition.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        #endregion

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Holds the 10-character model read from the device, or an empty string when no model was
        /// read.
        /// </summary>
        public string TransceiverModel { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retCode = (int)CfcNexTestErrorCodes.TestAborted;
            // Reset on every run so that the finally block never publishes a model from an earlier
            // execution.
            TransceiverModel = string.Empty;
            string testStringData = string.Empty;
            string allowable = "ALLOWABLE_XCVR_MODEL";
            try
            {
                // Any non-NoError code from the order-info lookup is returned as is. The finally
                // block still runs, so the published model stays empty.
                retCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, allowable, true, CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing, ref parametricdata, out testStringData);
                if (retCode != (int)ReturnErrorCode.NoError) return retCode;
                List<string> modules = new List<string>();
                if (!string.IsNullOrEmpty(testStringData))
                    modules = testStringData.Split(',').ToList();

                testStringData = string.Empty;
                retCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "XCVR_MODEL", true, CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing, ref parametricdata, out testStringData);
                if (retCode != (int)ReturnErrorCode.NoError) return retCode;
                if (!string.IsNullOrEmpty(testStringData))
                    modules.Add(testStringData);

                //get nv 0,0,10 for transceiver model in response
                AtCommand = "SAT+READNV=0,0,10";

                retCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retCode == (int)ReturnErrorCode.NoError)
                {
                    // Takes exactly 10 characters after the first ':' in the reply. A shorter
                    // reply makes Substring throw, which is reported as GeneralFailure.
                    TransceiverModel = AtCommandResponse.Substring(AtCommandResponse.IndexOf(":") + 1, 10);
                    // Equals compares whole strings, so only candidates exactly 10 characters long
                    // can ever match the model read from the device.
                    if (modules.Exists(x => x.Equals(TransceiverModel, StringComparison.OrdinalIgnoreCase)))
                    {
                        retCode = (int)ReturnErrorCode.NoError;
                    }
                    else
                    {
                        // The message lists every candidate and the device value so that a
                        // mismatch can be diagnosed from the log and the error message alone.
                        string msg = string.Format("business system XCVR_MODEL or ALLOWABLE_XCVR_MODEL values {0} does not contain phone value {1}", string.Join(",", modules.ToArray()), TransceiverModel);
                        Logger.LogMessage(LogGroup, currentMethod, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        retCode = (int)CfcNexTestErrorCodes.SAMXCVRModelNotMatchBizSysValue;
                        parametricdata.ErrorMessage = msg;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, currentMethod, string.Format("Reading of factory info failed with return code {0}", retCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Replaces the base return code with this test's read-failure code.
                    retCode = (int)CfcNexTestErrorCodes.ReadXcvrFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode); 
                }
            }
            catch (Exception exception)
            {
                //General Failure
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, currentMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.GeneralFailure;
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so downstream code
                // sees either the model read from the device or an empty string.
                CurrentPhoneIdentifiers.PhoneTransceiverModel = TransceiverModel;
                Logger.LogMessage(LogGroup, currentMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retCode;
        }
    }
}
