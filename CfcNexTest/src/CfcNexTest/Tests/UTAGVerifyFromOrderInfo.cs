/*
 * Reads a UTAG field from the phone and checks it against a value taken from the phone's order
 * information. Execute rejects an empty ItemField and fetches OrderInfoField through
 * CfcTestUtilities.GetOrderInfoData. Only then does it call the inherited UTAGRead Execute, whose
 * result is checked through ItemData. A phone value that is empty, "(null)" or equal to
 * ItemFieldDefaultValue counts as unset: it fails when IsMandatory is true and otherwise is
 * compared as an empty string. Any difference between the two values fails with
 * UTagValueVerificationFailed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using System.Collections;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
using PortAudioSharp;
using CfcNexTest.DataAccess;
using System.Xml.Serialization;

namespace CfcNexTest.Tests
{
    [Test(Code = "UTVORI", Name = "UTAG_VERIFY_FROM_ORDER", Group = "UTAG", CqaGroup = "Factory Verification", Description = "verifies utag")]
    public class UTAGVerifyFromOrderInfo : UTAGRead
    {
        /// <summary>
        /// Reflection on the running constructor yields this class's name as the log group for
        /// every message.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// A phone value equal to this string is treated like an unset value; the comparison is
        /// exact and case-sensitive.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "default value set by bootloader for utag item field")]
        public string ItemFieldDefaultValue { get; set; }

        [TestParameter(DefaultValue = "", Description = "order info field name")]
        public string OrderInfoField { get; set; }

        /// <summary>
        /// When true, an unset phone value fails the test; when false, it must match an empty order
        /// value to pass.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "detemrines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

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
        /// Executes the read test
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
            string orderInfoValue = String.Empty;

            try
            {
                // check to see if phone tag is empty
                if (string.IsNullOrEmpty(ItemField))
                {
                    errorCode = CfcNexTestConstants.ReturnCodes.UTAGTagMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // check business system value
                errorCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, OrderInfoField, true, CfcNexTestErrorCodes.OrderInfoGenericTagOrValueMissing, ref parametricdata, out orderInfoValue);
                // The order value is fetched before the phone is read, so a missing order field
                // fails without any read; the helper's non-pass code, with whatever message it put
                // in parametricdata, is returned unchanged.
                if (errorCode != CfcNexTestConstants.ReturnCodes.TestPass)
                {
                    return errorCode;
                }
                
                // read phone utag
                errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);


                // A failed read skips the comparison and returns the base code as is; only a
                // passing read reaches the checks below.
                if(errorCode == CfcNexTestConstants.ReturnCodes.TestPass)
                {
                    // A null order value becomes empty so the Equals call below cannot throw on
                    // it.
                    if(String.IsNullOrEmpty(orderInfoValue))
                    {
                        orderInfoValue = String.Empty;
                    }

                    // "(null)" is matched ignoring case, but ItemFieldDefaultValue only exactly;
                    // with the empty default, the third test adds nothing beyond IsNullOrEmpty.
                    if (String.IsNullOrEmpty(this.ItemData) || this.ItemData.Equals("(null)", StringComparison.InvariantCultureIgnoreCase) || this.ItemData.Equals(this.ItemFieldDefaultValue))
                    {
                        if (this.IsMandatory)
                        {
                            string errorMsg = string.Format("UTAG field {0} is mandatory: Phone value {1} and/or business system value {2} is empty/default value", this.ItemField, this.ItemData, orderInfoValue);
                            parametricdata.ErrorMessage = errorMsg;
                            Logger.LogMessage(LogGroup, methodName, errorMsg, TraceEventType.Error, AddTimeToLogMessage);
                            errorCode = (int)CfcNexTestErrorCodes.UTagValueVerificationFailed;
                            return errorCode;
                        }
                        else
                        {
                          // Clearing ItemData turns every unset form into the empty string, so the
                          // check below passes against an order value of "" and fails against
                          // "ABC".
                          this.ItemData = String.Empty; 
                        }
                    }

                    // String.Equals(string) is ordinal and case-sensitive: phone "abc" against
                    // order value "ABC" fails.
                    if (!orderInfoValue.Equals(this.ItemData))
                    {
                        string errorMsg = string.Format("UTAG field {0} : Phone value {1} does not match business system value {2}", this.ItemField, this.ItemData, orderInfoValue);
                        parametricdata.ErrorMessage = errorMsg;
                        Logger.LogMessage(LogGroup, methodName, errorMsg, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.UTagValueVerificationFailed;
                        return errorCode;
                    }
                }

            }
            catch (TestCommandException testCmdExcption)
            {
                parametricdata.ErrorMessage = testCmdExcption.Message;
                // Command failures during the read map to ReadUTAGFailed with the exception
                // message; this catch must precede the general one.
                errorCode = (int)CfcNexTestErrorCodes.ReadUTAGFailed;
                string log = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCmdExcption.ErrorCode, testCmdExcption.Message, testCmdExcption.StackTrace);
                Logger.LogMessage(LogGroup, methodName, log, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception excp)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string log = string.Format("Exception Message {0}, Stack Trace {1}", excp.Message, excp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, log, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = excp.Message;
                // Other exceptions end as TestGeneralException carrying their message.
                errorCode = CfcNexTestConstants.ReturnCodes.TestGeneralException;
            }
            finally
            {
                // Logged on every path, including the early returns inside the try.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
