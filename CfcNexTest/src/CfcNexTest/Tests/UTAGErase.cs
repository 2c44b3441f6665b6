/*
 * Erases a UTAG item by writing a single zero byte, "00" with length "0001", through the UTAGWrite
 * base test. Execute requires ItemField to be set, assigns ItemData and ItemLength, then calls
 * base.Execute and returns its result as is. Exceptions from the base call become
 * WriteUTAGCommandFailed or GeneralExceptionRaised, with the message copied into the parametric
 * data. Unlike UTAGClearFactoryBM, which writes zero bytes, this writes one byte.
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
    Code = "UTEUDS",
    Name = "UTAG_ERASE",
    Group = "UTAG",
    CqaGroup = "Factory Verification",
    Description = "erase utag by writing 1 byte of 0"),
    ]
    public class UTAGErase : UTAGWrite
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
        /// Empty by default; left empty, it fails Execute with
        /// UnitDataSetFieldMissingFromCollection before any device command.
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
                    // The error text is the enum member name that Enum.GetName returns.
                    returnCode = (int)CfcNexTestErrorCodes.UnitDataSetFieldMissingFromCollection;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }

                //set the default data to be written and the length of the item
                ItemData = "00";
                // "0001" is one byte as four hex digits, matching the two hex characters of "00".
                ItemLength = "0001";

                //call base test
                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // The base result is returned directly, so the catch blocks below only handle
                // exceptions that escape base.Execute.
                return returnCode;
            }
            catch (TestCommandException tce)
            {
                //set parmetric data errormessage
                parametricdata.ErrorMessage = tce.Message;
                // A command exception during the write is reported as WriteUTAGCommandFailed,
                // keeping the exception's message as the error text.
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
                // Any other exception maps to GeneralExceptionRaised.
                returnCode = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {

                // Logged on every exit path, including the early return for a missing item field.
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
