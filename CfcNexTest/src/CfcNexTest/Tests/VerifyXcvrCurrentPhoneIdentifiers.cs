/*
 * Checks the transceiver model already stored in CurrentPhoneIdentifiers against the models the
 * order allows. Execute builds the allowed list from the comma-separated ALLOWABLE_XCVR_MODEL
 * value and appends XCVR_MODEL, then matches the phone value case-insensitively. No command is
 * sent to the phone, so an earlier step must have filled PhoneTransceiverModel. When that value is
 * empty, FailUnitIfEmpty decides between a failure and a pass marked with CurrentValueEmpty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using PnPDeviceManagement;

using CfcNexTest.DataAccess;
using testcommandsharp;


namespace CfcNexTest.Tests
{
    [Test(Code = "VXCVCP",
    Name = "VERIFY_XCVR_FROM_CURRENT_PHONE_IDENTIFIERS",
    Group = "FACTORYTRACKING",
    CqaGroup = "Factory Verification",
    Description = "Verify Transceiver based on what was read into the CurrentPhoneIdentifiers structure")]
    [OrderInfo(TagName = "ALLOWABLE_XCVR_MODEL", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing)]
    [OrderInfo(TagName = "XCVR_MODEL", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing)]
    public class VerifyXcvrCurrentPhoneIdentifiers : BaseTest
    {
        #region Constants

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            /// <summary>
            /// The value 4 is written to ResultReading when the phone value is empty and
            /// FailUnitIfEmpty is false, so that pass can be told apart from a normal one.
            /// </summary>
            CurrentValueEmpty = 4
        }

        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup // each class type will have its own LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to true, so an empty phone value fails the unit unless the setup turns this
        /// off.
        /// </summary>
        [TestParameter(Description = "if current phone identifiers has an empty value for tranceiver should the unit fail",
                       DefaultValue = "true")]
        public bool FailUnitIfEmpty { get; set; }

        /// <summary>
        /// Cleared at the start of each Execute and then copied from CurrentPhoneIdentifiers.
        /// </summary>
        public string TransceiverModel { get; set; }

        #endregion

        #region Methods

        public override int Execute(string testname,
                                  int portNumber,
                                  testcommandclass testcommandsharp,
                                  ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)CfcNexTestErrorCodes.UnknownError;

            TransceiverModel = String.Empty;
            string orderInfoValue = String.Empty;
            string allowableOrderXcvrTag = "ALLOWABLE_XCVR_MODEL";

            try
            {
                returnCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, allowableOrderXcvrTag, true, CfcNexTestErrorCodes.OrderInfoAllowableXcvrModelFieldMissing, ref parametricdata, out orderInfoValue);
                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returnCode;
                }

                List<string> allowableTransceiversList = new List<string>();
                // An empty ALLOWABLE_XCVR_MODEL leaves the list empty, so only XCVR_MODEL can
                // match.
                if (!String.IsNullOrEmpty(orderInfoValue))
                {
                    // The entries are not trimmed: "M1,M2" gives M1 and M2, but "M1, M2" gives "
                    // M2" with a leading space, which will not match "M2".
                    allowableTransceiversList = orderInfoValue.Split(new char[1] { ',' }).ToList();
                }

                // Cleared before the second lookup so the allowable list cannot be mistaken for
                // the XCVR_MODEL value.
                orderInfoValue = string.Empty;
                returnCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "XCVR_MODEL", true, CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing, ref parametricdata, out orderInfoValue);
                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returnCode;
                }

                if (!String.IsNullOrEmpty(orderInfoValue))
                {
                    // With ALLOWABLE_XCVR_MODEL "M1,M2" and XCVR_MODEL "M3", the list becomes M1,
                    // M2, M3.
                    allowableTransceiversList.Add(orderInfoValue);
                }

                TransceiverModel = CurrentPhoneIdentifiers.PhoneTransceiverModel;
                if (!String.IsNullOrEmpty(TransceiverModel))
                {
                    // OrdinalIgnoreCase means a phone value "m3" matches an allowed "M3".
                    if (allowableTransceiversList.Exists(x => x.Equals(TransceiverModel, StringComparison.OrdinalIgnoreCase)))
                    {
                        returnCode = (int)CfcNexTestErrorCodes.Pass;
                    }
                    else
                    {
                        // The message joins the full allowed list, so the log shows exactly which
                        // values were compared against the phone value.
                        string message = String.Format("business system XCVR_MODEL or ALLOWABLE_XCVR_MODEL values {0} does not contain phone value {1}", String.Join(",", allowableTransceiversList.ToArray()), TransceiverModel);
                        Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.XcvrVerifyFail;
                        parametricdata.ErrorMessage = message;
                    }
                }
                else if (FailUnitIfEmpty)
                {
                    string message = String.Format("Current phone tranceiver value is not populated");
                    Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)CfcNexTestErrorCodes.XcvrVerifyFail;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    // The empty-value pass is marked by setting ResultReading to CurrentValueEmpty
                    // (4).
                    parametricdata.ResultReading = (double)PreConditionEnum.CurrentValueEmpty;
                    returnCode = (int)CfcNexTestErrorCodes.Pass;
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Every exception, including a command exception, is reported as UnknownError.
                returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }

        #endregion

    }
}
