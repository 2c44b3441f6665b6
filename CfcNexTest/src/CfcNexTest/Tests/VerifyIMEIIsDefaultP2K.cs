/*
 * Passes only when the IMEI read from the phone is a default value, as judged by
 * CfcTestUtilities.IsDefaultImei. Execute sets the location from the product attributes and runs
 * the inherited read. A failed read returns its code unchanged, and a non-default IMEI maps to
 * DefaultImeiReturned. Unlike ReadIMEIP2K, it does not publish the IMEI to the current-phone
 * identifiers.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;

    [Test(Code = "VIDDP2",
        Name = "VERIFY_IMEI_DEFAULT_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify IMEI using P2K command")]
    public class VerifyIMEIIsDefaultP2K : ReadIMEIP2KBase
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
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
            string errorMessage = string.Empty;

            try
            {
                IMEISeemLocationInHex = SetProductAttributes.IMEISeemLocationInHex;
                IMEI = ""; // Setting to empty string to avoide possible misinterpretation if parsing logic or test execution has a bug.
                // An unprogrammed location also comes back from the base read as NoError with
                // fifteen zeros, so that case reaches the default check below.
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }

                //Check if values match.
                if (CfcTestUtilities.IsDefaultImei(this.IMEI))
                {
                    retValue = (int)CfcNexTestErrorCodes.NoError; ;
                }
                else
                {
                    errorMessage = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", IMEI);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // A non-default IMEI fails with DefaultImeiReturned, and the read value goes
                    // into the error message.
                    retValue = (int)CfcNexTestErrorCodes.DefaultImeiReturned;
                    parametricdata.ErrorMessage = errorMessage;
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions that the base read does not catch itself, such as one from
                // the location lookup or from IsDefaultImei.
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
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
