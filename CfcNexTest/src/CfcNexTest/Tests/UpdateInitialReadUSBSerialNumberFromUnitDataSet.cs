/*
 * Replaces the USB serial number held in CurrentPhoneIdentifiers with a value from the unit's
 * business-system data when the two differ, so tests that run afterwards see the business-system
 * value. The field to read is named by UnitDataSetField. A failed lookup returns the lookup's
 * code, and an empty value returns UTagValueIsRequired. Otherwise the outcome is recorded only in
 * ResultReading: 4 when no serial was stored, 5 when it already matches ignoring case, and 6 when
 * it was replaced. All three of these return CfcNexTestNoError.
 */
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "UUSNUD",
        Name = "UPDATE_USB_SN",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Updates serial number read from usb descriptor")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = false)]
    public class UpdateInitialReadUSBSerialNumberFromUnitDataSet : BaseTest
    {
        /// <summary>
        /// Resolves to this class's name, because static field initializers run in the type's
        /// static constructor.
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
            InitialUsbSerialNumberNotRead = 4,
            InitialUsbSerialNumberUpdateSkipped = 5,
            InitialSerialNumberUpdated = 6,
        }
        /// <summary>
        /// Names the unit data set field to read; the empty default is handed to the lookup as is.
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
                // A non-zero lookup result is returned unchanged before any identifier is touched.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, UnitDataSetField, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out retvalueByFieldName);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }

                // An empty value is refused, so the stored serial is never replaced with an empty
                // string.
                if (String.IsNullOrEmpty(retvalueByFieldName))
                {
                    string errMsg = String.Format("Business System Value {0} for Field {1} is empty", retvalueByFieldName, UnitDataSetField);
                    parametricdata.ErrorMessage = errMsg;
                    Logger.LogMessage(LogGroup, methodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.UTagValueIsRequired;
                    return retcode;
                }

                // Nothing is replaced when no serial was stored; this path records reading 4 and
                // still succeeds.
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.UsbSerialNumber))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("No Update, Couldnot read USBSerialNumber"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.InitialUsbSerialNumberNotRead;
                }
                else
                {
                    // match
                    if (!CurrentPhoneIdentifiers.UsbSerialNumber.Equals(retvalueByFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The comparison is ordinal and case-insensitive, so a stored abc1 against
                        // a field value of ABC1 counts as a match and is not rewritten.
                        Logger.LogMessage(LogGroup, methodName, string.Format("Updating Value, Initial USBSerialNumber {0} does not match field {1} value {2}", CurrentPhoneIdentifiers.UsbSerialNumber, UnitDataSetField, retvalueByFieldName), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        // The old serial is captured into TestTextValue before the next line
                        // overwrites it; swapping the two lines would record the new value
                        // instead.
                        parametricdata.TestTextValue = CurrentPhoneIdentifiers.UsbSerialNumber;
                        CurrentPhoneIdentifiers.UsbSerialNumber = retvalueByFieldName;
                        parametricdata.ResultReading = (int)PreConditionEnum.InitialSerialNumberUpdated;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Skipping Update, Initial USBSerialNumber {0} matches field {1} value {2}", CurrentPhoneIdentifiers.UsbSerialNumber, UnitDataSetField, retvalueByFieldName), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        // On a match, the stored serial keeps its own casing even if the
                        // business-system value differs in case.
                        parametricdata.ResultReading = (int)PreConditionEnum.InitialUsbSerialNumberUpdateSkipped;
                    }
                }

                // Set after the branches so that all three outcomes (not read, skipped and
                // updated) return success.
                retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError;
            }
            catch (testcommandsharp.TestCommandException ex)
            {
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
