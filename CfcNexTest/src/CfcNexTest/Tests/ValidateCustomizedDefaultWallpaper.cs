/*
 * Checks that the wallpaper the device is using is the default one named in the unit's
 * personalization data. Execute reads the PERSONALIZED_FILE path from the unit data and copies
 * that XML locally. It then loads the file of the same name in a log subfolder beside the copy and
 * takes the first wallpaper file element that carries a default attribute. That element's file
 * name and md5 select an entry in the built-in availablewallpapers table. GetSha1 queries the
 * device over the network test-command channel: first to confirm the file exists under
 * /customize/wallpaper, then to read the hash of DefaultSystemWallPaper, which must equal the
 * entry's AndroidSHA1 within three attempts. Results go back as an int code plus parametricdata's
 * ErrorMessage and ResultReading.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Pritatro.DraleBex.Conversions;

	using CfcNexTest.DataAccess;
    using PnPDeviceManagement;
    using testcommand = testcommandsharp.testcommandclass;

    /// <summary>
    /// Class ValidateCustomizedDefaultWallpaper.
    /// </summary>
    [Test(Code = "VCDWLP", Name = "VALIDATE_CUSTOM_DEFAULT_WALLPAPER", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "compares md5 of default wallpaper in system to customize partition")]
    [UnitDataSet(FieldName = "PERSONALIZED_FILE", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing)]
    public class ValidateCustomizedDefaultWallpaper : BaseTest
    {
        private const int TestSuccessfulCode = 0;
        /// <summary>
        /// Starting value of returnCode in both methods; every path that returns assigns a code
        /// first.
        /// </summary>
        private const int DefaultReturnCode = -7739998;
        /// <summary>
        /// Returned when either method catches an exception, for example a missing md5 attribute or
        /// a reply too short to parse.
        /// </summary>
        private const int GeneralUnknownErrorCode = -7739999;
        /// <summary>
        /// Returned by GetSha1 for a failed command or an unexpected count or file name in a reply.
        /// </summary>
        private const int UtilityCommandErrorCode = -7739664;
        /// <summary>
        /// Returned when CopyFileFrom reports failure or the local copy it names does not exist.
        /// </summary>
        private const int XmlFileNotFoundErrorCode = -7739586;
        /// <summary>
        /// Returned when the log counterpart of the copied XML is absent.
        /// </summary>
        private const int SwCompilerInputFileMissingErrorCode = -7739524;
        /// <summary>
        /// Returned when the default wallpaper's file name and md5 pair has no entry in
        /// availablewallpapers.
        /// </summary>
        private const int WallPaperNotAvailableErrorCode = -7739523;
        /// <summary>
        /// Left in returnCode after all three hash comparisons in Execute mismatch.
        /// </summary>
        private const int WallPaperMismatchErrorCode = -7739522;

        /// <summary>
        /// The log group
        /// </summary>
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets the log group.
        /// </summary>
        /// <value>The log group.</value>
        private string LogGroup
        {
            // The field initializer runs as part of this class's constructor, so the group is this
            // class's name even in a derived test.
            get { return this.loggroup; }
        }

        /// <summary>
        /// Device path whose hash must equal the chosen table entry's AndroidSHA1; it is re-read on
        /// each retry.
        /// </summary>
        [TestParameter(DefaultValue = "/data/system/users/0/wallpaper", Description = "location of where android stores the default wallpaper")]
        public string DefaultSystemWallPaper { get; set; }

        /// <summary>
        /// Set by Execute before the file copy, because the copy's progress callback,
        /// DisplyMessageFromCopyFileHelper, reads it.
        /// </summary>
        private int PortNumber { get; set; }

        #region "CxdWallPaper"
        /// <summary>
        /// One known wallpaper. CxdFileName and CxdMD5 identify it as listed in the XML, and
        /// AndroidSHA1 is the hash the device must report for DefaultSystemWallPaper when this
        /// wallpaper is the default.
        /// </summary>
        private class CxdWallPaper
        {
            public string CxdFileName { get; set; }
            public string CxdMD5 { get; set; }
            public string CxdSHA1 { get; set; }
            public string AndroidSHA1 { get; set; }
        }
        
        /// <summary>
        /// Lookup table for Execute. A row matches only when both its file name and its MD5 equal
        /// the XML's, compared case-insensitively, and List.Find returns the first such row. A
        /// default wallpaper with no row fails with WallPaperNotAvailableErrorCode, so each new
        /// wallpaper needs a row here.
        /// </summary>
        private readonly System.Collections.Generic.List<CxdWallPaper> availablewallpapers = new System.Collections.Generic.List<CxdWallPaper>
        {
            new CxdWallPaper { CxdFileName = "82PA00000033.jpg", CxdMD5 = "c3573089ea5308fec8cc3b82a4741908", CxdSHA1 = "ece3a5a0d6937ed9f7fb2d0684dbcac17a93025f", AndroidSHA1 = "00507beaff1275e5594888aa268b4a042502a4bb" },
            new CxdWallPaper { CxdFileName = "82PA00000034.jpg", CxdMD5 = "eae85bf123a74c4ad8a5ffd1a80b2d2d", CxdSHA1 = "327103ff98f95293328e8fbe5979d889c36171a9", AndroidSHA1 = "d2fe2090f8e9c47864dbb3f76fc83014727adbe9" },
            new CxdWallPaper { CxdFileName = "82PA00000035.jpg", CxdMD5 = "cf36d9e691d23722191318f81f6b7f86", CxdSHA1 = "1fa53bcd6eac0dec524aa7e80d4757d8a612e05c", AndroidSHA1 = "3ae95b2da7f730c5d85b260074ac6dbb205a1bc5" },
            new CxdWallPaper { CxdFileName = "82PA00000036.jpg", CxdMD5 = "54c8183a2329bc645eb1d1e265f005f1", CxdSHA1 = "6b567338f9308ba7c0f154ccdb053f78e931db5f", AndroidSHA1 = "6c1077def814404da1e5ad676e696f4667ec2ec7" },
            new CxdWallPaper { CxdFileName = "82PA00000037.jpg", CxdMD5 = "3ed2957b3a925d191f3066bbe445a5aa", CxdSHA1 = "2a4cdc3cbdf60124cd9280c32da55f0c8e758c2d", AndroidSHA1 = "e6c43a497a63e0637dcb6e01a719a6d07d4b4605" },

            new CxdWallPaper { CxdFileName = "82PA00000038.jpg", CxdMD5 = "40be57425c3519789d7b0981d6a5fa1d", CxdSHA1 = "9b60c41801164f4cfec49247d9e3038f4efcf11b", AndroidSHA1 = "166e89896ec8c70f4c04d9239938624d8f281718" },
            new CxdWallPaper { CxdFileName = "82PA00000039.jpg", CxdMD5 = "3178793fb4cad842d476df972108c8e2", CxdSHA1 = "b2f0d5f7b0baeaa51d5c4919d1eef6e121b1828c", AndroidSHA1 = "8e9276ed8979c474ccea1bb159ed8aaf852d8d52" },
            new CxdWallPaper { CxdFileName = "82PA00000040.jpg", CxdMD5 = "1b2ce847345e300fe1d18085abc2e195", CxdSHA1 = "089900a33cc3be0cdbce5b81b60495b3a737db61", AndroidSHA1 = "7a003233516645f1f9304a3b0a27729daa1c07b9" },
            new CxdWallPaper { CxdFileName = "82PA00000041.jpg", CxdMD5 = "db5d4b9611464f9851936314cb706e63", CxdSHA1 = "45e9d9d26e42634e495759f74e73ffb1b2405826", AndroidSHA1 = "a7f6282d3b7a985290dcd53f49637ca79feb2daa" },
            new CxdWallPaper { CxdFileName = "82PA00000042.jpg", CxdMD5 = "5a4554fd7c43c9ef5d0d7ca1ad5e5554", CxdSHA1 = "b3d6fc7b9c0f6c6550806813933a485d8eda7093", AndroidSHA1 = "a471de00e705e6bd6a2056b3e98069c9582427c2" },

            new CxdWallPaper { CxdFileName = "82PA00000043.jpg", CxdMD5 = "a80ca678b1b5bef6179f8f94177f9c93", CxdSHA1 = "47a4b3b60c1f621c463a5ced74f5ef83a068a37a", AndroidSHA1 = "50c0c5a3643a5a907e92c1302bd899368ee4bd15" },
            new CxdWallPaper { CxdFileName = "82PA00000044.jpg", CxdMD5 = "67e3f96baa400c3d43a1fbf854648d01", CxdSHA1 = "3259fc6b0f2b39fd339e78775339c9d276550c72", AndroidSHA1 = "738f78f24bea222066ac74a429a988c9513dd5c8" },
            new CxdWallPaper { CxdFileName = "82PA00000045.jpg", CxdMD5 = "2b4d280ff62390a3fa73741574d2f123", CxdSHA1 = "8642d9ec464206cf508ad3c7426fbad7e710cf79", AndroidSHA1 = "27d9a4365c5645e4529da0337d20355ba6016826" },
            new CxdWallPaper { CxdFileName = "82PA00000046.jpg", CxdMD5 = "db51b3a2e3668175cc6fb8915d1ee2ba", CxdSHA1 = "b5c54d8b3929bee35ee086ee7a84d9f0fa1b44bc", AndroidSHA1 = "59098c3738d10c4119eb796b71b9c2d42f662859" },

            new CxdWallPaper { CxdFileName = "82PA00000047.jpg", CxdMD5 = "27febc2ea53a8619de01240d3f355262", CxdSHA1 = "ec0c1c5b9d692de6af04e006b4f3e6e512e81686", AndroidSHA1 = "642f6e8c8154bc5973c6bcab5dd6f770cb638f62" },
            new CxdWallPaper { CxdFileName = "82PA00000048.jpg", CxdMD5 = "355fe734cd1005c15910069bb2728062", CxdSHA1 = "8fd9df0d41af60d1f623ce3a9f823163993d39fb", AndroidSHA1 = "ba14ff959c3353e200585111a905d635adb17766" },
        };
        #endregion

        #region "helpers"
        /// <summary>
        /// Runs a device search for filename and then a hash request, and accepts the hash only if
        /// both replies report exactly one file and the second echoes the same name. Returns 0 with
        /// the 40 hex digits in hashvalue. When the count or name check fails, hashvalue keeps the
        /// digits already read.
        /// </summary>
        protected int GetSha1(int portNumber, testcommand testcommand, string filename, out string hashvalue, ref ParametricDataStruct parametricdata)
        {
            // Set before anything else so that the out parameter has a value on every return,
            // including after an exception.
            hashvalue = string.Empty;
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            var returnCode = DefaultReturnCode;
            try
            {
                // The file name's hex text is wrapped in a 00 byte on each side to form the search
                // payload.
                string sfilename = "00" + Conversion.AsciiStringToHexString(filename) + "00";
                testcommand.Build("008A", sfilename);
                returnCode = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnCode != TestSuccessfulCode)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("Search request for file, {0}, failed with return code {1}", this.DefaultSystemWallPaper, returnCode), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    // Enum.GetName yields the member name for this value, or null if
                    // CfcNexTestErrorCodes has no such member.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // The leading 8 hex digits are parsed as the number of files found, so 00000001
                // reads as 1. A shorter reply throws and is handled by the catch.
                int len = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                if (len != 1)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("did not find the correct number of files: {0}", len), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // The hash request uses a fixed payload on the same testcommand object; only its
                // reply is parsed from here on.
                testcommand.Build("008A", "0100000001");
                returnCode = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnCode != TestSuccessfulCode)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("request of hash values failed with return code {0}", returnCode), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // Digits 0–7 are a count, 8–47 are the 20-byte hash as 40 hex digits, and the rest
                // is the echoed name in hex ASCII. Substring throws if the reply has fewer than 48
                // digits, and an exactly 48-digit reply gives an empty name that fails the check
                // below.
                int count = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                hashvalue = testcommand.GetTestCommandDataStringHex().Substring(8, 40);
                var receivedFile = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(testcommand.GetTestCommandDataStringHex().Substring(48));
                // The echoed name loses NUL padding at both ends and is compared ordinally,
                // ignoring case; a count other than 1 fails as well.
                if ((count != 1) || !receivedFile.Trim('\0').Equals(filename, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("request contained incorrect count or file: {0}, {1}", count, receivedFile), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                returnCode = TestSuccessfulCode;
                Logger.LogMessage(this.LogGroup, methodName, string.Format("for filename: {0}, hash value received is: {1}", filename.Trim('\0'), hashvalue), System.Diagnostics.TraceEventType.Information, false);
                return returnCode;
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace, its message is stored in
                // parametricdata, and it becomes GeneralUnknownErrorCode.
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var errormessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = GeneralUnknownErrorCode;
                return returnCode;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
        #endregion

        /// <summary>
        /// Forwards CopyFileHelper progress text to UpdateTestProgress with the stored PortNumber,
        /// and is silent when no callback is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
			if (UpdateTestProgress != null)
			{
				UpdateTestProgress(PortNumber, message);
			}
		}

        #region "test excute"

        /// <summary>
        /// Values that Execute writes into parametricdata.ResultReading: 4 for a wallpaper element
        /// without a default attribute, 5 after a hash mismatch.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            DefaultCustomWallPaperNotSet = 4,
            DefaultCustomWallPaperMismatch = 5
        }


        /// <summary>
        /// Executes the specified port number.
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametricdata.</param>
        /// <returns>System.Int32.</returns>
        public override int Execute(string testname, int portNumber, testcommand testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = DefaultReturnCode;
            try
            {
                // Set first so that it is already in effect on every return path, including early
                // failures.
                HasVariableResultReading = true;
                this.PortNumber = portNumber;
                string xmlfilepath = string.Empty;
                // Reads the PERSONALIZED_FILE field of the current unit data into xmlfilepath; any
                // nonzero result is returned unchanged.
                returnCode = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "PERSONALIZED_FILE", CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing, ref parametricdata, out xmlfilepath);
                
                if (returnCode != TestSuccessfulCode)
                {
                    return returnCode;
                }
                
                // copy the xml file onto local client
                string restultContent = string.Empty;
                // Filled by CopyFileFrom together with restultContent, the local path of the copy
                // that the rest of Execute works from.
                string errorMessage = string.Empty;
                // get the locally fetched file
                if (!CopyFileHelper.CopyFileFrom(xmlfilepath, Logger, DisplyMessageFromCopyFileHelper, out restultContent, out errorMessage) || (!File.Exists(restultContent)))
                {
                    // The message names the local path, which may be empty when the copy itself
                    // reported failure.
                    var error = string.Format("XML file {0} does not exist", restultContent);
                    Logger.LogMessage(this.LogGroup, methodName, error, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = XmlFileNotFoundErrorCode;
                    parametricdata.ErrorMessage = error;
                    return returnCode;
                }
                // Path.Combine with the "log\\" prefix maps, for example, D:\copy\customize.xml to
                // D:\copy\log\customize.xml.
                FileInfo customizeXmlFileInfo = new FileInfo(restultContent);
                // take the input xml file used by sw compiler
                // /data/misc/customize/chs/reflash/flash/reference/customize.xml 
                // to
                //  /data/misc/customize/chs/reflash/flash/reference/log/customize.xml
                string swcompilerOutputXmlFile = Path.Combine(customizeXmlFileInfo.Directory.FullName, "log\\" + customizeXmlFileInfo.Name);
                
                if (!File.Exists(swcompilerOutputXmlFile))
                {
                    var error = string.Format("SW Compiler Input XML file {0} does not exist", swcompilerOutputXmlFile);
                    Logger.LogMessage(this.LogGroup, methodName, error, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = SwCompilerInputFileMissingErrorCode;
                    parametricdata.ErrorMessage = error;
                    return returnCode;
                }  
                // Only elements at /personalization/dp/wallpaper/file are considered. An empty
                // selection skips the loop, so Execute returns the 0 left by the unit-data read
                // with ResultReading untouched.
                var xdoc = XDocument.Load(swcompilerOutputXmlFile);
                var files = from p in xdoc.XPathSelectElements("/personalization/dp/wallpaper/file")
                            select p;

                foreach (var filenode in files)
                {
                    // Only the presence of a default attribute is tested, not its value. The break
                    // after the retry loop means that only the first such element is checked.
                    if (filenode.Attributes("default").Count() > 0)
                    {
                        // Attribute returns null when md5 is missing, so .Value throws and the
                        // catch reports GeneralUnknownErrorCode.
                        var md5 = filenode.Attribute("md5").Value;
                        var fullfilepath = filenode.Value.ToString();
                        FileInfo fileinfo = new FileInfo(fullfilepath);
                        // Only the file name of the XML's path is kept and placed under
                        // /customize/wallpaper/; for example, a/b/pic.jpg becomes
                        // /customize/wallpaper/pic.jpg.
                        string customWallPaper = @"/customize/wallpaper/" + fileinfo.Name;
                        string customWallPaperAndroidSha1 = string.Empty;
                        // A nonzero code, for example when the device search does not find exactly
                        // one file at customWallPaper, ends the test here.
                        returnCode = GetSha1(portNumber, testcommandsharp, customWallPaper, out customWallPaperAndroidSha1, ref parametricdata);
                        if (returnCode != TestSuccessfulCode)
                        {
                            return returnCode;
                        }
                        // Matches on both file name and md5, each lowercased, so the same name
                        // with a different md5 is treated as unknown.
                        CxdWallPaper matchingcxdwallpaper = this.availablewallpapers.Find(aw => aw.CxdFileName.ToLower().Equals(fileinfo.Name.ToLower()) && aw.CxdMD5.ToLower().Equals(md5.ToLower()));
                        if (matchingcxdwallpaper == null)
                        {
                            parametricdata.ErrorMessage = string.Format("Unable to find available wallpaper {0} with md5 {1}", fileinfo.Name.ToLower(), md5.ToLower());
                            Logger.LogMessage(this.LogGroup, methodName, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            returnCode = WallPaperNotAvailableErrorCode;
                            return returnCode;
                        }
                        string defaultSystemWallPaperAndroidSha1 = string.Empty;
                        // Up to three reads of the system wallpaper hash. A mismatch records
                        // reading 5 and WallPaperMismatchErrorCode, waits 2000 ms and tries again;
                        // the first match sets 0 and leaves the loop. Three mismatches end with
                        // the mismatch code after three waits, about 6 s in total.
                        for (int i = 0; i < 3; i++)
                        {
                            // A GetSha1 failure returns immediately with no further attempts; only
                            // hash mismatches are retried.
                            returnCode = GetSha1(portNumber, testcommandsharp, this.DefaultSystemWallPaper, out defaultSystemWallPaperAndroidSha1, ref parametricdata);
                            if (returnCode != TestSuccessfulCode)
                            {
                                return returnCode;
                            }

                            // Both hashes are lowercased, so device output in either hex case
                            // compares equal to the table value.
                            if (!defaultSystemWallPaperAndroidSha1.ToLower().Equals(matchingcxdwallpaper.AndroidSHA1.ToLower()))
                            {
                                parametricdata.ErrorMessage = string.Format("Attempt # {0} Sha1 mismatch, System wallpaper {1} has sha1 {2}, custom wallpaper {3} has sha1 {4}",i, DefaultSystemWallPaper, defaultSystemWallPaperAndroidSha1, customWallPaper, matchingcxdwallpaper.AndroidSHA1);
                                Logger.LogMessage(this.LogGroup, methodName, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ResultReading = (double)PreConditionEnum.DefaultCustomWallPaperMismatch;
                                returnCode = WallPaperMismatchErrorCode;
                                System.Threading.Thread.Sleep(2000);
                            }
                            else
                            {
                                Logger.LogMessage(this.LogGroup, methodName, string.Format("Sha1 match, system wallpaper {0} and custom wallpaper {1}", DefaultSystemWallPaper, customWallPaper), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                returnCode = TestSuccessfulCode;
                            }
                            if (returnCode == TestSuccessfulCode)
                                break;
                        }

                        // Leaves the foreach, so wallpaper elements after the first default one
                        // are never examined.
                        break;

                    }
                    else
                    {
                        // Runs for each element without a default attribute that comes before any
                        // default one. It sets reading 4 and a pass code, and a later default
                        // element replaces that pass code with its own result.
                        parametricdata.ResultReading = (double)PreConditionEnum.DefaultCustomWallPaperNotSet;
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("no default wallpaper found in SWCompiler input file {0}", swcompilerOutputXmlFile), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        returnCode = TestSuccessfulCode;
                    }
                }
                return returnCode;
            }
            catch (Exception ex)
            {
                // Exceptions from the XML load, a missing attribute or a device reply are logged
                // and reported as GeneralUnknownErrorCode.
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var errormessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                
                returnCode = GeneralUnknownErrorCode;
                return returnCode;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        #endregion
    }
}
