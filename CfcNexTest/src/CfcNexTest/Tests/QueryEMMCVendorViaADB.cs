/*
 * Three checks share one pattern: each Execute calls the inherited base.Execute in a retry loop
 * until it returns NO_ERROR with a non-null commandOutput, then reads that text with substring
 * tests and fixed-offset slices. The first class maps the output to a vendor code in
 * parametricdata.ResultReading. For one vendor it changes adbCommand, reads a second output and
 * compares a two-character field with "AF". The camera class runs its whole sequence under a
 * static lock and chains up to three commands, each chosen by earlier output, then turns hex
 * fields into ratios over 1024 and grades them against a different rule on each path. The last
 * class only extracts and logs the same two-character field, and every Execute turns a thrown
 * exception into UnhandledExceptionError, logging enter and exit around the work.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Execute treats the first output as a vendor listing. The substring tests run in a fixed
    /// order and the first match wins, so output holding both "02" and "fe" is reported as Sandisk,
    /// and "ff" is tested before "fe".
    /// </summary>
    [Test(Code = "QEMCVADB", Name = "QUERY_EMMC_VENDOR_VIA_ADB", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the mbm version")]
    public class QueryEMMCVendorViaADB : AdbCommand
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType gives this class's own name, which becomes the log group
        /// of every message.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }


        /// <summary>
        /// Bounds every retry loop. The counter is compared before it is incremented, so a value of
        /// 5 allows up to 6 base.Execute attempts, and 0 or a negative value still allows exactly
        /// one.
        /// </summary>
        [TestParameter(DefaultValue = "5", Description = "Max Test times")]
        public int nMaxTestCounter { get; set; }

        /// <summary>
        /// These values are written to parametricdata.ResultReading to report which branch matched.
        /// Unknown covers output that matches no test, and the unapproved-firmware path overwrites
        /// the Micron value with an error code.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            Sandisk = 4,
            Toshiba = 5,
            Samsung = 6,
            Hynix = 7,
            Micron = 8,
            Unknown = 50
        }

        /// <summary>
        /// Returns NO_ERROR or an error code. A failed retry loop hands back base.Execute's own
        /// code unchanged, while a null output, one too short for the slices, or another exception
        /// surfaces as UnhandledExceptionError through the catch.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // res starts at NO_ERROR, and each later step either replaces it with a base.Execute
            // result or leaves it as the final answer.
            int res = BaseTest.NO_ERROR;
            try
            {
                // Each attempt sleeps 100 ms even when it succeeds, so a first-try success still
                // costs one sleep. With a value of 5 the worst case is 6 attempts and about 600 ms
                // of sleep on top of command time.
                int counter = 0;
                do
                {
                    res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    System.Threading.Thread.Sleep(100);
                    // Success needs both a NO_ERROR result and non-null output. If every attempt
                    // returns NO_ERROR with null output, the loop ends with res still NO_ERROR and
                    // the Contains call below throws, which ends in UnhandledExceptionError.
                    if (res == NO_ERROR && commandOutput != null)
                        break;
                } while (counter++ < nMaxTestCounter);
                // An error code from the last attempt is returned as it stands; the finally block
                // still logs exit.
                if (res != BaseTest.NO_ERROR)
                    return res;

                // The output is logged before any test, so even a null output reaches the log,
                // which string.Format renders as empty, before Contains throws.
                Logger.LogMessage(LogGroup, methodName, string.Format("EMMC vendor data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Contains searches the whole output text, so these two-character codes match
                // wherever they appear, not in one fixed field.
                if (commandOutput.Contains("02") || commandOutput.Contains("45"))
                {
                    var logData = string.Format("Sandisk part found");
                    parametricdata.ResultReading = (int)PreConditionEnum.Sandisk;
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else if (commandOutput.Contains("03") || commandOutput.Contains("11"))
                {
                    var logData = string.Format("Toshiba part found");
                    parametricdata.ResultReading = (int)PreConditionEnum.Toshiba;
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else if (commandOutput.Contains("15") || commandOutput.Contains("ff"))
                {
                    // Reached only when neither the Sandisk nor the Toshiba codes appear anywhere
                    // in the output.
                    var logData = string.Format("Samsung part found");
                    parametricdata.ResultReading = (int)PreConditionEnum.Samsung;
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else if (commandOutput.Contains("90"))
                {
                    // A single code maps here, and it is tested only after all three earlier
                    // branches fail.
                    var logData = string.Format("Hynix part found");
                    parametricdata.ResultReading = (int)PreConditionEnum.Hynix;
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else if (commandOutput.Contains("fe"))
                {
                    var logData = string.Format("Micron part found");
                    parametricdata.ResultReading = (int)PreConditionEnum.Micron;
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // adbCommand is reassigned before the next base.Execute loop, so from here on
                    // commandOutput holds this read's output instead of the vendor listing.
                    adbCommand = "shell cat /sys/kernel/debug/mmc0/mmc0:0001/ext_csd";
                    logData = string.Format("Attempting to execute {0}", adbCommand.ToString());
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // The counter must be reset, or this loop would inherit whatever count the
                    // first loop left and could be limited to a single attempt.
                    counter = 0;
                    do
                    {
                        // Same retry rule as the first loop, and an error here returns at once,
                        // before any firmware comparison.
                        res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        System.Threading.Thread.Sleep(100);
                        if (res == NO_ERROR && commandOutput != null)
                            break;
                    } while (counter++ < nMaxTestCounter);
                    if (res != BaseTest.NO_ERROR)
                        return res;

                    // The full second output is logged before slicing, so its content is on record
                    // even when the Substring calls below throw.
                    Logger.LogMessage(LogGroup, methodName, string.Format("EMMC data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    string EXCSD_DATA = string.Empty;
                    string Firmware_Version_DATA = string.Empty;

                    // Joins eight two-character pieces from offsets 508 to 522 in reverse order,
                    // so the piece at 522 comes first and the piece at 508 lands at positions
                    // 14-15. The output must be at least 524 characters long, or Substring throws
                    // and the catch reports UnhandledExceptionError.
                    EXCSD_DATA = commandOutput.Substring(522, 2) + commandOutput.Substring(520, 2) + commandOutput.Substring(518, 2) + commandOutput.Substring(516, 2) + commandOutput.Substring(514, 2) + commandOutput.Substring(512, 2) + commandOutput.Substring(510, 2) + commandOutput.Substring(508, 2);
                    // Position 14 of the reversed string holds exactly
                    // commandOutput.Substring(508, 2), so this picks out that single piece.
                    Firmware_Version_DATA = EXCSD_DATA.Substring(14, 2);

                    Logger.LogMessage(LogGroup, methodName, string.Format("EXCSD data is {0}, FWV data is {1}", EXCSD_DATA, Firmware_Version_DATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // ToUpper makes the match case-insensitive, so "af" passes as well as "AF".
                    // Any other value sets UnapprovedEMMCFirmware in both res and ResultReading,
                    // replacing the Micron code set earlier.
                    if (Firmware_Version_DATA.ToUpper() == "AF")
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Approved Micron firmware"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        res = BaseTest.NO_ERROR;
                    }
                    else
                    {
                        logData = string.Format("Unapproved Micron firmware {0}", Firmware_Version_DATA);
                        Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        res = (int)CfcNexTestErrorCodes.UnapprovedEMMCFirmware;
                        parametricdata.ResultReading = (int)CfcNexTestErrorCodes.UnapprovedEMMCFirmware;

                    }
                }

                else
                {
                    // An unrecognized listing is not an error: res stays NO_ERROR and only
                    // ResultReading marks the result Unknown.
                    parametricdata.ResultReading = (int)PreConditionEnum.Unknown;
                }
            }

            catch (Exception e)
            {
                // Every exception, including Substring range errors, is reduced to one error code.
                // The message goes to parametricdata.ErrorMessage and the stack trace only to the
                // log.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var logData = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                res = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try block.
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return res;
        }
    }

    /// <summary>
    /// The first output picks a path: "02", "failed", or neither. On the "02" path a second read is
    /// split by whether "44" appears. Each measuring path then makes one more read and grades hex
    /// fields taken at fixed offsets.
    /// </summary>
    [Test(Code = "QCALVADB", Name = "QUERY_CALL_CAM_VIA_ADB", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the CAMERA IRCF SCREEN")]
    public class QueryCallCameraViaADB : AdbCommand
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Static, so one lock object is shared by every instance of this class in the process, and
        /// only one Execute of this class runs its command sequence at a time.
        /// </summary>
        private readonly static object _adblock = new object();

        [TestParameter(DefaultValue = "5", Description = "Max Test times")]
        public int nMaxTestCounter { get; set; }

        /// <summary>
        /// Path codes written to ResultReading before measuring. The Semco and Samsung paths later
        /// replace them with 4 or 7 plus a ratio, and the Primex path replaces its code with an
        /// encoded pair of counts.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            Sony = 4,
            Primex = 5,
            Semco = 6,
            Samsung=7,
            Unknown = 50
        }



        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int res = BaseTest.NO_ERROR;
            try
            {
                // The lock covers every command and parse step. A return inside it still releases
                // the lock, because lock expands to try/finally.
                lock (_adblock)
                {
                    int counter = 0;
                    do
                    {
                        res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        System.Threading.Thread.Sleep(100);
                        if (res == NO_ERROR && commandOutput != null)
                            break;
                    } while (counter++ < nMaxTestCounter);
                    if (res != BaseTest.NO_ERROR)
                        return res;

                    Logger.LogMessage(LogGroup, methodName, string.Format("vendor data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // "02" anywhere in the first output selects this path, and "failed" is tested
                    // only when "02" is absent.
                    if (commandOutput.Contains("02"))
                    {
                        var logData = string.Format("Sony part found");
                        parametricdata.ResultReading = (int)PreConditionEnum.Sony;
                        Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        // Second read, made only on this path; its output alone decides between
                        // the Primex and Semco measurements.
                        adbCommand = "shell cci 0 53 r 95 2";
                        logData = string.Format("Attempting to execute {0}", adbCommand.ToString());
                        Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        // Reset so this read gets the full nMaxTestCounter + 1 attempts.
                        counter = 0;
                        do
                        {
                            res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                            System.Threading.Thread.Sleep(100);
                            if (res == NO_ERROR && commandOutput != null)
                                break;
                        } while (counter++ < nMaxTestCounter);
                        if (res != BaseTest.NO_ERROR)
                            return res;

                        Logger.LogMessage(LogGroup, methodName, string.Format("vendor data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        // "44" anywhere in the second output selects Primex. Any other successful
                        // output, including one with no recognizable data, falls to the Semco
                        // branch.
                        if (commandOutput.Contains("44"))
                        {
                            Logger.LogMessage(LogGroup, methodName, string.Format("Primex"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            parametricdata.ResultReading = (int)PreConditionEnum.Primex;


                            res = BaseTest.NO_ERROR;
                            // The Primex, Semco and Samsung paths all issue this same read and
                            // slice its output at the same offsets.
                            adbCommand = "shell cci 0 50 r 0000 6";
                            logData = string.Format("Attempting to execute {0}", adbCommand.ToString());
                            Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            counter = 0;
                            do
                            {
                                res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                                System.Threading.Thread.Sleep(100);
                                if (res == NO_ERROR && commandOutput != null)
                                    break;
                            } while (counter++ < nMaxTestCounter);
                            if (res != BaseTest.NO_ERROR)
                                return res;

                            string PassLimit = string.Empty;

                            PassLimit = commandOutput;

                            Logger.LogMessage(LogGroup, methodName, string.Format("RGBGGrGb data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            // Each value joins two two-character pieces, skipping the single
                            // character between them: RG from 9 and 12, BG from 15 and 18, GrGb
                            // from 21 and 24. The output must therefore hold at least 26
                            // characters.
                            Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            //true hex value
                            int RG_DATAN = Convert.ToInt32(PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", RG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            // Base-16 parse of four hex digits; for example, pieces "02" and "3A"
                            // give "023A" = 570. Any non-hex character throws FormatException,
                            // which the catch turns into UnhandledExceptionError.
                            int BG_DATAN = Convert.ToInt32(PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", BG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            // GrGb is only logged and takes no part in the pass test, but a
                            // non-hex value here still ends the test through the catch.
                            int GrGb_DATAN = Convert.ToInt32(PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", GrGb_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            //return to decimal
                            double BGDATA = Convert.ToDouble(BG_DATAN) / Convert.ToDouble(1024);
                            // Dividing by 1024 turns raw counts into ratios; for example, 570 /
                            // 1024 ≈ 0.5566.
                            double RGDATA = Convert.ToDouble(RG_DATAN) / Convert.ToDouble(1024);

                            //conversion for parametric data
                            decimal parametric = decimal.Parse(string.Format("{0}.{1}", BG_DATAN, RG_DATAN));
                            // Packs both raw counts into one number: BG 570 and RG 600 format as
                            // "570.600" and parse to 570.6. The integer part is the BG count and
                            // the fraction carries RG's decimal digits.
                            parametricdata.ResultReading = (double)parametric;

                            // Passes when BG is at most 0.01 below RG. With BG 570 (0.5566) and RG
                            // 580 (0.5664), 0.5666 >= 0.5664 passes, while RG 582 (0.5684) fails
                            // with IRCFOutOfRange.
                            if ((BGDATA + 0.01) >= RGDATA)
                            {
                                res = BaseTest.NO_ERROR;
                                Logger.LogMessage(LogGroup, methodName, string.Format("Primex (BGRatio + 0.01) >= RGRatio case met so PASSED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                                Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            }
                            else
                            {
                                res = (int)CfcNexTestErrorCodes.IRCFOutOfRange;
                                Logger.LogMessage(LogGroup, methodName, string.Format("Primex (BGRatio + 0.01) >= RGRatio case NOT met so FAILED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            }
                        }
                        else
                        {
                            // Reached for any successful second output that lacks "44".
                            // ResultReading first gets the Semco code and later the ratio value.
                            Logger.LogMessage(LogGroup, methodName, string.Format("Semco"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            parametricdata.ResultReading = (int)PreConditionEnum.Semco;

                            res = BaseTest.NO_ERROR;
                            // Same read and offsets as the Primex branch; only the grading and the
                            // reported reading differ.
                            adbCommand = "shell cci 0 50 r 0000 6";
                            logData = string.Format("Attempting to execute {0}", adbCommand.ToString());
                            Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            counter = 0;
                            do
                            {
                                res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                                System.Threading.Thread.Sleep(100);
                                if (res == NO_ERROR && commandOutput != null)
                                    break;
                            } while (counter++ < nMaxTestCounter);
                            if (res != BaseTest.NO_ERROR)
                                return res;

                            string PassLimit = string.Empty;

                            PassLimit = commandOutput;

                            Logger.LogMessage(LogGroup, methodName, string.Format("RGBGGrGb data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            //true hex value
                            int RG_DATAN = Convert.ToInt32(PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", RG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            int BG_DATAN = Convert.ToInt32(PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", BG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            int GrGb_DATAN = Convert.ToInt32(PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2), 16);
                            Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", GrGb_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            //return to decimal
                            double BGDATA = Convert.ToDouble(BG_DATAN) / Convert.ToDouble(1024);
                            // RG is computed and logged, but only BG decides this branch.
                            double RGDATA = Convert.ToDouble(RG_DATAN) / Convert.ToDouble(1024);

                            //conversion for parametric data
                            parametricdata.ResultReading = (double)(4 + BGDATA);

                            // The 0.54 threshold equals 552.96 raw counts, so BG 553 (0.5400)
                            // passes and 552 (0.5391) fails. ResultReading just above holds 4 plus
                            // the ratio, for example 4.5400.
                            if (BGDATA >= 0.54)
                            {
                                res = BaseTest.NO_ERROR;
                                Logger.LogMessage(LogGroup, methodName, string.Format("Semco BGRatio >= 0.54 case met so PASSED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            }
                            else
                            {
                                res = (int)CfcNexTestErrorCodes.IRCFOutOfRange;
                                Logger.LogMessage(LogGroup, methodName, string.Format("Semco BGRatio >= 0.54 case NOT met so FAILED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            }
                        }

                    }
                    else if (commandOutput.Contains("failed"))
                    {
                        // Taken when the first output contains "failed" but not "02". This path
                        // skips the second read and goes straight to the measuring read.
                        var logData = string.Format("Samsung Semco part found");
                        parametricdata.ResultReading = (int)PreConditionEnum.Samsung;
                        Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        adbCommand = "shell cci 0 50 r 0000 6";
                        logData = string.Format("Attempting to execute {0}", adbCommand.ToString());
                        Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        // Reset so this read gets the full nMaxTestCounter + 1 attempts.
                        counter = 0;
                        do
                        {
                            res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                            System.Threading.Thread.Sleep(100);
                            if (res == NO_ERROR && commandOutput != null)
                                break;
                        } while (counter++ < nMaxTestCounter);
                        if (res != BaseTest.NO_ERROR)
                            return res;

                        string PassLimit = string.Empty;

                        PassLimit = commandOutput;

                        Logger.LogMessage(LogGroup, methodName, string.Format("RGBGGrGb data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        //true hex value
                        int RG_DATAN = Convert.ToInt32(PassLimit.Substring(9, 2) + PassLimit.Substring(12, 2), 16);
                        Logger.LogMessage(LogGroup, methodName, string.Format("RG data from phone is {0}", RG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        int BG_DATAN = Convert.ToInt32(PassLimit.Substring(15, 2) + PassLimit.Substring(18, 2), 16);
                        Logger.LogMessage(LogGroup, methodName, string.Format("BG data from phone is {0}", BG_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        int GrGb_DATAN = Convert.ToInt32(PassLimit.Substring(21, 2) + PassLimit.Substring(24, 2), 16);
                        Logger.LogMessage(LogGroup, methodName, string.Format("GrGb data from phone is {0}", GrGb_DATAN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                        //return to decimal
                        double BGDATA = Convert.ToDouble(BG_DATAN) / Convert.ToDouble(1024);
                        // RG is computed and logged, but the grade below uses only BG.
                        double RGDATA = Convert.ToDouble(RG_DATAN) / Convert.ToDouble(1024);

                        //conversion for parametric data
                        parametricdata.ResultReading = (double)(7 + BGDATA);

                        // The 0.55 threshold equals 563.2 raw counts, so BG 564 (0.5508) passes
                        // and 563 (0.5498) fails. ResultReading above holds 7 plus the ratio, so
                        // its integer part equals the Samsung code.
                        if (BGDATA >= 0.55)
                        {
                            res = BaseTest.NO_ERROR;
                            Logger.LogMessage(LogGroup, methodName, string.Format("Primex (BGRatio  >= 0.55) case met so PASSED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                            Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        }
                        else
                        {
                            res = (int)CfcNexTestErrorCodes.IRCFOutOfRange;
                            Logger.LogMessage(LogGroup, methodName, string.Format("Primex (BGRatio  >= 0.55) case NOT met so FAILED"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("BGRatio data from phone is {0}", BGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            Logger.LogMessage(LogGroup, methodName, string.Format("RGRatio data from phone is {0}", RGDATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        }
                    }

                    else
                    {
                        // No recognized first output: res stays NO_ERROR and only ResultReading
                        // marks the result Unknown.
                        parametricdata.ResultReading = (int)PreConditionEnum.Unknown;
                    }

                } // lock ends
            }
            catch (Exception e)
            {
                // The try encloses the lock statement, so the lock is already released when this
                // handler runs.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var logData = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                res = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return res;
        }
    }



    /// <summary>
    /// Runs one retried base.Execute and extracts the same two-character field as the first class's
    /// last branch, without a vendor test first.
    /// </summary>
    [Test(Code = "QEMMCADB", Name = "QUERY_EMMC_VALUES_VIA_ADB", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the mbm version")]
    public class QueryEMMCValuesViaADB : AdbCommand
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "5", Description = "Max Test times")]
        public int nMaxTestCounter { get; set; }

        /// <summary>
        /// Only the two shared codes; this check writes no vendor value to ResultReading.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }


        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int res = BaseTest.NO_ERROR;
            try
            {
                int counter = 0;
                do
                {
                    res = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    System.Threading.Thread.Sleep(100);
                    if (res == NO_ERROR && commandOutput != null)
                        break;
                } while (counter++ < nMaxTestCounter);
                if (res != BaseTest.NO_ERROR)
                    return res;

                // Logged before slicing, so the raw output is on record even if the Substring
                // calls below throw.
                Logger.LogMessage(LogGroup, methodName, string.Format("EMMC data from phone is {0}", commandOutput), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                string EXCSD_DATA = string.Empty;
                string Firmware_Version_DATA = string.Empty;

                // Same reversal as in the first class: the pieces from 508 to 522 are joined in
                // reverse, with the 508 piece at positions 14-15. Output shorter than 524
                // characters throws and is reported as UnhandledExceptionError.
                EXCSD_DATA = commandOutput.Substring(522, 2) + commandOutput.Substring(520, 2) + commandOutput.Substring(518, 2) + commandOutput.Substring(516, 2) + commandOutput.Substring(514, 2) + commandOutput.Substring(512, 2) + commandOutput.Substring(510, 2) + commandOutput.Substring(508, 2);
                Firmware_Version_DATA = EXCSD_DATA.Substring(14, 2);

                Logger.LogMessage(LogGroup, methodName, string.Format("EXCSD data is {0}, FWV data is {1}", EXCSD_DATA, Firmware_Version_DATA), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Both branches only log: res keeps the NO_ERROR left by the retry loop, so the
                // value found here does not change the returned code.
                if (Firmware_Version_DATA.ToUpper() == "AF")
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Approved Micron firmware"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);


                }
                else
                {
                    var logData = string.Format("Unapproved Micron firmware {0}", Firmware_Version_DATA);
                    Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                }

            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var logData = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logData, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message is kept in the parametric data; the stack trace goes
                // to the log alone.
                parametricdata.ErrorMessage = e.Message;
                res = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every exit, including the early return after a failed retry loop.
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return res;
        }
    }
}
