/*
 * Compares the USB serial number already held in CurrentPhoneIdentifiers with a value fetched from
 * the unit's business-system data under the field named by UnitDataSetField. The outcome is
 * reported through parametricdata.ResultReading, not through the return code. Only a failed
 * lookup, an empty looked-up value or a caught exception gives a non-zero return. An unread
 * serial, a match and a mismatch all return CfcNexTestNoError, with readings 4, 5 and 6. Nothing
 * here reads the device, so the serial must already have been stored, for example by the P2K track
 * id readers that write UsbSerialNumber.
 */
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CUSNMI",
        Name = "CHECK_USB_SN_MATCHES",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Verify serial number read from usb descriptor matches unit identifier")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = false)]
    public class CheckUSBSerialNumberMatchesIdentifier : BaseTest
    {
        /// <summary>
        /// Static field initializers run inside the type's static constructor, so
        /// GetCurrentMethod().DeclaringType resolves to this class, and every log line is grouped
        /// under its name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UsbSerialNumberNotAvailable = 4,
            UsbSerialNumberMatches = 5,
            UsbSerialNumberDoesNotMatch = 6,
        }
        /// <summary>
        /// Holds the name of the unit data set field to compare against; the empty default is
        /// passed to the lookup unchanged.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "unit data set field name")]
        public string UnitDataSetField { get; set; }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.BaseErrorCode;
            string retvalueByFieldName = String.Empty;
            try
            {
                // The lookup fills retvalueByFieldName and reports its own result, with
                // UnitDataSetGenericFieldOrValueMissing as the code handed in for a missing field.
                // Any non-zero result is returned as is, and the finally block still logs the
                // exit.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out retvalueByFieldName);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }

                // A lookup can succeed yet yield an empty string. That case fails with
                // UnitDataSetGenericFieldValueEmpty instead of being compared, because against a
                // non-empty serial an empty reference value could only mismatch.
                if (String.IsNullOrEmpty(retvalueByFieldName))
                {
                    string errMsg = String.Format("Business System Value {0} for Field {1} is empty", retvalueByFieldName, UnitDataSetField);
                    parametricdata.ErrorMessage = errMsg;
                    Logger.LogMessage(LogGroup, methodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.UnitDataSetGenericFieldValueEmpty;
                    return retcode;
                }

                // When no serial is stored, the comparison is skipped entirely and reading 4 is
                // recorded.
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.UsbSerialNumber))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Couldnot read USBSerialNumber"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.UsbSerialNumberNotAvailable;
                    retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError; // test pass even if no match
                }
                else
                {
                    // match
                    if (!CurrentPhoneIdentifiers.UsbSerialNumber.Equals(retvalueByFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached when the ordinal, case-insensitive comparison finds a
                        // difference; a stored serial of AB12 and a field value of ab12 count as
                        // equal and take the else branch.
                        Logger.LogMessage(LogGroup, methodName, string.Format("Initial USBSerialNumber {0} does not match field {1} value {2}", CurrentPhoneIdentifiers.UsbSerialNumber, UnitDataSetField, retvalueByFieldName), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.UsbSerialNumberDoesNotMatch;
                        // The device-side serial is saved as the text value only on a mismatch, so
                        // the recorded result shows what the phone reported.
                        parametricdata.TestTextValue = CurrentPhoneIdentifiers.UsbSerialNumber;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Initial USBSerialNumber {0} matches field {1} value {2}", CurrentPhoneIdentifiers.UsbSerialNumber, UnitDataSetField, retvalueByFieldName), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.UsbSerialNumberMatches;
                    }
                    // A match and a mismatch both end with a no-error code; callers tell them
                    // apart only by ResultReading 5 or 6.
                    retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                // Exceptions are converted into return codes and their message is copied into
                // parametricdata, so they do not propagate out of Execute.
                retcode = (int)CfcNexTestErrorCodes.TestCommnandException;
                parametricdata.ErrorMessage = ex.Message;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }
    }
}
