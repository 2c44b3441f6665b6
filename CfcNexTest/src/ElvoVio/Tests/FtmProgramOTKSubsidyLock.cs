using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using QualcommCommands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using testcommandsharp;

namespace ElvoVio.Tests
{
    ///<summary>
    /// Programe one time Keypad Subsidy Lock
    /// </summary>
    [Test(Code = "POTKSL", Name = "PROGRAM_OTK_SDSY_LCK", Group = "SUBSIDY_LOCK", Description = "program the one time keypad subsidy lock via ftm")]
    [UnitDataSet(FieldName = "SUBSIDY_LOCK_OTKSL_PASSWORD", IsValueRequired = true, FieldOrValueMissingErrorCode = ElvoVioErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing)]
    public class FtmProgramOTKSubsidyLock : BaseTest
    {
        /// <summary>
        /// PreCondition defines the possible Test Result for Precondition Evaluations
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Return this enum to indicate the test has passed precondition evaluation and will be executed
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Return this enum to indicate the test has failed precondition evaluation and will not be executed
            /// </summary>
            TestSkipped = 3
        }

        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Executes the test on unit under test and determine test result.
        /// </summary>
        /// <param name="testname">name of the test to be executed</param>
        /// <param name="portNumber">port number on which to execute test on unit under test</param>
        /// <param name="testcommandsharp">an instance of test command class to request test command action from unit under test</param>
        /// <param name="parametricdata">parametric data about this test execution with the test name as the owner to be send back to test flow</param>
        /// <returns>0 = test passed | negative value = test failed/returns error code for bug logging</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            //usefull code to get method name for tracing
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnResult = 0;//test execution success indicator, 0 = test passed
            string testResult;//for logging purposes
            var unitDataField = "SUBSIDY_LOCK_OTKSL_PASSWORD"; //for logging purposes
            string unitDataFieldValue = string.Empty;
            // The command object is created before the try block, so it exists even if reading the
            // unit data fails.
            NvItemWrite testCommandNVIW = new NvItemWrite();
            try
            {

                //Get one time keypad subsidy lock value
                returnResult = (int)MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataField, ElvoVioErrorCodes.UnitDataSetOneTimeKeypadSubsidyLockFieldMissing, ref parametricdata, out unitDataFieldValue);
                // A non-zero result means the field was missing or empty; the helper has already
                // set the error, so it is passed back unchanged.
                if (returnResult != 0)
                { return returnResult; }

                //verfiy 6 char length
                if (!MivoriaTestUtilities.ValidateLength(unitDataFieldValue, 6, 6))
                {
                    // This message includes the rejected value itself.
                    testResult = string.Format("value from business system for {0} is {1} is invalid", unitDataField, unitDataFieldValue);
                    Logger.LogMessage(LogGroup, methodname, testResult, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = testResult;
                    return (int)ElvoVioErrorCodes.UnitDataSetOneTimeKeypadSubsidyLockFieldInvalidValue;
                }
                // Only asterisks of the same length are logged, so the code never reaches the log;
                // six characters give "******".
                Logger.LogMessage(LogGroup, methodname, string.Format("The CDMA One Time Keypad Subsidy lock value is {0}", new string('*', unitDataFieldValue.Length)), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);


                // UTF8 turns each character into one byte only when it is ASCII, so a
                // six-character value normally gives six bytes, but a non-ASCII character would
                // give more.
                List<byte> masterSLBytes = Encoding.UTF8.GetBytes(unitDataFieldValue).ToList();

                // The NV item number is parsed from hex text, so "00DB" becomes 219; the culture
                // is fixed so parsing does not depend on the station's locale.
                testCommandNVIW.NvItem = ushort.Parse("00DB", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                testCommandNVIW.ItemData = masterSLBytes;

                // The write goes over the FTM interface named by the product attributes, while the
                // lock query in the other test uses the network interface.
                returnResult = testCommandNVIW.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returnResult != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Program One Time Keypad Subsidy Lock ftm test command return fail code {0}", returnResult), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // The device's own failure code is only logged here; the caller gets a single
                    // fixed error code.
                    returnResult = (int)ElvoVioErrorCodes.FtmProgramOTKSubsidyLockRspFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), returnResult);
                    return returnResult;
                }

            }
            catch (TestCommandException ex)
            {//this exception may happen when test comand response data length is different than expected
                // Any exception, including one from the value checks, turns into a negative error
                // code, so Execute never throws to the test flow.
                parametricdata.ErrorMessage = ex.Message;
                returnResult = (int)ElvoVioErrorCodes.TestCommandExceptionThrown;

                testResult = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, testResult, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {//any unmanaged exception we want to know about
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                testResult = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, testResult, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnResult = (int)ElvoVioErrorCodes.GeneralTestExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // This is still 0 on success, or the error code set by one of the catch blocks.
            return returnResult;
        }
    }
}
