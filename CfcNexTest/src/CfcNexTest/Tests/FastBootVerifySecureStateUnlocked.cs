/*
 * Passes only when the unit reports an unlocked secure state, which comes from an unlocked or
 * flashing unlocked reply. Execute runs the inherited query and compares ResultReading with
 * PhoneUnlocked (5) only when the base returned 0, because a failing base run leaves raw or error
 * codes in the reading.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using System;
    using System.Reflection;
    using testcommandsharp;

    [Test(Code = "VFBVSU", Name = "FASTBOOT_VERIFY_STATE_UNLOCKED", Group = "FASTBOOT", CqaGroup = "reflash", Description = "verifies the unit is unlocked state")]
    public class FastBootVerifySecureStateUnlocked : FastBootQuerySecureState
    {
        #region private data
        /// <summary>
        /// Names this class in its own log lines, while the base query logs under its own name.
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

            // A locked unit, for example, gives reading 4, so the test returns
            // PhoneIsNotInExpectedState with 4 still in ResultReading.
            if (returnValue == 0 && parametricdata.ResultReading != (int)PreConditionEnum.PhoneUnlocked)
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("phone is not unlocked"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                returnValue = (int)CfcNexTestErrorCodes.PhoneIsNotInExpectedState;
                parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
            }

            return returnValue;
        }

        #endregion
    }
}
