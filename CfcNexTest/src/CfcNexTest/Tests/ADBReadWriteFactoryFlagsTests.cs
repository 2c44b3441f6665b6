/*
 * Two device tests that read values from the phone with ADB shell property queries. Each test sets
 * the inherited Command string, calls the base Execute to run it, and reads the inherited
 * CommandResponse only after a success code. The version test puts the response into the
 * parametric text value. The IMEI test runs two queries one after the other and stores the results
 * in CurrentPhoneIdentifiers. In both tests, any exception is logged and returned as
 * PELRIVEXException, with the exception message copied to the parametric error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Threading;
using System.Diagnostics;
namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the software version property and reports it as the test's text value, without writing
    /// it to the unit data or the phone identifiers.
    /// </summary>
    [OrderInfo(TagName = "SWVERSION",       IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    [Test(Code = "LNRSWVFT", Name = "READ_EVRITRA_SW_VERSION", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "read Evritra SW version using ADB")]
    public class ReadSwVersionADB : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,
        }

        public string swVersion { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as success but is replaced by the base result before anything else uses it.
            int resultCode = (int)CfcNexTestErrorCodes.Success;

            // get sw version 
            string swversionRead = string.Empty;
            // The ADB response is taken as the version as-is, with no trimming or format check.
            Command = "shell getprop ro.product.sw.internal.version";

            try
            {
                // Command must be set before this call, because the base Execute runs whatever
                // Command holds at that point.
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    // A failed query returns its own code unchanged, and TestTextValue is left
                    // untouched; the finally block still logs the exit.
                    return resultCode;
                }
                // The response is read only after a success code, so a failed query never reaches
                // the text value.
                swversionRead = CommandResponse;


                Logger.LogMessage(LogGroup, methodName, string.Format("sw version from phone is {0}", swversionRead), TraceEventType.Information, AddTimeToLogMessage);

                parametricdata.TestTextValue = swversionRead;




            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the base call land here too, so they are reported as
                // PELRIVEXException rather than as the base's own code.
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }

            return resultCode;
        }
    }

    /// <summary>
    /// Reads both IMEIs through two successive getprop queries and stores them in the current phone
    /// identifiers.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [Test(Code = "LNRDIMEI", Name = "READ_EVRITRA_DUAL_IMEI_ADB", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Read Evritra Dual IMEI using ADB")]
    public class ReadDualImeiADB : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,
        }

        /// <summary>
        /// The value is appended to "shell getprop ", so the default builds the command "shell
        /// getprop gsm.imei1".
        /// </summary>
        [TestParameter(DefaultValue = "gsm.imei1", Description = "IMEI 1 ADB Property")]
        public string Imei1_Adb_property { get; set; }

        /// <summary>
        /// Used the same way for the second query, giving "shell getprop gsm.imei2" by default.
        /// </summary>
        [TestParameter(DefaultValue = "gsm.imei2", Description = "IMEI 2 ADB Property")]
        public string Imei2_Adb_property { get; set; }

        /// <summary>
        /// Set to true to get MEID from first 14 digits of IMEI
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "use imei first 14 digits as MEID?")]
        public bool UseIMEIAsMEID { get; set; }

        /// <summary>
        /// Reads both IMEIs from the configured system properties. IMEI 1 is stored before IMEI 2
        /// is read, so a failure on IMEI 2 still leaves IMEI 1 set.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultCode = (int)CfcNexTestErrorCodes.ReadIMEIFailed;
            string errorMessage = string.Empty;
            string imei1 = string.Empty;
            string imei2 = string.Empty;


            Command = "shell getprop " + Imei1_Adb_property;

            try
            {
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(100);
                // The response is logged before the result code is checked, so the response from a
                // failed query also appears in the log.
                Logger.LogMessage(LogGroup, methodName, "Read imei1 via adb shell response:" + CommandResponse, TraceEventType.Error, AddTimeToLogMessage);

                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, "Read imei via adb shell response is invalid", TraceEventType.Error, AddTimeToLogMessage);
                    return resultCode;
                }

                // IMEI 1 is stored as soon as it is read, before MEID derivation and before the
                // second query.
                imei1 = CommandResponse;
                CurrentPhoneIdentifiers.PhoneImei = imei1;
                
                // When enabled, the MEID is the first 14 characters of IMEI 1; for example,
                // "123456789012345" gives "12345678901234".
                if (UseIMEIAsMEID)
                {
                    // Throws if IMEI 1 is shorter than 14 characters. The exception handler then
                    // returns PELRIVEXException.
                    CurrentPhoneIdentifiers.PhoneMeid = imei1.Substring(0, 14);
                }


                // Reassigning Command here means the next base call replaces CommandResponse, so
                // IMEI 1 must already be copied out above.
                Command = "shell getprop " + Imei2_Adb_property;

                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                Thread.Sleep(100);
                Logger.LogMessage(LogGroup, methodName, "Read imei2 via adb shell response:" + CommandResponse, TraceEventType.Error, AddTimeToLogMessage);
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, "Read imei2 via adb shell response is invalid", TraceEventType.Error, AddTimeToLogMessage);
                    // Returning here leaves PhoneImei, and the MEID if derived, set while
                    // PhoneContextIMEI2 keeps its earlier value.
                    return resultCode;
                }

                imei2 = CommandResponse;
                CurrentPhoneIdentifiers.PhoneContextIMEI2 = imei2;


            }
            catch (Exception ex)
            {
                errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // On this path any identifiers already assigned before the exception stay set.
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // On success this is the result of the second query.
            return resultCode;
        }
    }
}
