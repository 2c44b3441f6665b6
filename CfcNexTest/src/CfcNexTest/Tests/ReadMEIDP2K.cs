using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

using testcommandsharp;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Shared reader that fills MEID from the SEEM location in MEIDSeemLocationInHex. Callers must
    /// set that location before calling Execute.
    /// </summary>
    public class ReadMEIDP2KBase : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        public string MEID { get; set; }
        public string MEIDSeemLocationInHex { get; set; }
        /// <summary>
        /// Set only when the phone reports that the element was never programmed. It is cleared
        /// at the start of each run, so a reused instance does not keep it.
        /// </summary>
        public bool IsSeemLocationUnInitialized { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Execute will read meid using P2K
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Sentinel value that is always replaced by a result code before the method returns.
            int retcode = (int)CfcNexTestErrorCodes.UnknownError;
            // reset MEID
            Rdelem rdelemTestCommand = new Rdelem();
            // MEID is cleared first, so a failed read leaves it empty rather than holding a value
            // from an earlier run.
            MEID = string.Empty;
            IsSeemLocationUnInitialized = false;

            try
            {
                // build meid p2k command
                Logger.LogMessage(LogGroup, methodname, string.Format("using seem location {0}", MEIDSeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                rdelemTestCommand.Build(MEIDSeemLocationInHex);

                // execute test command
                retcode = rdelemTestCommand.Execute(portNumber, 
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, 
                    WriteTimeOutInMilliseconds, 
                    ReadTimeOutInMilliseconds);
                if (retcode == 0)
                {
                    StringBuilder sbMEID = new StringBuilder();
                    // we are building string in reverse order
                    // so read the chip from right to left 
                    string response = rdelemTestCommand.GetTestCommandDataStringHex(2);
                    // The phone stores the bytes in reverse order, so hex pairs are copied from
                    // the end backwards. For example, response 0D0C0B0A gives 0A0B0C0D. Only the
                    // first MEID_CHECK_LENGTH hex characters of the response are used.
                    for (int i = CfcNexTestConstants.MEID_CHECK_LENGTH; i > 0; i -= 2)
                    {
                        sbMEID.Append(response.Substring(i - 2, 2));
                    }
                    MEID = sbMEID.ToString();
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Reading of meid from seem location {0} failed with return code {1}", MEIDSeemLocationInHex, retcode), TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.MEIDP2KReadException;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            catch (TestCommandException ex)
            {
                // An element that was never programmed is treated as a successful read with an
                // all-zero MEID, so that callers can still program or check a default.
                if (ex.Message.Contains("Response ASCII error: Item never programmed"))
                {
                    retcode = 0;
                    MEID = "000000000000000";
                    IsSeemLocationUnInitialized = true;
                    Logger.LogMessage(LogGroup, methodname, "testcommand failed because the seem element is not initialized, setting meid to default value", TraceEventType.Warning, AddTimeToLogMessage);
                }
                else
                {
                    parametricdata.ErrorMessage = ex.Message;
                    retcode = (int)CfcNexTestErrorCodes.MEIDP2KReadException;
                    string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }

    }

    [Test(
        Code = "RMIDP2",
        Name = "READ_MEID_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Read MEID using P2K command"
    )]
    public class ReadMEIDP2K : ReadMEIDP2KBase
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            SeemLocationUninitialized = 4
        }
        /// <summary>
        /// Execute will read meid using P2K
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Wrapper step that reads the MEID and publishes it as the phone's identifiers.
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // check required config values
            MEIDSeemLocationInHex = SetProductAttributes.MEIDSeemLocationInHex;
            MEID = string.Empty;

            try
            {
                int retcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Pass result reading that marks the SEEM element as never programmed, rather than
                // holding a real reading.
                if (this.IsSeemLocationUnInitialized)
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.SeemLocationUninitialized;
                }
                return retcode;
            }
            finally
            {
                CurrentPhoneIdentifiers.PhoneMeid = MEID;
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                {
                    CurrentPhoneIdentifiers.ScannedMeid = MEID;
                }
            }       
        }

    }

    /// <summary>
    /// Checks the phone MEID against the business system value. An all-zero or all-F phone value
    /// fails even if the business system holds the same value.
    /// </summary>
    [Test(
        Code = "VMIDP2",
        Name = "VERIFY_MEID_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify MEID using P2K command"
    )]
    [UnitDataSet(
            FieldName = "MEID"
            )]
    public class VerifyMEIDP2K : ReadMEIDP2KBase
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Execute will verify MEID in phone against the business system
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldName = "MEID";
            string data = string.Empty;
            string errorMessage = string.Empty;

            try
            {
                // check required config values
                MEIDSeemLocationInHex = SetProductAttributes.MEIDSeemLocationInHex;
                MEID = string.Empty;


                // get data from business system
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldName, 
                    CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out data);
                if (retcode != 0)
                {
                    return retcode;
                }

                // The business system value must pass the length check and be hex before the phone
                // is read.
                if (!CfcTestUtilities.ValidateLength(data, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsHex(data))
                {
                    errorMessage = string.Format("value from business system for {0} is {1} is invalid", fieldName, data);
                    Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return (int)CfcNexTestErrorCodes.MEIDP2KVerificationFailure;
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("value from business system for {0} is {1}", fieldName, data), TraceEventType.Information, AddTimeToLogMessage);

                retcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retcode != 0)
                {
                    return retcode;
                }

                // Only the first MEID_COMPARE_LENGTH characters are compared, case-insensitively,
                // so characters after that prefix are ignored.
                if (MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(data.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("000000000000000".Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFFF".Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                {
                    retcode = 0;
                }
                else
                {
                    errorMessage = string.Format("business system {0} value {1} does not match phone value {2}", fieldName, data, MEID);
                    Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.MEIDP2KPhoneAlreadyHasDifferentValue;
                    parametricdata.ErrorMessage = errorMessage;
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }

    }

    /// <summary>
    /// Verify MEID using P2K command. This test will verify seem element is default.
    /// </summary>
    [Test(
        Code = "VMIDDP",
        Name = "VERIFY_MEID_DEFAULT_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify MEID using P2K command"
    )]
    public class VerifyMEIDIsDefaultP2K : ReadMEIDP2KBase
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Execute will verify MEID in phone is default value
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.UnknownError;

            string errorMessage = string.Empty;


            try
            {
                // check required config values
                MEIDSeemLocationInHex = SetProductAttributes.MEIDSeemLocationInHex;
                MEID = string.Empty;

                // A never-programmed element comes back from the base class as all zeros, so it
                // passes here.
                retcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retcode != 0)
                {
                    return retcode;
                }

                if (MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("000000000000000".Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) ||
                    MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFFF".Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                {
                    retcode = 0;
                }
                else
                {
                    errorMessage = string.Format("phone value {0} is not default value (000000000000000 or FFFFFFFFFFFFFFF)",
                        MEID);
                    Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.MEIDP2KDefaultVerificationFailure;
                    parametricdata.ErrorMessage = errorMessage;
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }

    }



    /// <summary>
    /// Writes the business system MEID to the phone unless the phone already holds it. The step
    /// refuses to overwrite a different non-blank MEID.
    /// </summary>
    [Test(
        Code = "PMEP2K",
        Name = "PROGRAM_MEID_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Program MEID using P2K command"
    )]
    [UnitDataSet(
            FieldName = "MEID"
            )]
    public class ProgramMEIDP2K : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            MeidAlreadyProgrammed = 4
        }
        public string MEID { get; set; }
        /// <summary>
        /// Execute will program MEID to phone
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.UnknownError;

            // meid p2k command
            ReadMEIDP2KBase readMEIDP2K = new ReadMEIDP2KBase();
            // test command to write meid
            STELEM stelemTestCommand = new STELEM();

            string fieldName = "MEID";
            string data = string.Empty;
            string errorMessage = string.Empty;
            MEID = string.Empty;

            try
            {
                // get data from business system
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldName,
                    CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out data);
                if (retcode != 0)
                {
                    return retcode;
                }

                if (!CfcTestUtilities.ValidateLength(data, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsHex(data))
                {
                    errorMessage = string.Format("value from business system for {0} is {1} is invalid", fieldName, data);
                    Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return (int)CfcNexTestErrorCodes.MEIDP2KVerificationFailure;
                }
                MEID = data;
                Logger.LogMessage(LogGroup, methodname, string.Format("value from business system for {0} is {1}", fieldName, MEID), TraceEventType.Information, AddTimeToLogMessage);

                Logger.LogMessage(LogGroup, methodname, string.Format("using seem location {0}", SetProductAttributes.MEIDSeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                // The base reader is a separate instance, so it is given this test's settings and
                // the SEEM location before it runs.
                readMEIDP2K.UpdateFrom(this);
                readMEIDP2K.MEIDSeemLocationInHex = SetProductAttributes.MEIDSeemLocationInHex;
                retcode = readMEIDP2K.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retcode != 0)
                {
                    return retcode;
                }

                // If the phone already holds the same value (case-insensitive), nothing is written
                // and the result reading records that it was already programmed.
                if (readMEIDP2K.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(data.ToUpper().Substring(0,CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                {
                    // skip writing the MEID since it is already set properly
                    parametricdata.ResultReading = (double)PreConditionEnum.MeidAlreadyProgrammed;

                    return retcode;
                }
                else if (!readMEIDP2K.MEID.Substring(0,CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(data.Substring(0,CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !readMEIDP2K.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("00000000000000") &&
                    !readMEIDP2K.MEID.ToUpper().Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals("FFFFFFFFFFFFFF"))
                {
                    parametricdata.ResultReading = (double)CfcNexTestErrorCodes.MEIDHadBeenAlreadyProgramLockStatus;
                    return (int)CfcNexTestErrorCodes.MEIDP2KPhoneAlreadyHasDifferentValue;
                }

                // program new meid
                char[] reverseMEID = new char[CfcNexTestConstants.MEID_LENGTH]; // reverse the order of the MEID with bits related to messages encryption output set to 0

                char[] inputMEID = MEID.ToCharArray();
                // Character 14 is forced to '0' before the copy, but the loop only reads indexes 0
                // to 13.
                inputMEID[14] = '0';

                string reverseMEIDStr;

                // Hex pairs are swapped end for end to match the phone's stored byte order. For 14
                // digits, output pair 0 is input digits 12–13 and the last output pair is input
                // digits 0–1.
                for (int i = 0; i < CfcNexTestConstants.MEID_CHECK_LENGTH; i += 2)
                {
                    reverseMEID[i] = inputMEID[12 - i];
                    reverseMEID[i + 1] = inputMEID[12 - i + 1];
                }

                reverseMEIDStr = new string(reverseMEID);

                // The write payload is the SEEM location followed directly by the reversed MEID
                // hex.
                stelemTestCommand.Build(SetProductAttributes.MEIDSeemLocationInHex + reverseMEIDStr);
                retcode = stelemTestCommand.Execute(portNumber,
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds,
                    ReadTimeOutInMilliseconds
                    );
                if (retcode != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("test command return fail code {0}", retcode), TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.MEIDP2KPersistFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
                else
                {
                    // update unit dataset 
                    CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "MEID_PROGRAMMED",
                        CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.MEIDP2KPersistFailure;
                errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }

    }

}
