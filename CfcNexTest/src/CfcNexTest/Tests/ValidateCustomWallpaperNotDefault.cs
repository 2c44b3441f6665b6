/*
 * Checks that the wallpaper file on a device is not the stock one. It asks the device, over the
 * network test-command channel, for the SHA-1 of the file at DefaultSystemWallPaper and fails if
 * that hash equals the configured DefaultWallPaperSHA1. Execute stores the port and then calls
 * GetSha1, which runs two commands in order on the same testcommand object. The first is a search
 * for the file name, whose reply must report exactly one file; the second is a hash request, whose
 * reply carries a count, the 40-hex-digit hash and the echoed file name. Each failed step becomes
 * an int code returned to the caller, with a short reason placed in parametricdata.ErrorMessage.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using PnPDeviceManagement;
    using testcommand = testcommandsharp.testcommandclass;
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// Class ValidateCustomWallpaperNotDefault.
    /// </summary>
    [Test(Code = "VCWPND", Name = "VALIDATE_CUSTOM_WALLPAPER_NOT_DEFAULT", Group = "FASTBOOT", CqaGroup = "Reflash",
        Description = "compares md5 system wallpaper to default wallpaper md5")]
    public class ValidateCustomWallpaperNotDefault : BaseTest
    {
        private const int TestSuccessfulCode = 0;
        /// <summary>
        /// Starting value of returnCode in both methods; every path assigns a real code before it
        /// returns.
        /// </summary>
        private const int DefaultReturnCode = -7739998;
        /// <summary>
        /// Returned by either method when it catches an exception, for example a parse failure on a
        /// short device reply.
        /// </summary>
        private const int GeneralUnknownErrorCode = -7739999;
        /// <summary>
        /// Returned by GetSha1 for any failed command or unexpected reply; Execute passes it on
        /// unchanged.
        /// </summary>
        private const int UtilityCommandErrorCode = -7739664;
        /// <summary>
        /// Returned by Execute when the device hash equals DefaultWallPaperSHA1, meaning the stock
        /// wallpaper is still in place.
        /// </summary>
        private const int WallPaperSha1MatchErrorCode = -7739506;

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
            // The field initializer runs while this class's constructor runs, so the current
            // method's declaring type is this class and the group is its class name.
            get { return this.loggroup; }
        }

        /// <summary>
        /// Device path whose hash Execute requests; GetSha1 sends it as-is and expects the reply to
        /// echo it back.
        /// </summary>
        [TestParameter(DefaultValue = "/data/system/users/0/wallpaper", Description = "location of where android stores the default wallpaper")]
        public string DefaultSystemWallPaper { get; set; }

        /// <summary>
        /// Compared after lowercasing, so hex in either case matches; a null value throws in
        /// ToLower, and Execute turns that into GeneralUnknownErrorCode.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "sha1 of default wallpaper")]
        public string DefaultWallPaperSHA1 { get; set; }

        /// <summary>
        /// Set at the start of Execute so that progress messages carry the port under test.
        /// </summary>
        private int PortNumber { get; set; }

        #region "helpers"
        /// <summary>
        /// Two steps in fixed order: a search for filename, then a hash request whose reply must
        /// name that same file. Returns 0 with hashvalue set to the 40 hex digits. On a count or
        /// name mismatch in the second reply, hashvalue still holds the digits received even though
        /// an error code is returned.
        /// </summary>
        protected int GetSha1(int portNumber, testcommand testcommand, string filename, out string hashvalue, ref ParametricDataStruct parametricdata)
        {
            // Assigned first so that the out parameter is set on every return path, including the
            // catch.
            hashvalue = string.Empty;
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            var returnCode = DefaultReturnCode;
            try
            {
                // The search payload is the file name's hex text with a 00 byte added before and
                // after it.
                string sfilename = "00" + Conversion.AsciiStringToHexString(filename) + "00";
                testcommand.Build("008A", sfilename);
                returnCode = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnCode != TestSuccessfulCode)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("Search request for file, {0}, failed with return code {1}", this.DefaultSystemWallPaper, returnCode), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    // Stores the name of the CfcNexTestErrorCodes member with this value;
                    // Enum.GetName gives null when no member has it.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // The first 8 hex digits of the reply are read as a 4-byte count: 00000001 gives
                // 1. A reply shorter than 8 digits throws and reaches the catch below.
                int len = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                // Zero matches and several matches both fail here.
                if (len != 1)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("did not find the correct number of files: {0}", len), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // The second request is sent on the same testcommand with a fixed payload, and its
                // reply is the one parsed below.
                testcommand.Build("008A", "0100000001");
                returnCode = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returnCode != TestSuccessfulCode)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("request of hash values failed with return code {0}", returnCode), System.Diagnostics.TraceEventType.Error, false);
                    returnCode = UtilityCommandErrorCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }
                // Reply layout as parsed: digits 0–7 hold a count, 8–47 hold the 40 hex digits of
                // a 20-byte SHA-1, and 48 onward hold the file name as hex ASCII. A reply of
                // exactly 48 digits yields an empty name, which fails the check below; a shorter
                // reply throws.
                int count = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                hashvalue = testcommand.GetTestCommandDataStringHex().Substring(8, 40);
                var receivedFile = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(testcommand.GetTestCommandDataStringHex().Substring(48));
                // NUL characters are trimmed from both ends of the echoed name before it is
                // compared with the requested name, ordinally and ignoring case.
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
                // Any exception is logged with its stack trace, its message is copied into
                // parametricdata, and it is mapped to GeneralUnknownErrorCode.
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
        /// Forwards a progress message to the UpdateTestProgress callback, tagged with PortNumber;
        /// it does nothing when no callback is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        #region "test excute"
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            DefaultWallpaperSHA1Match = 4,
            DefaultWallpaperSHA1MisMatch = 5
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
                this.PortNumber = portNumber;
                string defaultSystemWallPaperAndroidSha1 = string.Empty;
                // A failing GetSha1 has already filled parametricdata.ErrorMessage, so its code is
                // returned directly.
                returnCode = GetSha1(portNumber, testcommandsharp, DefaultSystemWallPaper, out defaultSystemWallPaperAndroidSha1, ref parametricdata);
                if (returnCode != TestSuccessfulCode)
                {
                    return returnCode;
                }

                // Both sides are lowercased before comparing. Equality means the device still has
                // the stock wallpaper, which is the failing case; any other hash passes.
                if (defaultSystemWallPaperAndroidSha1.ToLower().Equals(DefaultWallPaperSHA1.ToLower()))
                {
                    parametricdata.ErrorMessage = string.Format("Sha1 match, System wallpaper {0} has sha1 {1}, matches default wallpaper sha1 {2}", DefaultSystemWallPaper, defaultSystemWallPaperAndroidSha1, this.DefaultWallPaperSHA1);
                    Logger.LogMessage(this.LogGroup, methodName, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = WallPaperSha1MatchErrorCode;          
                }
                else
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("Sha1 mismatch, System wallpaper {0} has sha1 {1}, matches default wallpaper sha1 {2}", DefaultSystemWallPaper, defaultSystemWallPaperAndroidSha1, this.DefaultWallPaperSHA1), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    returnCode = TestSuccessfulCode;
                }

                return returnCode;
            }
            catch (Exception ex)
            {
                // Exceptions raised here, such as a null DefaultWallPaperSHA1, are logged and
                // reported as GeneralUnknownErrorCode.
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
