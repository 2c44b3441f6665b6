/*
 * Reads the IMEI from a phone element addressed by a hex location, using the Rdelem command over
 * the network interface. The raw hex reply is turned into an IMEI with a recomputed Luhn check
 * digit. Subclasses set IMEISeemLocationInHex before calling Execute and read IMEI and
 * IsSeemLocationUnInitialized afterward; Execute resets both when it starts. A never-programmed
 * location is not a failure: it yields NoError, an all-zero IMEI and the flag set. Other command
 * failures map to ImeiNotFound, and other exceptions map to UnexpectedExceptionError.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;
    using PnPDeviceManagement;

    public class ReadIMEIP2KBase : BaseTest
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        // IMEI seems location in Hex
        public string IMEISeemLocationInHex
        {
            // Must be set before Execute, because it is passed as-is to Rdelem.Build and written
            // into the log lines.
            get; set;
        }

        // IMEI returned by the Test Command
        public string IMEI
        {
            // Empty after any failed read. After a successful read it holds the first
            // IMEI_COMPARE_LENGTH characters of the decoded value followed by the computed check
            // digit, or fifteen zeros for an unprogrammed location.
            get;
            set;
        }

        // Indicates if Seem Location is Unprogrammed
        public bool IsSeemLocationUnInitialized
        {
            get;
            set;
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = (int)CfcNexTestErrorCodes.GenericError;
            Rdelem testCommandObj = new Rdelem();


            IMEI = string.Empty;
            IsSeemLocationUnInitialized = false;
            try
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("using seem location {0}", this.IMEISeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                testCommandObj.Build(this.IMEISeemLocationInHex);
                retValue = testCommandObj.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (retValue == (int)CfcNexTestErrorCodes.NoError)
                {
                    // now change the IMEI returned from the command from little indian format to big indian format
                    StringBuilder builder = new StringBuilder();
                    // The reply is reordered one character at a time: character 2 comes first,
                    // then each pair from index 4 onward is swapped (5,4 then 7,6 up to 17,16).
                    // That gives 15 characters and drops characters 0, 1 and 3. For example, if
                    // characters 2, 4, 5, 6 and 7 are a, b, c, d and e, the result begins "acbed".
                    // A reply shorter than 18 characters makes Substring throw, which lands in the
                    // general catch as UnexpectedExceptionError.
                    string imei = testCommandObj.GetTestCommandDataStringHex(2);

                    builder.Append(imei.Substring(2, 1));
                    builder.Append(imei.Substring(5, 1));
                    builder.Append(imei.Substring(4, 1));
                    builder.Append(imei.Substring(7, 1));
                    builder.Append(imei.Substring(6, 1));
                    builder.Append(imei.Substring(9, 1));
                    builder.Append(imei.Substring(8, 1));
                    builder.Append(imei.Substring(11, 1));
                    builder.Append(imei.Substring(10, 1));
                    builder.Append(imei.Substring(13, 1));
                    builder.Append(imei.Substring(12, 1));
                    builder.Append(imei.Substring(15, 1));
                    builder.Append(imei.Substring(14, 1));
                    builder.Append(imei.Substring(17, 1));
                    builder.Append(imei.Substring(16, 1));
                    imei = builder.ToString();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("IMEI read from location {0} is {1}", this.IMEISeemLocationInHex, imei), TraceEventType.Information, AddTimeToLogMessage);
                    string IMEIChkDigit = "0";
                    // CalculateLuhnChecksum receives the whole reordered string; IMEI then keeps
                    // only its first IMEI_COMPARE_LENGTH characters and appends the returned digit
                    // in place of whatever followed.
                    CfcTestUtilities.CalculateLuhnChecksum(imei, out IMEIChkDigit);
                    IMEI = imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH) + IMEIChkDigit;
                    Logger.LogMessage(LogGroup, MethodName, string.Format("IMEI after computing checksum is {0}", IMEI), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Reading of imei from seem location {0} failed with return code {1}", IMEISeemLocationInHex, retValue), TraceEventType.Error, AddTimeToLogMessage);
                    // The Rdelem return code is logged and then replaced, so callers see
                    // ImeiNotFound, and the error message is that enum member's name,
                    // "ImeiNotFound".
                    retValue = (int)CfcNexTestErrorCodes.ImeiNotFound;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retValue);
                }
            }
            catch (TestCommandException ex)
            {

                // If Response ASCII error: Item never programmed, IMEI is not present. So defaulting it to 000000000000000 and the overall test should pass
                if (ex.Message.Contains("Response ASCII error: Item never programmed"))
                {
                    retValue = (int)CfcNexTestErrorCodes.NoError;
                    IMEI = "000000000000000";
                    // Set to true here and reset at the start of each run, so a reused
                    // instance does not keep the flag after a later successful read.
                    IsSeemLocationUnInitialized = true;
                    Logger.LogMessage(LogGroup,MethodName,"testcommand failed because the seem element is not initialized, setting imei to default value",TraceEventType.Warning,AddTimeToLogMessage);
                }
                else
                {
                    // Any other command failure is ImeiNotFound, with the exception text as the
                    // message.
                    parametricdata.ErrorMessage = ex.Message;
                    retValue = (int)CfcNexTestErrorCodes.ImeiNotFound;
                    string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                        ex.ErrorCode, ex.Message, ex.StackTrace);
                    Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
