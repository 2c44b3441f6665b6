using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test will verify whether the response from the phone matches what we expect given a recipe arg.
    /// </summary>
    [Test(Code = "SVFR",
           Name = "SAM_VERIFY_FROM_RECIPE_TCMD",
           Group = "AT",
           CqaGroup = "AT COMMAND",
           Description = "Verifies AT response in device matches value from recipe")]
    public class SamVerifyFromRecipeTCMD : AtCommandTCMD
    {               
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;        
        private string LogGroup { get { return this.loggroup; } }

        /// <summary>
        /// The empty default always fails the check below, so each recipe has to set an expected
        /// value.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "expected response in AT command")]
        public string ExpectedResponse { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
           TestPassed = 0,
           TestSkipped = 3
        }
        
        ///<summary>
        /// This is the main test method which is re-written.
        /// As we are overriding the base class method.
        /// The return type is int.
        ///</summary>
        public override int Execute(String testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;

            try
            {
                // The AT command is whatever the recipe set on the base class; this test only
                // checks the reply.
                retVal = base.Execute(testname,portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // This is a substring match with ordinal, case-sensitive comparison, so the
                // expected text may appear anywhere in the reply.
                if (!String.IsNullOrEmpty(ExpectedResponse) && AtCommandResponse.IndexOf(ExpectedResponse) >= 0)
                {
                    Logger.LogMessage(LogGroup, currentMethodName, string.Format("Expected response {0} is in At command response {1}", ExpectedResponse, AtCommandResponse), TraceEventType.Information, AddTimeToLogMessage);
                    retVal = 0;
                }
                else
                {
                    var traceMessage = string.Format("Expected response {0} is not in At command response {1}", ExpectedResponse, AtCommandResponse);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.UnknownError;
                    parametricdata.ErrorMessage = traceMessage;
                    return retVal;
                }
                
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, currentMethodName, string.Format("Exception raised"), TraceEventType.Error,
                                        AddTimeToLogMessage);

                var traceMessage = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);

                Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exc.Message;

                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            
            return retVal;
        }

    }
}
