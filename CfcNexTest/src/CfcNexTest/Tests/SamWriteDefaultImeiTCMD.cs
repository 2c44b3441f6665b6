using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test will send the string to the phone to write the default IMEI based on the number of simcards.
    /// </summary>
    [Test(Code = "SWRDFIMEI",
           Name = "SAM_WRITE_DEFAULT_IMEI_TCMD",
           Group = "UNITIDENTIFIERS",
           CqaGroup = "MEID/IMEI",
           Description = "Write default IMEI using tcmd to send AT command")]
    public class SamWriteDefaultImeiTCMD : AtCommandTCMD
    {        
        /// <summary>
        /// The log group is taken once per instance from the declaring type, so every log line from
        /// this test carries the class name.
        /// </summary>
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;        
        private string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "SAT+WRIMEI=1,00000000000000", Description = "string at command data")]
        public string DefaultImeiAtCommandData { get; set; }

        [TestParameter(DefaultValue = "2", Description = "the number of sim card")]
        public string NumOfSimcard { get; set; }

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
                // The first command always goes out, with the recipe string as given, before the
                // number of SIM cards is looked at.
                AtCommand = DefaultImeiAtCommandData;
                retVal = base.Execute(testname,portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // The comparison is exact and case sensitive, so a null recipe value throws here
                // and lands in the catch with -7739999.
                if (NumOfSimcard.Equals("2"))
                {
                    // The second slot always gets the fixed all-zero value, whatever the first
                    // recipe command held.
                    AtCommand = string.Format("SAT+WRIMEI=2,{0}", "00000000000000");
                }
                else if (NumOfSimcard.Equals("1"))
                {
                    // With one SIM card only the first write is needed, so USER_DEFINED2 is
                    // cleared and the result of the first write is returned.
                    CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "USER_DEFINED2", string.Empty,
                                                    CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                    return retVal;
                }
                else
                {
                    Logger.LogMessage(LogGroup, currentMethodName, "recipe arg NumOfSimcard invalid,it should be 1 or 2",
                                       TraceEventType.Error, AddTimeToLogMessage);
                    // Any value other than "1" or "2" fails after the first write has already been
                    // sent to the phone.
                    return (int)CfcNexTestErrorCodes.UnknownError;
                }

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal == 0)
                {
                    // USER_DEFINED2 is cleared only when the second write succeeds; on failure the
                    // field is left as it was.
                    CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "USER_DEFINED2", string.Empty,
                                                                        CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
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
