/*
 * Passes only when the unit reports a locked secure state. Execute runs
 * FastBootQuerySecureState.Execute, and when that returns 0, it requires ResultReading to equal
 * PhoneLocked (4); both locked and flashing locked replies produce that value. The return is
 * checked first because on failure the base stores raw codes in ResultReading, so a native 4 could
 * otherwise look like a lock.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using System;
    using System.Reflection;
    using testcommandsharp;

    [Test(Code = "VFBVSL", Name = "FASTBOOT_VERIFY_STATE_LOCKED", Group = "FASTBOOT", CqaGroup = "reflash", Description = "verifies the unit is locked state")]
    public class FastBootVerifySecureStateLocked : FastBootQuerySecureState
    {
        #region private data
        /// <summary>
        /// Names this class in its own log lines, while the base query logs under
        /// FastBootQuerySecureState.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region private properties

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        #endregion

        #region overriden methods
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Collect the method name into a string 
            string logMethodName = MethodInfo.GetCurrentMethod().Name;

            int returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            // A mismatch, such as reading 5 for unlocked, gives PhoneIsNotInExpectedState and
            // leaves the actual state in ResultReading.
            if (returnValue == 0 && parametricdata.ResultReading != (int)PreConditionEnum.PhoneLocked)
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("phone is not locked"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                returnValue = (int)CfcNexTestErrorCodes.PhoneIsNotInExpectedState;
                parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
            }

            return returnValue;
        }

        #endregion
    }
}
