/*
 * Chains several tests to get adb running on a phone that enumerates in Blan mode, then captures
 * its logcat. The order is: read the enumeration mode, open the network socket, write the adb key,
 * query the adb daemon state, then enable adb and wait for the CDROM device to leave and the
 * network interface to return when that state is AdbDisabled, and finally run AdbLogcat. Each step
 * runs only while RetCode is still ReturnNoError, so the first failing step's code is returned.
 * The mode and adb-state readings go into a separate tempparametricdata.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "EADBCL", Name = "ENABLE_ADB_AND_CAPTURE_LOG", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "adb logcat test")]
    public class EnableAdbAndCaptureLog : BaseTest
    {
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int RetCode = (int)CfcNexTestErrorCodes.IdleReturnCode;

            testcommandclass testcmd = new testcommandclass();
            try
            {
                // Each sub-test is a new instance, prepared with UpdateFrom(this) before its
                // Execute is called.
                DetermineDeviceEnumerationMode BuildReadyCheck = new DetermineDeviceEnumerationMode();
                BuildReadyCheck.UpdateFrom(this);

                // A separate struct, so that the mode and adb-state readings never overwrite the
                // caller's ResultReading.
                ParametricDataStruct tempparametricdata = new ParametricDataStruct();
                RetCode = BuildReadyCheck.Execute(testname, portNumber, testcommandsharp, ref tempparametricdata);

                // A device not in normal (networking, Blan) mode ends the sequence with the query's return code,
                // which can be ReturnNoError, so nothing else runs.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError ||
                    tempparametricdata.ResultReading != (int)DetermineDeviceEnumerationMode.EnumerationMode.Blan)
                {
                    return RetCode;
                }

                ConnectToNetworkSocket ConnectToPhone = new ConnectToNetworkSocket();
                ConnectToPhone.UpdateFrom(this);
                // Set after UpdateFrom, so the network interface type and the fixed port 11000 are
                // the values in place when the connection test runs.
                ConnectToPhone.InterfaceType = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
                ConnectToPhone.Port = 11000;
                RetCode = ConnectToPhone.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    // The host key is written before adb is queried or enabled.
                    AdbWriteKey AdbWriteKeyTest = new AdbWriteKey();
                    AdbWriteKeyTest.UpdateFrom(this);
                    RetCode = AdbWriteKeyTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }

                if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    // determine what is the state of the adb daemon
                    QueryAdbStateP2K QueryAdbStateP2K = new QueryAdbStateP2K();
                    QueryAdbStateP2K.UpdateFrom(this);
                    // Reuses tempparametricdata, so its ResultReading now holds the adb state in
                    // place of the enumeration mode.
                    RetCode = QueryAdbStateP2K.Execute(testname, portNumber, testcommandsharp, ref tempparametricdata);
                }

                // Any other adb state skips enabling and both waits, and goes straight to the
                // logcat capture.
                if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError &&
                    tempparametricdata.ResultReading == (int)QueryAdbStateP2K.PreConditionEnum.AdbDisabled)
                {
                    EnableAdbP2K EnableAdbP2K = new EnableAdbP2K();
                    EnableAdbP2K.UpdateFrom(this);
                    RetCode = EnableAdbP2K.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                    // wait for CDROM enumeration to go away
                    if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError)
                    {
                        // Waits up to 30 seconds for the device removal that follows enabling adb.
                        WaitForDeviceRemoval WaitForCDROMRemoval = new WaitForDeviceRemoval();
                        WaitForCDROMRemoval.UpdateFrom(this);
                        WaitForCDROMRemoval.RemovalTimeoutInMilliSeconds = (int)WaitDataStruct.WAIT_TIMEOUT.TIMEOUT_30SEC;
                        RetCode = WaitForCDROMRemoval.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }

                    // wait for network enumeration
                    if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError)
                    {
                        // Then waits up to 30 seconds for the network interface to arrive again
                        // before adb is used.
                        WaitForNetworkInterfaceArrival WaitForArrivalTest = new WaitForNetworkInterfaceArrival();
                        WaitForArrivalTest.UpdateFrom(this);
                        WaitForArrivalTest.ArrivalTimeoutInMilliSeconds = (int)WaitDataStruct.WAIT_TIMEOUT.TIMEOUT_30SEC;
                        RetCode = WaitForArrivalTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }
                }

                if (RetCode == (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    // Reached both after the enable path and when adb was not reported disabled,
                    // and skipped once any earlier step has failed.
                    AdbLogcat AdbLogcatEnum = new AdbLogcat();
                    AdbLogcatEnum.UpdateFrom(this);
                    RetCode = AdbLogcatEnum.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (Exception E)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                // Only exceptions that escape the sub-tests' own handlers end here, all under a
                // single code.
                RetCode = (int)CfcNexTestErrorCodes.EnableAdbAndCaptureLogUnexpectedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return RetCode;
        }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }
    }
}
