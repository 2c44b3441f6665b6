/*
 * Sends every name/value pair from the HWID configuration XML to the device as fastboot OEM
 * commands. Execute finds the package directory and file name in the download set and rejects the
 * file if it is missing or its CRC-32 does not appear in its name. It records the name as a
 * component version, loads the XML and issues one "hw name value" OEM command per string element,
 * in document order. The first failing command ends the run with that command's error code;
 * exceptions become TestCommandException or UnknownException codes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    ///<summary>
    ///<hr />
    ///<p class = "title">Details:</p>
    ///Programs the HWID file into the device over fastboot.
    ///</summary>
    [Test(
        Code = "PGHWFB",
        Name = "PROGRAM_HWID_CONFIG_FILE_FASTBOOT",
        Group = "CONFIGID",
        CqaGroup = "HWID",
        Description = "Programs the HWID file into the device over fastboot"
    )]
    [DownloadSet(
        CategoryName = "HWID_CONFIG_FILE",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE
    )]
    public class ProgramHWIDConfigFileViaFastboot : BaseTest
    {
        /// <summary>
        /// Enum <see cref="PreConditionEnum"/> for <see cref="PreCondition"/>
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            /// <summary>
            /// <see cref="TestStatus.Passed"/> <b></b>
            /// </summary>
            TestPassed = (int)TestStatus.Passed,
            /// <summary>
            /// <see cref="TestStatus.Skipped"/> <b></b>
            /// </summary>
            TestSkipped = (int)TestStatus.Skipped
        }

        /// <summary>
        /// Getter to LogGroup
        /// </summary>
        private string LogGroup => loggroup;
        /// <summary>
        /// Set during construction, giving this class's name as the log group.
        /// </summary>
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
       
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            // Always "Execute"; used as the function label in every log entry of this run.
            string cSharpMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, cSharpMethod, @"enter...", System.Diagnostics.TraceEventType.Information);

            int exitCode = (int)CfcNexTestErrorCodes.Success;

            testcommandclass testcommand = new testcommandclass();

            string cfcPackageDirPath = string.Empty;
            string filename = string.Empty;
            string CalculatedCrc32 = string.Empty;
            string elementName = string.Empty;
            string elementValue = string.Empty;

            try
            {
                //get HWID_CONFIG_FILE info from downloadset
                exitCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_CONFIG_FILE",
                                                                                                "FILE_PATH",
                                                                                                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                                                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                                                                                                ref parametricdata,
                                                                                                out cfcPackageDirPath);

                // Download-set lookup errors are passed straight back as the test result.
                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return exitCode;
                }

                exitCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_CONFIG_FILE",
                                                                                                "FILE_NAME",
                                                                                                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                                                CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                                                                                                ref parametricdata,
                                                                                                out filename);
                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return exitCode;
                }

                //check for the existence of the hwid xml file
                if (File.Exists(string.Format(@"{0}\{1}", cfcPackageDirPath, filename)))
                {
                    // CRC-32 over the entire package file, later compared against the text of the
                    // file name.
                    Pritatro.DraleBex.Conversions.Crc32 CalculatedCrc32Algorithm = new Pritatro.DraleBex.Conversions.Crc32();
                    CalculatedCrc32Algorithm.Initialize();
                    CalculatedCrc32Algorithm.ComputeHash(File.OpenRead(string.Format(@"{0}\{1}", cfcPackageDirPath, filename)));
                    // X8 pads to eight hex digits, so a CRC of 0x0000F00D becomes "0000F00D", and
                    // the name must contain all eight characters.
                    CalculatedCrc32 = CalculatedCrc32Algorithm.CrcValue.ToString("X8").ToUpper();

                    // Case-insensitive because the name is upper-cased. For that CRC,
                    // "hwid_0000f00d.xml" passes and "hwid.xml" fails with
                    // HWIDConfigurationFileChecksumMismatch.
                    if (!filename.ToUpper().Contains(CalculatedCrc32))
                    {
                        exitCode = (int)CfcNexTestErrorCodes.HWIDConfigurationFileChecksumMismatch;
                        string szLog1 = string.Format("HWID XML file {0} is corrupted", (cfcPackageDirPath + "\\" + filename));
                        Logger.LogMessage(LogGroup, cSharpMethod, szLog1, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = szLog1;
                        return exitCode;
                    }
                }
                else
                {
                    exitCode = (int)CfcNexTestErrorCodes.HWIDConfigurationFileMissingInPackages;
                    string szLog1 = string.Format("HWID XML file {0} does not exist", (cfcPackageDirPath + "\\" + filename));
                    Logger.LogMessage(LogGroup, cSharpMethod, szLog1, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = szLog1;
                    return exitCode;
                }

                // Recorded only for a file that passed the checksum. The file is then parsed with
                // XDocument, and every element named "string" anywhere in the tree becomes one
                // command, whatever its nesting depth.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "HWID_FILENAME", filename);

                //read the declarations from the xml
                var xmlDoc = XDocument.Load(string.Format(@"{0}\{1}", cfcPackageDirPath, filename));

                //navigate descendants; find "string" elements
                var feedbackFromXML = xmlDoc.Descendants("string");

                // With no string elements in the file nothing is sent, and Execute returns the
                // Success left by the earlier checks.
                elementName = string.Empty;
                elementValue = string.Empty;

                foreach (var ele in feedbackFromXML)
                {
                    // Each string element must carry a name attribute. Attribute returns null when
                    // it is absent, so .Value throws NullReferenceException and the run ends as
                    // UnknownException.
                    elementName = ele.Attribute("name").Value;
                    // Value is the element's concatenated text content, placed into the command
                    // text as is, without trimming.
                    elementValue = ele.Value;

                    // A fresh command object per element, set up from this test by UpdateFrom
                    // before its OEM text is assigned.
                    FastBootOEM FastBootOEMVarCommand = new FastBootOEM();

                    FastBootOEMVarCommand.UpdateFrom(this);
                    // For an element <string name="foo">bar</string> the command text is "hw foo
                    // bar".
                    FastBootOEMVarCommand.OemCommand = String.Format(@"hw {0} {1}", elementName, elementValue);

                    exitCode = FastBootOEMVarCommand.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                    // The loop stops at the first failing element, so later elements are never
                    // sent and earlier ones have already gone to the device.
                    if (exitCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        // The logged text repeats the exact OEM command, so the failing name/value
                        // pair can be identified.
                        string szLog = $@"failed sending fastboot command ""oem {String.Format(@"hw {0} {1}", elementName, elementValue)}"", with return value {exitCode}";
                        Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = szLog;
                        return exitCode;
                    }
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A TestCommandException from any step, the OEM commands included, becomes the
                // generic TestCommandException code.
                exitCode = (int)CfcNexTestErrorCodes.TestCommandException;

                string szLog = $@"TestCommandException ErrorCode {e.ErrorCode}, Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                string szLog = $@"Exception raised";
                Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                szLog = $@"Exception Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;

                // XML parse errors and missing name attributes end here as UnknownException.
                exitCode = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // log this function
                Logger.LogMessage(LogGroup, cSharpMethod, @"exit...", System.Diagnostics.TraceEventType.Information);
            }

            // Success only when every string element was sent without error; early returns skip
            // this line but still run the finally block.
            return exitCode;
        }
    }
}
