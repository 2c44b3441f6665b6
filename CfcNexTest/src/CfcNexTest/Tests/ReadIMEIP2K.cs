/*
 * Reads the IMEI through the inherited element read and publishes it to the current-phone
 * identifiers. Execute takes the location from the product attributes, lets
 * ReadIMEIP2KBase.Execute do the read and decoding, and then marks an unprogrammed location in the
 * parametric result. The finally block copies IMEI to PhoneImei, and also to ScannedImei when that
 * is still empty.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;
    using PnPDeviceManagement;

    [Test(Code = "RIIDP2",
        Name = "READ_IMEI_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Read IMEI using P2K command")]
    public class ReadIMEIP2K : ReadIMEIP2KBase
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            /// <summary>
            /// Written to ResultReading when the base read found the location never programmed; the
            /// return code is then still NoError and IMEI is all zeros, so this value is the only
            /// sign of that case.
            /// </summary>
            SeemLocationUninitialized = 4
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

            try
            {
                IMEISeemLocationInHex = SetProductAttributes.IMEISeemLocationInHex;
                // Cleared before the read so that a failure path, including an exception before
                // base.Execute, publishes an empty string rather than an earlier value.
                IMEI = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (IsSeemLocationUnInitialized)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.SeemLocationUninitialized;
                }
                // Returning here still runs the finally block, which publishes whatever IMEI the
                // base read left, and that is empty after any read failure.
                return retValue;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.ImeiNotFound;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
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
                CurrentPhoneIdentifiers.PhoneImei = IMEI;
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                {
                    CurrentPhoneIdentifiers.ScannedImei = IMEI;
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }


    }

}
