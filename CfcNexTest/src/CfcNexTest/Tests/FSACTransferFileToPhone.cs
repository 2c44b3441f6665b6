using PnPDeviceManagement;
using System;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Copies a file named in the download set to PhoneFileLocation. The file's MD5 must match the
    /// download set's VERSION column first, and the actual write is done by FSACWriteFile.
    /// </summary>
    [Test(Code = "FSACTF", Name = "FSAC_TRANSFER_FILE_TO_PHONE", Group = "PATCH", CqaGroup = "Patches", Description = "test to write a file to the phone via fsac")]
    public class FSACTransferFileToPhone : BaseTest
    {
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Download Set column 
        /// </summary>
        [TestParameter(DefaultValue = "FSAC_FILE", Description = "Download set item containing file path, name, and MD5")]
        public string DownloadSetItem { get; set; }

        /// <summary>
        /// File location on the phone to write the file to
        /// </summary>
        [TestParameter(DefaultValue = "/persist/factory/regulatory/regulatory_info.png",
                       Description = "File location on phone to write file to")]
        public string PhoneFileLocation { get; set; }

        /// <summary>
        /// Pre-test conditions that occur after the test has run(use when you NEED a certain condition to be true for the data to be valid).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// The limit met code
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Test skipped
            /// </summary>
            TestSkipped = 3
        }

        #region Private Members
        private int PortNumber { get; set; }

        /// <summary>
        /// A cache of MD5 results keyed by local file path, shared by every instance and port. An
        /// entry is never removed, so a file changed on disk after its first hash keeps its old
        /// hash.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();

        /// <summary>
        /// Guards adding to the shared cache when several ports hash at the same time.
        /// </summary>
        private static readonly Object _genericlock = new Object();

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Private Methods

        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Progress messages go out only if a handler is attached.
            if (UpdateTestProgress != null) { UpdateTestProgress(PortNumber, message); }
        }

        /// <summary>
        /// Computes MD5 Hash
        /// </summary>
        /// <param name="filename">Name of file</param>
        /// <returns>MD5 hash of the file as a hex string</returns>
        public static string ComputeMd5Hash(string filename)
        {
            // Looked up under the same lock that covers the add.
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(filename))
                {
                    return computedmd5hash[filename];
                }
            }

            // Reads the whole file into memory before hashing, so very large files need that much
            // memory.
            byte[] fbytes = File.ReadAllBytes(filename);

            MD5 md5 = MD5.Create();

            // Formats the digest as 32 uppercase hex characters with no dashes. The caller
            // compares it without regard to case.
            var md5hash = BitConverter.ToString(md5.ComputeHash(fbytes)).Replace("-", "");

            try
            {
                // The key is checked again under the lock because another thread may have added
                // the same file since the first check. Both threads compute the same hash anyway.
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(filename))
                    {
                        computedmd5hash.Add(filename, md5hash);
                    }
                }
            }
            catch (Exception )
            {
            }

            return md5hash;
        }

        #endregion

        #endregion

        public FSACTransferFileToPhone()
        {

        }

        /// <summary>
        /// This test writes a file to phone
        /// </summary>
        /// <param name="testname">The unique test number of the test</param>
        /// <param name="portNumber">The USB port number the phone is plugged into.</param>
        /// <param name="testcommandsharp">The test command Object</param>
        /// <param name="parametricdata">The data structure that contains the passed in raw data and test passing limits.</param>
        /// <returns>a status code from CfcNexTestErrorCodes</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                              ref DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int rc = 0;

            string tcexmsg = string.Empty;

            string fileDirectory = string.Empty;

            string fileName = string.Empty;

            string md5hash = string.Empty;

            try
            {
                //get the file path, file name and MD5 of the requested download set item
                rc = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetItem,
                                           "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out fileDirectory);
                if (rc != 0) { return rc; }

                rc = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetItem,
                                           "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out fileName);
                if (rc != 0) { return rc; }

                rc = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetItem,
                                           "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                           CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out md5hash);
                if (rc != 0) { return rc; }

                if (File.Exists(fileDirectory + "\\" + fileName) == false)
                {
                    // Cant see it :(
                    rc = (int)CfcNexTestErrorCodes.SDtoFPCFtpLoCannotFindFile;
                    tcexmsg = string.Format("file {0} does not exist", fileDirectory + "\\" + fileName);
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName, tcexmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = tcexmsg;
                    return rc;
                }

                //Have to verify MD5...
                string md5Result = ComputeMd5Hash(fileDirectory + "\\" + fileName);

                // The comparison ignores case, so a download set value in either case matches the
                // computed hash.
                if (!(md5Result.ToLower().Equals(md5hash.ToLower())))
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("Calculated file MD5 {0} does not match expected MD5 {1}",
                                                                 md5Result.ToLower(), md5hash.ToLower()),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFileMd5Mismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                    return rc;
                }

                // The raw bytes are hex-encoded so FSACWriteFile can send them in packetsize
                // chunks.
                byte[] fbytes = File.ReadAllBytes(fileDirectory + "\\" + fileName); 
                var hexcontent = File.ReadAllText(fileDirectory + "\\" + fileName);

                FSACWriteFile testwritefile = new FSACWriteFile() { filepath = this.PhoneFileLocation, filecontent = Conversion.AsciiBytesToHexString(fbytes, fbytes.Length) };
                // The nested test's return code and parametricdata pass straight back. Write
                // failures keep FSACWriteFile's own error codes.
                rc = testwritefile.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != 0) { return rc; }

            }
            //exception paths log the TestCommandSharp.TestCommandException error code that can be looked up through the test command writer documentation
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                // Exceptions that escape here come from this test's own steps, because
                // FSACWriteFile catches its own exceptions.
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestCommand;
                tcexmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, tcexmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                string exmsg;

                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                 string.Format("Exception raised"),
                                                 TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                exmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestFramework;

            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return rc;
        }


    }

}
