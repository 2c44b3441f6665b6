/*
 * Compares the ATTK public key and UID read from the device with the values held in the unit data,
 * which ProgramATTKPubKey writes in the same forms. Both stored fields are read first. Command
 * 0601 must then report status 00, 0602 returns the key and 0603 returns the UID, and each answer
 * starts with a status byte and a two-byte length. The key is compared as ASCII text after that
 * header, and the UID is compared after its hex digits are converted to ASCII. Unlike the
 * programming test, the length fields are only logged here, and the result rests on exact string
 * equality.
 */
using System;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using System.Reflection;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using static CfcNexTest.Tests.VerifyATTKPubKey;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Checks that the key and UID currently on the device still match the values in the unit data.
    /// </summary>
    [Test(Code = "VGMATT", Name = "VERIFY_ATTK_PUB_KEY", Group = "PKI", CqaGroup = "PKI", Description = "verifies attk pub key in device is valid")]
    public class VerifyATTKPubKey : BaseTest
    {
        /// <summary>
        /// Set through reflection to this class's own name, VerifyATTKPubKey, and passed as the
        /// group of every log message below.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Holds the same two values as in the programming test, 0 for passed and 3 for skipped,
        /// and is marked with the PreCondition attribute.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)0x0,
            TestSkipped = (int)0x3
        }



        /// <summary>
        /// Returns TestPassed only when both device values equal the stored ones. A missing
        /// unit-data field returns the lookup's own code, and a failed 0601 transport call returns
        /// TestCommandError. Every other command failure, bad status or mismatch returns
        /// TestCommandWriteTimeOut, so only the error message tells them apart.
        /// </summary>
        public override int Execute(String testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String LogInfo = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, LogInfo, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Replaced on every path: by a lookup or error code on an early return, by TestPassed
            // at the end, or by a catch block.
            int ret = (int)CfcNexTestErrorCodes.TestNotExecuted;

            String attk_pub_key = string.Empty;
            String attk_pub_key_uid = string.Empty;

            // The same object is rebuilt for 0601, 0602 and 0603, and each status check reads its
            // response properties right after that command's Execute.
            testcommandsharp.testcommandclass testcommandobject = new testcommandsharp.testcommandclass();
            try
            {
                // The stored values are read first, so a unit without ATTK data fails before any
                // device command is sent.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata, out attk_pub_key);
                if (ret != 0)
                {
                    return ret;
                }

                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out attk_pub_key_uid);
                if (ret != 0)
                {
                    return ret;
                }

   

                // The device-side check (0601) must report status 00 before the key and UID are
                // read back.
                testcommandobject.Build("006A", "0601");

                ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if ( ret != 0 )
                {
                    string resultInfo = string.Format("verify attk pub key failed with test command return code {0}", ret);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // The first two hex digits are the status byte. Any value other than 00 fails,
                // even when the transport call returned 0.
                if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                {
                    // Substring(1) drops the status character, so the message carries only the
                    // device text. A response of just the status byte leaves the text empty.
                    string resultInfo = string.Format("ATTK Pub Key generation failed with response " + testcommandobject.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // The key is read back only after the 0601 check has passed.
                testcommandobject.Build("006A", "0602");

                ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (ret != 0)
                {
                    string resultInfo = string.Format("get attk pub key failed with test command return code {0}", ret);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                {
                    string resultInfo = string.Format("get ATTK Pub Key failed with response {0}", testcommandobject.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }


                // Checking hardware reliable attestation parameters
                Int32 attkPubKeySizeInt = Int32.Parse(testcommandobject.TestCommandDataStringHex.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
                // As in the programming test, the ASCII view skips the status byte and the two
                // length bytes.
                String attkPubKeySizeData = testcommandobject.TestCommandDataStringAscii.Substring(3);
                Logger.LogMessage(LogGroup, LogInfo, string.Format("attk pub key size {0} and pub key data length {1}", attkPubKeySizeInt, attkPubKeySizeData.Length), TraceEventType.Information, AddTimeToLogMessage);

                // The device text after the three header characters must equal the stored key
                // exactly, using ordinal, case-sensitive comparison. The parsed size above is
                // logged but not compared, so a length difference shows up only as inequality.
                if ( !attkPubKeySizeData.Equals(attk_pub_key))
                {
                    String resultInfo = string.Format("attk pub key {0} doesnt match business value {1}", attkPubKeySizeData, attk_pub_key);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    // The device and stored keys go only to the log. The error message recorded in
                    // the parametric data is fixed text.
                    parametricdata.ErrorMessage = "attk pubkey doesnt match business system value";
                    return ret;
                }

                testcommandobject.Build("006A", "0603");

                // The UID is read only after the key has matched, so a key mismatch ends the test
                // without any UID result.
                ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (ret != 0)
                {
                    string resultInfo = string.Format("get attk uid failed with test command return code {0}", ret);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                {
                    string resultInfo = string.Format("get ATTK UID failed with response {0}", testcommandobject.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // Hex digits 2 to 5 are the two length bytes. For example, "0004" parses to 4,
                // which means 4 UID bytes or 8 hex digits, though this value is only logged.
                Int32 pubkeyuidsizeint = Int32.Parse(testcommandobject.TestCommandDataStringHex.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
                // The UID stays in hex here and is converted to ASCII below, matching the form in
                // which the programming test stored it.
                String pubkeyuidsizedata = testcommandobject.TestCommandDataStringHex.Substring(6);


                Logger.LogMessage(LogGroup, LogInfo, string.Format("attk uid size {0} and attk uid data length {1}", pubkeyuidsizeint, pubkeyuidsizedata.Length), TraceEventType.Information, AddTimeToLogMessage);

                // For example, "41424344" after the header becomes "ABCD", which must equal the
                // stored UID exactly.
                string pubkeyuidsizeasciidata = Conversion.HexStringToAsciiString(pubkeyuidsizedata);

                // The comparison uses the ASCII form, while the log line shows the raw hex digits.
                if ( !pubkeyuidsizeasciidata.Equals(attk_pub_key_uid))
                {
                    String resultInfo = string.Format("attk pub key uid {0} doesnt match business value {1}", pubkeyuidsizedata, attk_pub_key_uid);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = "attk pubkey uid doesnt match business system value";
                    return ret;
                }

                // This is reached only after both the key and the UID have matched.
                ret = (int)CfcNexTestErrorCodes.TestPassed;

            }
            catch (testcommandsharp.TestCommandException testcommandexception)
            {
                // TestCommandException is caught ahead of the general handler so its ErrorCode can
                // be logged. It maps to TestCommandWriteTimeOut, while any other exception maps to
                // InternalTestFailure.
                parametricdata.ErrorMessage = testcommandexception.Message;
                ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                String exceptionInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, LogInfo, exceptionInfo, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, LogInfo, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionInfo = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, LogInfo, exceptionInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                ret = (int)CfcNexTestErrorCodes.InternalTestFailure;
            }
            finally
            {
                // Logged on every exit, including the early returns inside the try block.
                Logger.LogMessage(LogGroup, LogInfo, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached only after the final TestPassed assignment or a caught exception, because
            // the early returns leave from inside the try block.
            return ret;

        }





    }
}
