/*
 * Checks the GSN read from the phone over ADB against the GSN in the unit data set. Execute sets
 * Command to a getprop of sys.customsn.showcode, then fetches and length-checks the
 * business-system GSN and runs the command. When the reply is exactly 8 characters long, it
 * compares the two case-insensitively. The phone's reply is kept in the public GSN property, and a
 * reply of any other length returns GSNMismatchError without a comparison.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "LNVRFGSN", Name = "VERIFY_EVRITRA_GSN", Group = "UNITIDENTIFIERS", CqaGroup = "Cfc Verification", Description = "verifies Evritra GSN Math phone GSN using ADB")]
    [UnitDataSet(FieldName = "GSN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetGSNFieldMissing)]
    public class VerifyGSNADB : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// GSN field is string
        /// </summary>
        public string GSN { get; set; }

        /// <summary>
        /// Performs #VerifyGSN on the current phone
        /// </summary>
        /// <param name="testname">test to be executed</param>
        /// <param name="portNumber">port number to target</param>
        /// <param name="testcommandsharp">handle to calling dll</param>
        /// <param name="parametricdata">test parameter data</param>
        /// <returns>CfCNexTest return code (C-NexTestErrorCodes)</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            //get current method name
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            //unit data name
            string unitdataname = "GSN";

            //unit data name value
            string unitdataval = string.Empty;

            //error message
            string errmessage = string.Empty;

            //retreive sn from device
            int status = (int)CfcNexTestErrorCodes.NoError;
            // Set before try; nothing between here and base.Execute changes it.
            Command = "shell getprop sys.customsn.showcode";//command must be set first because base.Execute tries to execute from Command
            try
            {
                //get unit data
                status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitdataname, CfcNexTestErrorCodes.UnitDataSetGSNFieldMissing, ref parametricdata, out unitdataval);
                // A missing GSN field or value returns the lookup's code unchanged.
                if (status != 0)
                {
                    return status;
                }

                //validate length
                if (!CfcTestUtilities.ValidateLength(unitdataval, CfcNexTestConstants.GSN_LENGTH, CfcNexTestConstants.GSN_LENGTH))//make sure gsn is valid length
                {
                    // GSN_LENGTH is passed as both length arguments to ValidateLength; a failure
                    // returns InvalidGSNNumberLength.
                    errmessage = string.Format("value from business system for {0} is {1} is invalid", unitdataname, unitdataval);
                    Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errmessage;
                    return (int)CfcNexTestErrorCodes.InvalidGSNNumberLength;
                }

                //get GSN
                status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A failed ADB call returns its status before GSN is assigned.
                if (status != 0)
                {
                    return status;
                }

                //set phone GSN
                GSN = CommandResponse;

                //final match unit data name value
                if (GSN.Length == 8)
                {
                    // Ordinal and case-insensitive, so "ab12cd34" matches "AB12CD34". A mismatch
                    // sets GSNMismatchError and ErrorMessage, and either way the status is
                    // returned here.
                    if (!GSN.Equals(unitdataval, StringComparison.OrdinalIgnoreCase))
                    {
                        
                        errmessage = string.Format("GSN <{0}> does not match phone value <{1}>", unitdataval, GSN);
                        Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.GSNMismatchError;
                        parametricdata.ErrorMessage = errmessage;
                         
                    }
                    else
                    {
                        status = (int)CfcNexTestErrorCodes.NoError;
                    }

                    return status;
                }

                // Reached when the reply is not 8 characters long. The test fails with
                // GSNMismatchError after only an Information log, and ErrorMessage is not set on
                // this path.
                Logger.LogMessage(LogGroup, methodname, string.Format("GSN from phone is {0}", GSN), TraceEventType.Information, AddTimeToLogMessage);
                return (int)CfcNexTestErrorCodes.GSNMismatchError;
            }
            catch (Exception e)
            {
                //exception
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                errmessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions are reported as UnexpectedExceptionError, with the exception message
                // in ErrorMessage; the method then returns this status after the finally block
                // logs exit.
                status = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            //return status
            return status;
        }
    }
}
