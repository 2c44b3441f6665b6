/*
 * Reads a device's Bluetooth address through test commands sent over a port, checks it, and writes
 * it into the first row of the unit data under the field "ULMA1". The first class starts test
 * firmware, switches the stack to a test mode and pulls the address from the raw response bytes.
 * The second class gets the address with one command. The third class runs the second class's
 * read, then sends that same address back to the device. In every Execute, each failed step
 * returns its own error code at once, exceptions become error codes with the message copied into
 * the parametric data, and the finally block logs "exit..." on every path, early returns included.
 */
using System;


using System.Reflection;
using System.Diagnostics;



using System.Text.RegularExpressions;
using CfcNexTest.DataAccess;

using System.Collections.Generic;
using System.Text;






namespace CfcNexTest.Tests
{



    /// <summary>
    /// Reads the address in test mode by sending two fixed command strings after the firmware
    /// start. It has the same Code value as ReadCompanionBluetoothAddress and a different Name.
    /// </summary>
    [Test(Code = "RCBTAD",                        
                     Name = "READ_COMPANION_BLUETOOTH_ADDRESS",
                     Group = "UNITIDENTIFIERS",
                     CqaGroup = "Bluetooth",
                     Description = "read the bluetooth mac address")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ReadCompanionFirmwareBluetoothAddress : BaseTest
    {
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Backed by loggroup, which is set when the instance is created, so every log line from
        /// this class carries the class name.
        /// </summary>
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Cleared at the start of each Execute and filled only once the response length has passed
        /// its check, so a failed read leaves it empty.
        /// </summary>
        public string BluetoothAddress { get; set; }


        /// <summary>
        /// The steps run in a fixed order: start test firmware, set test mode, send message 1, send
        /// message 2, check and reorder the reply, reject default addresses, check the unit data
        /// field, then store the address. Any nonzero step result is replaced by that step's own
        /// error code, so the underlying code is lost.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            System.Reflection.MethodBase currentMethod = System.Reflection.MethodBase.GetCurrentMethod();
            String sMethodName = currentMethod.Name;

            Logger.LogMessage(LogGroup, sMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.NoError;
            BluetoothAddress = string.Empty;
            testcommandsharp.BT btCommand = new testcommandsharp.BT();
            btCommand.BTAction = global::testcommandsharp.BT.Action.StartBluetoothTestFirmware;
            // Built here but not run anywhere in this method.
            testcommandsharp.BT btCommandEnd = new testcommandsharp.BT();
            btCommandEnd.BTAction = global::testcommandsharp.BT.Action.TerminateBluetooth;

            testcommandsharp.BT btCommand_hci = new testcommandsharp.BT();
            btCommand_hci.BTAction = global::testcommandsharp.BT.Action.SetHciTestMode;
            testcommandsharp.BT btCommand_hci_Message1 = new testcommandsharp.BT();
            btCommand_hci_Message1.BTAction = global::testcommandsharp.BT.Action.HciCommandMessage;
            // Both messages are fixed hex strings; only the reply to the second one is parsed for
            // the address.
            btCommand_hci_Message1.HCISendString = "01031800";
            testcommandsharp.BT btCommand_hci_Message2 = new testcommandsharp.BT();
            btCommand_hci_Message2.BTAction = global::testcommandsharp.BT.Action.HciCommandMessage;
            btCommand_hci_Message2.HCISendString = "01091000";

            try
            {
                btCommand.Build();
                ret = btCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.DownloadBluetoothTestFirmwareFailed;
                    return ret;
                }
                btCommand_hci.Build();
                ret = btCommand_hci.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.PutBluetoothStackInTestModeFailed;
                    return ret;
                }

                btCommand_hci_Message1.Build();
                ret = btCommand_hci_Message1.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.BluetoothHCIReadCommandFailed;
                    return ret;
                }

                btCommand_hci_Message2.Build();
                ret = btCommand_hci_Message2.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.ReadBluetoothAddressInHCIModeFailed;
                    return ret;
                }

                
                // The reply must be exactly 26 hex characters (13 bytes); the Substring calls
                // below read up to index 25, so this check also stops them from going out of
                // range.
                if (btCommand_hci_Message2.GetTestCommandDataStringHex().Length != 26) //Validating the correct response length for reading MAC
                {
                    ret = (int)CfcNexTestErrorCodes.ReadBluetoothAddressLengthInvalid;
                    return ret;
                }

                
                // Takes the last six bytes (characters 14 to 25) in reverse byte order. For
                // example, if characters 14 to 25 are "112233445566", the address built is
                // "665544332211". Each pair stays whole; only the order of the pairs is reversed.
                StringBuilder strbld = new StringBuilder();
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(24, 2));
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(22, 2));
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(20, 2));
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(18, 2));
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(16, 2));
                strbld.Append(btCommand_hci_Message2.GetTestCommandDataStringHex().Substring(14, 2));
                BluetoothAddress = strbld.ToString().ToUpper();

                // The comparison runs after ToUpper, so a lowercase "ffffffffffff" is rejected
                // too. All-F and all-zero addresses return an error before the unit data is
                // touched.
                if (BluetoothAddress.Equals("FFFFFFFFFFFF") || BluetoothAddress.Equals("000000000000"))
                {
                    ret = (int)CfcNexTestErrorCodes.PreProgrammedBluetoothAddressIsDefaultValue;
                    return ret;
                }

                string strFieldName = "ULMA1";
                string strFieldData;


                // Used only as a gate: any nonzero result, such as the ULMA1 missing code, is
                // returned as is and nothing is written. The field's current value in strFieldData
                // is not used.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, strFieldName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out strFieldData);
                if (ret != 0)
                {
                    return ret;
                }

                // Overwrites ULMA1 in the first row with the address just read, so later tests see
                // the device's value.
                CurrentPhoneUnitData.UnitDataSet.GetRows()[0][strFieldName] = BluetoothAddress; //updating the latest MAC in UnitData

                return ret;
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                // Command failures become TestTestFailed. Unlike the early returns above, this
                // path also puts the exception message into the parametric data.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.TestTestFailed;
                String szMsg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception ex)
            {
                // Any other exception, including one from the unit data update, becomes
                // UnhandledException after the message and stack trace are logged.
                Logger.LogMessage(LogGroup, sMethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String szMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledException;

            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }

        /// <summary>
        /// In a field initializer GetCurrentMethod is the constructor, so DeclaringType.Name is
        /// this class's own name. Each class here keeps its own copy, so a derived class logs under
        /// its own name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

    }

    /// <summary>
    /// Reads the address with one command and takes the whole reply text as the address.
    /// ProgramCompanionBluetoothAddress builds on this read.
    /// </summary>
    [Test(Code = "RCBTAD",                        
                     Name = "READ_BLUETOOTH_ADDRESS",
                     Group = "UNITIDENTIFIERS",
                     CqaGroup = "Bluetooth",
                     Description = "read the bluetooth mac address")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ReadCompanionBluetoothAddress : BaseTest
    {
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        private string LogGroup { get { return loggroup; } }
        public string BluetoothAddress { get; set; }


        /// <summary>
        /// Same flow as the test mode read, but after the firmware start a single command returns
        /// the address text, with no length check or byte reordering. Only the two default values
        /// are rejected.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            System.Reflection.MethodBase currentMethod = System.Reflection.MethodBase.GetCurrentMethod();
            String sMethodName = currentMethod.Name;

            Logger.LogMessage(LogGroup, sMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.NoError;
            // A new command object is built here, and the testcommandsharp argument is not used to
            // send anything.
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();
            BluetoothAddress = string.Empty;
            testcommandsharp.BT btCommand = new testcommandsharp.BT();
            btCommand.BTAction = global::testcommandsharp.BT.Action.StartBluetoothTestFirmware;
            testcommandsharp.BT btCommandEnd = new testcommandsharp.BT();
            btCommandEnd.BTAction = global::testcommandsharp.BT.Action.TerminateBluetooth;

            try
            {
                btCommand.Build();
                ret = btCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.DownloadBluetoothTestFirmwareFailed;
                    return ret;
                }

                // A failure here gives the general TestTestFailed code rather than a
                // Bluetooth-specific one.
                testcommand.Build("0042", "9C"); //Bluetooth Directed Subsys Get
                ret = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    ret = (int)CfcNexTestErrorCodes.TestTestFailed;
                    return ret;
                }

                // The reply's hex text is taken whole, so any length passes this step; only the
                // two default strings below are refused.
                BluetoothAddress = testcommand.GetTestCommandDataStringHex().ToString().ToUpper(); //Get the MAC only if above commmands are success


                if (BluetoothAddress.Equals("FFFFFFFFFFFF") || BluetoothAddress.Equals("000000000000"))
                {

                    ret = (int)CfcNexTestErrorCodes.PreProgrammedBluetoothAddressIsDefaultValue;
                    return ret;
                }

                string strFieldName = "ULMA1";
                string strFieldData;



                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, strFieldName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out strFieldData);
                if (ret != 0)
                {
                    return ret;
                }

                // Runs only after the default value check and the field check pass, so a rejected
                // address never reaches the unit data.
                CurrentPhoneUnitData.UnitDataSet.GetRows()[0][strFieldName] = BluetoothAddress; //updating the latest MAC in UnitData

                return ret;
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.TestTestFailed;
                String szMsg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String szMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledException;

            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

    }


    /// <summary>
    /// Reads the address through the inherited Execute, then writes it back to the device. The base
    /// read has already stored it in ULMA1 by the time the write is sent.
    /// </summary>
    [Test(Code = "PRBTAD",
                     Name = "PROGRAM_BLUETOOTH_ADDRESS",
                     Group = "UNITIDENTIFIERS",
                     CqaGroup = "Bluetooth",
                     Description = "program the bluetooth mac address")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ProgramCompanionBluetoothAddress : ReadCompanionBluetoothAddress
    {
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Hides the base LogGroup, so this class's own enter and exit lines use its own name while
        /// the base Execute logs under the base class name.
        /// </summary>
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Hides the base property and is never assigned here; the address sent is taken from
        /// base.BluetoothAddress.
        /// </summary>
        public string BluetoothAddress { get; set; }


        /// <summary>
        /// The inherited read handles its own exceptions and returns codes, so the catch blocks
        /// below mostly see failures from the write command. On a failed read, that read's code is
        /// returned and nothing is written.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            System.Reflection.MethodBase currentMethod = System.Reflection.MethodBase.GetCurrentMethod();
            String sMethodName = currentMethod.Name;
            Logger.LogMessage(LogGroup, sMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.NoError;
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();



            try
            {
                // This runs the full read: firmware start, get command, default value check and
                // the ULMA1 update.
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    return ret;
                }
                // The write payload is "9D" followed by the address text. For example, an address
                // of "665544332211" gives the payload "9D665544332211".
                testcommand.Build("0042", "9D" + base.BluetoothAddress);
                ret = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != (int)CfcNexTestErrorCodes.NoError)
                {
                    // Any nonzero result from the write is reported only as
                    // WriteBluetoothMacAddressFailed.
                    ret = (int)CfcNexTestErrorCodes.WriteBluetoothMacAddressFailed;
                    return ret;
                }

                return ret;
            }

            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.TestTestFailed;
                String szMsg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String szMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, szMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledException;

            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

    }

    public static partial class CfcNexTestConstants
    {
        /// <summary>
        /// Fixed identifier lengths, kept as static readonly values in a partial class. The MEID
        /// and IMEI check and compare lengths are 14, one less than their full length of 15; MSN
        /// uses 10 for all three, and PESN, service passcode and GSN use 8.
        /// </summary>
        public static readonly int MEID_CHECK_LENGTH = 14;
        public static readonly int MEID_COMPARE_LENGTH = 14;
        public static readonly int MEID_LENGTH = 15;
        public static readonly int IMEI_CHECK_LENGTH = 14;
        public static readonly int IMEI_COMPARE_LENGTH = 14;
        public static readonly int IMEI_LENGTH = 15;
        public static readonly int MSN_LENGTH = 10;
        public static readonly int MSN_CHECK_LENGTH = 10;
        public static readonly int MSN_COMPARE_LENGTH = 10;
        public static readonly int PESN_LENGTH = 8;
        public static readonly int SERVICEPASSCODE_LENGTH = 8;
        public static readonly int GSN_LENGTH = 8;
    }
}
