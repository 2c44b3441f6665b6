/*
 * Copies the HWID configuration XML from the download package to the phone and then sends a
 * follow-up test command over the network interface. Execute looks up the file's directory and
 * name in the download set and checks that the file exists and that its CRC-32 appears in its own
 * name. It records the name as a component version and writes the file's text to
 * TempHWIDFileLocation through FSACWriteFile. Finally it sends a raw command built from two fixed
 * codes. Each early return or caught exception leaves an error code for the caller.
 */
using System;
using System.IO;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    ///<summary>
    ///<hr />
    ///<p class = "title">Details:</p>
    ///Programs the HWID file into the device over P2K.
    ///</summary>
    [Test(
        Code = "PGHWID",
        Name = "PROGRAM_HWID_CONFIG_FILE_P2K",
        Group = "CONFIGID",
        CqaGroup = "HWID",
        Description = "Programs the HWID file into the device over P2K"
    )]
    [DownloadSet(
        CategoryName = "HWID_CONFIG_FILE",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE
    )]
    public class ProgramHWIDConfigFileP2K : BaseTest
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
        /// Initialized in the constructor, so DeclaringType is this class and log entries are
        /// grouped under its name.
        /// </summary>
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Device-side path handed to FSACWriteFile as the file's location on the phone; the
        /// attribute supplies the default path.
        /// </summary>
        [TestParameter(DefaultValue = "/data/local/tmp/hw_config.xml", Description = "temporary HWID File location")]
        public string TempHWIDFileLocation { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string cSharpMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, cSharpMethod, @"enter...", System.Diagnostics.TraceEventType.Information);

            int exitCode = (int)CfcNexTestErrorCodes.Success;
           
            // A separate command object from the testcommandsharp argument: the file write uses
            // the argument, while the final raw command is built and sent on this local instance.
            testcommandclass testcommand = new testcommandclass();

            string cfcPackageDirPath = string.Empty;
            string HWIDFilename = string.Empty;
            string CalculatedCrc32 = string.Empty;
            string fileContents = string.Empty;
            try
            {
                //get HWID_CONFIG_FILE info from downloadset
                exitCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_CONFIG_FILE",
                                                                        "FILE_PATH",
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                                                                        ref parametricdata,
                                                                        out cfcPackageDirPath);
                                      
                // A lookup failure is returned unchanged as the test result, and the file name is
                // not read when the directory lookup fails.
                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return exitCode;
                }

                // Same download-set row, FILE_NAME column; the path and the name are later joined
                // with a single backslash.
                exitCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_CONFIG_FILE",
                                                                        "FILE_NAME",
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                                                                        ref parametricdata,
                                                                        out HWIDFilename);
                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return exitCode;
                }

                //check for the existence of the hwid xml file
                if (File.Exists(string.Format(@"{0}\{1}", cfcPackageDirPath, HWIDFilename)))
                {
                    // The checksum is computed over the whole file, opened from the package
                    // directory.
                    Crc32 CalculatedCrc32Algorithm = new Crc32();
                    CalculatedCrc32Algorithm.Initialize();
                    CalculatedCrc32Algorithm.ComputeHash(File.OpenRead(string.Format(@"{0}\{1}", cfcPackageDirPath, HWIDFilename)));
                    // Formatted as exactly eight upper-case hex digits with zero padding, so a CRC
                    // of 0x00ABC123 becomes "00ABC123" and never "ABC123".
                    CalculatedCrc32 = CalculatedCrc32Algorithm.CrcValue.ToString("X8").ToUpper();

                    // The file name carries the expected checksum. A file named
                    // "hw_config_1a2b3c4d.xml" upper-cases to a name containing "1A2B3C4D", so it
                    // passes when its CRC is 0x1A2B3C4D. Any file whose name lacks its own CRC
                    // text fails as corrupted.
                    if (!HWIDFilename.ToUpper().Contains(CalculatedCrc32))
                    {
                        exitCode = (int)CfcNexTestErrorCodes.HWIDConfigurationFileChecksumMismatch;
                        string szLog1 = string.Format("HWID XML file {0} is corrupted", (cfcPackageDirPath + "\\" + HWIDFilename));
                        Logger.LogMessage(LogGroup, cSharpMethod, szLog1, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = szLog1;
                        return exitCode;
                    }
                }
                else
                {
                    // A missing file yields HWIDConfigurationFileMissingInPackages rather than the
                    // checksum error, and the message names the full path that was tried.
                    exitCode = (int)CfcNexTestErrorCodes.HWIDConfigurationFileMissingInPackages;
                    string szLog1 = string.Format("HWID XML file {0} does not exist", (cfcPackageDirPath + "\\" + HWIDFilename));
                    Logger.LogMessage(LogGroup, cSharpMethod, szLog1, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = szLog1;
                    return exitCode;
                }

                // Reached only after the file exists and its checksum matches, so HWID_FILENAME is
                // recorded only for a checked file. Its text is then read whole, converted from
                // ASCII to a hex string and written to the phone by FSACWriteFile using the
                // testcommandsharp argument.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "HWID_FILENAME", HWIDFilename);

                //send hw_config XML file to the device where it will be used

                //read the entire file
                fileContents = File.ReadAllText(cfcPackageDirPath + "\\" + HWIDFilename);

                //send the command to create the file on the phone
                exitCode = new FSACWriteFile()
                {
                    filepath = TempHWIDFileLocation,
                    filecontent = Conversion.AsciiStringToHexString(fileContents)
                }.Execute(testname, portNumber, testcommandsharp, ref parametricdata);     

                // A failed write stops the test before the raw command is sent. Otherwise the
                // command built from "0108" and "02" goes over the NETWORK interface with the base
                // class's write and read timeouts, and its return value becomes the test result.
                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                {
                    return exitCode;
                }
              
                //build the command
                testcommand.Build("0108", "02");
                
                //send it and get response
                exitCode = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // Test command failures from the file write or the final command are reported as
                // the generic TestCommandException code.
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

                // Any other failure, such as an unreadable package file, maps to UnknownException,
                // with the exception message kept in parametricdata.
                exitCode = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // log this function
                Logger.LogMessage(LogGroup, cSharpMethod, @"exit...", System.Diagnostics.TraceEventType.Information);
            }
            // Every return inside the try, the early ones included, still passes through the
            // finally block, so "exit..." is logged once per call.
            return exitCode;
        }
    }
}
