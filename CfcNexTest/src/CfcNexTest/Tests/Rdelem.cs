/*
 * Defines seven BaseTest subclasses that read the FSG and software versions from a phone over the
 * network test-command interface and check them against expected values. The two reader classes
 * each send one command and decode the ASCII response into their Version property. The verify and
 * check classes each create a fresh reader, prepare it with UpdateFrom, run it with the same ref
 * parametricdata, and compare its Version with a business-system value (download set or order
 * info) or with a recipe parameter. Verify tests report a mismatch as a non-zero error code, while
 * check tests return 0 and report the outcome as a ResultReading taken from their
 * PreConditionEnum. Each Execute logs entry and exit through a finally block and turns unexpected
 * exceptions into UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the FSG version with an Rdelem command built from the configured SEEM location, and
    /// leaves the decoded text in Version. VerifyFsgVersionP2K and checkFsgVersionFromRecipeP2K run
    /// it as a nested step and read Version only after it returns 0.
    /// </summary>
    [Test(Code = "RFSGVR", Name = "READ_FSG_VERSION_P2K", Group ="VERSION", CqaGroup = "Cfc Verification", Description = "reads fsg version")]
    public class ReadFsgVersionP2K : BaseTest
    {
        /// <summary>
        /// The field initializer runs inside this class's constructor, so DeclaringType is this
        /// class and the log group is its name, e.g. "ReadFsgVersionP2K". Every class in this file
        /// repeats this pattern to get its own log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        /// <summary>
        /// Emptied at the start of each Execute and set only after a successful command. After a
        /// failed read it is therefore the empty string, not the previous run's value.
        /// </summary>
        public string Version { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns 0 on success. On failure it returns a CfcNexTestErrorCodes value and puts a
        /// message in parametricdata.ErrorMessage. Because parametricdata is passed by ref, a
        /// calling test sees that message in its own struct.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // GetCurrentMethod here yields "Execute", which is used as the method tag in every log
            // line below.
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retCode = 0;
            // Reset before the try so that any exit path, including an exception, leaves Version
            // empty unless the read completed.
            this.Version = string.Empty;
            global::testcommandsharp.Rdelem c = new global::testcommandsharp.Rdelem();

            try
            {
                // Build must precede Execute: it prepares the command for the given location, and
                // Execute then sends it on the port.
                c.Build(SetProductAttributes.FsgVersionSeemLocationInHex);

                // Sent over the NETWORK interface type with the write and read timeouts inherited
                // from BaseTest. A non-zero result is the raw test-command status.
                retCode = c.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (retCode != 0)
                {
                    // The raw status is logged here because it is overwritten on the next line and
                    // would otherwise be lost.
                    Logger.LogMessage(this.LogGroup, methodname, string.Format("read fsg version failed with test command return code {0}", retCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.ReadFsgVersionFailed;

                    // ErrorMessage receives the enum member name for retCode, such as
                    // ReadFsgVersionFailed, not the raw status.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    // Returning from inside try still runs the finally block, so the "exit..."
                    // line is logged on this path too.
                    return retCode;
                }

                // Only NUL characters are stripped, from both ends. For example, "R01.2\0\0"
                // becomes "R01.2", while spaces or other padding stay in Version.
                this.Version = c.GetTestCommandDataStringAscii(1).Trim(new char[] { '\0' });
            }
            catch (global::testcommandsharp.TestCommandException e)
            {
                // This clause must come before the general Exception clause. C# rejects a catch
                // that follows a more general one, and the specific clause keeps the command's
                // ErrorCode for the log.
                parametricdata.ErrorMessage = e.Message;

                // A command exception maps to the same code as a non-zero status, so callers
                // cannot tell the two failures apart by return value.
                retCode = (int)CfcNexTestErrorCodes.ReadFsgVersionFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                // Any other exception, such as one from building the command or decoding the
                // response, is reported as UnhandledExceptionError with the exception text as the
                // message.
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Compares the phone's FSG version with the FSG_VERSION column of the download set. The
    /// DownloadSet attribute names that column and the error code used when it is missing.
    /// </summary>
    [Test(Code = "VFSGVR", Name = "VERIFY_FSG_VERSION_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the fsg version")]
    [DownloadSet(CategoryName = "FSG_VERSION", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION)]
    public class VerifyFsgVersionP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retCode = 0;
            // A separate reader instance does the phone access. UpdateFrom(this) is called before
            // its Execute so that the nested test is prepared from this one.
            ReadFsgVersionP2K rfv = new ReadFsgVersionP2K();
            rfv.UpdateFrom(this);

            // These three names select the download-set entry, and fsgString is also reused as the
            // component name recorded on the unit data below.
            string categoryName = "CATEGORY";
            string fsgString = "FSG_VERSION";
            string visibleName = "VERSION";
            string downloadSetValue = string.Empty;

            try
            {
                // get fsg download set
                retCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, categoryName, fsgString, visibleName,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION,
                    ref parametricdata, out downloadSetValue);

                // A non-zero lookup result is returned unchanged. GetDownloadSetData received
                // parametricdata by ref, so any error message it set stays in place for the
                // caller.
                if (retCode != 0)
                {
                    return retCode;
                }

                // Trimming only when the value is non-empty avoids calling Trim on null. A null
                // value stays null and then fails the comparison below.
                if(!string.IsNullOrEmpty(downloadSetValue))
                {
                    downloadSetValue = downloadSetValue.Trim();
                }

                // The expected version is recorded on the unit data before the phone is read, so
                // it is stored even if the read fails afterwards.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, fsgString, downloadSetValue);

                // read fsg version from the phone
                retCode = rfv.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // The reader's own error code and ErrorMessage pass straight through, so a read
                // failure is reported as ReadFsgVersionFailed, not as a mismatch.
                if (retCode != 0)
                {
                    return retCode;
                }

                Logger.LogMessage(this.LogGroup, methodname, string.Format("fsg version from phone is {0}", rfv.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Ordinal, case-insensitive comparison: phone "ab12" equals download-set "AB12".
                // If downloadSetValue is null, Equals returns false and the path becomes a
                // mismatch.
                if (!rfv.Version.Equals(downloadSetValue, StringComparison.OrdinalIgnoreCase))
                {
                    var message = string.Format("business system fsg version value <{0}> does not match phone value <{1}>", downloadSetValue, rfv.Version);
                    Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // A mismatch fails the test through the return code, and the full message,
                    // with both values, goes to ErrorMessage.
                    retCode = (int)CfcNexTestErrorCodes.FsgVersionMismatch;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    // Resets retCode explicitly, although every path that reaches here already
                    // holds 0 from the reader.
                    retCode = 0;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                // Exceptions from the lookup, the component recording or the comparison end here.
                // Exceptions inside the nested reader are caught there and arrive as its return
                // code instead.
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Compares the phone's FSG version with the FsgVersion recipe parameter and reports same or
    /// different as a reading, not as an error code.
    /// </summary>
    [Test(Code = "CFSGVR", Name = "CHECK_FSG_VERSION_FROM_RECIPE_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "checks the fsg version from a hardcoded value from the recipe")]
    public class checkFsgVersionFromRecipeP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }


        /// <summary>
        /// With the empty default, only a phone version that trims to the empty string reads as
        /// same.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "FSG version to check against")]
        public string FsgVersion { get; set; }

        /// <summary>
        /// same (1) and different (2) are written to ResultReading as doubles. TestPassed and
        /// TestSkipped keep the values used by the other classes.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            same = 1,
            different = 2
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);


            int retCode = 0;
            ReadFsgVersionP2K rfv = new ReadFsgVersionP2K();
            rfv.UpdateFrom(this);

            // Captured before the read, so the expected value is fixed for the whole run.
            var valuetocheckagainst = this.FsgVersion;

            try
            {
                // read fsg version from the phone
                retCode = rfv.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (retCode != 0)
                {
                    return retCode;
                }


                Logger.LogMessage(this.LogGroup, methodname, string.Format("fsg version from phone is {0}", rfv.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Ordinal, case-insensitive comparison. A null FsgVersion makes Equals return
                // false, so the reading is different.
                if (!rfv.Version.Equals(valuetocheckagainst, StringComparison.OrdinalIgnoreCase))
                {
                    var message = string.Format("Recipe fsg version value <{0}> does not match phone value <{1}>", valuetocheckagainst, rfv.Version);
                    Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // For example, phone "X1" against recipe "X2" gives ResultReading 2.0. The
                    // test still returns 0, so any decision on the outcome rests on the reading.
                    parametricdata.ResultReading = (double)PreConditionEnum.different;
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.same;
                }

                // Both outcomes return 0. A mismatch shows only in ResultReading and in the error
                // log line.
                retCode = 0;
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Reads the software version and compares it with the SwVersion recipe parameter using the
    /// method chosen in SwVersionCheckAlgorithm. The outcome is written to ResultReading and the
    /// return code is 0 unless the read or the comparison throws.
    /// </summary>
    [Test(Code = "CKSWVR", Name = "CHECK_SW_VERSION_FROM_RECIPE_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "checks the sw version from a hardcoded value from the recipe")]
    public class CheckSwVersionFromRecipeP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }


        /// <summary>
        /// An empty value matches under StartsWith, EndsWith and Substring, because every string
        /// starts with, ends with and contains the empty string.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "SW version to check against")]
        public string SwVersion { get; set; }

        /// <summary>
        /// Selects which branch of the if chain below runs. The default is Exact.
        /// </summary>
        [TestParameter(DefaultValue = "Exact", Description = "how to compare SW version ex exact or substring")]
        public SWVersionCheckType SwVersionCheckAlgorithm { get; set; }
        public enum SWVersionCheckType
        {
            Exact,
            Substring,
            StartsWith,
            EndsWith,
            EqualOrLessThan,
            EqualOrGreaterThan
        }


        /// <summary>
        /// Readings are same 1, different 2, equalorgreater 4 and equalorless 5. Every failed
        /// comparison, whatever the algorithm, reads 2.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            same = 1,
            different = 2,
            equalorgreater = 4,
            equalorless = 5
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);


            int retCode = 0;
            // The same reader class used by the verify tests, prepared from this instance with
            // UpdateFrom before it runs.
            ReadSwVersionP2K rsv = new ReadSwVersionP2K();
            rsv.UpdateFrom(this);

            try
            {
                // read sw version from the phone
                rsv.Option = "FFFF";
                // Option is assigned just before Execute, so the reader sends "FFFF" whatever
                // value UpdateFrom left in it.
                retCode = rsv.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (retCode != 0)
                {
                    return retCode;
                }


                Logger.LogMessage(this.LogGroup, methodname, string.Format("sw version from phone is {0}", rsv.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // The branches are tested one after another. A SwVersionCheckType value that
                // matches none of them, e.g. one cast from an out-of-range integer, leaves
                // ResultReading untouched and returns 0.
                if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.Exact))
                {
                    // Ordinal, case-insensitive equality, as in the FSG checks. A null SwVersion
                    // gives different.
                    if (!rsv.Version.Equals(this.SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        var message = string.Format("Phone sw version value <{0}> does not match Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.same;
                    }
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.StartsWith))
                {
                    // Phone "ABC123" with recipe "abc" reads same (1), and with recipe "123" reads
                    // different (2). A null SwVersion makes StartsWith throw, which ends in the
                    // catch block.
                    if (!rsv.Version.StartsWith(this.SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        var message = string.Format("Phone sw version value <{0}> does not start with Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.same;
                    }
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.EndsWith))
                {
                    // Phone "ABC123" with recipe "123" reads same. The comparison is ordinal and
                    // ignores case.
                    if (!rsv.Version.EndsWith(this.SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        var message = string.Format("Phone sw version value <{0}> does not end with Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.same;
                    }
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.Substring))
                {
                    // Unlike the other branches, this lowercases both strings with the current
                    // culture and then uses Contains. A null SwVersion throws
                    // NullReferenceException here and ends as UnhandledExceptionError.
                    if (!rsv.Version.ToLower().Contains(this.SwVersion.ToLower()))
                    {
                        var message = string.Format("Phone sw version value <{0}> does not contain Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.same;
                    }
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.EqualOrLessThan))
                {
                    // Despite the name, this branch reports equalorless when the phone version
                    // sorts at or below the recipe value. Digit runs are compared by numeric value
                    // and other characters ignoring case, so "v10" sorts after "v9".
                    if (CfcTestUtilities.CompareVersionText(rsv.Version, this.SwVersion) <= 0)
                    {
                        var message = string.Format("Phone sw version value <{0}> less than Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // The equalorless reading is 5. The message is logged at Error level even
                        // on this branch.
                        parametricdata.ResultReading = (double)PreConditionEnum.equalorless;
                    }
                    else
                    {
                        // A phone version that sorts above the recipe value falls here and reads
                        // different (2), the same code as an Exact mismatch.
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.EqualOrGreaterThan))
                {
                    // Ordering as above. The phone value "b2" against the recipe value "a9"
                    // compares > 0, so the reading is equalorgreater even though 2 < 9.
                    // Only when the phone value sorts lower is the reading different.
                    if (CfcTestUtilities.CompareVersionText(rsv.Version, this.SwVersion) >= 0)
                    {
                        var message = string.Format("Phone sw version value <{0}> less/equal than Recipe value <{1}>", rsv.Version, this.SwVersion);
                        Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // The equalorgreater reading is 4.
                        parametricdata.ResultReading = (double)PreConditionEnum.equalorgreater;
                    }
                    else
                    {
                        parametricdata.ResultReading = (double)PreConditionEnum.different;
                    }
                }

                // Reached after any branch, so every comparison outcome returns 0.
                retCode = 0;
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Reads the software version with a test command built from a fixed code and the Option
    /// parameter. The decoded text goes to Version and the hex form to VersionInHex, and the
    /// version can also be recorded on the unit data as PREFLASH_SWVERSION.
    /// </summary>
    [Test(Code = "RSWVER", Name = "READ_SW_VERSION_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "reads sw version of sw components")]
    public class ReadSwVersionP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }


        /// <summary>
        /// Passed as the second argument to Build. The tests in this file that run this reader set
        /// it to "FFFF" themselves before calling Execute.
        /// </summary>
        [TestParameter(DefaultValue = "FFFF", Description = "option to use with version test command")]
        public string Option { get; set; }

        /// <summary>
        /// A string flag. Only a value that lowercases to "yes" (for example "Yes" or "YES") turns
        /// on the pre-flash recording below.
        /// </summary>
        [TestParameter(DefaultValue = "no", Description = "indicates whether sw version is before flashing")]
        public string VersionReadBeforeFlash
        {
            get { return this._versionreadbeforeflash; }
            set { this._versionreadbeforeflash = value; }
        }
        /// <summary>
        /// The backing field starts as "no", so a new instance does not record the pre-flash
        /// version unless the parameter is set.
        /// </summary>
        private string _versionreadbeforeflash = "no";

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Emptied at the start of each Execute and set only after a successful command.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Taken from the command's hex data string, and assigned only on the success path.
        /// </summary>
        public string VersionInHex { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retCode = 0;
            this.Version = string.Empty;
            global::testcommandsharp.testcommandclass c = new global::testcommandsharp.testcommandclass();


            try
            {
                // The command is built with a fixed code and this instance's Option, then sent by
                // the Execute call below.
                c.Build("0039", Option);

                retCode = c.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A non-zero status is logged, then replaced by ReadSWVersionFailed, and the enum
                // name of that code becomes the ErrorMessage.
                if (retCode != 0)
                {
                    Logger.LogMessage(this.LogGroup, methodname, string.Format("read sw version failed with test command return code {0}", retCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.ReadSWVersionFailed;


                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // Trim() removes leading and trailing white space, e.g. " 1.0.5 " becomes "1.0.5".
                // This differs from the FSG reader, which strips only NUL characters.
                this.Version = c.GetTestCommandDataStringAscii(1).Trim();
                VersionInHex = c.TestCommandDataStringHex;
                // Called on the property value. A null VersionReadBeforeFlash would throw here,
                // and the general catch would report UnhandledExceptionError after Version has
                // already been set.
                if (VersionReadBeforeFlash.ToLower().Equals("yes"))
                {
                    // Records the version read before flashing under its own component name, so it
                    // is stored next to the other component versions.
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PREFLASH_SWVERSION", this.Version);
                }
            }
            catch (global::testcommandsharp.TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;

                // Command exceptions map to the same code as a non-zero status. Only the log line
                // keeps the command's ErrorCode and stack trace.
                retCode = (int)CfcNexTestErrorCodes.ReadSWVersionFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                // Any other exception becomes UnhandledExceptionError with the exception text as
                // the message.
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;


            }

            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Compares the phone's software version with the SWVERSION order-info value. On a match it
    /// reports a checksum of the expected version as the reading, and on a mismatch it fails with
    /// FirmwareMismatch.
    /// </summary>
    [Test(Code = "VSWVER", Name = "VERIFY_SW_VERSION_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the sw version")]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class VerifySwVersionP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        /// <summary>
        /// When true, the last character of both the phone and the order-info version is dropped
        /// before comparing.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "remove the modem suffix (the last character of the version string)")]
        public bool IgnoreModemSuffix { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retCode = 0;
            ReadSwVersionP2K rsv = new ReadSwVersionP2K();
            rsv.UpdateFrom(this);

            // Used both as the order-info tag to look up and as the component name recorded on the
            // unit data.
            string orderInfoName = "SWVERSION";
            string businessSoftwareComponent = string.Empty;

            try
            {
                // get sw version from order info
                retCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoName, false,
                    CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing, ref parametricdata, out businessSoftwareComponent);
                // A missing or empty order-info value returns the lookup's error code unchanged,
                // with its message already in the ref parametricdata.
                if (retCode != 0)
                {
                    return retCode;
                }

                // The expected version is recorded before the phone is read, so it is kept even if
                // the read then fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, orderInfoName, businessSoftwareComponent);

                // read sw version from the phone
                rsv.Option = "FFFF";
                // Option is forced to "FFFF" right before the nested read. A non-zero result
                // passes the reader's code and message through unchanged.
                retCode = rsv.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (retCode != 0)
                {
                    return retCode;
                }

                Logger.LogMessage(this.LogGroup, methodname, string.Format("sw version from phone is {0}", rsv.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Full comparison, ordinal and ignoring case, used only when the suffix is not
                // ignored. Both IgnoreModemSuffix cases that match fall to the final else.
                if (!IgnoreModemSuffix && !rsv.Version.Equals(businessSoftwareComponent, StringComparison.OrdinalIgnoreCase))
                {

                    var message = string.Format("business system firmware value <{0}> does not match phone value <{1}>", businessSoftwareComponent, rsv.Version);
                    Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.FirmwareMismatch;
                    parametricdata.ErrorMessage = message;
                }
                else if (IgnoreModemSuffix && !rsv.Version.Substring(0, rsv.Version.Length - 1).Equals(businessSoftwareComponent.Substring(0, businessSoftwareComponent.Length - 1), StringComparison.OrdinalIgnoreCase))
                {
                    // Each string loses its last character before the comparison. For example,
                    // phone "ABC12X" and order info "abc12Y" both become "abc12", so they match.
                    // An empty version makes Substring(0, -1) throw, which ends as
                    // UnhandledExceptionError.
                    var message = string.Format("business system firmware value <{0}> does not match phone value <{1}>, modem suffix was ignored", businessSoftwareComponent, rsv.Version);
                    Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.FirmwareMismatch;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    //Pass so do CRC and push in ParametricData
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(businessSoftwareComponent);

                    // On a match, the expected order-info string is hashed as ASCII bytes, where
                    // any non-ASCII character becomes '?'. The full string, including a suffix
                    // that was ignored above, goes into the hash.
                    Pritatro.DraleBex.Conversions.Crc32 crc32 = new Pritatro.DraleBex.Conversions.Crc32();
                    crc32.ComputeHash(data);
                    // The checksum produced by ComputeHash replaces the reading, so a passing run
                    // reports a value derived from the expected version, not 0.
                    parametricdata.ResultReading = crc32.CrcValue;

                    retCode = 0;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                // Exceptions from the lookup, the suffix substrings or the checksum end here and
                // return UnhandledExceptionError.
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Checks whether the SWVersionSubstring parameter occurs anywhere in the phone's software
    /// version, ignoring case, and reports MatchFound or NoMatchFound as the reading.
    /// </summary>
    [Test(Code = "CSWSUB", Name = "CHECK_SW_VERSION_SUBSTRING_P2K", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "checks if a substring is present in the sw version")]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class CheckSwVersionSubstringP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        /// <summary>
        /// With the empty default, every successful read reads MatchFound, because every string
        /// contains the empty string.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "SW Version Substring")]
        public string SWVersionSubstring { get; set; }

        /// <summary>
        /// MatchFound (4) and NoMatchFound (5) are the readings written by this test.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            MatchFound = 4,
            NoMatchFound = 5,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retCode = 0;
            ReadSwVersionP2K rsv = new ReadSwVersionP2K();
            rsv.UpdateFrom(this);

            try
            {
                // read sw version from the phone
                rsv.Option = "FFFF";
                // Option is set to "FFFF" just before this call. A failed read returns the
                // reader's code at once, and no reading is written.
                retCode = rsv.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retCode != 0)
                {
                    return retCode;
                }

                Logger.LogMessage(this.LogGroup, methodname, string.Format("sw version from phone is {0}", rsv.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Both sides are uppercased with the current culture before Contains. Phone
                // "ab12CD" with substring "B12c" reads MatchFound. A null substring throws and
                // ends in the catch block.
                if (!rsv.Version.ToUpper().Contains(this.SWVersionSubstring.ToUpper()))
                {
                    string message = string.Format("substring: {0} is not present in phone value: {1}", this.SWVersionSubstring, rsv.Version);
                    Logger.LogMessage(this.LogGroup, methodname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    
                    // The reading is 5.0. The test still returns 0, so no match shows only in the
                    // reading and the error log line.
                    parametricdata.ResultReading = (double)PreConditionEnum.NoMatchFound;              
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.MatchFound;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, methodname, message2, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                // Exceptions from the comparison return UnhandledExceptionError, and the exception
                // text becomes the ErrorMessage.
                retCode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // On the success path retCode is still the reader's 0, because it is not reassigned
            // after the comparison.
            return retCode;
        }
    }
    
}
