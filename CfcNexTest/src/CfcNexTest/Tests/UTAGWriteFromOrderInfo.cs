/*
 * Writes a UTAG field on the phone using a value taken from the phone's order information. Execute
 * rejects an empty ItemField, fetches OrderInfoField through CfcTestUtilities.GetOrderInfoData and
 * turns the value into ItemData and ItemLength. It then calls the inherited UTAGWrite Execute,
 * whose code becomes the result. An empty order value fails with UTAGMissingTest when IsMandatory
 * is true and otherwise writes the placeholder "00" with length "0001".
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
    [Test(Code = "UTWORI", Name = "UTAG_WRITE_FROM_ORDER", Group = "UTAG", CqaGroup = "Factory Verification", Description = "writes utag using order info field")]
    public class UTAGWriteFromOrderInfo : UTAGWrite
    {
        /// <summary>
        /// Log group taken by reflection as this class's name.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// Name of the order-info field whose value is written to ItemField.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "order info field name")]
        public string OrderInfoField { get; set; }

        /// <summary>
        /// With the default of false, an empty order value is written as the placeholder rather
        /// than failing.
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
            string orderInfoValue = String.Empty;

            try
            {                
                if(string.IsNullOrEmpty(ItemField))
                {
                    errorCode = CfcNexTestConstants.ReturnCodes.UTAGTagMissing;
                    // The error message is the CfcNexTestErrorCodes member name for the value of
                    // UTAGTagMissing, or null if none matches.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                
                errorCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, OrderInfoField, false, CfcNexTestErrorCodes.OrderInfoGenericTagOrValueMissing, ref parametricdata, out orderInfoValue);
                // A non-pass code from the lookup, with the message it set, ends the test before
                // anything is written; this call passes false where the verify-from-order test
                // passes true.
                if(errorCode != CfcNexTestConstants.ReturnCodes.TestPass)
                {
                    return errorCode;
                }
                
                
                // Null and empty order values take the same branch.
                if(String.IsNullOrEmpty(orderInfoValue))
                {
                    if (this.IsMandatory)
                    {
                        string errorMsg = string.Format("UTAG field {0} is mandatory: Business System Value {1} for Field {2} is empty", this.ItemField, orderInfoValue, OrderInfoField);
                        parametricdata.ErrorMessage = errorMsg;
                        Logger.LogMessage(LogGroup, methodName, errorMsg, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = CfcNexTestConstants.ReturnCodes.UTAGMissingTest;
                        return errorCode;
                    }
                    else
                    {
                        // The placeholder is written rather than skipping the write, so the field
                        // on the phone is overwritten even when the order has no value.
                        ItemData = "00";
                        ItemLength = "0001";
                    }
                }
                else
                {
                    this.ItemData = Conversion.AsciiStringToHexString(orderInfoValue);
                    // The length counts characters of the order value in at least four uppercase
                    // hex digits: "ABC" gives "0003", and 300 characters give "012C".
                    this.ItemLength = orderInfoValue.Length.ToString("X4");
                }
                // Runs only after ItemData and ItemLength are set; its code becomes the result,
                // and nothing is stored back on the phone identifiers.
                errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (TestCommandException testCmdExcption)
            {
                parametricdata.ErrorMessage = testCmdExcption.Message;
                // Command failures map to WriteUTAGFailed with the exception message; the specific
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
                // Other exceptions end as TestGeneralException.
                errorCode = CfcNexTestConstants.ReturnCodes.TestGeneralException;
            }
            finally
            {
                // Logged on every path, early returns included.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
