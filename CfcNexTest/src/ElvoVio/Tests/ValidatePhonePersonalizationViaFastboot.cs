/*
 * Validates a device's personalization checksum against a sums.xml file, reading the device value
 * through the inherited FastbootReadUTAG Execute and its CommandResponse instead of a direct
 * command. Execute copies the personalized file named in the unit data set, loads sums.xml from
 * the same directory, builds a name-to-md5 map and checks sumOfAll against the pipeline's AFX_MD5
 * when one is present. The base read then supplies the device value. On a match the result is
 * recorded and AFX_MD5 is rewritten, with per-file checks only when ValidateIndividualMD5 is set.
 * On a mismatch the per-file checks choose which failure code is returned.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using Pritatro.DraleBex.Conversions;
using System.Collections.Generic;

namespace ElvoVio.Tests
{
    [Test(Code = "VPHPER",
        Name = "VALIDATE_PHONE_PERSONALIZE_VIA_FASTBOOT",
        Group = "FASTBOOT",
        CqaGroup = "Reflash", Description = "compares md5 of phone to value from personalized fastboot file")]
    [UnitDataSet(FieldName = "PERSONALIZED_FILE", IsValueRequired = false,
                FieldOrValueMissingErrorCode = ElvoVioErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing)]
    public class ValidatePhonePersonalizationViaFastboot : FastbootReadUTAG
    {
        /// <summary>
        /// Only this exact name is looked for, in the directory of the local copy of the
        /// personalized file.
        /// </summary>
        public const string defaultSumXMLfilename = "sums.xml";

        /// 
        /// Precondtions of unit data test that are needed
        /// 
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
                    Justification = "This class is instantiated by reflection, need this rule to prevent compiler warning")]
        [PreCondition]
        public enum PreConditionEnum
        {
            /// 
            /// The test passed.
            /// 
            TestPassed = 0,
            /// 
            /// The item was not made to pass through this process often implies a ParametricDataStruct.ResultString value of SKIPPED
            /// 
            TestSkipped = 3,
        } // PreConditionEnum

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Defaults to false here, so after a matching overall sum the per-file loop runs only when
        /// the configuration enables it.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to validate individual md5")]
        public bool ValidateIndividualMD5 { get; set; }

        /// <summary>
        /// Set at the start of Execute so the CopyFileHelper progress callback reports against this
        /// port.
        /// </summary>
        private int PortNumber { get; set; }

        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        #region class methods..
        /// <summary>
        /// Each pass calls the inherited Execute with the same arguments and compares
        /// CommandResponse with that entry's md5, ignoring case. The loop stops at the first entry
        /// that matches and returns NoError. A mismatch sets PersonalizedMD5AnyMismatch and moves
        /// on, so when nothing matches, the code left by the last entry is returned. An empty map
        /// returns NoError with no read performed.
        /// </summary>
        protected int ExecuteIndividualChecksums(Dictionary<string, string> filechecksums, string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata, out string errormessage)
        {
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            int status = (int)ElvoVioErrorCodes.NoError;
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();
            errormessage = String.Empty;
            try
            {
                foreach (string item in filechecksums.Keys)
                {
                    //custom md5 testing code below.
                    status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // A failed base read is logged and the entry is skipped with nothing recorded
                    // for it.
                    if (status != (int)ElvoVioErrorCodes.NoError)
                    {
                        Logger.LogMessage(LogGroup, METHOD_NAME, string.Format("execute customize md5 for individual file {0}  failed with test command return code {1}", item, status),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        continue;
                    }
                    // CommandResponse holds whatever the base read just left, so it must be read
                    // straight after that call.
                    var responsestring = CommandResponse;
                    // Both values are recorded for every entry that gets a response, whether or
                    // not it matches.
                    MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, string.Format("{0}_MD5_PHONE", item), responsestring);
                    MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, string.Format("{0}_MD5_FILE", item), filechecksums[item]);
                    if (responsestring.Equals(filechecksums[item], StringComparison.OrdinalIgnoreCase) == false)
                    {
                        errormessage = String.Format("file {0} md5 from sums.xml {1} DOES NOT match phone value {2}", item, filechecksums[item], responsestring);
                        Logger.LogMessage(LogGroup, METHOD_NAME, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.PersonalizedMD5AnyMismatch;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, METHOD_NAME, String.Format("file {0} md5 from sums.xml {1} matches phone value {2}", item, filechecksums[item], responsestring), TraceEventType.Information, AddTimeToLogMessage);
                        break;
                    }
                } // end for each
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, METHOD_NAME, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                errormessage = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, METHOD_NAME, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                // An exception ends the loop at the current entry; errormessage then carries both
                // the message and the stack trace.
                status = (int)ElvoVioErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, METHOD_NAME, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }

        public override int Execute(string testname, int portNumber,
           testcommandsharp.testcommandclass testcommandsharp,
           ref ParametricDataStruct parametricdata)
        {
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, METHOD_NAME,
             "enter...", TraceEventType.Information, AddTimeToLogMessage);
            Int32 status = (int)ElvoVioErrorCodes.UnknownError;
            string strUnitDataSetData = String.Empty;
            string responsestring = String.Empty;
            string sumsofall = String.Empty;
            string residualstate = String.Empty;
            Dictionary<string, string> filechecksums = new Dictionary<string, string>();
            try
            {
                ///set to true for this test
                this.HasVariableResultReading = true;
                PortNumber = portNumber;
                // A failed PERSONALIZED_FILE lookup ends the test with the helper's own code.
                status = (int)MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PERSONALIZED_FILE", ElvoVioErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing, ref parametricdata, out strUnitDataSetData);
                if (status != (int)ElvoVioErrorCodes.NoError)
                {
                    return status;
                }
                // The return code of this lookup is ignored; the pipeline comparison below runs
                // only when residualstate comes back non-empty.
                MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "AFX_MD5", ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing, ref parametricdata, out residualstate);

                string tempCopy = String.Empty;
                string strArchiveName = string.Empty;
                // Fails when the copy returns false or the returned local path does not exist; the
                // message then names tempCopy, which may be empty.
                if (CopyFileHelper.CopyFileFrom(strUnitDataSetData, Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out tempCopy, out strArchiveName) == false || File.Exists(tempCopy) == false)
                {
                    string message = string.Format("XML file {0} does not exist", tempCopy);
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.FileNotAccessible;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                FileInfo fileInfo = new FileInfo(tempCopy);

                // From here on tempCopy holds the sums.xml path, so later messages name sums.xml.
                tempCopy = Path.Combine(fileInfo.Directory.FullName, defaultSumXMLfilename);
                if (File.Exists(tempCopy) == false)
                {
                    string message = string.Format("Sums XML file {0} does not exist", tempCopy);
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.SumsXMLFileNotAccessible;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                XDocument xDoc = XDocument.Load(tempCopy);

                // FirstOrDefault gives null when the root is not checksum or has no sumOfAll, and
                // the test then fails with SumsXMLCannotFindChildElementValue.
                var nodes2 = ((IEnumerable)xDoc.XPathEvaluate("/checksum/@sumOfAll")).Cast<XAttribute>().FirstOrDefault();
                if (nodes2 == null)
                {
                    Logger.LogMessage(LogGroup, METHOD_NAME,
                    string.Format("Personalized Sums xml file {0} is missing attribute version at path /checksum/@sumOfAll", tempCopy), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.SumsXMLCannotFindChildElementValue;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), status);
                    return status;
                }

                var nodes = ((IEnumerable)xDoc.XPathEvaluate("/checksum/file")).Cast<XElement>().ToArray();
                foreach (XElement currentNode in nodes)
                {
                    // Attribute returns null when name or md5 is absent, so .Value throws and the
                    // catch block returns UnknownError.
                    var itemname = currentNode.Attribute("name").Value;
                    var md5 = currentNode.Attribute("md5").Value;
                    if (string.IsNullOrEmpty(itemname) == false && string.IsNullOrEmpty(md5) == false)
                    {
                        // Entries with an empty name or md5 are skipped; a name that appears twice
                        // makes Add throw, which also ends in UnknownError.
                        filechecksums.Add(itemname, md5);
                    }
                }

                sumsofall = nodes2.Value;
                // Both sides are upper-cased, so only a difference in digits fails: pipeline
                // "ab12" matches file "AB12". An empty pipeline value skips the check.
                if (String.IsNullOrEmpty(residualstate) == false &&
                    residualstate.ToUpper().Equals(sumsofall.ToUpper()) == false)
                {
                    string message = string.Format("md5 from file {0} does not match md5 {1} from pipeline",
                        sumsofall.ToUpper(), residualstate.ToUpper());
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.Personalization_Pipeline_md5_Mismatch_SumsXML_md5;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                // Recorded only once the file value has passed the pipeline check.
                MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_SUMS_OF_ALL", sumsofall);

                //custom md5 testing code below.
                status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)ElvoVioErrorCodes.NoError)
                {
                    // Any failure of the base read is reported as Reflash_CheckSum_Fail; the base
                    // code itself is kept only in the log.
                    Logger.LogMessage(LogGroup, METHOD_NAME, string.Format("execute customize md5 all failed with fastboot return error {0}", status),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.Reflash_CheckSum_Fail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), status);
                    return status;
                }

                responsestring = CommandResponse;
                // Stores "<personalized file name>+<device value>" whatever the comparison result;
                // fileInfo still refers to the copied personalized file.
                parametricdata.TestTextValue = fileInfo.Name + "+" + responsestring;
                // When the sums differ, the per-file checks still run for the record, but the
                // test fails whatever they return.
                if (responsestring.Equals(sumsofall, StringComparison.OrdinalIgnoreCase) == false)
                {
                    string message = String.Format("md5 all from sums xml file value {0} does not match phone value {1}", sumsofall, responsestring);
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    string dummyString = String.Empty;
                    // Because the loop stops at the first matching entry with NoError,
                    // PersonalizedMD5AnyMismatch comes back only when no entry matched and the
                    // last one processed was a mismatch.
                    status = ExecuteIndividualChecksums(filechecksums, testname, portNumber, testcommandsharp, ref parametricdata, out dummyString);
                    if (status == (int)ElvoVioErrorCodes.NoError)
                    {
                        status = (int)ElvoVioErrorCodes.Reflash_CheckSum_Fail;
                    }
                }
                else
                {
                    MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_SUMS_OF_ALL_FROM_PHONE", responsestring);
                    status = (int)ElvoVioErrorCodes.NoError;

                    // CRC-32 over the ASCII text of sumOfAll as written in the XML: "ab12" hashes
                    // 0x61 0x62 0x31 0x32, so the letter case changes ResultReading.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(sumsofall);
                    Crc32 crc32 = new Crc32();
                    crc32.ComputeHash(data);
                    parametricdata.ResultReading = crc32.CrcValue;
                    // Writes sumOfAll back to AFX_MD5 in upper case for later readers of that
                    // field.
                    MivoriaTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "AFX_MD5", sumsofall.ToUpper(), ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing, ref parametricdata);
                    if (ValidateIndividualMD5)
                    {
                        string dummyString = String.Empty;
                        // One matching entry is enough for NoError here. ErrorMessage takes
                        // errormessage, which can still hold the text of an earlier mismatched
                        // entry even when the result is NoError.
                        status = ExecuteIndividualChecksums(filechecksums, testname, portNumber, testcommandsharp, ref parametricdata, out dummyString);
                        parametricdata.ErrorMessage = dummyString;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, METHOD_NAME, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message goes into the result record; the stack trace is
                // written to the log only.
                parametricdata.ErrorMessage = e.Message;
                status = (int)ElvoVioErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, METHOD_NAME,
                 "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }
        #endregion
    } // class
} // namespace
