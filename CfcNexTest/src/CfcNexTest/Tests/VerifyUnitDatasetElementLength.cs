/*
 * Reads one unit data set element named by ElementName and fails the unit unless the value's
 * length equals Length. A missing element returns the code from the lookup, and a wrong length
 * returns VerifyUnitDatasetElementLengthInvalidLength. Any exception becomes UnhandledException,
 * with its message in the parametric data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that fails when a unit data set element is not exactly Length characters long.
    /// </summary>
    [Test(
        Code = "VFUDSE",
        Name = "VERIFY_UNIT_DATASET_ELEMENT_LENGTH",
        Group = "SETUP",
        CqaGroup = "Cfc Verification",
        Description = "Check whether a unit dataset element is a certain length and ASCII")]
    public class VerifyUnitDatasetElementLength : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        /// <summary>
        /// This is computed in a field initializer, so the log group is this class's name.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Length is compared with string.Length, which counts UTF-16 code units. With the default
        /// 10, "1234567890" passes and "12345" fails.
        /// </summary>
        [TestParameter(DefaultValue = "10", Description = "length to validate against")]
        public int Length { get; set; }

        [TestParameter(DefaultValue = "TRACK_ID", Description = "unit dataset element name")]
        public string ElementName { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // This stays Success unless the read or the catch changes it. The length check returns
            // its own code directly.
            int result = (int)CfcNexTestErrorCodes.Success;
            try
            {
                string udavalue = string.Empty;
                // The element name is passed unchanged, unlike the other steps that uppercase it.
                result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    ElementName, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out udavalue);
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    return result;
                }

                // Only the length is checked; an empty value with Length 0 passes, and the content
                // is not inspected.
                if (udavalue.Length != Length)
                {
                    // This path returns without writing ErrorMessage, so the result code alone
                    // reports the wrong length.
                    return (int)CfcNexTestErrorCodes.VerifyUnitDatasetElementLengthInvalidLength;
                }
            }
            catch (Exception ex)
            {
                // The logged text starts with the method name, giving "Execute, Exception raised".
                Logger.LogMessage(LogGroup, logmethod, string.Format("{0}, Exception raised", logmethod), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                // This is logged on every path, including both early returns.
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // This is reached with Success when the length matches, or with UnhandledException
            // after the catch.
            return result;
        }

    }

}
