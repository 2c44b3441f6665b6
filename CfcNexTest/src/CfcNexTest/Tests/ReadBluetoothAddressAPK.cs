/*
 * Reads the device's Bluetooth MAC through the inherited BluetoothTestAPK Execute. It sets tellCmd
 * to "GET_BLUETOOTH_MAC" and the result key to "MAC_ADDRESS", then takes BTTestResultValue as the
 * address. After a successful read, it fetches the ULMA1 field from business data and overwrites
 * ULMA1 in the first unit data-set row with the phone's value. The business value is only logged,
 * never compared. On every exit, the finally block stores the address in the phone identifiers.
 */
using System;
using System.Diagnostics;
using System.Management;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "RBTAAP", Name = "READ_BLUETOOTH_ADDRESS_APK", Group = "CQA",
    CqaGroup = "Read Bluetooth Address",
    Description = "Read Bluetooth MAC Adress using APK command")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false,
        FieldOrValueMissingErrorCode =
            CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ReadBluetoothAddressAPK : BluetoothTestAPK
    {


        private static readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().
                DeclaringType.Name;

        /// <summary>
        /// An instance field, so the finally block can use it even after an early return. If the
        /// base call throws, it keeps whatever an earlier run left in it.
        /// </summary>
        private string BluetoothAddress = string.Empty;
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
                TraceEventType.Information, AddTimeToLogMessage);

            int returncode = (int) CfcNexTestErrorCodes.ProgrammingError;

            string msg = string.Empty;
            string businessSystemMAC = String.Empty;
            try
            {

                tellCmd = "GET_BLUETOOTH_MAC";
                
                BTTestResultKey = "MAC_ADDRESS";
                // Cleared before the base call, which is where the value is read from afterwards.
                BTTestResultValue = string.Empty;
                returncode = base.Execute(testname, portNumber, testcommandsharp, 
                    ref parametricdata);

                // Copied before the return code is checked, so even a failed read's value reaches
                // the identifiers in the finally block.
                BluetoothAddress = BTTestResultValue;
                

                if (returncode !=
                    (int) CfcNexTestErrorCodes.Pass)
                {
                    return returncode;
                }

                
                const string FieldName = "ULMA1";

                // Any code other than Pass from this lookup is returned, and the unit data set is
                // then left unchanged.
                returncode = (int)CfcTestUtilities.GetUnitDataSetData(
                                CurrentPhoneUnitData,
                                FieldName,
                                CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing,
                                ref parametricdata, out businessSystemMAC);
                if (returncode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returncode;
                }

                //update phone read in unitDataset
                CurrentPhoneUnitData.UnitDataSet.GetRows()[0][FieldName] = BluetoothAddress;

                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format("value from business system for {0} is {1}", FieldName, businessSystemMAC),
                    TraceEventType.Information, AddTimeToLogMessage);
                
                // Pass is set explicitly here because no comparison with businessSystemMAC is
                // made.
                returncode = (int)CfcNexTestErrorCodes.Pass;
                

                return returncode;

            }
            catch (Exception e)
            {
                msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                // This runs on every path, including the early returns. ScannedULMA1 is filled
                // with the read address only if no scanned value exists yet.
                CurrentPhoneIdentifiers.PhoneULMA1 = BluetoothAddress;
                if (string.IsNullOrEmpty(
                    CurrentPhoneIdentifiers.ScannedULMA1) == true)
                {
                    CurrentPhoneIdentifiers.ScannedULMA1 = BluetoothAddress;
                }

                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }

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
