/*
 * Clears a UTAG item by writing it with empty data and a length of "0000", reusing the UTAGWrite
 * base test for the device write. Execute checks that the ItemField parameter is set, assigns
 * ItemData and ItemLength, then delegates to base.Execute and returns its result unchanged.
 * Exceptions that escape the base call become WriteUTAGCommandFailed or GeneralExceptionRaised,
 * and the exception message becomes the parametric error text. PreConditionEnum names the
 * precondition values 0 and 3.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(
    Code = "UTCFBM",
    Name = "UTAG_CLEAR_FACTORY_BOOTMODE",
    Group = "UTAG",
    CqaGroup = "Factory Verification",
    Description = "clear utag boot mode by writing 0 bytes"),
     
    ]
    public class UTAGClearFactoryBM : UTAGWrite
    {
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region TestParameters


        /// <summary>
        /// Its default is empty, so it must be configured for each use; an empty value fails
        /// Execute before any device command is sent.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "utag item field")]
        override public string ItemField { get; set; }

        #endregion TestParameters

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #region Execute

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnCode = (int)CfcNexTestErrorCodes.Ok;
            // Declared but not read in this method.
            string errorFixIt = string.Empty;
            try
            {
                //validate required test parameters
                if(string.IsNullOrEmpty(ItemField))
                {
                    // A missing item field fails with UnitDataSetFieldMissingFromCollection, and
                    // the error text is that member's name.
                    returnCode = (int)CfcNexTestErrorCodes.UnitDataSetFieldMissingFromCollection;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }

                //set the default data to be written and the length of the item
                ItemData = "";
                // The length is four hex digits; "0000" goes with the empty ItemData set just
                // above.
                ItemLength = "0000";

                //call base test
                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Both values are assigned before delegating, and whatever base.Execute returns is
                // passed back unchanged.
                return returnCode;
            }
            catch (TestCommandException tce)
            {
                //set parmetric data errormessage
                parametricdata.ErrorMessage = tce.Message;
                // A command exception thrown during the write is reported as a failed UTAG write.
                returnCode = (int)CfcNexTestErrorCodes.WriteUTAGCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception becomes GeneralExceptionRaised, and its message becomes the
                // error text.
                returnCode = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {

                // Logged on every path, including the early return for a missing item field.
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            }
            return returnCode;
        }

        #endregion Execute

        /// <summary>
        /// Marked with PreCondition; 0 is named TestPassed and 3 is named TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
