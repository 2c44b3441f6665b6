/*
 * Checks that a UTAG value read from the device matches the order-info field named by
 * ValuestoValidate, then records a checksum of the matched value. Execute looks the field up with
 * GetOrderInfoData, logs it, and runs base.Execute to fill CommandResponse. It then compares the
 * two, ignoring case. On a match, the Crc32 value of the business value's ASCII bytes goes to
 * ResultReading and the response to TestTextValue. A mismatch returns UnknownError with a message
 * in ErrorMessage, and nonzero codes from the lookup or the base step pass through.
 */
#region usings

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Text;


using Pritatro.DraleBex.Conversions;

#endregion


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify the order info values through fastboot UTAG method
    /// </summary>   
    /// 
    [Test(
        Code = "VROADB",
        Name = "VERIFY_VALUES_FROM_ORDERINFO_THROUGH_FASTBOOT_UTAG",
        Group = "",
        CqaGroup = "",
        Description = "Verify order info using fastboot UTAG"
        )]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    
    public class VerifyValuesFromOrderInfoFastboot : FastbootReadUTAG

    {
        /// <summary>
        /// Set in the static constructor, where DeclaringType is this class, giving the log group
        /// "VerifyValuesFromOrderInfoFastboot".
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Step property
        /// </summary>
        ///         
        [TestParameter(DefaultValue = "TRACK_ID", Description = "identifiers to validate")]
        public string ValuestoValidate { get; set; }

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts as UnknownError; a mismatch below leaves the step with this same code.
            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldName = ValuestoValidate;
            string businessSystemValue = string.Empty;
            string responsesb = string.Empty;

            try
            {
                // The lookup is told a value is not required. A nonzero result returns before the
                // device is read, and finally still logs the exit.
                iRetVal = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                                                                            fieldName,
                                                                            false,//IsValueRequired
                                                                            CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing,
                                                                            ref parametricdata,
                                                                            out businessSystemValue);
                if (iRetVal != 0)
                    return iRetVal;
                    

              BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("value from business system for {0} is {1}", fieldName, businessSystemValue), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
             
              // The base step puts the device value in CommandResponse; its nonzero code is
              // returned unchanged.
              iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
              if (iRetVal != 0)
              {
                  return iRetVal;
              }
             
               // The comparison is ordinal and ignores case, so "ab" matches "AB". A null
               // CommandResponse makes Equals throw, and the general catch turns that into
               // GeneralExceptionErrorCode.
               if (CommandResponse.Equals(businessSystemValue, StringComparison.OrdinalIgnoreCase))
                {                  
                    // The checksum is taken over the business-system string, not the phone's: a
                    // phone "ab" matching "AB" is hashed as "AB". ASCII encoding turns non-ASCII
                    // characters into '?' before hashing.
                    byte[] hash = Encoding.ASCII.GetBytes(businessSystemValue);
                    Crc32 CRC = new Crc32();
                    // The return value of ComputeHash is not used; the result is read from
                    // CrcValue afterwards.
                    CRC.ComputeHash(hash);
                    parametricdata.ResultReading = CRC.CrcValue;

                    parametricdata.TestTextValue = CommandResponse;
                    iRetVal = 0;
                }
                else
                {
                    string errormsg = string.Format("business system {0} value {1} does not match phone value {2}", fieldName, businessSystemValue, CommandResponse);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // This is the same code the step starts with; the details are carried in
                    // ErrorMessage.
                    iRetVal = (int)CfcNexTestErrorCodes.UnknownError;                   
                    parametricdata.ErrorMessage = errormsg;
                }
             
            }
            catch (testcommandsharp.TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Must come before the general catch. Test command failures during the read report
                // GetUnitDataSetDataFailed.
                iRetVal = (int)CfcNexTestErrorCodes.GetUnitDataSetDataFailed;
                string errormsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string errormsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached after the comparison or a catch; the two early returns above skip it, but
            // finally still runs for them.
            return iRetVal;
        }
    }
}
