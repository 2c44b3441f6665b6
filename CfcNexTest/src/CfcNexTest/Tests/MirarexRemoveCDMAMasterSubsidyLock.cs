/*
 * Clears the SUBSIDY_LOCK_CDMA_PASSWORD value in the current unit's data set when one is present.
 * Execute first reads the field through CfcTestUtilities.GetUnitDataSetData and stops with that
 * utility's code if the read fails. It writes an empty string back only when the value it read is
 * non-empty, so a unit with no password causes no write. Exceptions become TestCommandException or
 * UnexpectedExceptionRaised codes, and the exception message is copied to the parametric data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using QualcommCommands;
using testcommandsharp;


namespace CfcNexTest.Tests
{
    #region MIRAREXS SPECIFIC , THIS AS TO CHECK IN CASE THE subsidy lock needs to be enabled/controlled at PLY stage
    #region ENABLE_PERSO_ENABLE_DEVICE_CDMA_NV_MASTER_SUBSIDY_LOCK
    /// <summary>
    /// The FieldName in the UnitDataSet attribute below must match EnableMSLColumName inside
    /// Execute, since both name the same unit data set column.
    /// </summary>
    [Test(Code = "TRFNRMSL", Name = "MIRAREX_REMOVE_CDMA_MASTER_LOCK", Group = "SUBSIDY_LOCK", Description = "Remove the MSL from the unit data set for Mirarex")]

    [UnitDataSet(FieldName = "SUBSIDY_LOCK_CDMA_PASSWORD",
        IsValueRequired = false,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing)]

    public class MirarexRemoveCDMAMasterSubsidyLock : BaseTest
    {
        /// <summary>
        /// Field initializers run inside this class's constructor, so this yields the declaring
        /// class's name for use as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// The constructor does nothing; all work happens in Execute against CurrentPhoneUnitData.
        /// </summary>
        public MirarexRemoveCDMAMasterSubsidyLock()
        {            
        }      

        /// <summary>
        /// TestPassed is implicitly 0 and TestSkipped is explicitly 3; keep these numbers stable if
        /// members are added.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // The method starts at 0, which is the success value it tests against, so a run with
            // nothing to clear returns 0.
            int returncode = 0;            
            // This is assigned only inside the catch blocks, where it carries the formatted log
            // text.
            string ExceptionMessage;
            const string EnableMSLColumName = "SUBSIDY_LOCK_CDMA_PASSWORD";
            string MSLLock = string.Empty;
            
            try
            {
                //read to see if the Subsidy lock is enabled for the unit?
                returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                      EnableMSLColumName,
                                                      CfcNexTestErrorCodes.UnitDataSetOneTimeKeypadSubsidyLockFieldMissing,
                                                      ref parametricdata, out MSLLock);
                // A nonzero read result is returned as is, without a new error code; the finally
                // block still logs the exit.
                if (returncode != 0)
                    return returncode;

                // Null or empty means no password is stored: a value of "" skips the write and the
                // method returns 0, while any other value, such as "1234", is overwritten with an
                // empty string.
                if (!string.IsNullOrEmpty(MSLLock))
                {
                    returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                                                         EnableMSLColumName,
                                                         string.Empty,
                                                         CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing,
                                                         ref parametricdata);
                    // If the write-back fails, the utility's code is returned unchanged and the
                    // stored value is left as it was read.
                    if (returncode != 0)
                        return returncode;                    
                }


            }
            catch (TestCommandException exception)
            {
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)CfcNexTestErrorCodes.TestCommandException;
                ExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exception.ErrorCode, exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, ExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                ExceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, ExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // The method returns 0 on success, a utility code from the early returns, or an
            // exception code set in the catch blocks.
            return returncode;
        }
    }
    #endregion ENABLE_PERSO_ENABLE_DEVICE_CDMA_NV_MASTER_SUBSIDY_LOCK
    #endregion MIRAREXS SPECIFIC
}
