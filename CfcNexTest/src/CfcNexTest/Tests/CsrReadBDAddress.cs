/*
 * Reads the Bluetooth device address of the CSR device on a port through a native DFU engine call
 * and records it as the unit's ULMA1 identifier. Execute finds the device's CSR interface, passes
 * its PnP device name to the native reader with two text buffers, and keeps the returned text in
 * BDAddress. Whatever the outcome, the finally block copies BDAddress, which stays empty unless
 * the read succeeded, into the unit data set and the phone identifiers.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    [Test(Code = "CSRRBD",
          Name = "CSR_READ_BD_ADDRESS",
          Group = "CSR",
          CqaGroup = "Bluetooth",
          Description = "Read BD Address for CSR devices")]
    [UnitDataSet(FieldName = DataAccess.TestConstants.ULMA1_FieldName, IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class CsrReadBDAddress : BaseTest
    {
        /// <summary>
        /// Ansi marshaling and the Cdecl convention must match the native export; the bool result
        /// is marshaled as a 4-byte Win32 BOOL by default, and both StringBuilder arguments act as
        /// output buffers the native side fills.
        /// </summary>
        [DllImport("DFUEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]

        public static extern bool DFUEngineReadBDAddress([In]string dbccName, StringBuilder value, StringBuilder error);

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }
        public string BDAddress { get; set; }

        //******************************************************************************
        //*** Method Name - Execute                                                   **
        //*** Description - This function implementes the test that will be run on   **
        //*** the unit.                                                               **
        //******************************************************************************
        public override Int32 Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returnCode = (int)CfcNexTestErrorCodes.Generic;
            // Cleared first so a value from a previous unit cannot reach the finally block when
            // this run fails.
            BDAddress = string.Empty;
            try
            {
                PnPDeviceInterface csrInterface =
                    testcommandclass.MyManager.FindInterfaceForDevice(portNumber, INTERFACE_DESCRIPTOR_TYPE.CSR);

                // A missing interface and an interface without a device name are both treated as
                // not found, since that name is the only input the native reader gets.
                if (csrInterface == null || string.IsNullOrEmpty(csrInterface.PnPDbccName))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("csr interface not found"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Stores the enum member name, "CSRInterfaceNotFound", as the message;
                    // returning from inside try still runs the finally block, which writes the
                    // empty BDAddress.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.CSRInterfaceNotFound);
                    return (int)CfcNexTestErrorCodes.CSRInterfaceNotFound;
                }

                // The 256-character capacity sets the size of the buffer handed to native code, so
                // the native side must not write more than that.
                StringBuilder bdAddress = new StringBuilder(256);
                StringBuilder error = new StringBuilder(256);

                if (DFUEngineReadBDAddress(csrInterface.PnPDbccName, bdAddress, error) == true)
                {
                    BDAddress = bdAddress.ToString();
                    returnCode = (int)CfcNexTestErrorCodes.Success;
                }
                else
                {
                    // On failure the native error text becomes the message, nothing is logged, and
                    // BDAddress stays empty.
                    parametricdata.ErrorMessage = error.ToString();
                    returnCode = (int)CfcNexTestErrorCodes.CSRBDAddressReadFailed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("reading of csr bd address failed, Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // These checks guard the row index below: missing unit data, a missing data set or
                // zero rows skip the table update, while the phone identifiers below are still
                // set.
                if (CurrentPhoneUnitData != null && CurrentPhoneUnitData.UnitDataSet != null && CurrentPhoneUnitData.UnitDataSet.RowCount > 0)
                {
                    //master table has ULMA1 as primary key, so it is not updated for the subsequent duts
                    CurrentPhoneUnitData.UnitDataSet.GetRows()[0][DataAccess.TestConstants.ULMA1_FieldName] = BDAddress;
                }
                CurrentPhoneIdentifiers.PhoneULMA1 = BDAddress;
               
                // An existing scanned value is kept; only a null or empty one is filled from the
                // read, so a failed read leaves it empty.
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedULMA1))
                {
                    CurrentPhoneIdentifiers.ScannedULMA1 = BDAddress;
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returnCode;
        }
    }
}
