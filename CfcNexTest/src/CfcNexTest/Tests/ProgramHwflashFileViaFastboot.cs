/*
 * Applies a hardware flash script to the device over fastboot. Execute takes the flash package
 * file name and optional path from the order info and copies or locates the package's flash XML,
 * falling back to flashfile.xml in the same folder. It reads the first hwflash_file entry for a
 * file name and expected MD5, and checks that file against an MD5 cache shared by all instances.
 * It then asks the device for its product through fastboot getvar. For every device element in the
 * hwflash file whose name appears in that answer, it sends each step's var attribute as an OEM
 * command. PortNumber is set first so copy progress messages reach the right port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    ///<summary>
    ///<hr />
    ///<p class = "title">Details:</p>
    ///Programs the hwflash file into the device over fastboot.
    ///</summary>
    [Test(
        Code = "PGHFFB",
        Name = "PROGRAM_HWFLASH_FILE_FASTBOOT",
        Group = "CONFIGID",
        CqaGroup = "HWID",
        Description = "Programs the hwflash file into the device over fastboot"
    )]
    public class ProgramHwflashFileViaFastboot : BaseTest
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
        /// Set during construction, so the log group is this class's name.
        /// </summary>
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// <see cref="PortNumber"/>
        /// </summary>
        private int PortNumber { get; set; }

        #region AddtionalCopyFileHelperSupport
        /// <summary>
        /// <see cref="DisplyMessageFromCopyFileHelper(string)"/> for copying the flash file from a network path, if required
        /// </summary>
        /// <param name="message"></param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Progress is shown only when a handler is attached; with none, copy messages are
            // dropped without error.
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress.Invoke(PortNumber, message);
            }
        }
        #endregion
        /// <summary>
        /// Process-wide cache from file path to upper-case MD5 hex, shared by every instance and
        /// guarded by _genericlock. Entries are never removed, so a path hashed once keeps
        /// returning its first hash even if the file later changes.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();

        /// <summary>
        /// Returns the MD5 of the file at filepath as 32 upper-case hex digits, taken from the
        /// cache when the exact same path string was hashed before. Keys are case-sensitive, so
        /// "C:\pkg\hw.xml" and "c:\pkg\hw.xml" are separate entries.
        /// </summary>
        public static string ComputeMd5Hash(string filepath)
        {
            // This read takes the same lock as the add.
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(filepath))
                {
                    return computedmd5hash[filepath];
                }
            }

            // Hashing runs outside the lock, so other callers are not held while a file is read.
            // Two threads may hash the same path at once, and the second result is then not added.
            MD5 md5Hash = MD5.Create();
            byte[] bytes = File.ReadAllBytes(filepath);
            // BitConverter yields pairs such as "0A-FF-..." in upper case; removing the dashes
            // leaves 32 characters.
            string hash = BitConverter.ToString(md5Hash.ComputeHash(bytes)).Replace("-", "");

            try
            {
                lock(_genericlock)
                {
                    // Checked again under the lock because another thread may have added the same
                    // path since the first check.
                    if (!computedmd5hash.ContainsKey(filepath))
                    {
                        computedmd5hash.Add(filepath, hash);
                    }
                }                
            }
            catch (Exception)
            {
            }

            return hash;
        }
        /// <summary>
        /// Static, so this one lock covers the static cache for every instance; it is initialized
        /// with the class before ComputeMd5Hash can use it.
        /// </summary>
        private static readonly object _genericlock = new object();

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string cSharpMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, cSharpMethod, @"enter...", System.Diagnostics.TraceEventType.Information);

            int exitCode = (int)CfcNexTestErrorCodes.Success;

            testcommandclass testcommand = new testcommandclass();

            string cfcPackageDirPath = string.Empty;
            string filename = string.Empty;
            string MD5string = string.Empty;
            string DeviceName = string.Empty;
            string XMLFilePath = string.Empty;
            string SendValues = string.Empty;

            // Stored before the copy below so that DisplyMessageFromCopyFileHelper reports
            // progress against this port.
            this.PortNumber = portNumber;

            {
                string cfcPackageRootPath = string.Empty;

                try
                {   
                    //get FlashFile_Path (filepath, directory, file or UNC share) and flash_file_name (name of the xml file) from orderinfo
                    exitCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                                                                                        "FLASHFILE_NAME",
                                                                                        false,
                                                                                        CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing,
                                                                                        ref parametricdata,
                                                                                        out filename);
                    
                    // A missing FLASHFILE_NAME ends the test with the lookup's own error code.
                    if (exitCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        return exitCode;
                    }

                    string cfcPackageStepsRelativePath = string.Empty;
                    // FLASHFILE_PATH is optional. TryGetValue leaves the out value null when the
                    // key is absent, and the check below then uses the file name alone.
                    CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out cfcPackageStepsRelativePath);

                    //check all paths for existence

                    //validate the flashfile_path exists
                    //  create path to flash xml file  
                    cfcPackageRootPath = filename;

                    if (!string.IsNullOrEmpty(cfcPackageStepsRelativePath))
                    {
                        // With FLASHFILE_PATH "D:\pkg" and name "flash.xml" the source becomes
                        // "D:\pkg\flash.xml".
                        cfcPackageRootPath = cfcPackageStepsRelativePath + "\\" + filename;
                    }

                    //check for the existence of the flash xml file
                    string localFlashPackagePath = string.Empty;
                    string localBaseDirectory = string.Empty;
                    // CopyFileFrom resolves the source, copying it locally when required, and
                    // hands back the local path. If it reports failure or the returned path does
                    // not exist, the code falls back to flashfile.xml in the same directory.
                    if (!CopyFileHelper.CopyFileFrom(cfcPackageRootPath, Logger,new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out localFlashPackagePath, out localBaseDirectory) || !File.Exists(localFlashPackagePath))
                    {
                        string szLog2 = string.Format("XML file {0} does not exist, checking default filename {1}", localFlashPackagePath, "flashfile.xml");
                        Logger.LogMessage(LogGroup, cSharpMethod, szLog2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        // Equivalent to Substring(0, LastIndexOf("\\")). For "C:\pkg\flash.xml"
                        // the index is 6, so the directory is "C:\pkg". A path with no backslash
                        // gives -1, Substring throws, and the run ends as UnknownException.
                        cfcPackageDirPath = localFlashPackagePath.Substring(0, localFlashPackagePath.Length - (localFlashPackagePath.Length - localFlashPackagePath.LastIndexOf("\\")));

                        localFlashPackagePath = cfcPackageDirPath + "\\" + "flashfile.xml";

                        if (!File.Exists(localFlashPackagePath))
                        {
                            // Neither the named file nor the default exists, so
                            // FlashFileMissingInPackages is returned with the default path in the
                            // message.
                            exitCode = (int)CfcNexTestErrorCodes.FlashFileMissingInPackages;

                            szLog2 = string.Format("Flash file {0} does not exist", localFlashPackagePath);
                            Logger.LogMessage(LogGroup, cSharpMethod, szLog2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = szLog2;
                            return exitCode;
                        }

                    }

                    // Recomputed from whichever XML was chosen, so the hwflash file is looked up
                    // beside the flash XML actually loaded.
                    cfcPackageDirPath = localFlashPackagePath.Substring(0, localFlashPackagePath.LastIndexOf("\\"));

                    var xmlDoc = XDocument.Load(localFlashPackagePath);
                    MD5string = string.Empty;
                    filename = string.Empty;
                    //navigate descendants; find "hwflash_file" elements
                    foreach (var element in xmlDoc.Descendants("hwflash_file"))
                    {
                        // Only the first hwflash_file element is used, since the loop breaks after
                        // reading its attributes. A missing filename or MD5 attribute makes .Value
                        // throw, which ends the run as UnknownException.
                        if (element.Name.ToString().Equals("hwflash_file", StringComparison.InvariantCultureIgnoreCase))
                        {
                            filename = element.Attribute("filename").Value;
                            MD5string = element.Attribute("MD5").Value;
                            break;
                        }                        
                    }
                    // No hwflash_file element, or one with an empty filename or MD5, is reported
                    // as HWFLASHFilenameMismatch with the enum name as the message.
                    if(string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(MD5string))
                    {
                        Logger.LogMessage(LogGroup, cSharpMethod, string.Format("cannot find \"hwflash_file\" xml item in flashfile XML"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        exitCode = (int)CfcNexTestErrorCodes.HWFLASHFilenameMismatch;
                        parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), exitCode);
                        return exitCode;
                    }

                    if (File.Exists(cfcPackageDirPath + "\\" + filename))
                    {
                        // Goes through the static cache, so repeated runs with the same package
                        // path do not read the file again.
                        string calculatedMD5Value = ComputeMd5Hash(cfcPackageDirPath + "\\" + filename);

                        // Compared case-insensitively: the computed hash is upper-case, while the
                        // MD5 attribute may be written in either case.
                        if (!calculatedMD5Value.ToLower().Equals(MD5string.ToLower()))
                        {
                            Logger.LogMessage(LogGroup, cSharpMethod, string.Format("file MD5 {0} does not match calculated MD5 {1}", MD5string.ToLower(), calculatedMD5Value.ToLower()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            exitCode = (int)CfcNexTestErrorCodes.HWFLASHChecksumMismatch;
                            parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), exitCode);
                            return exitCode;
                        }
                        XMLFilePath = cfcPackageDirPath + "\\" + filename;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, cSharpMethod, string.Format("file {0} does not exist in flashfile package", cfcPackageDirPath + "\\" + filename), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // A missing hwflash file reuses the HWIDConfigurationFileMissingInPackages
                        // code.
                        exitCode = (int)CfcNexTestErrorCodes.HWIDConfigurationFileMissingInPackages;
                        parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), exitCode);
                        return exitCode;
                    }

                    // The expected MD5 is recorded as the component version, and only after it has
                    // matched the file.
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "HWFLASH_MD5", MD5string);

                    //send the getvar command
                    SendValues = string.Empty;
                    FastBootGetvarApi FastBootGetVarCommand = new FastBootGetvarApi();

                    FastBootGetVarCommand.UpdateFrom(this);
                    // The device's product value decides below which device sections of the
                    // hwflash file apply.
                    FastBootGetVarCommand.GetvarElement = "product";

                    exitCode = FastBootGetVarCommand.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (exitCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        string szLog = $@"failed sending fastboot command ""getvar {String.Format(@"hw {0}", FastBootGetVarCommand.GetvarElement)}""";
                        Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = szLog;                                               
                        return exitCode;
                    }

                    // The product text is kept for matching. The hwflash file at XMLFilePath is
                    // then loaded as XML, and every device element, at any depth, is examined.
                    SendValues = FastBootGetVarCommand.GetvarResponse;

                    //read the declarations from the xml
                    xmlDoc = XDocument.Load(XMLFilePath);

                    //navigate descendants; find "device" elements
                    var deviceElements = xmlDoc.Descendants("device");

                    DeviceName = string.Empty;
                    FastBootOEM FastBootOEMVarCommand = new FastBootOEM();
                    string hwelementName = string.Empty;

                    // One OEM command object, set up once from this test, is reused for every
                    // step; only OemCommand changes between sends.
                    FastBootOEMVarCommand.UpdateFrom(this);
                    foreach (var deviceelement in deviceElements)
                    {                                          
                        // Each device element must have a name attribute, or .Value throws and the
                        // run ends as UnknownException.
                        DeviceName = deviceelement.Attribute("name").Value;

                        // Case-insensitive substring match: product "abc_x" selects device names
                        // "ABC" and "abc_x", so several device elements can apply, and each one's
                        // steps are sent in turn. If none match, nothing is sent and the result
                        // stays Success.
                        if (!SendValues.ToUpper().Contains(DeviceName.ToUpper()))
                        {
                            continue;
                        }                                             
                            
                        {
                            foreach (var ele in deviceelement.Descendants("step"))
                            {                                  
                                // The step's var attribute is the whole OEM command text, and
                                // steps go out in document order.
                                hwelementName = ele.Attribute("var").Value;
                                    
                                FastBootOEMVarCommand.OemCommand = String.Format(@"{0}", hwelementName);
                                    
                                exitCode = FastBootOEMVarCommand.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                                    
                                // The first failing step ends the test with its code, and steps
                                // and devices after it are skipped.
                                if (exitCode != (int)CfcNexTestErrorCodes.Success)
                                {
                                    string szLog = $@"failed sending fastboot command ""oem {String.Format(@"hw {0} {1}", DeviceName, hwelementName)}"", with return value {exitCode}";
                                    Logger.LogMessage(LogGroup, cSharpMethod, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                                        
                                    parametricdata.ErrorMessage = szLog;                                        
                                    return exitCode;
                                }
                            }                                
                        }
                    }
                }
                catch (TestCommandException e)
                {
                    parametricdata.ErrorMessage = e.Message;
                    // Test command failures from getvar or any OEM step map to the generic
                    // TestCommandException code.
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

                    // Covers file-copy, XML, hashing and attribute errors raised anywhere above.
                    exitCode = (int)CfcNexTestErrorCodes.UnknownException;
                }
                finally
                {
                    // log this function
                    Logger.LogMessage(LogGroup, cSharpMethod, @"exit...", System.Diagnostics.TraceEventType.Information);
                }
            }

            // Success when the hash matched and every selected step succeeded; early returns
            // inside the try still log "exit..." through the finally block.
            return exitCode;
        }
    }
}
