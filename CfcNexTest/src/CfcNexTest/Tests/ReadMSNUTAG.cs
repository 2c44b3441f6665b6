/*
 * Reads the device MSN through the inherited UTAG read step and publishes it to the shared
 * CurrentPhoneIdentifiers. Execute clears MSN and runs base.Execute. On a zero result it takes
 * CommandResponse as the MSN and records it in upper case as the step's text value; a nonzero
 * result becomes CommonReadFieldFailedForTest. In finally, whatever MSN holds is written to
 * PhoneMsn, and also to ScannedMsn when that is still null or empty.
 */
#region usings

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;


using Pritatro.DraleBex.Conversions;

#endregion

namespace CfcNexTest.Tests
{
    /// <summary>
    ///  Test script to read msn using UTAG
    /// </summary> 
    /// 
    [Test(
        Code = "RMSNP2",
        Name = "READ_MSN_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Read MSN using P2K command"
        )]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = false)]
    
    public class ReadMSNUTAG : FastbootReadUTAG
    {
        /// <summary>
        /// A static initializer runs in the static constructor, whose DeclaringType is this class,
        /// so the log group is "ReadMSNUTAG".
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
        /// Output property for MSN
        /// </summary>

        public string MSN { get; set; }

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;
            // Cleared first, so a value from an earlier run on this instance is not published if
            // this read fails.
            MSN = null;
            
            try
            {
                // The base step does the UTAG read and leaves the value in CommandResponse; only
                // its return code is checked here.
                iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (iRetVal == 0)
                {
                    MSN = this.CommandResponse;
                    // Only TestTextValue is upper-cased; MSN and the published PhoneMsn keep the
                    // case read from the device. If CommandResponse is null, ToUpper throws, and
                    // the general catch handles it with MSN already set to null.
                    parametricdata.TestTextValue = MSN.ToUpper();
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("MSN is {0}", MSN.ToString()), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Reading of factory info failed with return code {0}", iRetVal), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // The base code is logged and then replaced. ErrorMessage gets the enum
                    // member's name, here "CommonReadFieldFailedForTest".
                    iRetVal = (int)CfcNexTestErrorCodes.CommonReadFieldFailedForTest;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iRetVal);
                }
            }
            catch (testcommandsharp.TestCommandException tex)
            {
                // TestCommandException has to be caught before Exception, because C# requires the
                // more specific catch first. It maps to ReadMSNFailed instead of the general
                // exception code.
                parametricdata.ErrorMessage = tex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.ReadMSNFailed;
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
                // MSN is reset at entry. On a failed read it is null, and that value is
                // published here.
                CurrentPhoneIdentifiers.PhoneMsn = MSN;
                // A ScannedMsn that is already set is kept, so the device value fills it only when
                // nothing was scanned.
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMsn))
                {
                    // old behavior, where we didn't always scan the MSN
                    CurrentPhoneIdentifiers.ScannedMsn = MSN;
                }
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            
            // Possible results are 0, CommonReadFieldFailedForTest, ReadMSNFailed or
            // GeneralExceptionErrorCode.
            return iRetVal;
        }

       
    }
}
