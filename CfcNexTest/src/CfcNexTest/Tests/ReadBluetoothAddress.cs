using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the Bluetooth address from the device firmware and writes it into the ULMA1 field of
    /// the unit data set. IsValueRequired is false because this step supplies the value rather than
    /// consuming it.
    /// </summary>
    [Test(Code = "RFBTAD", Name = "READ_FIRMWARE_BLUETOOTH_ADDRESS", Group = "UNITIDENTIFIERS", CqaGroup = "Bluetooth", Description = "read the bluetooth mac address")]
    [UnitDataSet(FieldName = "ULMA1",
                 IsValueRequired = false, 
                 FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ReadFirmwareBluetoothAddress : CfcNexTest.Tests.BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup 
        { 
            get { return loggroup; } 
        }
        #endregion private method data's

        #region public fields
        /// <summary>
        /// This holds the firmware bluetooth address
        /// </summary>
        public string BluetoothAddress { get; set; }
        #endregion public fields

        #region PreConditionEnum
        
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        /// <summary>
        /// This method reads the platform firmware bluetooth address
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;                                 // The return code from running the test  
            // The address is cleared on every run. A caller reading BluetoothAddress after a
            // failure before the re-arrange step sees an empty string, not the value from a
            // previous run.
            BluetoothAddress = string.Empty;                    // start off with empty

            // build test commands prior to execution to the ghost unit
            BT ghostedActionStartBluetooth = new BT();
            ghostedActionStartBluetooth.BTAction = BT.Action.StartBluetoothTestFirmware;
            BT ghostedActionTerminateBluetooth = new BT();
            ghostedActionTerminateBluetooth.BTAction = BT.Action.TerminateBluetooth;

            // used to read current bluetooth handle state
            BT hciActionSetHciTestMode = new BT();
            hciActionSetHciTestMode.BTAction = BT.Action.SetHciTestMode;
            BT hciActionReadLocalBluetoothAddress = new BT();
            hciActionReadLocalBluetoothAddress.BTAction = BT.Action.HciCommandMessage;
            hciActionReadLocalBluetoothAddress.HCISendString = "010318";
            BT hciActionReadLibvioBluetoothAddress = new BT();
            hciActionReadLibvioBluetoothAddress.BTAction = BT.Action.HciCommandMessage;
            hciActionReadLibvioBluetoothAddress.HCISendString = "010910";

            try
            {
                // start up the ghosted active firmware
                ghostedActionStartBluetooth.Build();
                // Every early return in this method passes back only the library error code. The
                // device's own code is discarded, and parametricdata.ErrorMessage is not set on
                // these paths.
                returncode = ghostedActionStartBluetooth.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcStartBluetoothFailed;
                    return returncode;
                }

                // now place into test mode and verify that the bluetooth is enabled and working
                hciActionSetHciTestMode.Build();
                returncode = hciActionSetHciTestMode.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcSetHciTestModeFailed;
                    return returncode;
                }

                // now read the device's mac address at the two locations
                hciActionReadLocalBluetoothAddress.Build();
                // The result of this first address read is not used further. Only its success is
                // required before the second read is sent.
                returncode = hciActionReadLocalBluetoothAddress.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcReadLocalBluetoothAddressFailed;
                    return returncode;
                }

                hciActionReadLibvioBluetoothAddress.Build();
                returncode = hciActionReadLibvioBluetoothAddress.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcReadLibvioBluetoothAddressFailed;
                    return returncode;
                }

                // test results length correctly returned
                if (hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Length != 26)
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcGetByFirmwareBluetoothAddressFailed;
                    return returncode;
                }

                // re-arrange 
                System.Text.StringBuilder r2 = new System.Text.StringBuilder();
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(24, 2));
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(22, 2));
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(20, 2));
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(18, 2));
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(16, 2));
                r2.Append(hciActionReadLibvioBluetoothAddress.GetTestCommandDataStringHex().Substring(14, 2));

                // The address is upper-cased so that the all-F comparison matches whatever letter
                // case the reply used.
                BluetoothAddress = r2.ToString().ToUpper();
                // All-ones and all-zeros are rejected as blank addresses. BluetoothAddress still
                // holds the rejected value when this path returns.
                if (BluetoothAddress.Equals("FFFFFFFFFFFF") || BluetoothAddress.Equals("000000000000"))
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcBluetoothMacInvalid;
                    return returncode;
                }

                // update unit data set
                string unitDataSetFieldName = "ULMA1";
                string tmpstr;

                // This confirms the ULMA1 field exists and returns its error code if it does not.
                // The value read into tmpstr is ignored and is then overwritten.
                if ((returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetFieldName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out tmpstr)) != 0)
                    return returncode;
                // Writes into the first row only. This assumes the unit data set holds one row per
                // unit.
                CurrentPhoneUnitData.UnitDataSet.GetRows()[0][unitDataSetFieldName] = BluetoothAddress;

                return returncode;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A command-layer exception is reported with the Bluetooth action code rather than
                // InternalFault. This keeps it distinct from other errors.
                returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string str = string.Format("Exception Message {0}, Stack Trace {1}",
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.InternalFault;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }
    }

    /// <summary>
    /// Programs the device's Bluetooth address from the ULMA1 value in the business system. The
    /// value must be present, because IsValueRequired is true.
    /// </summary>
    [Test(Code = "PGBTAD", Name = "PROGRAM_BLUETOOTH_ADDRESS_8960", Group = "UNITIDENTIFIERS", CqaGroup = "Bluetooth", 
          Description = "programs the bluetooth mac address for the 8960 platform products")]
    [CfcNexTest.Tests.UnitDataSet(FieldName = "ULMA1",
                 IsValueRequired = true,
                 FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ProgramBluetoothAddress8960 : CfcNexTest.Tests.BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion private method data's

        #region public fields
        /// <summary>
        /// This holds the firmware bluetooth address
        /// </summary>
        public string BluetoothAddress { get; set; }
        #endregion public fields

        #region PreConditionEnum

        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        /// <summary>
        /// This method programs the platform with the firmware bluetooth address
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;                                 // The return code from running the test  
            testcommandclass comm = new testcommandclass();

            try
            {
                // get the business system ULMA1
                string ulma1;
                if ((returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ULMA1", CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out ulma1)) != 0)
                    return returncode;

                // The address must be exactly 12 hex characters and must not be all zeros or all
                // F's. These checks run before anything is sent, so an invalid value never reaches
                // the device. The comparison with "FFFFFFFFFFFF" is case-sensitive, so a
                // lower-case all-f value is caught only if IsHex rejects it.
                if (ulma1.Length != 12 || !CfcTestUtilities.IsHex(ulma1) || ulma1.Equals("000000000000") || ulma1.Equals("FFFFFFFFFFFF"))
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Business system ULMA {0} is not valid", ulma1), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.CfcBusinessSystemBluetoothAddressInvalid;
                    return returncode;
                }

                // now build and execute test commands against the unit 
                // for this case there is no return tuple because it is just setting the bluetooth address
                comm.Build("0042", "9D" + ulma1);
                returncode = comm.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    // Only the command status is checked. The address is not read back here; that
                    // is the job of the separate verify step.
                    returncode = (int)CfcNexTestErrorCodes.CfcProgramBluetoothAddressFailed;
                    return returncode;
                }
                return returncode;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string str = string.Format("Exception Message {0}, Stack Trace {1}",
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.InternalFault;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }
    }

    /// <summary>
    /// Reads the programmed address back and compares it with the ULMA1 value in the business
    /// system. ULMA1 is validated with the same rules as in the program step before the device is
    /// queried.
    /// </summary>
    [Test(Code = "VFBTAD", Name = "VERIFY_BLUETOOTH_ADDRESS_8960", Group = "UNITIDENTIFIERS", CqaGroup = "Bluetooth", 
          Description = "verifies the bluetooth mac address for the 8960 platform products")]
    [CfcNexTest.Tests.UnitDataSet(FieldName = "ULMA1", 
                                    IsValueRequired = true, 
                                    FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class VerifyBluetoothAddress8960 : CfcNexTest.Tests.BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion private method data's

        #region public fields
        /// <summary>
        /// This holds the firmware bluetooth address
        /// </summary>
        public string BluetoothAddress { get; set; }
        #endregion public fields

        #region PreConditionEnum

        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        /// <summary>
        /// This method verifies the platform bluetooth address
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;                                 // The return code from running the test  
            testcommandclass comm = new testcommandclass();

            try
            {
                // get the business system ULMA1
                string ulma1;
                if ((returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ULMA1", CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out ulma1)) != 0)
                    return returncode;

                if (ulma1.Length != 12 || !CfcTestUtilities.IsHex(ulma1) || ulma1.Equals("000000000000") || ulma1.Equals("FFFFFFFFFFFF"))
                {
                    returncode = (int)CfcNexTestErrorCodes.CfcBusinessSystemBluetoothAddressInvalid;
                    return returncode;
                }

                // now build and execute test commands against the unit 
                comm.Build("0042", "9C");
                returncode = comm.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                    return returncode;
                }
 
                // compare business system vs. read bt mac
                if (comm.GetTestCommandDataStringHex().Equals(ulma1))
                {
                    // The matching address is recorded as the text result only on success.
                    parametricdata.TestTextValue = comm.GetTestCommandDataStringHex();
                    return 0;
                }
                else
                {
                    string str = string.Format("Read BT value does not match business system.  Expected:{0} read:{1}",
                                                ulma1,
                                                comm.GetTestCommandDataStringHex());
                    Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.CfcBtMacDoesNotMatchBusinessSystemMac;
                    // The full expected and read values go into ErrorMessage so the failure can be
                    // diagnosed from the test record alone.
                    parametricdata.ErrorMessage = str;
                    return returncode;
                }

            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string str = string.Format("Exception Message {0}, Stack Trace {1}",
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.InternalFault;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }
    }

    /// <summary>
    /// Checks only that the device holds some plausible address. Nothing is compared with the
    /// business system, so this step needs no unit data set field.
    /// </summary>
    [Test(Code = "VFABTA", Name = "VERIFY_ANY_BLUETOOTH_ADDRESS_IN_UNIT_8960", Group = "UNITIDENTIFIERS", CqaGroup = "Bluetooth", 
          Description = "verifies if any bluetooth mac address exists in the unit under test for the 8960 platform products")]
    public class VerifyAnyBluetoothAddressExists8960 : CfcNexTest.Tests.BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion private method data's

        #region public fields
        /// <summary>
        /// This holds the firmware bluetooth address
        /// </summary>
        public string BluetoothAddress { get; set; }
        #endregion public fields

        #region PreConditionEnum

        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        /// <summary>
        /// This method verifies the platform bluetooth address
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;                                 // The return code from running the test  
            testcommandclass comm = new testcommandclass();

            try
            {
                // now build and execute test commands against the unit 
                comm.Build("0042", "9C");
                returncode = comm.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                    return returncode;
                }

                // verify the read bt mac is valid
                if (comm.GetTestCommandDataStringHex().Length == 12 && !comm.GetTestCommandDataStringHex().Equals("000000000000") && !comm.GetTestCommandDataStringHex().Equals("FFFFFFFFFFFF"))
                {
                    return returncode;
                }
                else
                {
                    string str = string.Format("Read BT value is invalid. Read:{0}",
                                                comm.GetTestCommandDataStringHex());
                    Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                    parametricdata.ErrorMessage = str;
                    return returncode;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.FlippBluetoothActionFailed;
                string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string str = string.Format("Exception Message {0}, Stack Trace {1}",
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.InternalFault;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }
    }

    /// <summary>
    /// Switches the device's Bluetooth radio off with a single terminate action.
    /// </summary>
    [Test(Code = "TOFBTR", Name = "TURN_OFF_BLUETOOTH_RADIO", Group = "UNITIDENTIFIERS", CqaGroup = "Bluetooth",
          Description = "turns off the bluetooth radio")]
    public class TurnOffBluetoothRadio : CfcNexTest.Tests.BaseTest
    {
        #region private method data's
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion private method data's

        #region PreConditionEnum

        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) in which it will not be executed if one of the pre-conditions are not met.
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// This pre condition is used when the test is used as part of another test sequence (such as Retail
            /// Pack) and the pre-condition is defined which when met this test will not be executed but 
            /// it is treated like it has passed.
            /// </summary>
            TestSkipped = 3
        }
        #endregion PreConditionEnum

        /// <summary>
        /// This method terminates the sideband bt radio
        /// </summary>
        /// <param name="testname">test name - required</param>
        /// <param name="portNumber">port number - required</param>
        /// <param name="testcommandsharp">test command sharp object - required</param>
        /// <param name="parametricdata">parametric data object - required</param>
        /// <returns>zero if successful, otherwise a non zero negative value</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;                                 // The return code from running the test  

            BT btActionTerminateBluetooth = new BT();
            btActionTerminateBluetooth.BTAction = BT.Action.TerminateBluetooth;

            try
            {
                // terminate bt
                btActionTerminateBluetooth.Build();
                returncode = btActionTerminateBluetooth.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    // Both a non-zero command status and a command-layer exception map to the same
                    // error code. Callers therefore cannot tell them apart by the return value.
                    returncode = (int)CfcNexTestErrorCodes.BluetoothDisableRadioFailed;
                    return returncode;
                }
                return returncode;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.BluetoothDisableRadioFailed;
                string str = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                ex.ErrorCode,
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string str = string.Format("Exception Message {0}, Stack Trace {1}",
                                                ex.Message,
                                                ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, str, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.InternalFault;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }
    }
}
