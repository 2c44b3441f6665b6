/*
 * Checks that a given PKI key type is programmed on the phone by sending the same 006A query data
 * that QueryPKI builds. Unlike QueryPKI, it passes only when the reply starts with "00", and a
 * passing run sets ResultReading to PkiKeyAlreadyProgrammed (4). Any other reply, including the
 * "01" not-programmed answer, fails with PkiVerifyPkiInvalidResponse. A bad unit type, an empty
 * key type, a failed command or an exception also returns an error code.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "VRYPKI", Name = "VERIFY_PKI", Group = "PKI", CqaGroup = "PKI", Description = "verifies pki datablock is programmed")]
    public class VerifyPKI : BaseTest
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// Required: empty or null fails with PkiKeyTypeNotPresent before any command is sent. It
        /// is followed by 60 zero characters in the command data.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "pki key type")]
        public string PkiKeyType
        {
            get;
            set;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            /// <summary>
            /// Explicit values keep the success reading at 4 even if members are reordered.
            /// SkippingForEngineeringUnit is not assigned in Execute, because engineering units are
            /// queried the same way as production units.
            /// </summary>
            PkiKeyAlreadyProgrammed = 4,
            SkippingForEngineeringUnit = 5,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int status = (int)CfcNexTestErrorCodes.UnknownError;
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();
            string data = string.Empty;

            try
            {
                // query unit type and verify pki datablock
                if ( this.CurrentPhoneIdentifiers.PhoneType != PhonePartStatus.Production
                    && this.CurrentPhoneIdentifiers.PhoneType != PhonePartStatus.Engineering )
                {
                    // Only production and engineering units pass; any other part type stops before
                    // the phone is contacted.
                    string message = string.Format( "invalid phone part type {0}", Enum.GetName( typeof( PhonePartStatus ), this.CurrentPhoneIdentifiers.PhoneType ) );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.PkiInvalidPhonePartType;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                // 0x02: engineering unit, 1 - production unit
                if ( this.CurrentPhoneIdentifiers.PhoneType == PhonePartStatus.Production )
                {
                    // The check above guarantees one of these two assignments runs, so the unit
                    // type byte is never empty when the command is built.
                    data = "01";
                }
                else if ( this.CurrentPhoneIdentifiers.PhoneType == PhonePartStatus.Engineering )
                {
                    data = "02";
                }

                if ( string.IsNullOrEmpty( this.PkiKeyType ) )
                {
                    string message = string.Format( "PkiKeyType is null or empty" );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.PkiKeyTypeNotPresent;
                    parametricdata.ErrorMessage = message;
                    return status;
                }
                // For an engineering unit with key type 1234, the data is "02021234" followed by
                // 60 zeros, 68 hex characters in all.
                data = "02" + data + this.PkiKeyType + new string( '0', 60 );
                testcommand.Build( "006A", data );
                // A nonzero return becomes PkiVerifyPkiTestCommandFailed; test command exceptions
                // go to the catch below.
                status = (int)testcommand.Execute( portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds );
                if ( status != (int)CfcNexTestErrorCodes.TestCommandNoError )
                {
                    string message = string.Format( "verify pki failed with test command return code {0}", status );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.PkiVerifyPkiTestCommandFailed;
                    parametricdata.ErrorMessage = message;
                    return status;
                }

                if ( testcommand.TestCommandDataStringHex.StartsWith( "00" ) )
                {
                    string message = string.Format( "pki key type {0} is programmed", this.PkiKeyType );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Information, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.TestCommandNoError;
                    parametricdata.ErrorMessage = string.Empty;
                    // ResultReading becomes 4 as a double.
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyAlreadyProgrammed;
                    return status;
                }

                // Every reply other than "00", including "01" and an empty reply, fails here with
                // the raw reply in the message.
                string failMessage = string.Format( "verify pki data response {0} is invalid", testcommand.TestCommandDataStringHex );
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, failMessage, TraceEventType.Error, AddTimeToLogMessage );
                status = (int)CfcNexTestErrorCodes.PkiVerifyPkiInvalidResponse;
                parametricdata.ErrorMessage = failMessage;
                return status;
            }
            catch ( testcommandsharp.TestCommandException tce )
            {
                // Exceptions here map to the PkiProgramPki error codes, not the PkiVerifyPki codes
                // used above.
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.PkiProgramPkiTestCommandFailed;
                string message = string.Format( "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace );
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
            }
            catch ( Exception e )
            {
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( "Exception raised" ), TraceEventType.Error, AddTimeToLogMessage );
                string message = string.Format( "Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace );
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );

                parametricdata.ErrorMessage = e.Message;

                status = (int)CfcNexTestErrorCodes.PkiProgramPkiUnknownTestError;
            }
            finally
            {
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage );
            }

            // Reached only from the catch blocks, since every path in the try returns.
            return status;
        }
    }
}
