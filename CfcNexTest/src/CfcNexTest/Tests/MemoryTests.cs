/*
 * Runs three device test steps for memory parts, each through an Execute override that builds a
 * command on its own new testcommandclass, sends it over the NETWORK interface with the base
 * class's write and read timeouts, and turns the reply into a return code plus fields of the
 * parametric data. The first step splits a colon-separated text reply and checks its size field
 * against a prefix and, optionally, its vendor field against a list. The second decodes a hex
 * reply of presence, type and size and checks the size against inclusive limits. The third only
 * sends a start command. All three return zero on the pass path and map exceptions to error codes
 * in their catch blocks.
 */
namespace CfcNexTest.Tests
{
    #region Namespace that contain settings for this test

    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Management;

    using Pritatro.DraleBex.Conversions;

    using PnPDeviceManagement;
    using testcommandsharp;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Test step that reads the working-memory info text from the unit and checks its size field by
    /// prefix, with an optional vendor check.
    /// </summary>
    [Test(
        Code = "VLPDDR",
        Name = "VERIFY_LPDDR2_INFO",
        Group = "MSD",
        CqaGroup = "Memory Parts",
        Description = "verifies the LPDDR2 info")]
    public class VerifyLPDDR2Info : BaseTest
    {
        /// <summary>
        /// In a field initializer the current method is the constructor, so DeclaringType.Name
        /// yields the class name, here "VerifyLPDDR2Info", used as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// Used as a prefix only: with "1024MB", a size field of "1024MB" or "1024MB-x" passes, but
        /// "512MB" fails.
        /// </summary>
        [TestParameter(DefaultValue = "1024MB", Description = "Expected LPDDR2 Size")]
        public string LPDDR2SizeExpected { get; set; }

        /// <summary>
        /// When true, LPDDR2SizeExpected is ignored and the prefix is the COMMENT value looked up
        /// for the row whose CATEGORY equals PartSizeDownloadSetCategory.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "Retrieve Expected LPDDR2 Size from Downloadset")]
        public bool RetrieveFromDownloadSet { get; set; }

        [TestParameter(DefaultValue = "LPDDR2_PART_SIZE", Description = "download set category to retrieve size from")]
        public string PartSizeDownloadSetCategory { get; set; }

        /// <summary>
        /// Only switches the vendor check on. When false, field 0 is still used for ResultReading.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "Expected LPDDR2 Size")]
        public bool IsLPDDR2VenderRequested { get; set; }

        /// <summary>
        /// Split on ':' into allowed names. The trimmed field 0 must equal one entry exactly, so
        /// "A:B" accepts "A" or "B" but not "a" or "AB".
        /// </summary>
        [TestParameter(DefaultValue = "Samsung:Hysia", Description = "Expected LPDDR2 Size")]
        public string LPDDR2VenderExpected { get; set; }
        /// <summary>
        /// Pairs the names passed and skipped with the result codes 0 and 3. Execute returns 0 on
        /// its pass path.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Reads the working-memory info string, which is colon-separated with the vendor in field
        /// 0 and the size in field 2. The step checks the size prefix and, optionally, the vendor,
        /// then records the vendor ID and the size text.
        /// </summary>
        public override int Execute(
            string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            // GetCurrentMethod here yields "Execute", which fills the method column of every log
            // line in this call.
            string msg = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, msg, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;
            // A fresh command object is used instead of the testcommandsharp argument, so each
            // Build and Execute in this step works on its own instance.
            testcommandclass testcommandsharpTemp = new testcommandclass();
            // Stays empty unless RetrieveFromDownloadSet is true. It is read only in that case.
            string downloadsetCommentValue = string.Empty;

            // This lookup runs outside try, so an exception from it is not caught or logged here,
            // and the "exit..." line is skipped on this early return.
            if (this.RetrieveFromDownloadSet)
            {
                // A nonzero lookup result is returned unchanged. The parametric data is passed by
                // ref, so the lookup can fill in fields that go back with that code.
                ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", this.PartSizeDownloadSetCategory, "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out downloadsetCommentValue);
                if (ret != 0)
                {
                    return ret;
                }
            }

            try
            {
                // Build must precede Execute, which sends whatever command was last built on this
                // object.
                testcommandsharpTemp.Build("0C1B", "000704");
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    // The raw transport code is logged here before it is replaced by
                    // UnableToReadLPDDR2Info, so this log line is the only place it survives.
                    Logger.LogMessage(this.LogGroup, msg, string.Format("Reading of LPDDR2Info failed {0}", ret)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.UnableToReadLPDDR2Info;
                    // Enum.GetName turns the code back into its member name, so ErrorMessage reads
                    // "UnableToReadLPDDR2Info".
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    return ret;
                }

                string s = string.Format(
                    "LPDDR2 Info read from phone {0}'",
                    testcommandsharpTemp.GetTestCommandDataStringAscii());

                Logger.LogMessage(this.LogGroup, msg, s, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // The ':' is the delimiter
                string[] lpddr2InfoArray = testcommandsharpTemp.GetTestCommandDataStringAscii().Split(':');

                // get the only value we need, the third one
                parametricdata.TestTextValue = lpddr2InfoArray[2].Trim();

                // Always remove the nulls
                parametricdata.TestTextValue = parametricdata.TestTextValue.Replace("\0", string.Empty);

                // The Replace above has already removed every NUL, so this branch no longer finds
                // one.
                if (parametricdata.TestTextValue.Contains(Convert.ToChar(0).ToString()))
                {
                Logger.LogMessage(this.LogGroup, msg, "found hexadecimal null 0x0 in lpddr2 value", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.TestTextValue = parametricdata.TestTextValue.Replace(Convert.ToChar(0).ToString(), "");
                }

                // parse the LPDDR2 Info, compare to see if it matches what we are expecting
                // it should start with the LPDDR2SizeExpected
                if (!lpddr2InfoArray[2].StartsWith(this.RetrieveFromDownloadSet ? downloadsetCommentValue : this.LPDDR2SizeExpected))
                {
                    // Returns without setting ErrorMessage, but TestTextValue already holds the
                    // trimmed size text. A reply with fewer than three colon fields throws on the
                    // indexing above and ends as Unknown in the general catch.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyLPDDR2Info;
                    return ret;
                }

                // check LPDDR2 Part Vender, if it is requested
                if (this.IsLPDDR2VenderRequested && !this.LPDDR2VenderExpected.Split(':').Contains<string>(lpddr2InfoArray[0].Trim()))
                {
                    // A vendor mismatch returns the same code as a size mismatch, so the code
                    // alone does not show which check failed.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyLPDDR2Info;
                    return ret;
                }

                // LPDDR2 Part Vendor ID
                parametricdata.ResultReading = int.Parse(Conversion.AsciiStringToHexString(lpddr2InfoArray[0].Substring(0, 4)), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

                #region print out revision info for debugging

                // The revision reads are for the log only. Their result is cleared afterwards, so
                // a failed read here does not change the step's result.
                testcommandsharpTemp.Build("0C1B", "000702");
                // ResultReading now holds the vendor ID: the first four characters of field 0
                // passed through AsciiStringToHexString and parsed as a hex int. A field 0 shorter
                // than four characters throws in Substring and ends as Unknown.
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret == 0)
                {
                    string lpddr2Rev1InfoStr = testcommandsharpTemp.GetTestCommandDataStringAscii();
                    Logger.LogMessage(this.LogGroup, msg, string.Format("LPDDR2 Revision ID1 Register: {0}", lpddr2Rev1InfoStr)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }

                testcommandsharpTemp.Build("0C1B", "000703");
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret == 0)
                {
                    string lpddr2Rev2InfoStr = testcommandsharpTemp.GetTestCommandDataStringAscii();
                    Logger.LogMessage(this.LogGroup, msg, string.Format("LPDDR2 Revision ID2 Register: {0}", lpddr2Rev2InfoStr)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }

                ret = 0;

                #endregion
            }
            catch (TestCommandException e)
            {
                // Maps command-layer failures to UnableToReadLPDDR2Info and keeps the exception
                // message as ErrorMessage. This catch must come before the general one, since C#
                // rejects a specific catch placed after a catch of Exception.
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.UnableToReadLPDDR2Info;
                string msgInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                // Any other exception, such as a short reply failing in indexing, Substring or
                // int.Parse, becomes Unknown with its message kept.
                Logger.LogMessage(this.LogGroup, msg, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msgInfo = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.Unknown;
            }
            finally
            {
                // Runs for the early returns inside try as well, so every read or check failure
                // still logs "exit...".
                Logger.LogMessage(this.LogGroup, msg, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }
    }

    /// <summary>
    /// Test step that checks the storage chip's presence, device type and size in KB, then reads
    /// its vendor ID.
    /// </summary>
    [Test(
        Code = "VEMMCS",
        Name = "VERIFY_EMMC_PART",
        Group = "MSD",
        CqaGroup = "Memory Parts",
        Description = "verifies the EMMC part size and vendor")]
    public class VerifyEmmcPart : BaseTest
    {
        /// <summary>
        /// Evaluates to "VerifyEmmcPart" for the same reason as in the class above.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// Inclusive bound. A size equal to this value passes, and one less fails.
        /// </summary>
        [TestParameter(DefaultValue = "7549747", Description = "Lower limit of emmc part size in KB")]
        public int EmmcSizeLowerLimit { get; set; }

        /// <summary>
        /// Inclusive bound. With the default, a size field of "00800000" parses to 8388608 and
        /// passes exactly at the limit.
        /// </summary>
        [TestParameter(DefaultValue = "8388608", Description = "Upper limit of emmc part size in KB")]
        public int EmmcSizeUpperLimit { get; set; }

        /// <summary>
        /// When true, both limit parameters are ignored and both limits come from the order data.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "Retrieve Expected emmc Size from Downloadset")]
        public bool RetrieveFromDownloadSet { get; set; }

        [TestParameter(DefaultValue = "MEMORY_PART_SIZE", Description = "download set category to retrieve size from")]
        public string PartSizeDownloadSetCategory { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Checks that the storage chip is present, that its device type is 00 and that its size in
        /// KB lies within inclusive limits, then records the vendor ID. The limits come from the
        /// test parameters or, if RetrieveFromDownloadSet is set, from the order data, where
        /// VERSION is the upper limit and COMMENT the lower.
        /// </summary>
        public override int Execute(
            string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string msg = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, msg, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;
            testcommandclass testcommandsharpTemp = new testcommandclass();
            string downloadsetCommentValue = string.Empty;
            // These locals are read only when RetrieveFromDownloadSet is true. Otherwise the zeros
            // stay unused.
            int emmcSizeUpperLimit = 0;
            int emmcSizeLowerLimit = 0;

            try
            {
                // Unlike the memory-info step, this lookup sits inside try, so a throwing lookup
                // or parse is caught and the finally logs "exit...".
                if (this.RetrieveFromDownloadSet)
                {
                    // The VERSION column is fetched first and gives the upper limit.
                    // downloadsetCommentValue is reused for both lookups, so each value is parsed
                    // before the next fetch overwrites it.
                    ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", this.PartSizeDownloadSetCategory, "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out downloadsetCommentValue);
                    if (ret != 0)
                    {
                        return ret;
                    }

                    // int.Parse uses the current culture and throws on a non-numeric value, which
                    // surfaces as Unknown.
                    emmcSizeUpperLimit = int.Parse(downloadsetCommentValue);

                    // The second lookup reads COMMENT for the lower limit. A failure in either
                    // lookup returns that lookup's code before any command is sent.
                    ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", this.PartSizeDownloadSetCategory, "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out downloadsetCommentValue);
                    if (ret != 0)
                    {
                        return ret;
                    }

                    emmcSizeLowerLimit = int.Parse(downloadsetCommentValue);
                }

                testcommandsharpTemp.Build("0C1B", "00030005");
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(this.LogGroup, msg, string.Format("Reading of emmc part status and size failed {0}", ret)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Unlike the memory-info step, a failed read here uses the verify code, not a
                    // read code.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    return ret;
                }

                // The reply uses the same layout as the card query: 2 hex characters of status, 2
                // of type, then 8 of size.
                if (!testcommandsharpTemp.GetTestCommandDataStringHex().Substring(0, 2).Equals("01"))
                {
                    // Only the exact status text "01" counts as present. A hex reply shorter than
                    // 12 characters makes one of the Substring calls throw, which ends as Unknown.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                    string msgInfo = string.Format("tcmd response indicates emmc part is not present");
                    Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msgInfo;
                    return ret;
                }

                // device type, should be all 0's for emMC:
                if (!testcommandsharpTemp.GetTestCommandDataStringHex().Substring(2, 2).Equals("00"))
                {
                    // The second byte must be exactly "00". Any other type fails with its own
                    // message in ErrorMessage.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                    string msgInfo = string.Format("tcmd response indicates emmc device type is not correct");
                    Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msgInfo;
                    return ret;
                }

                // part size
                int emmcPartSize = int.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(4, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

                // The size is recorded in decimal before the limit check, so it is logged even for
                // a size that fails. With AllowHexSpecifier, eight hex digits from "80000000"
                // upward parse as negative ints and so fall below the lower limit.
                parametricdata.TestTextValue = string.Format("{0}", emmcPartSize);

                // check to see if the size is within the allowed limits
                if (emmcPartSize > (this.RetrieveFromDownloadSet ? emmcSizeUpperLimit : this.EmmcSizeUpperLimit) ||
                    emmcPartSize < (this.RetrieveFromDownloadSet ? emmcSizeLowerLimit : this.EmmcSizeLowerLimit))
                {
                    // The limits chosen for the check are chosen the same way again for the
                    // message, so the logged range is the one actually applied.
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                    string msgInfo = string.Format("emmc part size ({0}) is outside of allowed limits ({1})-({2})", emmcPartSize, this.RetrieveFromDownloadSet ? emmcSizeLowerLimit : this.EmmcSizeLowerLimit, this.RetrieveFromDownloadSet ? emmcSizeUpperLimit : this.EmmcSizeUpperLimit);
                    Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msgInfo;
                    return ret;
                }

                testcommandsharpTemp.Build("0C1B", "000800");
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // The vendor read is optional. A failed read leaves ResultReading unset and its
                // nonzero code becomes the step's result.
                if (ret == 0)
                {
                    // check vendor ID
                    int emmcVendorID = int.Parse(testcommandsharpTemp.GetTestCommandDataStringHex().Substring(0, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    // The first reply byte is parsed as hex and logged in decimal, so a reply
                    // starting "15" records 21.
                    Logger.LogMessage(this.LogGroup, msg, string.Format("read vendor ID of part: {0}", emmcVendorID)
                        , System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    // This is the only place this step sets ResultReading, so it stays unchanged
                    // when the vendor read fails.
                    parametricdata.ResultReading = emmcVendorID;
                }
            }
            catch (TestCommandException e)
            {
                // Command-layer failures anywhere in this step, including the vendor read, map to
                // UnableToVerifyEmmcPart.
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                string msgInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, msg, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msgInfo = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Parse and Substring failures from the order data or a short reply end here as
                // Unknown.
                ret = (int)CfcNexTestErrorCodes.Unknown;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, msg, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // The result is 0 after a successful vendor read, the vendor read's own nonzero code
            // if it failed, or the code set by a catch.
            return ret;
        }
    }

    /// <summary>
    /// Test step that sends one start command and checks only the return code of the send.
    /// </summary>
    [Test(
    Code = "STATST",
    Name = "START_STRESS_TEST",
    Group = "MSD",
    CqaGroup = "Memory Parts",
    Description = "verifies the EMMC part size and vendor")]
    public class StartStressTest : BaseTest
    {
        /// <summary>
        /// Evaluates to "StartStressTest" as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// Same pairing of passed and skipped codes as in the other steps.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Sends the command that starts the stress test and reports only whether it was accepted;
        /// it does not wait for any result. Failures reuse the storage-chip error code and log
        /// message.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string msg = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, msg, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;
            testcommandclass testcommandsharpTemp = new testcommandclass();

            try
            {
                // The command is built on a fresh object, as in the other steps, and no reply data
                // is read back.
                testcommandsharpTemp.Build("0C1B", "001201");
                ret = testcommandsharpTemp.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    // A nonzero send result is logged with the storage-chip read text before the
                    // code is replaced.
                    Logger.LogMessage(this.LogGroup, msg, string.Format("Reading of emmc part status and size failed {0}", ret)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    return ret;
                }
            }
            catch (TestCommandException e)
            {
                // A command-layer exception gives the same code as a failed send, with the
                // exception message kept in ErrorMessage instead of the enum name.
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.UnableToVerifyEmmcPart;
                string msgInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, msg, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msgInfo = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any other exception becomes Unknown with its message kept.
                ret = (int)CfcNexTestErrorCodes.Unknown;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, msg, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Zero here means only that the start command was accepted.
            return ret;
        }
    }
}
