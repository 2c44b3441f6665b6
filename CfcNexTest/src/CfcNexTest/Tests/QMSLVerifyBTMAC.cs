/*
 * Checks the Bluetooth address stored on the phone against the ULMA1 value from the unit data set.
 * The value is fetched first and must be 12 hex characters that are not all zeros or all F's. Only
 * then does ReadBluetooth read the address from the phone, and the two are compared ignoring case.
 * Each failure returns its own error code, and an exception returns SystemException. The finally
 * block disconnects the port opened at the start, whichever way the method leaves.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;

    /// <summary>
    /// Checks that the Bluetooth MAC read from the phone matches the one in the unit data set,
    /// ignoring case.
    /// </summary>
    [Test(Code = "VRFYBTAD", Name = "QMSL_VERIFY_BLUETOOTH_MAC",
                  Group = TestGroup.UnitIdentifiers,
                  CqaGroup = CqaGroup.CfcVerification,
                  Description = "verifies Bluetooth MAC using QMSL")]
    [UnitDataSet(FieldName = UnitDataSet.EnumULMA1,
                    IsValueRequired = true,
                    FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class QMSLVerifyBTMAC : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,

        }

        /// <summary>
        /// Returns 0 only when the phone's address matches the stored one. Every other path returns
        /// an error code.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            string fldName = UnitDataSet.EnumULMA1;
            // Every path assigns ret or returns before reaching the final return, so this starting
            // 0 is never the result by itself.
            int ret = 0;
            string phoneULMA = string.Empty;
            // Starts at 0 so the finally block has a value to pass even if ConnectDiagPort throws.
            uint diag_port = 0;

            try
            {

                diag_port = ConnectDiagPort(portNumber);

                // A port handle of 0 means the connection failed, and nothing is read from the
                // unit data set or the phone.
                if (diag_port == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.QCMESsdkManualTestFactToQuartetComPortInvalid;
                    string errMsg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                // Filled by GetUnitDataSetData and used only when that call returns the pass code.
                string ulma1;
                // A nonzero result means the field is missing. The helper sets the error message.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fldName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out ulma1);
                if (ret != CfcNexTestErrorCodesMriMe.TestPassedCode)
                {
                    //error message is set by the GetUnitDataSetData function
                    return ret;
                }

                Logger.LogMessage(LogGroup, methodName, string.Format("value from business system for {0} is {1}", fldName, ulma1), TraceEventType.Information, AddTimeToLogMessage);

                //if length of ulma1 is not 12 then fail
                if (ulma1.Length != 12 || !CfcTestUtilities.IsHex(ulma1) || ulma1.Equals("000000000000") || ulma1.Equals("FFFFFFFFFFFF"))
                {
                    // Reached for values such as "00A0C612345" (11 characters), "00A0C61234ZZ" or
                    // "000000000000".
                    Logger.LogMessage(LogGroup, methodName, string.Format("Business system ULMA {0} is not valid", ulma1), TraceEventType.Error, AddTimeToLogMessage);
                    // This reuses the missing-field code and sets no ErrorMessage here, so the
                    // caller sees an invalid value the same way as a missing one.
                    ret = (int)CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing;
                    return ret;
                }
                
                //read bluetooth mac from phone
                ReadBluetooth(diag_port, out phoneULMA, true);

                // Any length other than 12 is treated as a failed read rather than a mismatch.
                if (phoneULMA.Length == 12)
                {
                    // The comparison ignores case, so a phone value of "00a0c6123456" matches a
                    // stored "00A0C6123456".
                    if (!phoneULMA.Equals(ulma1, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Bluetooth MAC <{0}> does not match phone value <{1}>", ulma1, phoneULMA), TraceEventType.Error, AddTimeToLogMessage);
                        // On a mismatch, ErrorMessage is not set. Only the log holds the two
                        // values.
                        ret = (int)CfcNexTestErrorCodes.BTMissMatch;
                    }
                    else
                        ret = 0;
                }
                else
                {
                    // The unexpected phone value is logged at Information level, even though the
                    // step fails.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Bluetooth MAC from phone is {0}", phoneULMA), TraceEventType.Information, AddTimeToLogMessage);
                    // Returns straight away, and the finally block still disconnects the port.
                    return (int)CfcNexTestErrorCodes.ReadBlueToothFailure;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any exception from connecting, fetching, validating or reading ends here with
                // the generic system exception code.
                ret = (int)CfcNexTestErrorCodes.SystemException;
            }
            finally
            {
                DisconnectDiagPort(diag_port);
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after a match, a mismatch or an exception. Every early failure has already
            // returned.
            return ret;
        }
    }
}
