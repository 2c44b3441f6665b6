/*
 * Checks the UFS_FIRMWARE_IMAGE row of the download set, requiring a VERSION starting with FV= and
 * a non-empty COMMENT. It then runs the inherited fastboot Execute and passes only when the stored
 * reading equals FASTBOOT_OEM_09FF43FD_RETURNED_NORMALUFS_CODE. A separate static helper computes
 * an uppercase hex MD5 of a file and caches it by file name for all instances, guarded by a shared
 * lock. Each failure maps to its own error code, and exceptions become codes instead of
 * propagating.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using System.Security.Cryptography;
using System.IO;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBFUD", Name = "FASTBOOT_FLASH_USERDATA",
          Group = "FASTBOOT",
          CqaGroup = "Reflash",
          Description = "uses fastboot to flash userdata based on size"
          )]
    public class FastBootFlashUserDataBySize : Fastboot
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        private int PortNumber { get; set; }
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        /// <summary>
        /// Shared by all instances and keyed by the file-name string exactly as passed, so one file
        /// reached through two different path strings is hashed twice. A file changed on disk after
        /// its first hash keeps returning the cached value.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        private static readonly object _genericlock = new object();

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// The cache check and the hashing run outside the lock, so two callers can hash the same
        /// file at once; the locked re-check keeps the first stored result. Example: bytes AB 01
        /// give BitConverter text AB-01, returned as AB01.
        /// </summary>
        public static string ComputeMd5Hash(string filename)
        {
            if (computedmd5hash.ContainsKey(filename))
            {
                return computedmd5hash[filename];
            }

            byte[] file = File.ReadAllBytes(filename);
            string hash = BitConverter.ToString(MD5.Create().ComputeHash(file)).Replace("-", "");
            try
            {
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(filename))
                    {
                        computedmd5hash.Add(filename, hash);
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception while storing is ignored, and the freshly computed hash is returned
            // anyway.
            return hash;
        }
        /// <summary>
        /// Checks the UFS_FIRMWARE_IMAGE version and comment of the download set, runs the base fastboot test
        /// and fails when the phone does not return the normal UFS result
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Stored in the inherited _MyPortNumber before any check, so it is set even when a
            // check below returns early.
            _MyPortNumber = portNumber;
            string methodNameForLogging = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodNameForLogging, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starting value only; every path below replaces it, and the TestCommandException
            // catch sets this same code again.
            int errorcode = (int)CfcNexTestErrorCodes.FastBootFlashUserDataBySizeNotAWinner;
            string category = "CATEGORY";
            string tag = "UFS_FIRMWARE_IMAGE";
            string versionkeyword = "VERSION";
            string commentkeyword = "COMMENT";
            string MinimumUfsFirmwareImageVersion = string.Empty;
            string Results = string.Empty;

            try
            {
                // Reads VERSION from the row whose CATEGORY is UFS_FIRMWARE_IMAGE, and any code
                // other than Success is returned unchanged.
                errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, tag, versionkeyword,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE,
                        ref parametricdata,
                        out MinimumUfsFirmwareImageVersion);
                if (errorcode != (int)CfcNexTestErrorCodes.Success)
                {
                    return errorcode;
                }

                // The value is uppercased before the prefix test, so fv=12 and FV=12 both pass
                // while 12 or an empty value fails with FastbootInvalidUfsFirmwareVersion.
                if (string.IsNullOrEmpty(MinimumUfsFirmwareImageVersion) || !MinimumUfsFirmwareImageVersion.ToUpper().StartsWith("FV="))
                {
                    string message = string.Format("UFS_FIRMWARE_IMAGE VERSION field {0} is not valid", MinimumUfsFirmwareImageVersion);
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, methodNameForLogging, message, TraceEventType.Error, AddTimeToLogMessage);
                    errorcode = (int)CfcNexTestErrorCodes.FastbootInvalidUfsFirmwareVersion;
                    return errorcode;
                }

                errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, tag, commentkeyword,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE,
                        ref parametricdata,
                        out Results);
                if (errorcode != (int)CfcNexTestErrorCodes.Success)
                {
                    return errorcode;
                }

                // COMMENT only has to be non-empty, and an empty value reuses the firmware-version
                // error code.
                if (string.IsNullOrEmpty(Results))
                {
                    string message = string.Format("UFS_FIRMWARE_IMAGE COMMENT field {0} is not valid", Results);
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, methodNameForLogging, message, TraceEventType.Error, AddTimeToLogMessage);
                    errorcode = (int)CfcNexTestErrorCodes.FastbootInvalidUfsFirmwareVersion;
                    return errorcode;
                }


                // The base fastboot run starts only after both download-set fields pass, and a
                // nonzero result from it is returned as is.
                errorcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (errorcode != 0)
                {
                    return errorcode;
                }

                // A zero base result is not enough: the ResultReading left in parametricdata must
                // equal the normal-UFS code.
                if (parametricdata.ResultReading != (int)CfcNexTestErrorCodes.FASTBOOT_OEM_09FF43FD_RETURNED_NORMALUFS_CODE)
                {
                    string message = "FastbootCheckMinimumUfsFirmwareVersion : Phone valueis less than business system value";
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, methodNameForLogging, message, TraceEventType.Error, AddTimeToLogMessage);
                    errorcode = (int)CfcNexTestErrorCodes.FastbootPhoneValueLessThanBusinessSystem;
                    return errorcode;
                }

            }
            catch (testcommandsharp.TestCommandException err)
            {
                // Command-layer exceptions give the not-a-winner code with their message, while
                // any other exception becomes ExceptionRaised.
                parametricdata.ErrorMessage = err.Message;
                errorcode = (int)CfcNexTestErrorCodes.FastBootFlashUserDataBySizeNotAWinner;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", err.ErrorCode, err.Message, err.StackTrace);
                Logger.LogMessage(LogGroup, methodNameForLogging, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception err)
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", err.Message, err.StackTrace);
                Logger.LogMessage(LogGroup, methodNameForLogging, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = err.Message;
                errorcode = (int)CfcNexTestErrorCodes.ExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return errorcode;
        }
    }
}
