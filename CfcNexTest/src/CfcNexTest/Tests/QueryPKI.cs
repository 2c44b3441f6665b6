/*
 * Asks the phone whether a given PKI key type is programmed, using one 006A test command, and
 * reports the answer through parametricdata.ResultReading rather than through the status code.
 * Replies of "programmed" and "not programmed" both return TestCommandNoError. Only a bad unit
 * type, an empty key type, a failed command, an unrecognised reply or an exception returns an
 * error code.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "QRYPKI", Name = "QUERY_PKI", Group = "PKI", CqaGroup = "PKI", Description = "queries if pki datablock is programmed")]
    public class QueryPKI : BaseTest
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
            /// <summary>
            /// Values are implicit, so PkiKeyProgrammed is 1, PkiKeyNotProgrammed 2 and TestSkipped
            /// 3. Execute stores the first two in ResultReading as doubles, so inserting a member
            /// above them changes the readings produced.
            /// </summary>
            PkiKeyProgrammed,
            PkiKeyNotProgrammed,
            TestSkipped,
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
                // For a production unit with key type 1234, the data is "02011234" followed by 60
                // zeros, 68 hex characters in all.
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
                    // A reply starting with "00" means programmed, and ResultReading becomes 1.
                    string message = string.Format( "pki key type {0} is programmed", this.PkiKeyType );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Information, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.TestCommandNoError;
                    parametricdata.ErrorMessage = string.Empty;
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyProgrammed;
                    return status;
                }

                if ( testcommand.TestCommandDataStringHex.StartsWith( "01" ) )
                {
                    // A reply starting with "01" means not programmed; this still passes, with
                    // ResultReading 2.
                    string message = string.Format( "pki key type {0} is not programmed", this.PkiKeyType );
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Information, AddTimeToLogMessage );
                    status = (int)CfcNexTestErrorCodes.TestCommandNoError;
                    parametricdata.ErrorMessage = string.Empty;
                    parametricdata.ResultReading = (double)PreConditionEnum.PkiKeyNotProgrammed;
                    return status;
                }

                // Any other reply, including an empty one, fails with PkiVerifyPkiInvalidResponse
                // and puts the raw reply in the message.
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
