/*
 * Reads the phone's track id from the factory tracking record with an Rdelem P2K command over the
 * network interface, and publishes it for later tests. On a successful read, the serial number
 * field of the parsed CFactoryInfo becomes TrackId. Its uppercase form is written to
 * parametricdata.TestTextValue and CurrentPhoneIdentifiers.UsbSerialNumber. Whatever the outcome,
 * the finally block copies TrackId into PhoneTrackId and fills ScannedTrackId only if it is empty.
 * VerifyTrackIdP2K runs this Execute through base and then reads TrackId.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using PnPDeviceManagement;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "RTIDP2",
        Name = "READ_TRACK_ID_P2K",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Read Track Id using P2K command")]
    public class ReadTrackIdP2K : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Keeps the case exactly as read from the record, unlike the uppercased copies stored
        /// elsewhere; VerifyTrackIdP2K compares this raw value.
        /// </summary>
        public string TrackId { get; set; }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
          ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.BaseErrorCode;
            Rdelem command = new Rdelem();
            CFactoryInfo factoryInfo = new CFactoryInfo();
            // Reset before the read so that a failed attempt leaves an empty id in PhoneTrackId
            // rather than a value from an earlier run on this instance.
            TrackId = String.Empty;

            try
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                command.Build(SetProductAttributes.FactorySeemLocationInHex);
                retcode = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retcode == (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    // The ASCII response data is parsed into factoryInfo so that fields can be
                    // taken out by index.
                    factoryInfo.ConvertToString(command.GetTestCommandDataStringAscii(1));
                    TrackId = factoryInfo.GetDataAsString(factoryInfo.nSerialNumberIndex);
                    parametricdata.TestTextValue = TrackId.ToUpper();
                    // Stored as the USB serial number so that the USB serial check and update
                    // tests work against the serial found in the record.
                    CurrentPhoneIdentifiers.UsbSerialNumber = TrackId.ToUpper();
                    Logger.LogMessage(LogGroup, methodName, string.Format("Track ID is {0} and factory tracking is {1}", TrackId, factoryInfo.GetDataAsString(factoryInfo.nSerialNumberIndex)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodName, string.Format("Track ID is {0}", TrackId.ToString()), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", retcode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A non-zero command result is reported as TestCommnandException, with the
                    // enum name as the message; the raw code appears only in the log.
                    retcode = (int)CfcNexTestErrorCodes.TestCommnandException;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                retcode = (int)CfcNexTestErrorCodes.TestCommnandException;
                parametricdata.ErrorMessage = ex.Message;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;
            }
            finally
            {
                // Runs on every path, so PhoneTrackId is empty after a failed read, and a track id
                // scanned earlier keeps priority over the one read here.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retcode;
        }
    }
}
