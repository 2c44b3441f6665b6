/*
 * Checks that both IMEIs stored on the phone match the IMEI and IMEI2 values from the unit data
 * set. Execute first fetches and validates each business-system value (length, decimal digits, not
 * a default IMEI), returning InvalidIMEI or the lookup's error code on failure. It then reads each
 * phone value with an ADB getprop on the configured property and compares only the first
 * IMEI_COMPARE_LENGTH characters. The second IMEI is read only when the first matches. A mismatch
 * sets IMEIMismatchError and an ErrorMessage, and exceptions become UnexpectedExceptionError.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "LNVDIMEI", Name = "VERIFY_EVRITRA_DUAL_IMEI_ADB", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Verify Evritra Dual IMEI using ADB")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class VerifyDualImeiADB : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Imei1_Adb_property field is string
        /// </summary>
        [TestParameter(DefaultValue = "gsm.imei1", Description = "IMEI 1 ADB Property")]
        public string Imei1_Adb_property { get; set; }

        /// <summary>
        /// Imei2_Adb_property field is string
        /// </summary>
        [TestParameter(DefaultValue = "gsm.imei2", Description = "IMEI 2 ADB Property")]
        public string Imei2_Adb_property { get; set; }

        /// <summary>
        /// Logs through BaseTest's static LogGroup and AddTimeToLogMessage, not through members of
        /// this class.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(BaseTest.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            //status field is integer, set to test error
            int status = (int)CfcNexTestErrorCodes.TestError;
            string unitdataname = string.Empty;
            string errmessage = string.Empty;
            string unitdataval = string.Empty;
            string unitdataval_2 = string.Empty;
            string _imei = string.Empty;
            string _imei2 = string.Empty;

            try
            {

                //read Business System Data
                unitdataname = "IMEI";
                // GetUnitDataSetData fills unitdataval and returns a nonzero code if the field or
                // value is missing; that code is returned unchanged. Both IMEI fields report
                // UnitDataSetIMEIFieldMissing.
                status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitdataname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out unitdataval);
                if (status != 0)
                {
                    return status;
                }
                // The value must pass ValidateLength with IMEI_LENGTH and IMEI_CHECK_LENGTH,
                // consist of decimal digits and not be a default IMEI per IsDefaultImei. Failing
                // any one returns InvalidIMEI, with the value in the message.
                if (!CfcTestUtilities.ValidateLength(unitdataval, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(unitdataval) || CfcTestUtilities.IsDefaultImei(unitdataval))     //make sure Imei is decimal
                {
                    errmessage = string.Format("value from business system for {0} is {1} is invalid", unitdataname, unitdataval);
                    Logger.LogMessage(BaseTest.LogGroup, methodname, errmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errmessage;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }
                Logger.LogMessage(BaseTest.LogGroup, methodname, string.Format("value from business system for {0} is {1}", unitdataname, unitdataval), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);


                //read Business System Data
                unitdataname = "IMEI2";
                // IMEI2 goes through the same lookup and checks before any ADB command runs, so a
                // bad second value fails the test without touching the phone.
                status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitdataname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out unitdataval_2);
                if (status != 0)
                {
                    return status;
                }
                if (!CfcTestUtilities.ValidateLength(unitdataval_2, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(unitdataval_2) || CfcTestUtilities.IsDefaultImei(unitdataval_2))     //make sure Imei is decimal
                {
                    errmessage = string.Format("value from business system for {0} is {1} is invalid", unitdataname, unitdataval_2);
                    Logger.LogMessage(BaseTest.LogGroup, methodname, errmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errmessage;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }
                Logger.LogMessage(BaseTest.LogGroup, methodname, string.Format("value from business system for {0} is {1}", unitdataname, unitdataval_2), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);


                //Verify dual IMEI
                Command = "shell getprop " + Imei1_Adb_property; //command must be set first because base.Execute tries to execute from Command

                // After this call, CommandResponse holds the property value read from the phone.
                status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                System.Threading.Thread.Sleep(100);
                if (status != 0)
                {
                    return status;
                }
                _imei = CommandResponse;
                // Substring throws if the phone reply is shorter than IMEI_COMPARE_LENGTH. That
                // lands in the catch and returns UnexpectedExceptionError, not IMEIMismatchError.
                if (_imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(unitdataval.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)))//排除掉最後一碼檢查碼
                {
                    status = (int)CfcNexTestErrorCodes.NoError;
                }
                else//if not match
                {
                    errmessage = string.Format("business system {0} value {1} does not match phone value {2} or imei1 is default value", "IMEI", unitdataval, _imei);
                    Logger.LogMessage(BaseTest.LogGroup, methodname, errmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.IMEIMismatchError;
                    parametricdata.ErrorMessage = errmessage;
                }

                // The second ADB read is skipped when the first IMEI mismatched, so status stays
                // IMEIMismatchError.
                if (status == (int)CfcNexTestErrorCodes.NoError)
                {
                    Command = "shell getprop " + Imei2_Adb_property; //command must be set first because base.Execute tries to execute from Command
                    status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    System.Threading.Thread.Sleep(100);
                    if (status != 0)
                    {
                        return status;
                    }
                    _imei2 = CommandResponse;
                    // Same prefix comparison and short-reply behaviour as for the first IMEI.
                    if (_imei2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(unitdataval_2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)))//排除掉最後一碼檢查碼
                    {
                        status = (int)CfcNexTestErrorCodes.NoError;
                    }
                    else//if not match
                    {
                        errmessage = string.Format("business system {0} value {1} does not match phone value {2} or imei2 is default value", "IMEI2", unitdataval_2, _imei2);
                        Logger.LogMessage(BaseTest.LogGroup, methodname, errmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.IMEIMismatchError;
                        parametricdata.ErrorMessage = errmessage;
                    }
                }


            }
            catch (Exception e)
            {
                // Only the exception message goes to ErrorMessage; the log line also carries the
                // stack trace.
                errmessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(BaseTest.LogGroup, methodname, errmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {

                Logger.LogMessage(BaseTest.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Returns NoError when both IMEIs match, IMEIMismatchError otherwise, or
            // UnexpectedExceptionError after an exception.
            return status;
        }
    }
}
