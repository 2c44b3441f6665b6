/*
 * Checks the phone's UFS memory part through device test commands, all built with 0C1B as the
 * first argument on one testcommandclass instance. Per the error messages, the first response's
 * hex must start with 01 (part present) and then 05 (device type). Eight hex characters after that
 * give the size in KB, which must lie within UfsSizeLowerLimit and UfsSizeUpperLimit inclusive.
 * Four further reads collect vendor ID, name, model and revision as ASCII and join them into
 * TestTextValue, but only the size checks decide the result. VerifyUFSPartFromDownloadSet reuses
 * this class with limits taken from the download set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{

    [Test(
        Code = "VUFSCS",
        Name = "VERIFY_UFS_PART",
        Group = "MSD",
        CqaGroup = "Memory Parts",
        Description = "verifies the UFS part size and vendor")]

    public class VerifyUFSPart : BaseTest
    {
        private string LogGroup => Loggroup;
        private static readonly string Loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;

        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3,
        }

        /// <summary>
        /// Default 7549747; an inclusive bound compared against the size parsed from the first
        /// response.
        /// </summary>
        [TestParameter(
            DefaultValue = "7549747",
            Description = "Lower limit of ufs part size in KB")]
        public int UfsSizeLowerLimit { get; set; }

        /// <summary>
        /// Default 8388608, which is 00800000 in hex; an inclusive bound.
        /// </summary>
        [TestParameter(
            DefaultValue = "8388608",
            Description = "Upper limit of ufs part size in KB")]
        public int UfsSizeUpperLimit { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var result = (int)CfcNexTestErrorCodes.NoError;
            // One instance carries all five commands; each response is read right after its
            // Execute and before the next Build.
            var tc = new testcommandclass();

            try
            {
                tc.Build("0C1B", "00030007");
                result = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, $"Reading of ufs part status and size failed {result}",
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A failing code is replaced with TcExecuteReturnRemoteFail, the same code
                    // returned by each failed check on the size response.
                    result = (int)CfcNexTestErrorCodes.TcExecuteReturnRemoteFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    return result;
                }

                // Layout by hex-string character offsets: 0-1 must be 01, 2-3 must be 05, and 4-11
                // hold the size. A response shorter than 12 characters makes Substring throw,
                // which the general catch reports as TestRunTimeException.
                if (!tc.GetTestCommandDataStringHex().Substring(0, 2).Equals("01"))
                {
                    result = (int)CfcNexTestErrorCodes.TcExecuteReturnRemoteFail;
                    var errMsg = $"tcmd response indicates ufs part is not present";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                if (!tc.GetTestCommandDataStringHex().Substring(2, 2).Equals("05"))
                {
                    result = (int)CfcNexTestErrorCodes.TcExecuteReturnRemoteFail;
                    var errMsg = $"tcmd response indicates ufs device type is not correct";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                // Parses eight hex characters as a 32-bit value in KB. For example, 007FFFFF gives
                // 8388607, which is inside the default limits of 7549747 to 8388608. With
                // AllowHexSpecifier, a value whose top bit is set parses as negative and so falls
                // below a positive lower limit.
                var ufsPartSizeKb =
                    int.Parse(tc.GetTestCommandDataStringHex().Substring(4, 8),
                        System.Globalization.NumberStyles.AllowHexSpecifier,
                        System.Globalization.CultureInfo.InvariantCulture);

                // Both bounds are inclusive, so a size equal to either limit passes.
                if (ufsPartSizeKb > UfsSizeUpperLimit || ufsPartSizeKb < UfsSizeLowerLimit)
                {
                    result = (int)CfcNexTestErrorCodes.TcExecuteReturnRemoteFail;
                    var errMsg = $"ufs part size ({ufsPartSizeKb}) is outside of allowed limits ({UfsSizeLowerLimit})-({UfsSizeUpperLimit})";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                var vendorId = string.Empty;
                var vendorName = string.Empty;
                var vendorModel = string.Empty;
                var vendorRevision = string.Empty;

                // Unlike the three reads after it, this vendor ID read has no local try, so a
                // thrown exception reaches the outer catches and fails the test. A failing code
                // only leaves vendorId empty.
                tc.Build("0C1B", "000802");
                result = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (result == (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, $"read vendor ID of part: {tc.GetTestCommandDataStringAscii()}",
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    vendorId = tc.GetTestCommandDataStringAscii();
                }

                // Each remaining vendor read is wrapped so that an exception leaves its field
                // empty and the next read still runs.
                try
                {
                    tc.Build("0C1B", "000803");
                    result = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (result == (int)CfcNexTestErrorCodes.NoError)
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, $"read vendor name of part: {tc.GetTestCommandDataStringAscii()}",
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        vendorName = tc.GetTestCommandDataStringAscii();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    tc.Build("0C1B", "000804");
                    result = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (result == (int)CfcNexTestErrorCodes.NoError)
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, $"read vendor model of part: {tc.GetTestCommandDataStringAscii()}",
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        vendorModel = tc.GetTestCommandDataStringAscii();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    tc.Build("0C1B", "000805");
                    result = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (result == (int)CfcNexTestErrorCodes.NoError)
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, $"read vendor revision of part: {tc.GetTestCommandDataStringAscii()}",
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        vendorRevision = tc.GetTestCommandDataStringAscii();
                    }
                }
                catch (Exception)
                {
                }

                // Unread fields stay empty; for example, with only ID and revision read the value
                // is ID___REV.
                parametricdata.TestTextValue = $"{vendorId}_{vendorName}_{vendorModel}_{vendorRevision}";

                // The vendor reads are best-effort, so the return value reflects the size check,
                // and a failed vendor read does not fail the test.
                return (int)CfcNexTestErrorCodes.NoError;
            }
            catch (TestCommandException ex)
            {
                // Reached from the size query or the vendor ID read, the Execute calls not wrapped
                // locally; mapped to the same code as the failed size checks.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.TcExecuteReturnRemoteFail;
                var exMsg = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMsg,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, "Exception raised",
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var exMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMessage,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.TestRunTimeException;
                return result;
            }
            finally
            {
                // Runs on every return above, so each early exit is still logged.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
