/*
 * Fails a unit whose chosen unit data field lies strictly between two configured bounds. The test
 * runs only for a local data connector at one of three listed site codes and is skipped otherwise.
 * Execute reads the field named by ScreenedField and compares it, upper-cased, against LowerCutoff
 * and UpperCutoff. It returns TrackIDInScreenedRange when the value falls inside, and any other
 * unit passes with Success.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    [Test(
        Code = "SCOUBR",
        Name = "SCREEN_OUT_UNITS_BY_RANGE",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "Standalone",
        Description = "allows you to prevent a range of units from passing")]
    public class ScreenOutUnitsByRange : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "TRACK_ID", Description = "unit data set field to screen by")]
        public string ScreenedField { get; set; }

        [TestParameter(DefaultValue = "0000000000", Description = "lower value of units to screen out")]
        public string LowerCutoff { get; set; }

        [TestParameter(DefaultValue = "ZZZZZZZZZZ", Description = "upper value of units to screen out")]
        public string UpperCutoff { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int result = (int)CfcNexTestErrorCodes.Success;
            string resultstring = string.Empty;
            try
            {
                string sitecode = string.Empty;
                // The returned code is ignored; only the site code value is used.
                CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                    "SITE_CODE", true, CfcNexTestErrorCodes.SiteCodeMissingInOrderData, ref parametricdata, out sitecode);

                // Because && binds tighter than ||, this reads as "not local, or site code none of
                // LV, IL93 and IL965". The test therefore runs only for a local connector at one
                // of those sites, and a skip returns Success with the reading set to SKIP.
                if (CfcDataConnector.CreateDataConnector().CollectType != CfcDataConnector.DataConnectorType.LOCAL ||
                    !sitecode.ToUpper().Equals("LV") &&
                    !sitecode.ToUpper().Equals("IL93") &&
                    !sitecode.ToUpper().Equals("IL965"))
                {
                    parametricdata.ResultReading = (double)TestResult.SKIP;
                    return result;
                }

                string udavalue = string.Empty;
                // A missing field is reported with the UnitDataNotFoundInFile code passed here.
                result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                        ScreenedField.ToUpperInvariant(), CfcNexTestErrorCodes.UnitDataNotFoundInFile, ref parametricdata, out udavalue);
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }

                // Both bounds are exclusive, and CompareTo orders strings by the current culture.
                // With the defaults 0000000000 and ZZZZZZZZZZ, a value of 1234567890 falls inside
                // and fails, while a value equal to either bound passes.
                if (udavalue.ToUpperInvariant().CompareTo(LowerCutoff.ToUpperInvariant()) > 0 &&
                    udavalue.ToUpperInvariant().CompareTo(UpperCutoff.ToUpperInvariant()) < 0)
                {
                    // Returned without setting an error message.
                    return (int)CfcNexTestErrorCodes.TrackIDInScreenedRange;
                }
                
                return result;
            }
            catch (Exception ex)
            {
                // Any exception becomes UnhandledException, with its text as the error message.
                Logger.LogMessage(LogGroup, logmethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }

    }

}
