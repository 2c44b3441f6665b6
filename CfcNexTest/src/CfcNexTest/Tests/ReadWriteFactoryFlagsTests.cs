/*
 * Changes and reads factory data on the phone through test commands. UpdateFactoryFlags reads the
 * factory block at SetProductAttributes.FactorySeemLocationInHex with an Rdelem command and parses
 * it into CFactoryInfo. It then replaces the two option fields with HexFlag1 and HexFlag2,
 * rebuilds the block, refreshes its checksum and writes it back with an STELEM command; a failed
 * read stops before any write. SetPCBAFlagP2K and ClearPCBAFlagP2K create an UpdateFactoryFlags,
 * fill both flags with fixed hex text and return its result unchanged. ReadSaveTrackId runs the
 * inherited ReadTrackIdP2K read and, on success, saves TrackId into the TRACK_ID field of the
 * current unit data set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    // This test class updates the factory flags base on the hex flag passed in
    // HexFlag1 will be stored on Flag1 location
    // HexFlag2 will be stored on Flag2 location

    public class UpdateFactoryFlags : BaseTest
    {
        /// <summary>
        /// MethodBase.GetCurrentMethod runs inside the static initializer, so DeclaringType is this
        /// class and log entries are grouped under UpdateFactoryFlags.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Hex text written into the option 1 and option 2 fields of the factory block; both are
        /// passed to SetDataHex as given, with no length or format check here.
        /// </summary>
        public string HexFlag1 { get; set; }
        public string HexFlag2 { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultCode = (int)CfcNexTestErrorCodes.RegisterReadWriteFailed;
            Rdelem cmdrdelem = new Rdelem();
            STELEM cmdstelem = new STELEM();
            // Holds the factory block in memory between the read and the write, so fields other
            // than the two options keep the values read from the phone.
            CFactoryInfo CFactInfo = new CFactoryInfo(); // SEEM location constants
            try
            {

                // Build test command and send command via Send Async
                Logger.LogMessage(LogGroup, methodName, string.Format("Using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                // The block is read before it is changed, so the write sends back the phone's own
                // values for every field except the two options.
                cmdrdelem.Build(SetProductAttributes.FactorySeemLocationInHex);
                resultCode = cmdrdelem.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A non-success read returns its own code at once, so nothing is written when the
                // current block could not be read.
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory flags failed with return code {0}", resultCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = "Failed to read factory flags";
                    return resultCode;
                }

                // Loads the ASCII data taken at index CFactoryInfo.CEFS_FACT_ID_INDEX of the reply
                // into CFactInfo, so its fields can be edited by index.
                CFactInfo.ConvertToString(cmdrdelem.GetTestCommandDataStringAscii(CFactoryInfo.CEFS_FACT_ID_INDEX));

                // Update test values
                Logger.LogMessage(LogGroup, methodName, "Update factory flags is " + HexFlag1 + HexFlag2, TraceEventType.Information, AddTimeToLogMessage);
                CFactInfo.SetDataHex(CFactInfo.nOption1Index, HexFlag1);
                CFactInfo.SetDataHex(CFactInfo.nOption2Index, HexFlag2);

                // Build SEEM STRING
                string szSeem = string.Empty;
                // The checksum is updated after the new flags are set so that it covers them, and
                // the payload is read from CFactInfo's buffer only after that update.
                CFactInfo.BuildSeem(ref szSeem);

                // Update Checksum
                CFactInfo.UpdateChecksum();
                string szSeemData = new string(CFactInfo.GetSeemDataPointerAsCharArray());

                // Update Factory Info Block
                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}, data {1}", SetProductAttributes.FactorySeemLocationInHex, szSeemData), TraceEventType.Information, AddTimeToLogMessage);
                // The location hex and the block data are sent as one concatenated string to the
                // same location that was read.
                cmdstelem.Build(SetProductAttributes.FactorySeemLocationInHex + szSeemData);
                resultCode = cmdstelem.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A failed write returns the command's code, and TestTextValue is then not set.
                if (resultCode != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Storing of factory flags failed with return code {0}", resultCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = "Failed to store factory flags";
                    return resultCode;
                }


                // Set parametric value
                parametricdata.TestTextValue = HexFlag1 + HexFlag2;

                Logger.LogMessage(LogGroup, methodName, "Storing of factory flag successful", TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException from either the read or the write lands here and is
                // reported as ReadFactoryInfoReadError; its own ErrorCode appears only in the log.
                resultCode = (int)CfcNexTestErrorCodes.ReadFactoryInfoReadError;
                parametricdata.ErrorMessage = ex.Message;
                string errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including one raised while building or parsing the block,
                // maps to PELRIVEXException.
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultCode;

        }
    }

    // This test class sets the PCBA flag in factory space

    [Test(Code = "SPCBAF", Name = "SET_PCBA_FLAG_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "Set PCBA flag using P2K command")]
    public class SetPCBAFlagP2K : BaseTest
    {
        /// <summary>
        /// enumeration specifying pre condition status 
        /// </summary>
        /// 
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,

        }

        /// <summary>
        /// Each class declares its own static copy, so GetCurrentMethod resolves to that class,
        /// here SetPCBAFlagP2K.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Delegates the whole read-modify-write to a new UpdateFactoryFlags; parametricdata is
        /// passed by ref, so that test's ErrorMessage and TestTextValue become this test's.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            UpdateFactoryFlags ObjUpdateFactoryFlags = new UpdateFactoryFlags();
            // The fixed 32-character hex string is split in half: characters 0 to 15 go to option
            // 1 and characters 16 to 31 go to option 2.
            ObjUpdateFactoryFlags.HexFlag1 = "4F60ECDAA3DA49598A49A593E28D221E".Substring(0, 16);
            ObjUpdateFactoryFlags.HexFlag2 = "4F60ECDAA3DA49598A49A593E28D221E".Substring(16);
            int resultCode = ObjUpdateFactoryFlags.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return resultCode;
        }
    }

    // This test class clears the PCBA flag in factory space

    [Test(Code = "CPCBAF", Name = "CLEAR_PCBA_FLAG_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "Clear PCBA flag using P2K command")]
    public class ClearPCBAFlagP2K : BaseTest
    {
        /// <summary>
        /// enumeration specifying pre condition status 
        /// </summary>
        /// 
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,

        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Same delegation as the PCBA set test, but with the two-character value "20" for both
        /// option fields, giving a text value of "2020" on success.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            UpdateFactoryFlags ObjUpdateFactoryFlags = new UpdateFactoryFlags();
            ObjUpdateFactoryFlags.HexFlag1 = "20";
            ObjUpdateFactoryFlags.HexFlag2 = "20";
            int resultCode = ObjUpdateFactoryFlags.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return resultCode;
        }
    }

    // This test class reads the TrackId and saves into DB for future reference
    [Test(Code = "RSTRID", Name = "READ_SAVE_TRACK_ID_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "Read and save Track Id using P2K command")]
    [UnitDataSet(FieldName = "TRACK_ID")]
    public class ReadSaveTrackId : ReadTrackIdP2K
    {
        /// <summary>
        /// enumeration specifying pre condition status 
        /// </summary>
        /// 
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestFailed = CfcNexTestErrorCodes.DPPassFA,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Public here, unlike the private LogGroup of the other test classes in this file.
        /// </summary>
        public static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// base.Execute runs the inherited ReadTrackIdP2K test, and TrackId is taken from the
        /// inherited state only when that call returns Success.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultCode = (int)CfcNexTestErrorCodes.UnknownError;
            string trackIdColumn = "TRACK_ID";

            try
            {
                // Try read factory info
                resultCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (resultCode == (int)CfcNexTestErrorCodes.Success)
                {
                    // Writes TrackId to the TRACK_ID field of CurrentPhoneUnitData, passing
                    // UnitDataSetTrackIdFieldMissing to the helper; any non-success result returns
                    // at once.
                    resultCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, trackIdColumn, TrackId, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata);

                    if (resultCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Failed to save TrackId {0} to column {1}", TrackId, trackIdColumn), TraceEventType.Information, AddTimeToLogMessage);
                        return resultCode;
                    }

                    Logger.LogMessage(LogGroup, methodName, string.Format("Saved TrackId {0} to column {1}", TrackId, trackIdColumn), TraceEventType.Information, AddTimeToLogMessage);

                    parametricdata.TestTextValue = TrackId;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", resultCode), TraceEventType.Error, AddTimeToLogMessage);
                    // Any failure code from the base read is replaced by ReadFactoryInfoReadError;
                    // the original code survives only in the log line above.
                    resultCode = (int)CfcNexTestErrorCodes.ReadFactoryInfoReadError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultCode);
                }

            }
            catch (Exception ex)
            {
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the read or the save end as PELRIVEXException, with the
                // exception message in ErrorMessage.
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultCode;

        }
    }

}
