/*
 * Reads the AKEY1 field from the unit's business-system data and requires a 26-character value. It
 * keeps the first 20 characters and parses them as an unsigned 64-bit decimal number. That number
 * becomes 16 hex digits with the byte order reversed, and a fixed prefix is added before the
 * string is sent to the phone through QualcommRawCommand over the FTM interface. A lookup failure
 * returns the lookup's code. A bad length or a failed send returns ProgramMeidFailure, and a value
 * above the string check returns InvalidMEIDValue. A TestCommandException maps to
 * ProgramMeidFailure and any other exception to ProgrammingError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "PAKFTM", Name = "PROGRAM_AKEY_FTM",
        Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI",
        Description = "programs AKEY for CDMA based products")]
    [UnitDataSet(FieldName = "AKEY1", IsValueRequired = true,
        FieldOrValueMissingErrorCode =
            CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing)]
    public class ProgramAKeyFtm : BaseTest
    {
        /// <summary>
        /// Static and resolved by reflection, so every instance logs under "ProgramAKeyFtm".
        /// </summary>
        private static readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string currentmethod =
                System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentmethod,
                "enter...",
                TraceEventType.Information, false);

            int returncode = (int) CfcNexTestErrorCodes.ProgrammingError;

            new NvItemWrite();
            QualcommRawCommand qualcommCommands = new QualcommRawCommand();

            const string VALUE_NAME = "AKEY1";

            string businessSystemValue = string.Empty;
            string msg = string.Empty;
            string phoneValue = string.Empty;
            string inputValue = string.Empty;
            string binaryValue = string.Empty;
            string commandString = string.Empty;
            UInt64 UInt64Value = 0;
            try
            {
                // Fetches AKEY1 into businessSystemValue; any code other than Pass is returned
                // unchanged.
                returncode = (int) CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    VALUE_NAME, CfcNexTestErrorCodes.
                        UnitDataSetRSNFieldMissing,
                    ref parametricdata,
                    out businessSystemValue);
                if (returncode != (int) CfcNexTestErrorCodes.Pass)
                {
                    return returncode;
                }

                // Both length bounds passed are 26.
                if (CfcTestUtilities.ValidateLength(businessSystemValue, 26,
                        26) == false)
                {
                    msg = String.Format(
                        "value from business system for {0} is {1} is invalid",
                        VALUE_NAME, businessSystemValue);
                    Logger.LogMessage(LogGroup, currentmethod,
                        msg,
                        TraceEventType.Error, false);
                    parametricdata.ErrorMessage = msg;
                    return (int) CfcNexTestErrorCodes.ProgramMeidFailure;
                }

                // Remove(20) keeps characters 0 to 19 and drops the last six.
                inputValue = businessSystemValue.Remove(20);

                // This is a string comparison against 2^64, not a numeric one. A value equal to
                // 2^64 passes it, and so does any value with non-digit characters that sorts
                // lower. Such values then make Convert.ToUInt64 throw, and that ends in
                // ProgrammingError.
                if (inputValue.CompareTo("18446744073709551616") > 0)
                {
                    msg = String.Format(
                        "value from business system for {0} is {1} is invalid",
                        VALUE_NAME, businessSystemValue);
                    Logger.LogMessage(LogGroup, currentmethod,
                        msg,
                        TraceEventType.Error, false);
                    parametricdata.ErrorMessage = msg;
                    return (int) CfcNexTestErrorCodes.InvalidMEIDValue;
                }

                UInt64Value = Convert.ToUInt64(inputValue);

                // "X2" on a ulong gives uppercase hex with at least two digits, for example 255
                // gives "FF". It never gives more than 16.
                binaryValue = UInt64Value.ToString("X2");
                if (binaryValue.Length < 16)
                {
                    // For example, "FF" becomes "00000000000000FF". After this the string is
                    // exactly 16 characters, which matches the size of temp.
                    binaryValue = binaryValue.PadLeft(16, '0');
                }

                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "Value from business system for {0} is {1} and converted hex value is {2}",
                        VALUE_NAME, businessSystemValue, binaryValue),
                    TraceEventType.Information, AddTimeToLogMessage);
                List<byte> bytes = new List<byte>();

                bytes.Add(0);

                char[] arr = binaryValue.ToCharArray();
                char[] temp = new char[16];

                // Copies two-character pairs from the end toward the start, so the byte order is
                // reversed while each pair keeps its own digit order. For example,
                // "0011223344556677" becomes "7766554433221100".
                for (int i = 0; i < arr.Length; i = i + 2)
                {
                    temp[i] = arr[arr.Length - i - 2];
                    bytes.Add(Convert.ToByte(temp[i]));

                    temp[i + 1] = arr[arr.Length - i - 1];
                    bytes.Add(Convert.ToByte(temp[i + 1]));
                }

                binaryValue = new string(temp).ToUpper();
                // The fixed prefix makes a 24-character hex string for the raw command.
                binaryValue = "27190000" + binaryValue;


                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "Preparing to send data {0} to phone",
                        binaryValue),
                    TraceEventType.Information, AddTimeToLogMessage);

                // The hex string is sent on the given port using the product's FTM interface type
                // and the configured write and read timeouts.
                returncode =
                    qualcommCommands.Execute(binaryValue, portNumber,
                        SetProductAttributes.FtmInterfaceType,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // Any failed send is reported as ProgramMeidFailure, and the enum name is used as
                // the error message.
                if (returncode != (int) CfcNexTestErrorCodes.Pass)
                {
                    Logger.LogMessage(LogGroup, currentmethod,
                        String.Format(
                            "program akey number failed with return code {0}",
                            returncode), TraceEventType.Error, false);
                    returncode = (int) CfcNexTestErrorCodes.ProgramMeidFailure;
                    parametricdata.ErrorMessage =
                        ((CfcNexTestErrorCodes) returncode).ToString();
                    return returncode;
                }
            }
            catch (TestCommandException tce)
            {
                // A TestCommandException is handled here before the general handler and counts as
                // a programming failure of the key, not a code error.
                parametricdata.ErrorMessage = tce.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgramMeidFailure;
                msg = String.Format(
                    "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message,
                    tce.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, false);
            }
            catch (Exception e)
            {
                msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, false);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, false);
            }

            // Reached after a successful send, when returncode is Pass, or after either catch
            // block.
            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = (int) CfcNexTestErrorCodes.TestSkipped
        }
    }
}
