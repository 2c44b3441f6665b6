/*
 * Checks a device's overall personalization checksum against the AFX_MD5 value carried in the unit
 * data set. Execute reads that value, records it as a component version, sends a command over the
 * network interface and compares the hex response with it, ignoring case. A match records the
 * phone value and stores a CRC-32 of the expected string as the numeric result reading. Failures
 * after the lookup return a specific error code with parametricdata.ErrorMessage filled in.
 * Exceptions are mapped to UnknownError, and the finally block logs the exit on each return path,
 * including the early returns inside the try.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using Pritatro.DraleBex.Conversions;
using System.Linq;
using System.Xml.XPath;
using System.Reflection;

namespace ElvoVio.Tests
{    
    [Test(Code = "VPHPER",
        Name = "VALIDATE_PERSONALIZE_MD5",
        Group = "FASTBOOT",
        CqaGroup = "Reflash", Description = "compares md5 of phone to value from pipeline")]
    [UnitDataSet(FieldName = "AFX_MD5", IsValueRequired = false,
                FieldOrValueMissingErrorCode = ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing)]
    public class ValidatePersonalizationMD5BasedOnPipelineValue : BaseTest
    {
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

        /// <summary>
        /// In a field initializer the current method is the constructor, so DeclaringType yields
        /// this class and its log lines are grouped under the class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Stored so the progress callback, which only receives a message, can report against the
        /// port under test.
        /// </summary>
        private int PortNumber { get; set; }
        
        /// <summary>
        /// Forwards a message to UpdateTestProgress for the stored port, and does nothing when no
        /// handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        public override int Execute(string testname, int portNumber,
           testcommandsharp.testcommandclass testcommandsharp,
           ref ParametricDataStruct parametricdata)
        {
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, METHOD_NAME,
             "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as UnknownError; each branch below assigns its own code before returning.
            Int32 status = (int)ElvoVioErrorCodes.UnknownError;
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();
            string responsestring = String.Empty;
            // Receives the AFX_MD5 value from the unit data set, which is the expected checksum
            // for the comparison below.
            string residualstate = String.Empty;
            try
            {
                ///set to true for this test
                this.HasVariableResultReading = true;
                PortNumber = portNumber;
                // Any code other than NoError from the lookup is returned unchanged, so the test
                // ends before the device is contacted.
                status = (int)MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "AFX_MD5", ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing, ref parametricdata, out residualstate);
                if (status != (int)ElvoVioErrorCodes.NoError)
                {
                    return status;
                }

                // The field is declared with IsValueRequired = false, so the lookup can succeed
                // with an empty value; without this check there would be nothing to compare the
                // device response against.
                if (string.IsNullOrEmpty(residualstate) == true)
                {
                    string message = string.Format("AFX_MD5 value in Unit Data Set is empty");
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.EmptyUnitDataSetValueFromPipeline;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                // Recorded before the device is queried, so the expected value is kept even when
                // the command or comparison then fails.
                MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_SUMS_OF_ALL", residualstate);

                //custom md5 testing code below.
                // related to 010C which is not defined in spec yet
                testcommand.Build("010C", "02");
                // Sends the built command over the network interface with the base class timeouts.
                // Any return other than NoError becomes Reflash_CheckSum_Fail with the enum name
                // as the error text, and the original code is kept only in the log.
                status = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != (int)ElvoVioErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, METHOD_NAME, string.Format("execute customize md5 all failed with test command return code {0}", status),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.Reflash_CheckSum_Fail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), status);
                    return status;
                }

                responsestring = testcommand.TestCommandDataStringHex;
                // Ordinal case-insensitive comparison, so "AB12" from the pipeline matches "ab12"
                // returned by the phone.
                if (responsestring.Equals(residualstate, StringComparison.OrdinalIgnoreCase) == false)
                {
                    string message = String.Format("md5 all from pipeline value {0} does not match phone value {1}", residualstate, responsestring);
                    Logger.LogMessage(LogGroup, METHOD_NAME, message, TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)ElvoVioErrorCodes.Personalization_Sums_Mismatch;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "PERSONALIZED_SUMS_OF_ALL_FROM_PHONE", responsestring);
                    status = (int)ElvoVioErrorCodes.NoError;

                    // The CRC is taken over the ASCII text of the pipeline string: "ab12" hashes
                    // the bytes 0x61 0x62 0x31 0x32. "AB12" and "ab12" therefore pass the
                    // comparison alike but give different readings.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(residualstate);
                    Crc32 crc32 = new Crc32();
                    crc32.ComputeHash(data);
                    parametricdata.ResultReading = crc32.CrcValue;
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


    } // class
} // namespace
