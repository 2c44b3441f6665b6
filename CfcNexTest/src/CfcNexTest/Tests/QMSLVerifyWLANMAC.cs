/*
 * Checks the phone's WLAN MAC against the value in the unit's business-system data. It opens a
 * QMSL diag port and fetches the "WLAN" field of CurrentPhoneUnitData. A malformed expected value
 * is rejected before the phone is read. It then reads the MAC from the phone with ReadWLan and
 * compares the two values. Each kind of failure maps to its own error code, and the diag port is
 * released in the finally block on every path.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;
using System.Management;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The UnitDataSet attribute below names the same "WLAN" field and the same missing-field error
    /// code that Execute passes to GetUnitDataSetData.
    /// </summary>
    [Test(Code = "VRFYWLAN",
    Name = "QMSL_VERIFY_WIFI_MAC",
    Group = "UNITIDENTIFIERS",
    CqaGroup = "Cfc Verification",
    Description = "verifies WIFI MAC using QMSL")]
    
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]

    public class QMSLVerifyWLANMAC : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Serves both as the field name to look up in the unit data and as the label in log
        /// messages.
        /// </summary>
        private const string MacAid = "WLAN";

        public override int  Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            string phoneMacAddress = string.Empty;
            uint hPort = 0;
            try
            {
                hPort = this.ConnectDiagPort(portNumber);
                if (hPort == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.DloadAPIConnectErr;
                    string errormessage1 = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodname, errormessage1, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage1;
                    return ret;
                }
                string businessSystemMacAddress;
                // A nonzero result, such as UnitDataSetWLANFieldMissing, is returned unchanged.
                // GetUnitDataSetData receives parametricdata by ref, and this method adds no
                // message of its own.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, MacAid, CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out businessSystemMacAddress);
                if (ret != 0)
                {
                    return ret;
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("value from business system for {0} is {1}", MacAid, businessSystemMacAddress), TraceEventType.Information, AddTimeToLogMessage);
                 // check MAC validity
                if ((businessSystemMacAddress.Length != 12) || (!CfcTestUtilities.IsHex(businessSystemMacAddress))
                    || businessSystemMacAddress.Equals("000000000000") || businessSystemMacAddress.Equals("FFFFFFFFFFFF"))
                {
                    // The expected value must be 12 hex characters and must not be all zeros or
                    // all F. The all-F check is case-sensitive, so only the uppercase
                    // "FFFFFFFFFFFF" is caught by it. For example, "0A1B2C3D4E" has 10 characters
                    // and is rejected here.
                    Logger.LogMessage(LogGroup, methodname, string.Format("Business system " + MacAid + " {0} is not valid", businessSystemMacAddress), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int) CfcNexTestErrorCodes.InvalidValueFromBS;
                    return ret;
                }
                // The return value of ReadWLan is not used. Only the length of the string it
                // returns decides whether a comparison is made.
                ReadWLan(hPort, out phoneMacAddress);
                if (phoneMacAddress.Length == 12)
                {
                    // compare 
                    if (!phoneMacAddress.Equals(businessSystemMacAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        // The comparison ignores case, so "0A1B2C3D4E5F" from the business system
                        // matches "0a1b2c3d4e5f" read from the phone.
                        Logger.LogMessage(LogGroup, methodname, string.Format(MacAid + " MAC <{0}> does not match phone value <{1}>", businessSystemMacAddress, phoneMacAddress), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int) CfcNexTestErrorCodes.MACValueMismatch;
                    }
                    else
                    {
                        ret = 0;
                    }
                    return ret;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("WLAN MAC from phone is {0}", phoneMacAddress), TraceEventType.Information, AddTimeToLogMessage);
                    // A phone value of any length other than 12, including an empty string, ends
                    // here with DloadAPI_SetAttribTestFailed rather than a mismatch code.
                    ret = (int) CfcNexTestErrorCodes.DloadAPI_SetAttribTestFailed;
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, including the diag port calls, becomes
                // UnknownTestError with the exception text in ErrorMessage.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int) CfcNexTestErrorCodes.UnknownTestError;
            }
            finally
            {
                DisconnectDiagPort(hPort);
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }
    }
}
