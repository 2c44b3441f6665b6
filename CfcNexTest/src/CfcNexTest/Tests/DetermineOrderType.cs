using System;
using System.Reflection;
using System.Net.Sockets;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
 
using CfcNexTest.DataAccess;

using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using CfcNexTest;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>test to check if an phone is considered a personalized phone. if it is a stock phone, then the test 
    ///skips the rest of the steps to flash etc.</para>
    /// <para>Uses data values in unit data and order info for checking order type.</para>
    /// </summary>
    [Test(Code = "DODTYP", Name = "DETERMINE_ORDER_TYPE", Group = "SETUP", CqaGroup = "Cfc Verification", Description = "verifies data is setup propery")]
    [OrderInfo(TagName = "PERSONALIZED_ORDER", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoPersonalizedOrderFieldMissing)]
    public class DetermineOrderType : BaseTest
    {

        //to allow disabling the test when it is skipped using Test plan
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, PersonalizedOrder = 4, StockOrder = 5, 
            OrderTypeUnknown = 6};

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        

        public override int Execute(string testname, int portNumber, global::testcommandsharp.testcommandclass testcommandsharp,
        ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)CfcNexTestErrorCodes.Success;
            string personalizedOrder = string.Empty;

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                // The result reading stays OrderTypeUnknown (6) when a mismatch or exception ends
                // the test early, and later steps can gate on this value.
                parametricdata.ResultReading = (double)PreConditionEnum.OrderTypeUnknown; //not yet determined

                //check if personalized file field is filled in
                string pfile = string.Empty;
                // The file lookup result is kept apart and only checked on the personalised
                // branch, so a stock order passes even when the PERSONALIZED_FILE field is
                // missing.
                int returncodeFile = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PERSONALIZED_FILE",
                        CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing, ref parametricdata, out pfile);
                // returncode now holds the order info lookup result, which is what this test
                // returns unless a mismatch is found.
                returncode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "PERSONALIZED_ORDER", true,
                    CfcNexTestErrorCodes.OrderInfoPersonalizedOrderFieldMissing, ref parametricdata, out personalizedOrder);
                // Only "yes" in any letter case marks a personalised order. Empty, null, "no" or
                // any other value counts as stock.
                if (!string.IsNullOrEmpty(personalizedOrder) && personalizedOrder.ToLower().Equals("yes"))
                {   //this is a personalized phone determined by the order info
                    // This returns the PERSONALIZED_FILE lookup code when that lookup fails,
                    // while the result reading stays OrderTypeUnknown.
                    if (returncodeFile != (int)CfcNexTestErrorCodes.Success) return returncodeFile;
                    // A personalised order must name a file; a blank file name is a mismatch.
                    if (string.IsNullOrEmpty(pfile))
                    {   //mismatch
                        returncode = (int)CfcNexTestErrorCodes.OrderTypeMismatchPfileBlankYesPersonalized;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                        return returncode;
                    }
                    //this is a personalized phone which matches with the file, add data to unit set
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_ORDER", "yes");
                    // Reading 4 selects the personalised path in later steps and 5 selects the
                    // stock path, as set out by PreConditionEnum.
                    parametricdata.ResultReading = (double)PreConditionEnum.PersonalizedOrder; //personalized phone

                }
                else
                {   //phone not defined as personalized 
                    // A stock order must leave the file blank; any file name is a mismatch.
                    if (!string.IsNullOrEmpty(pfile))
                    {   //mismatch
                        returncode = (int)CfcNexTestErrorCodes.OrderTypeMismatchPfileNotBlankNoPersonalized;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                        return returncode;
                    }
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_ORDER", "no");
                    parametricdata.ResultReading = (double)PreConditionEnum.StockOrder; //stock phone
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("PERSONALIZED_ORDER field has value {0}, OrderType is {1}", personalizedOrder, Enum.GetName(typeof(PreConditionEnum), (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
