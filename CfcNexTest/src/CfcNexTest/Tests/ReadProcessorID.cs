/*
 * Reads the device's processor identifier with a network test command and stores it as the current
 * phone UID and as the test's text value. When the unit data set has rows, it also reconciles that
 * UID with the set's UID1 field. Execute clears the UID, builds command "0025"/"0004" on a new
 * testcommandclass instance and runs it with the inherited write and read timeouts. It then takes
 * the hex text returned by GetTestCommandDataStringHex(2) as the UID. With verification off, UID1
 * is overwritten; with it on, an empty UID1 is filled in, a differing one fails the test and a
 * case-insensitive match leaves it alone. Each failure is returned as a CfcNexTestErrorCodes
 * value, and its text is written to the parametric data.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

namespace CfcNexTest.Tests
{
    [Test(
    Code = "RPRCID",
    Name = "READ_PROCESSOR_ID",
    Group = "VERSION",
    CqaGroup = "Cfc Verification",
    Description = "reads processor id of device"),
    UnitDataSet(FieldName = "UID1", IsValueRequired = false)]
    public class ReadProcessorID : BaseTest
    {
        /// <summary>
        /// Returns the class name captured in loggroup, which every log message in Execute uses as
        /// its category.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region TestParameters

         /// <summary>
         /// True (the default) compares an existing UID1 with the value read from the device; false
         /// always overwrites UID1 with that value.
         /// </summary>
         [TestParameter(DefaultValue = "true", Description = "verify UID before updating downloadset")]
        public bool VerifyUIDAgainstUnitDataSet { get; set; }

        #endregion TestParameters

        /// <summary>
        /// GetCurrentMethod inside a field initializer yields the constructor, so
        /// DeclaringType.Name is "ReadProcessorID".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Execute
        
        /// <summary>
        /// Returns Ok only if the command succeeded and the unit data set step, when it runs, also
        /// returned Ok; otherwise the value is a CfcNexTestErrorCodes member cast to int.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnCode = (int)CfcNexTestErrorCodes.Ok;
            testcommandclass testCommandSharp = new testcommandclass();
            
            try
            {
                //clear the read uid
                CurrentPhoneIdentifiers.PhoneUID = string.Empty;
                // The UID was cleared just above. If the command fails or throws,
                // CurrentPhoneIdentifiers therefore holds an empty string rather than a value from
                // an earlier unit.
                testCommandSharp.Build("0025", "0004");
                returnCode = testCommandSharp.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                            WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // The command's own status code goes only to the log; the caller always sees
                // ReadProcessorIDCommandFailed instead.
                if (returnCode != (int)CfcNexTestErrorCodes.Ok)
                {
                    Logger.LogMessage(LogGroup, functionName, string.Format("Read ProcessorID failed with test command return code {0}", returnCode), 
                        TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)CfcNexTestErrorCodes.ReadProcessorIDCommandFailed;
                    // Enum.GetName gives the member name of the code, which becomes the error
                    // text.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }

                Logger.LogMessage(LogGroup, functionName, string.Format("Read ProcessorID test command response is {0}",
                    testCommandSharp.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
                //set the UID1
                CurrentPhoneIdentifiers.PhoneUID = testCommandSharp.GetTestCommandDataStringHex(2);
                // The text value is set before the unit data set step, so it still reports the
                // read UID if that step fails.
                parametricdata.TestTextValue = CurrentPhoneIdentifiers.PhoneUID;
                //update the dataset details if there are any rows in the unit data set
                if (CurrentPhoneUnitData.UnitDataSet != null && CurrentPhoneUnitData.UnitDataSet.RowCount > 0)
                {
                    // Without verification, UID1 is overwritten even when it already holds a
                    // different value.
                    if (!VerifyUIDAgainstUnitDataSet)
                    {
                        returnCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "UID1",
                            CurrentPhoneIdentifiers.PhoneUID, CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata);
                    }
                    else
                    {//get the currently stored UID1
                        string uid1 = string.Empty;
                        // The out value is read below even when the returned code is not Ok.
                        returnCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "UID1", CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata, out uid1);
                        //if there is no currently stored UID1 then set the read one in downloadset
                        if (string.IsNullOrEmpty(uid1))
                        {
                            returnCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "UID1",
                                CurrentPhoneIdentifiers.PhoneUID, CfcNexTestErrorCodes.UnitDataSetUID1FieldMissing, ref parametricdata);
                        }
                        else if (!uid1.Equals(CurrentPhoneIdentifiers.PhoneUID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Because the comparison above ignores case, "00ab" and "00AB" count
                            // as equal. In that case UID1 is not written and the code from the get
                            // call stands.
                            Logger.LogMessage(LogGroup, functionName, string.Format("Phone UID \"{0}\" and Collected UID \"{1}\" dont match...",
                            CurrentPhoneIdentifiers.PhoneUID, uid1), TraceEventType.Error, AddTimeToLogMessage);
                            returnCode = (int)CfcNexTestErrorCodes.UnitDataSetUIdsDoesNotMatch;
                        }
                    }
                }
            }
            catch (TestCommandException tce)
            {
                //set parmetric data errormessage
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException from the command or the data set helpers is reported as a
                // failed read, with the exception's own message as the error text.
                returnCode = (int)CfcNexTestErrorCodes.ReadProcessorIDCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                // Any other exception becomes GeneralExceptionRaised and keeps its message in the
                // parametric data.
                Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {

                // The exit message is logged on every path, including the early return after a
                // failed command.
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }
            // Reached after the command succeeds or after either catch block; the failed-command
            // path has already returned from inside the try.
            return returnCode;
        }
        
        #endregion Execute
    }
}
