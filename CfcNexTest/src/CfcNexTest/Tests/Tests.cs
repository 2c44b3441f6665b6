/*
 * Reads the MEID and PESN identifiers from a phone's NV storage with FTM test commands. Depending
 * on the test, it checks them against default values or against the value in the unit's
 * business-system data set, or programs the MEID when the phone still holds a default.
 * ReadMEIDFtmBase and ReadPEsnFtm do the NV read and undo the pair-reversed digit order. The test
 * classes set the shared NV location and log group properties, call the base Execute, then inspect
 * the public MEID or PESN property it leaves behind. ProgramMEIDFtm instead owns a separate
 * ReadMEIDFtmBase instance, reads through it first, and writes only when its comparisons allow.
 * Results return as an integer code plus the ref ParametricDataStruct, whose ResultReading values
 * correspond to the PreConditionEnum members each test declares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;

using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;
using QualcommCommands;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads one NV item and turns its data into the MEID string. Callers must set
    /// MEIDNvLocationInHex before Execute and read MEID and IsNvLocationUnInitialized afterwards.
    /// It carries no Test attribute and is used as the shared reader by the MEID test classes
    /// below.
    /// </summary>
    public class ReadMEIDFtmBase : BaseTest
    {
        #region props
        /// <summary>
        /// Log category for every message. Execute fills it with a type name only when it is null
        /// or empty, so a caller that sets it first keeps its own name.
        /// </summary>
        public string LogGroup { get; set; }
        /// <summary>
        /// NV item number as hex text, parsed as UInt16 with the invariant culture. Text that is
        /// not hex or exceeds FFFF makes Parse throw, which lands in the general catch and yields
        /// the Exception code.
        /// </summary>
        public string MEIDNvLocationInHex { get; set; }
        /// <summary>
        /// Output of Execute: set to the reordered hex digits on a good read, to MEID_DEFAULT when
        /// the NV item is not set, and left empty on any other failure.
        /// </summary>
        public string MEID { get; set; }
        /// <summary>
        /// True only when the read failed because the NV item was never written.
        /// </summary>
        public bool IsNvLocationUnInitialized { get; set; }
        #endregion

        /// <summary>
        /// Returns Pass from the NV read on success, EVERYTHING_OK_KEEP_GOING for an unset item,
        /// and a failure code otherwise. Every exception type is caught here, so callers get codes
        /// rather than throws.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string Msg;
            string mc = MethodBase.GetCurrentMethod().Name;
            if (string.IsNullOrEmpty(LogGroup))
            {
                // GetCurrentMethod reports ReadMEIDFtmBase as the declaring type even when a
                // subclass reaches this through base.Execute. A subclass that wants its own name
                // must assign LogGroup before calling.
                LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            // Created outside the try so the TestCommandException handler can inspect its Status
            // after a failed Execute.
            var nvItemRead = new NvItemRead();
            // Outputs are reset before the read so a failure never leaves a value from an earlier
            // run of this instance.
            MEID = string.Empty;
            IsNvLocationUnInitialized = false;

            try
            {
                Logger.LogMessage(LogGroup, mc, string.Format("using seem location {0}", MEIDNvLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                nvItemRead.NvItem = UInt16.Parse(MEIDNvLocationInHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                // Runs the read over the product's FTM interface with the configured write and
                // read timeouts. A failure is handled either as a return code other than Pass or
                // as a thrown TestCommandException.
                retValue = nvItemRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType, 
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retValue == (int)CfcNexTestErrorCodes.Pass)
                {
                    //the data results that are returned are reversed so they need to be un-reversed
                    char[] disorderedString = Conversion.AsciiBytesToHexString(nvItemRead.ItemData, nvItemRead.ItemData.Count).Substring(0, 15).ToCharArray();
                    // Only the first 15 hex characters of the data were taken above; shorter data
                    // makes Substring throw into the general catch. The buffer and the loop use
                    // MEID_CHECK_LENGTH characters of those 15.
                    char[] orderedString = new char[CfcNexTestConstants.MEID_CHECK_LENGTH];
                    int resultPosition = 0;
                    // Walks backward two characters at a time, copying each pair in its own order.
                    // Pair order is reversed but digits inside a pair are not: pairs 12 34 56
                    // would come out as 56 34 12.
                    for (int position = CfcNexTestConstants.MEID_CHECK_LENGTH; position > 0; position = position - 2)
                    {
                        orderedString[resultPosition++] = disorderedString[position - 2];
                        orderedString[resultPosition++] = disorderedString[position - 1];
                    }
                    // MEID now holds exactly MEID_CHECK_LENGTH characters in reading order.
                    MEID = new string(orderedString);
                    Logger.LogMessage(LogGroup, mc, string.Format("MEID read from location {0} is {1}", MEIDNvLocationInHex, MEID), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    // A non-Pass return code is logged raw, then replaced by
                    // UnitIdentifiersNvMEIDReadFailed, whose enum name becomes the error message.
                    Logger.LogMessage(LogGroup, mc, string.Format("Reading of imei from nv location {0} failed with return code {1}",
                        MEIDNvLocationInHex, retValue), TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvMEIDReadFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retValue);
                }
            }
            catch (TestCommandException ex)
            {
                // An unset NV item is not a failure: the run reports EVERYTHING_OK_KEEP_GOING and
                // MEID becomes MEID_DEFAULT. The flag lets callers tell this apart from a real
                // read.
                if (nvItemRead.Status == (int)NvItemStatusEnum.NvItemNotSet)
                {
                    retValue = CfcNexTestConstants.EVERYTHING_OK_KEEP_GOING;
                    MEID = CfcNexTestConstants.MEID_DEFAULT;//"000000000000000";
                    IsNvLocationUnInitialized = true;
                    Logger.LogMessage(LogGroup, mc, "testcommand failed because NVItem is not initialized, setting meid to default value",
                        TraceEventType.Warning, AddTimeToLogMessage);
                }
                else
                {
                    // Any other command failure keeps the exception text as the error message and
                    // reports a read failure rather than the generic Exception code.
                    parametricdata.ErrorMessage = ex.Message;
                    retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvMEIDReadFailed;
                    Msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                // Anything else, such as a bad hex location or data too short for Substring, is
                // reported as the generic Exception code.
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // Runs on every path, so each enter message is matched by an exit message.
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }

    /// <summary>
    /// Test RMEFTM: reads the MEID from the product's configured NV location and publishes it to
    /// CurrentPhoneIdentifiers.
    /// </summary>
    [Test(Code = "RMEFTM", Description = "Read MEID using FTM command", 
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", 
        Name = "READ_MEID_FTM")]
    public class ReadMEIDFtm : ReadMEIDFtmBase
    {
        /// <summary>
        /// Values a test can write to ResultReading. The attributes map each to a test status;
        /// value 4 also maps to the result-set text UNINITIALIZED, for an NV item that was never
        /// written.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3,

            [PreConditionValue(PreConditionResult = TestStatus.Pass, ResultSetValue = "UNINITIALIZED")]
            NvItemUninitialized = 4
        }

        /// <summary>
        /// Returns the base read result unchanged; this override only adds the uninitialized marker
        /// and the identifier hand-off.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            // Assigned before base.Execute so the base logs under this class name instead of its
            // own.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            // The location comes from the product attributes rather than from a test parameter.
            MEIDNvLocationInHex = SetProductAttributes.MEIDNvLocationInHex;
            MEID = string.Empty;
            try
            {
                int retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Only the unset-item case writes ResultReading; a normal read leaves it
                // untouched.
                if (IsNvLocationUnInitialized)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.NvItemUninitialized;
                }
                return retValue;
            }
            finally
            {
                // Runs even after a failed read, so PhoneMeid gets whatever MEID holds then,
                // possibly empty. ScannedMeid is filled only when it is still null or empty, so an
                // existing scanned value is not overwritten.
                CurrentPhoneIdentifiers.PhoneMeid = MEID;
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                {
                    CurrentPhoneIdentifiers.ScannedMeid = MEID;
                }
            }
        }
    }

    /// <summary>
    /// Test VMEFTM: passes only when the leading MEID_COMPARE_LENGTH characters of the phone MEID
    /// equal the business-system MEID and are neither all zeros nor all F.
    /// </summary>
    [Test(Code = "VMEFTM", Description = "Verify MEID using FTM command", 
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", 
        Name = "VERIFY_MEID_FTM")]
    [UnitDataSet(FieldName = "MEID")]
    public class VerifyMEIDFtm : ReadMEIDFtmBase
    {
        /// <summary>
        /// Only pass and skip states; this test does not write ResultReading itself.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3
        }

        /// <summary>
        /// The business value is fetched and validated before the phone is touched, so a bad data
        /// set fails without any NV read.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string mc = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            string fieldName = "MEID";
            string Msg = string.Empty;
            string unitDataSetMEID = string.Empty;

            try
            {
                // Fills unitDataSetMEID from the unit data; a nonzero result is returned as is and
                // ends the test.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldName, CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing,
                    ref parametricdata, out unitDataSetMEID);
                if (retValue != 0)
                {
                    return retValue;
                }

                // The value must pass the length check with MEID_LENGTH and MEID_CHECK_LENGTH as
                // bounds and must be hex; otherwise it fails with a format error.
                if (!CfcTestUtilities.ValidateLength(unitDataSetMEID, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) || !CfcTestUtilities.IsHex(unitDataSetMEID))
                {
                    Msg = string.Format("value from business system for {0} is {1} is invalid", fieldName, unitDataSetMEID);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Msg;
                    return (int)CfcNexTestErrorCodes.UnitDataSetMEIDFormatError;
                }
                Logger.LogMessage(LogGroup, mc, string.Format("value from business system for {0} is {1}", fieldName, unitDataSetMEID), TraceEventType.Information, AddTimeToLogMessage);

                // Location and MEID are set just before the read; the base also clears MEID at its
                // start.
                MEIDNvLocationInHex = SetProductAttributes.MEIDNvLocationInHex;
                MEID = string.Empty;
                // Any nonzero result, including a read failure, ends the test with that code.
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != 0)
                {
                    return retValue;
                }

                //check against default and business system value
                if (MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(unitDataSetMEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("00000000000000") &&
                    !MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF"))
                {
                    // The comparison is case-sensitive and covers only the leading
                    // MEID_COMPARE_LENGTH characters, so later characters are ignored. MEID
                    // shorter than that makes Substring throw into the catch.
                    retValue = CfcNexTestConstants.EVERYTHING_OK_KEEP_GOING;
                }
                else
                {
                    // This one message covers both a differing value and a phone prefix of all
                    // zeros or all F.
                    Msg = string.Format("business system {0} value {1} does not match phone value {2}", fieldName, unitDataSetMEID, MEID);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.MEIDDoesNotMatch;
                    parametricdata.ErrorMessage = Msg;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including Substring on a value that is too short, become the generic
                // Exception code.
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // The early returns above also pass through here, so they log exit too.
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;

        }
    }

    /// <summary>
    /// Test VMDFTM: the inverse of VerifyMEIDFtm, passing only when the leading characters of the
    /// phone MEID are all zeros or all F.
    /// </summary>
    [Test(Code = "VMDFTM", Description = "Verify MEID using FTM command", 
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", 
        Name = "VERIFY_MEID_DEFAULT_FTM")]
    public class VerifyMEIDIsDefaultFtm : ReadMEIDFtmBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3
        }

        /// <summary>
        /// No business data is used; only the phone read and a default check.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string mc = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            string Msg = string.Empty;

            try
            {
                MEIDNvLocationInHex = SetProductAttributes.MEIDNvLocationInHex;
                MEID = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A nonzero read result is returned unchanged, skipping the default check.
                if (retValue != 0)
                {
                    return retValue;
                }

                //check against default
                if (MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("00000000000000") ||
                    MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF"))
                {
                    // Either default form passes; the comparison is case-sensitive and limited to
                    // MEID_COMPARE_LENGTH characters.
                    retValue = CfcNexTestConstants.EVERYTHING_OK_KEEP_GOING;
                }
                else
                {
                    // Any other value fails with MEIDIsNotDefault, with the phone value in the
                    // message.
                    Msg = string.Format("phone value {0} is not valid default value(00000000000000,FFFFFFFFFFFFFF)", MEID);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.MEIDIsNotDefault;
                    parametricdata.ErrorMessage = Msg;
                }
            }
            catch (Exception ex)
            {
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }

    /// <summary>
    /// Test CMDFTM: reports through ResultReading whether the MEID is a default, rather than
    /// passing or failing on it.
    /// </summary>
    [Test(Code = "CMDFTM", Description = "checks whether MEID is default using FTM command",
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI",
        Name = "CHECK_MEID_DEFAULT_FTM")]
    public class CheckMEIDIsDefaultFtm : ReadMEIDFtmBase
    {
        /// <summary>
        /// Values 4 and 5 are written to ResultReading and both map to Pass. Their result-set texts
        /// DEFAULT and NON_DEFAULT let later preconditions branch on the outcome.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3,
            [PreConditionValue(PreConditionResult = TestStatus.Pass, ResultSetValue = "DEFAULT")]
            MeidIsDefault = 4,
            [PreConditionValue(PreConditionResult = TestStatus.Pass, ResultSetValue = "NON_DEFAULT")]
            MeidIsNotDefault = 5
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string mc = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            string Msg = string.Empty;

            try
            {
                MEIDNvLocationInHex = SetProductAttributes.MEIDNvLocationInHex;
                MEID = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A failed read is returned without writing ResultReading.
                if (retValue != 0)
                {
                    return retValue;
                }

                // Same case-sensitive prefix test as VerifyMEIDIsDefaultFtm; retValue stays at the
                // base result on both branches.
                if (MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("00000000000000") ||
                    MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF"))
                {
                   parametricdata.ResultReading = (double)PreConditionEnum.MeidIsDefault;
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.MeidIsNotDefault;
                }
            }
            catch (Exception ex)
            {
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }


	/// <summary>
	/// Test PMEFTM: writes the business-system MEID to the NV item when the phone holds a default
	/// MEID. It does nothing when the phone already matches and fails when it holds some other
	/// MEID.
	/// </summary>
	[Test(Code = "PMEFTM", Description = "Program MEID using FTM command",
	 Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", 
	 Name = "PROGRAM_MEID_FTM")]
	[UnitDataSet(FieldName = "MEID")]
	public class ProgramMEIDFtm : BaseTest
    {
        #region props
        /// <summary>
        /// GetCurrentMethod in a static field initializer reports the static constructor, whose
        /// declaring type is ProgramMEIDFtm, so that becomes the log group.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Holds the validated business MEID to be written; empty until validation passes.
        /// </summary>
        public string MEID { get; set; }
        #endregion

        #region pre condition
        /// <summary>
        /// Values 4 and 5 tell later preconditions whether the write was skipped or performed; both
        /// map to Pass.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3,
            [PreConditionValue(PreConditionResult = TestStatus.Pass, ResultSetValue ="NOTHING_TO_DO")]
            MeidAlreadyProgrammed = 4,
            [PreConditionValue(PreConditionResult = TestStatus.Pass, ResultSetValue ="NEW_VALUE")]
            MeidGotProgrammed = 5
        }
        #endregion

        /// <summary>
        /// Returns 0 with ResultReading 4 when no write is needed and Pass with ResultReading 5
        /// after a good write. Otherwise it returns an error code.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string mc = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            // A separate reader instance, used to fetch the current phone MEID before deciding
            // whether to write.
            var verifyMEIDFtm = new ReadMEIDFtmBase();
            var nvItemWrite = new NvItemWrite();
            string fieldName = "MEID";
            string unitDataSetMEID = string.Empty;
            string Msg = string.Empty;

            MEID = string.Empty;
            try
            {
                // The business value is fetched first; a nonzero result ends the test before any
                // phone command.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                    ref parametricdata, out unitDataSetMEID);
                if (retValue != 0)
                {
                    return retValue;
                }

                // Same length and hex rules as VerifyMEIDFtm, but a bad value fails with
                // InvalidMEID.
                if (!CfcTestUtilities.ValidateLength(unitDataSetMEID, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) || !CfcTestUtilities.IsHex(unitDataSetMEID))
                {
                    Msg = string.Format("value from business system for {0} is {1} is invalid", fieldName, unitDataSetMEID);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Msg;
                    return (int)CfcNexTestErrorCodes.InvalidMEID;
                }

                // MEID is assigned only after validation, so a failed check leaves it empty.
                MEID = unitDataSetMEID;
                Logger.LogMessage(LogGroup, mc, string.Format("value from business system for {0} is {1}", fieldName, MEID), 
                    TraceEventType.Information, AddTimeToLogMessage);

                Logger.LogMessage(LogGroup, mc, string.Format("using seem location {0}", SetProductAttributes.MEIDNvLocationInHex),
                    TraceEventType.Information, AddTimeToLogMessage);
                // The reader is prepared with UpdateFrom(this), then given this test's log group
                // and the product NV location. Because LogGroup is set, the reader logs under
                // ProgramMEIDFtm rather than its own name.
                verifyMEIDFtm.UpdateFrom(this);
                verifyMEIDFtm.LogGroup = LogGroup;
                verifyMEIDFtm.MEIDNvLocationInHex = SetProductAttributes.MEIDNvLocationInHex;

                // Any nonzero read result is returned unchanged, so the comparisons below run only
                // after a read the reader reported as 0.
                retValue = verifyMEIDFtm.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != 0)
                {
                    return retValue;
                }

                //check meid
                if (verifyMEIDFtm.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(unitDataSetMEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                {  
                    // Case-insensitive prefix match: the phone already has this MEID, so the test
                    // returns the read result with NOTHING_TO_DO and writes nothing.
                    parametricdata.ResultReading = (double)PreConditionEnum.MeidAlreadyProgrammed;
                    return retValue;
                }
                else if (!verifyMEIDFtm.MEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(unitDataSetMEID.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !verifyMEIDFtm.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(CfcNexTestConstants.MEID_DEFAULT.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !verifyMEIDFtm.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(CfcNexTestConstants.MEID_DEFAULT_ALT.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                {
                    // Reaching this branch means the prefixes differ even ignoring case. The phone
                    // is rejected unless its upper-cased prefix matches MEID_DEFAULT or
                    // MEID_DEFAULT_ALT, so a write follows only for one of those two defaults.
                    Logger.LogMessage(LogGroup, mc, string.Format("phone meid {0} does not match default meid(00000000000000/FFFFFFFFFFFFFF) or business meid {1}",
                        verifyMEIDFtm.MEID, unitDataSetMEID, retValue), TraceEventType.Error, AddTimeToLogMessage);
                    // ResultReading receives the MEIDMismatch error code here, not a
                    // PreConditionEnum value, and the same code is returned.
                    parametricdata.ResultReading = (int)CfcNexTestErrorCodes.MEIDMismatch;
                    return (int)CfcNexTestErrorCodes.MEIDMismatch;
                }

                //prepare to write
                nvItemWrite.NvItem = ushort.Parse(SetProductAttributes.MEIDNvLocationInHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                //read from the right to the left and pair up the numbers
                char[] charPairs = new char[CfcNexTestConstants.MEID_CHECK_LENGTH];
                // MEID is the business value with its original case; the loop below writes its
                // first MEID_CHECK_LENGTH characters as pairs.
                char[] MEIDCharArray = MEID.ToCharArray();
                for (Int32 i = 0; i < CfcNexTestConstants.MEID_CHECK_LENGTH; i = i + 2)
                {
                    // For i = 0 the pair at indexes 12 and 13 goes first, for i = 2 the pair at 10
                    // and 11, and so on leftward. This mirrors the pair reversal done on read, so
                    // reading back gives the business order.
                    charPairs[i] = MEIDCharArray[12 - i];
                    charPairs[i + 1] = MEIDCharArray[12 - i + 1];
                }
                string MEIDOppositePairsString = new string(charPairs);
                // The reordered hex text is converted to bytes and becomes the NV item data.
                nvItemWrite.ItemData = Conversion.HexStringToBytes(MEIDOppositePairsString);

                retValue = nvItemWrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-Pass return is replaced by UnitIdentifiersNvMEIDWriteFailed, with its enum
                // name as the message.
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    Logger.LogMessage(LogGroup, mc, string.Format("ftm test command return fail code {0}", retValue),
                        TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvMEIDWriteFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retValue);
                }
                else
                {
                    // On success the unit data field USER_DEFINED2 is set to MEID_PROGRAMMED and
                    // ResultReading reports NEW_VALUE.
                    CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "MEID_PROGRAMMED", CfcNexTestErrorCodes.UserDefined2FieldMissing,
                        ref parametricdata);
                    parametricdata.ResultReading = (int)PreConditionEnum.MeidGotProgrammed;
                }
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException reaching here is reported as a write failure with the
                // exception text.
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvMEIDWriteFailed;
                Msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions become the generic Exception code.
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // Also runs on every early return inside the try.
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;

        }
    }



    #region READ_PESN
    /// <summary>
    /// Reads the PESN from the NV item named by PESNNvLocationInHex and reorders its digits the
    /// same way as the MEID reader. Unlike that reader, it has no unset-item case, so any
    /// TestCommandException counts as a read failure.
    /// </summary>
    public class ReadPEsnFtm : BaseTest
    {
        #region props
        /// <summary>
        /// As in the MEID reader, filled with a class name only when the caller left it empty.
        /// </summary>
        public string LogGroup { get; set; }

        /// <summary>
        /// Exposed as a test parameter; parsed as a UInt16 hex number before the read.
        /// </summary>
        [TestParameter(DefaultValue ="0000", Description ="nv location for pesn in hex")]
        public string PESNNvLocationInHex { get; set; }
        /// <summary>
        /// Cleared on each run and set to PESN_LENGTH reordered characters only after a good read.
        /// </summary>
        public string PESN { get; set; }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string Msg;
            string mc = MethodBase.GetCurrentMethod().Name;
            if (string.IsNullOrEmpty(LogGroup))
            {
                LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            var nvItemRead = new NvItemRead();
            PESN = string.Empty;

            try
            {
                Logger.LogMessage(LogGroup, mc, string.Format("using seem location {0}", PESNNvLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                nvItemRead.NvItem = UInt16.Parse(PESNNvLocationInHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                retValue = nvItemRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retValue == (int)CfcNexTestErrorCodes.Pass)
                {
                    //the data results that are returned are reversed so they need to be un-reversed
                    char[] disorderedString = Conversion.AsciiBytesToHexString(nvItemRead.ItemData, nvItemRead.ItemData.Count).Substring(0, 
                        8).ToCharArray();
                    // Only the first 8 hex characters of the data were taken above; fewer make
                    // Substring throw and end as the Exception code. The loop reverses pair order
                    // across PESN_LENGTH characters, so 12 34 56 78 would become 78 56 34 12.
                    char[] orderedString = new char[CfcNexTestConstants.PESN_LENGTH];
                    int resultPosition = 0;
                    for (int position = CfcNexTestConstants.PESN_LENGTH; position > 0; position = position - 2)
                    {
                        orderedString[resultPosition++] = disorderedString[position - 2];
                        orderedString[resultPosition++] = disorderedString[position - 1];
                    }
                    PESN = new string(orderedString);
                    Logger.LogMessage(LogGroup, mc, string.Format("PESN read from location {0} is {1}", PESNNvLocationInHex, PESN),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    // A non-Pass code is logged raw and replaced by
                    // UnitIdentifiersNvPESNReadFailed.
                    Logger.LogMessage(LogGroup, mc, string.Format("Reading of pesn from nv location {0} failed with return code {1}",
                        PESNNvLocationInHex, retValue), TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvPESNReadFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retValue);
                }
            }
            catch (TestCommandException ex)
            {
                // Every command exception is a read failure here, including an unset NV item.
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnitIdentifiersNvPESNReadFailed;
                Msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions become the generic Exception code.
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
    #endregion

    #region VERIFY_PESN_IS_VALID
    /// <summary>
    /// Test VPEFTM: fails when the phone PESN is all zeros or all F. Otherwise it passes on that
    /// alone or also requires a case-insensitive match with the business PESN, depending on
    /// CheckForPESNNotBeingDefault.
    /// </summary>
    [Test(Code = "VPEFTM", Description = "Verify PESN is non-zero value using FTM command",
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI",
        Name = "VERIFY_PESN_IS_VALID_FTM")]
    [UnitDataSet(FieldName = "PESN")]
    public class VerifyPEsnIsValidFtm : ReadPEsnFtm
    {
        #region props
        /// <summary>
        /// False by default, which makes the business comparison part of the test; true skips
        /// fetching business data entirely.
        /// </summary>
        [TestParameter(DefaultValue ="false", Description ="checks only if pesn is not default value")]
        public bool CheckForPESNNotBeingDefault { get; set; }
        #endregion

        #region pre condition
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue(PreConditionResult = TestStatus.Pass)]
            TestPassed = 0,
            [PreConditionValue(PreConditionResult = TestStatus.Skipped)]
            TestSkipped = 3
        }
        #endregion

        /// <summary>
        /// When business data is needed, it is fetched and validated before the phone read, so a
        /// bad value fails without touching the device.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string mc = MethodBase.GetCurrentMethod().Name;
            // Assigned before base.Execute so the base reader logs under this class.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, mc, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = CfcNexTestConstants.NEX_TEST_STATUS_ERROR; //-7739998 exception
            string Msg = string.Empty;
            string fieldName = "PESN";
            string unitDataSetPESN = string.Empty;

            try
            {
                if (!CheckForPESNNotBeingDefault)
                {
                    retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldName, CfcNexTestErrorCodes.UnitDataSetPESNFieldMissing,
                        ref parametricdata, out unitDataSetPESN);
                    if (retValue != 0)
                    {
                        return retValue;
                    }

                    // PESN_LENGTH is passed as both bounds, so the business value must have
                    // exactly that length and be hex.
                    if (!CfcTestUtilities.ValidateLength(unitDataSetPESN, CfcNexTestConstants.PESN_LENGTH, CfcNexTestConstants.PESN_LENGTH) || !CfcTestUtilities.IsHex(unitDataSetPESN))
                    {
                        Msg = string.Format("value from business system for {0} is {1} is invalid", fieldName, unitDataSetPESN);
                        Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Msg;
                        return (int)CfcNexTestErrorCodes.UnitDataSetPESNFormatError;
                    }
                    Logger.LogMessage(LogGroup, mc, string.Format("value from business system for {0} is {1}", fieldName, unitDataSetPESN), TraceEventType.Information, AddTimeToLogMessage);
                }

                // A nonzero read result is returned as is, skipping the comparisons.
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != 0)
                {
                    return retValue;
                }

                //check againstd default and business system value
                if (!PESN.Substring(0, CfcNexTestConstants.PESN_LENGTH).Equals("00000000") &&
                    !PESN.Substring(0, CfcNexTestConstants.PESN_LENGTH).Equals("FFFFFFFF"))
                {
                    // Reaching here means the PESN is neither all zeros nor all F
                    // (case-sensitive). With the flag set, that alone passes and the PESN is
                    // reported as TestTextValue.
                    if (CheckForPESNNotBeingDefault)
                    {
                        Msg = string.Format("phone pesn value {0} is not default value 00000000/FFFFFFFF", PESN);
                        Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Information, AddTimeToLogMessage);
                        parametricdata.TestTextValue = PESN;
                        retValue = CfcNexTestConstants.EVERYTHING_OK_KEEP_GOING;
                    }
                    else if (!PESN.ToUpper().Equals(unitDataSetPESN.ToUpper()))
                    {
                        // The comparison ignores case; a mismatch fails with PESNDoesNotMatch
                        // although it is logged at Information level.
                        Msg = string.Format("phone pesn value {0} does not match business system value {1}", PESN.ToUpper(), unitDataSetPESN.ToUpper());
                        Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Information, AddTimeToLogMessage);
                        retValue = (int)CfcNexTestErrorCodes.PESNDoesNotMatch;
                        parametricdata.ErrorMessage = Msg;
                    }
                    else
                    {
                        // A match passes and reports the phone PESN as TestTextValue.
                        Msg = string.Format("phone pesn value {0} matches business system value {1}", PESN.ToUpper(), unitDataSetPESN.ToUpper());
                        Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Information, AddTimeToLogMessage);
                        retValue = CfcNexTestConstants.EVERYTHING_OK_KEEP_GOING;
                        parametricdata.TestTextValue = PESN;
                    }
                }
                else
                {
                    // A default value fails with PESNIsNotValid and still reports the phone PESN,
                    // so the value read is recorded.
                    Msg = string.Format("phone pesn value {0} is not valid, it is default value 00000000/FFFFFFFF", PESN);
                    Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.PESNIsNotValid;
                    parametricdata.TestTextValue = PESN;
                    parametricdata.ErrorMessage = Msg;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions become the generic Exception code.
                Msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, mc, Msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;

        }
    }
    #endregion
}
