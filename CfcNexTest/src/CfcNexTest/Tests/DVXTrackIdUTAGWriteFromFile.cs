/*
 * Writes a UTAG field on the phone with a value looked up by the phone's track id in a text file
 * of dash-separated pairs. Execute checks the item field and loads every line of FileName into a
 * dictionary from track id to value. It picks the entry for CurrentPhoneIdentifiers.PhoneTrackId
 * and sets ItemData and ItemLength before calling the inherited UTAGWrite Execute. When
 * IgnoreMissingTrackId is true, a missing file, an empty file or an absent track id ends the test
 * as a pass with a skipped result reading instead of an error. After a passing write, the value is
 * stored on CurrentPhoneIdentifiers as UsbSerialNumber.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using System.Collections;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
using System.IO;
using PortAudioSharp;
using System.Linq;
using CfcNexTest.DataAccess;
using System.Xml.Serialization;

namespace CfcNexTest.Tests
{
    [Test(Code = "UTWUFF", Name = "UTAG_WRITE_FROM_FILE", Group = "UTAG", CqaGroup = "Factory Verification", Description = "writes utag using values from file")]
    public class DVXTrackIdUTAGWriteFromFile : UTAGWrite
    {
        /// <summary>
        /// Inside a field initializer, GetCurrentMethod returns this class's constructor, so
        /// DeclaringType is this class and every log line is grouped under its name, even for an
        /// instance of a derived type.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return this.loggroup; } }

        /// <summary>
        /// Overrides the base item field with a non-empty default, so the first check in Execute
        /// passes unless the recipe clears it.
        /// </summary>
        [TestParameter(DefaultValue = "0001", Description = "utag item field")]
        public override string ItemField { get; set; }

        /// <summary>
        /// Passed straight to File.Exists and File.ReadAllLines, so a relative name such as the
        /// default is resolved against the process's current directory.
        /// </summary>
        [TestParameter(DefaultValue = "TRACK_ID", Description = "file to find UTAG values from")]
        public string FileName { get; set; }

        /// <summary>
        /// When true, a matched line with nothing after the dash fails the test with
        /// UTAGMissingTest; when false, that case writes the placeholder data "00" with length
        /// "0001".
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "determines whether default value is acceptable")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// When true, a missing file, an empty file or an unknown track id returns TestPass with a
        /// skipped result reading, and an empty ItemField is also let through the first check.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "determines whether file missing track id is acceptable")]
        public bool IgnoreMissingTrackId { get; set; }

        /// <summary>
        /// Pre-condition of the test.
        /// </summary>
        [PreCondition]

        public enum PreConditionEnum
        {
            /// <summary>
            /// TestSkipped reuses the shared return-code constant, so a skipped precondition
            /// reports the same number as the framework's skip code.
            /// </summary>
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
            // Starts as a pass; every path inside the try either returns early or overwrites it,
            // and the catch blocks replace it on failure.
            int errorCode = CfcNexTestConstants.ReturnCodes.TestPass;

            try
            {
                // An empty item field is only an error when missing track ids are not ignored;
                // with IgnoreMissingTrackId true, execution continues with an empty ItemField.
                if (string.IsNullOrEmpty(ItemField) && !this.IgnoreMissingTrackId)
                {
                    errorCode = CfcNexTestConstants.ReturnCodes.UTAGTagMissing;
                    // The message is the name of the CfcNexTestErrorCodes member with the same
                    // numeric value as UTAGTagMissing; Enum.GetName gives null if no member has
                    // that value.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                if(!File.Exists(FileName))
                {
                    if (this.IgnoreMissingTrackId)
                    {
                        errorCode = CfcNexTestConstants.ReturnCodes.TestPass;
                        // The return code says pass while ResultReading records the skip, so the
                        // run does not count as a failure but the result shows that nothing was
                        // written.
                        parametricdata.ResultReading = CfcNexTestConstants.PDResultCodes.TestResultSkipped;
                        Logger.LogMessage(LogGroup, methodName, string.Format("Skipping Test, File {0} does not exist", this.FileName), TraceEventType.Information, AddTimeToLogMessage);
                        return errorCode;
                    }

                    errorCode = CfcNexTestConstants.ReturnCodes.DVXTrackIdUTAGFileMissing;
                    parametricdata.ErrorMessage = string.Format("File {0} does not exist", this.FileName);
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return errorCode;
                }

                // ReadAllLines strips line endings but keeps other whitespace, so spaces around
                // the dash become part of the key or value and change the lookup below.
                string[] listOfTrackIds = File.ReadAllLines(FileName);
                // A file with no lines takes this branch; a file holding only blank lines does
                // not, and fails in the parsing loop instead.
                if(listOfTrackIds == null || listOfTrackIds.Length == 0)
                {
                    if (this.IgnoreMissingTrackId)
                    {
                        errorCode = CfcNexTestConstants.ReturnCodes.TestPass;
                        parametricdata.ResultReading = CfcNexTestConstants.PDResultCodes.TestResultSkipped;
                        Logger.LogMessage(LogGroup, methodName, string.Format("Skipping Test, File {0} is empty", this.FileName), TraceEventType.Information, AddTimeToLogMessage);
                        return errorCode;
                    }

                    errorCode = CfcNexTestConstants.ReturnCodes.DVXTrackIdUTAGFileEmpty;
                    parametricdata.ErrorMessage = string.Format("File {0} is empty", this.FileName);
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return errorCode;
                }

                Dictionary<string, string> trackIdToUsbSerialNumber = new Dictionary<string, string>();

                // Each line is split on every dash and only the first two pieces are kept: "T1-V1"
                // maps T1 to V1, and "T1-V1-X" also maps T1 to V1. A line with no dash, including
                // a blank one, makes keyValuePair[1] throw IndexOutOfRangeException, and a
                // repeated track id makes Add throw ArgumentException; both end in the general
                // catch with TestGeneralException.
                foreach(var item in listOfTrackIds)
                {
                    string[] keyValuePair = item.Split(new string[] {"-"}, StringSplitOptions.None);
                    trackIdToUsbSerialNumber.Add(keyValuePair[0], keyValuePair[1]);
                }

                string utagValue = String.Empty;
                // The lookup uses the dictionary's default comparer, so track ids must match
                // exactly, including case.
                if (!trackIdToUsbSerialNumber.ContainsKey(this.CurrentPhoneIdentifiers.PhoneTrackId))
                {
                    if (this.IgnoreMissingTrackId)
                    {
                        errorCode = CfcNexTestConstants.ReturnCodes.TestPass;
                        parametricdata.ResultReading = CfcNexTestConstants.PDResultCodes.TestResultSkipped;
                        Logger.LogMessage(LogGroup, methodName, string.Format("Skipping Test, File {0} does not have information about track id {1}", this.FileName, this.CurrentPhoneIdentifiers.PhoneTrackId), TraceEventType.Information, AddTimeToLogMessage);
                        return errorCode;
                    }

                    errorCode = CfcNexTestConstants.ReturnCodes.DVXTrackIdUTAGFileMissingTrackId;
                    parametricdata.ErrorMessage = string.Format("File {0} does not have information about track id {1}", this.FileName, this.CurrentPhoneIdentifiers.PhoneTrackId);
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return errorCode;
                }
                
                utagValue = trackIdToUsbSerialNumber[this.CurrentPhoneIdentifiers.PhoneTrackId];

                // Only a line ending in the dash, such as "T1-", gives an empty value here, since
                // every stored value is a piece from Split and never null.
                if(string.IsNullOrEmpty(utagValue))
                {
                    if (this.IsMandatory)
                    {
                        string errorMsg = string.Format("UTAG field {0} is mandatory: Recipe Value {1} is empty", this.ItemField, utagValue);
                        parametricdata.ErrorMessage = errorMsg;
                        Logger.LogMessage(LogGroup, methodName, errorMsg, TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = CfcNexTestConstants.ReturnCodes.UTAGMissingTest;
                        return errorCode;
                    }
                    else
                    {
                        // An allowed empty value still writes the placeholder instead of skipping
                        // the write, and after a pass UsbSerialNumber records the empty string.
                        ItemData = "00";
                        ItemLength = "0001";
                    }
                }
                else
                {
                    this.ItemData = Conversion.AsciiStringToHexString(utagValue);
                    // The length is the character count of the original value in at least four
                    // uppercase hex digits: a 12-character value gives "000C", and values over
                    // 65535 characters give more than four digits.
                    this.ItemLength = utagValue.Length.ToString("X4");
                }               

                // ItemData and ItemLength must be set before this call so the inherited Execute
                // sees them; its return code becomes this test's result.
                errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if(errorCode == CfcNexTestConstants.ReturnCodes.TestPass)
                {
                    // Only a passing write updates the shared phone identifiers, so later tests in
                    // the run see the written value.
                    this.CurrentPhoneIdentifiers.UsbSerialNumber = utagValue;
                }
            }
            catch (TestCommandException testCmdExcption)
            {
                // Command failures are reported as WriteUTAGFailed with the exception message,
                // while the command's own error code goes only to the log; this catch must stay
                // before the general one.
                parametricdata.ErrorMessage = testCmdExcption.Message;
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
                // Any other exception, including the parsing errors above, ends as
                // TestGeneralException carrying the exception message.
                errorCode = CfcNexTestConstants.ReturnCodes.TestGeneralException;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so each enter
                // log has a matching exit.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
