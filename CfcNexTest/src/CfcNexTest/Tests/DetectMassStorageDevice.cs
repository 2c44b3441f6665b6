/*
 * Checks a device's flash card against the download set. It reads the VERSION and COMMENT columns
 * of the SD_TFR_CARD category, sends one test command over the network interface, and decodes the
 * hex reply into detection status, device type, capacity and serial number. When VERSION is YES,
 * the card must be detected with some data, and its capacity, bucketed by
 * GetFlashCardCapacityString, must equal COMMENT; otherwise any nonzero status is a failure.
 * Execute returns 0 on pass or a CfcNexTestErrorCodes value, and on each failure it also puts the
 * error name or the exception message into parametricdata.ErrorMessage.
 */
namespace CfcNexTest.Tests
{
    #region Namespace that contain settings for this test

    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Management;

    using Pritatro.DraleBex.Conversions;

    using pnpdevicemanagement = PnPDeviceManagement.InterfaceDescriptorTypeHelper;
    using testcommandsharp;

    #endregion

    [Test(
        Code = "VLDMSD",
        Name = "DETECT_MASS_STORAGE_DEVICE",
        Group = "MSD",
        CqaGroup = "MMC card",
        Description = "verifies the presence of msd device")]
    [DownloadSet(CategoryName = "SD_TFR_CARD", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD)]
    public class DetectMassStorageDevice : BaseTest
    {
        /// <summary>
        /// Runs in the field initializer, so the current method is the constructor and its
        /// declaring type gives this class's name, which every log message uses as its group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Returned for capacities outside every range; it matches the COMMENT value only if the
        /// download set holds this exact text.
        /// </summary>
        private static readonly string FLASH_CAPACITY_UNKNOWN = "FLASHCARDCAPACITY_UNKNOWN";

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Maps the raw capacity reported by the card to a size label using open ranges, so the
        /// bounds themselves and the gaps between ranges (for example 1500000) give
        /// FLASH_CAPACITY_UNKNOWN. For example, 3900000 is above 3600000 and below 4400000, so it
        /// yields "4GB".
        /// </summary>
        private string GetFlashCardCapacityString(long eFlashCardCapacity)
        {
            // For FlashCapacity 2GB size of 1990656 was expected.
            // Number is being shortened a little bit to adjust all FlashCards size (and buffer it a little bit not only for 1.9GB).
            if ((900000 < eFlashCardCapacity) && (1100000 > eFlashCardCapacity)) { return string.Format("{0}", "1GB"); }
            if ((1800000 < eFlashCardCapacity) && (2200000 > eFlashCardCapacity)) { return string.Format("{0}", "2GB"); }
            if ((3600000 < eFlashCardCapacity) && (4400000 > eFlashCardCapacity)) { return string.Format("{0}", "4GB"); }
            if ((7600000 < eFlashCardCapacity) && (8400000 > eFlashCardCapacity)) { return string.Format("{0}", "8GB"); }
            if ((15200000 < eFlashCardCapacity) && (16800000 > eFlashCardCapacity)) { return string.Format("{0}", "16GB"); }
            // The ranges rise in order and do not overlap, so at most one of them can match.
            if ((31000000 < eFlashCardCapacity) && (33000000 > eFlashCardCapacity)) { return string.Format("{0}", "32GB"); }

            return DetectMassStorageDevice.FLASH_CAPACITY_UNKNOWN;
        }

        /// <summary>
        /// Returns 0 when the card state agrees with the download set. Early returns from inside
        /// the try still pass through finally, so the exit message is logged on every path.
        /// </summary>
        public override int Execute(
            string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            // Holds the name of this method, Execute, which the logger takes as the message
            // source.
            string msg = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, msg, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;
            // The command is built on this local object, and its reply is read back from it after
            // Execute.
            testcommandclass testcommandsharpTemp = new testcommandclass();
            string downloadsetCategory = "CATEGORY";
            string downloadsetCategoryParam = "SD_TFR_CARD";
            string downloadsetVersionValue = string.Empty;
            string downloadsetCommentValue = string.Empty;

            try
            {
                // VERSION decides whether a card is expected; a nonzero result from this lookup is
                // returned as is, before any command is sent.
                ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadsetCategory, downloadsetCategoryParam, "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out downloadsetVersionValue);
                if (ret != 0)
                {
                    return ret;
                }

                // COMMENT holds the capacity label the card must match, compared later with the
                // output of GetFlashCardCapacityString.
                ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadsetCategory, downloadsetCategoryParam, "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out downloadsetCommentValue);
                if (ret != 0)
                {
                    return ret;
                }

                testcommandsharpTemp.Build("0C1B", "00030000");
                // Sent over the NETWORK interface descriptor with the base class timeouts; any
                // nonzero return is logged and replaced by MassStorageDeviceDectectFail.
                ret = testcommandsharpTemp.Execute(portNumber, pnpdevicemanagement.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(this.LogGroup, msg, string.Format("detecting of msd device failed with test command return code {0}", ret)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.MassStorageDeviceDectectFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    return ret;
                }

                // The reply is read as a hex string: characters 0-1 are the detection status, 2-3
                // the device type, 4-11 the capacity and 12-19 the serial number. The first two
                // characters are parsed unconditionally, while each later field keeps its default
                // of 0 when the reply is too short to reach it.
                int eFlashCardDetectionStatus = int.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(0, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                int eFlashCardDeviceType = 0;
                if (testcommandsharpTemp.GetTestCommandDataStringHex().Length > 2)
                {
                    eFlashCardDeviceType = int.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                }

                long eFlashCardCapacity = 0;
                if (testcommandsharpTemp.GetTestCommandDataStringHex().Length > 4)
                {
                    // Eight hex digits give at most 4294967295, which fits in a long, so the
                    // parsed capacity is never negative.
                    eFlashCardCapacity = long.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(4, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                }

                long eFlashCardSerialNumber = 0;
                if (testcommandsharpTemp.GetTestCommandDataStringHex().Length > 12)
                {
                    // The serial number is parsed the same way as the capacity and is used only in
                    // the presence check and the log text.
                    eFlashCardSerialNumber = long.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(12, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                }

                #region process this section when MSD is expected
                // ToUpper makes the YES check case-insensitive; any other VERSION value, including
                // an empty one, takes the not-expected branch.
                if (downloadsetVersionValue.ToUpper().Equals("YES"))
                {
                    Logger.LogMessage(this.LogGroup, msg, string.Format("business system expects MSD to be present", 0)
                        , System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // The status must be exactly 1, and at least one of device type, capacity or
                    // serial number must be nonzero; a status of 1 with all three zero counts as
                    // missing.
                    if (eFlashCardDetectionStatus == 1 && ((eFlashCardDeviceType != 0x00) || (eFlashCardCapacity != 0) || (eFlashCardSerialNumber != 0))) // device is present and reported its data
                    {
                        string eFlashCardCapacityString = GetFlashCardCapacityString(eFlashCardCapacity);

                        // This is an exact, case-sensitive comparison, so a COMMENT of "2gb" would
                        // not match "2GB". On a mismatch ret is set, but the method carries on to
                        // the final return.
                        if (!eFlashCardCapacityString.Equals(downloadsetCommentValue))
                        {
                            Logger.LogMessage(this.LogGroup, msg, string.Format("msd capacity {0} does not match business system value {1}", eFlashCardCapacityString, downloadsetCommentValue),
                                 System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            ret = (int)CfcNexTestErrorCodes.MassStorageDeviceCapacityIncorrect;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        }
                    }
                    else // device is missing or its data is invalid
                    {
                        Logger.LogMessage(this.LogGroup, msg, string.Format("detect status {0} or msd capacity {1} or devicetype {2} or serial number {3} is invalid", eFlashCardDetectionStatus, eFlashCardCapacity, eFlashCardDeviceType, eFlashCardSerialNumber)
                            , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // This branch also covers status values other than 0 and 1, which are
                        // treated as a missing card.
                        ret = (int)CfcNexTestErrorCodes.MassStorageDeviceMissing;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    }
                } // MSD expected
                #endregion
                #region process this section when MSD is not expected
                else
                {
                    Logger.LogMessage(this.LogGroup, msg, string.Format("business system expects MSD not to be present", 0)
                        , System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // Any nonzero status fails here, not only 1, and the device type, capacity and
                    // serial number are not looked at.
                    if (eFlashCardDetectionStatus != 0) // device is there
                    {
                        Logger.LogMessage(this.LogGroup, msg, string.Format("msd device is present, business system setup does not require", 0)
                            , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.MassStorageDeviceNotExpected;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    }
                }
                #endregion
            }
            catch (TestCommandException e)
            {
                // A TestCommandException is reported as a detection failure, with the exception
                // text rather than the error code name in ErrorMessage.
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.MassStorageDeviceDectectFail;
                string msgInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, msg, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msgInfo = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any other exception, such as a FormatException from parsing a reply that is not
                // hex, maps to Unknown.
                ret = (int)CfcNexTestErrorCodes.Unknown;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, msg, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached with 0 on a pass, or with the code set by a failed check or by a catch
            // block.
            return ret;
        }
    }
}
