using System;
using System.Reflection;
using System.Windows.Forms;

using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test to verify getvar frp-state
    /// </summary>
    ///
    /// <remarks>
    /// MetaData
    /// <constant name="FGVFRP-000">TESTSTART</constant>
    /// <constant name="FGVFRP-444, FRP state not protected">FrpStateNotProtected</constant>
    /// <constant name="FGVFRP-555, FRP state is protected">FrpStateProtected</constant>
    /// <constant name="FGVFRP-333, Frp state is invalid">GetVarDataInvalid</constant>
    /// <constant name="FGVFRP-999">TESTPASS</constant>
    /// </remarks>
	[Test(
	 Code = "FGCFRP",
	 Name = "FASTBOOT_GETVAR_CHECK_FRP",
	 Group = "UTAG",
	 CqaGroup = "Factory Verification",
     Description = "checks getvar frp-state")]
	public class FastbootCheckFrpState : FastBootReadUsingGetVar
	{
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Verify getvar frp-state is no protection (0)
        /// </summary>
        /// <param name="testName">Name of the test</param>
        /// <param name="portNumber">Pnp Port Number</param>
        /// <param name="testCommand">An object of Testtool API that allows interaction with tests</param>
        /// <param name="parametricData">parametric data structure updated by the test executives</param>
        /// <returns>A result structure populated with all the results of this test execution</returns>
        /// <remarks>
        /// Result initially defaults to testcommandsharp.testpass
        /// Result should be set to testcommandsharp.testfail if the test has failed.
        /// if retrying is desired, then the resolution_response should be set to retest otherwise
        /// it is up to the sequence to decide on what action to take.  The Sequence must be set to retry
        /// mode in the initial Start TestUtility before this test can be retried programatically.
        /// </remarks>
        ///

        /// <constant name="FGVFRP-444, FRP state not protected">FrpStateNotProtected</constant>
        /// <constant name="FGVFRP-555, FRP state is protected">FrpStateProtected</constant>
        /// <constant name="FGVFRP-333, Frp state is invalid">GetVarDataInvalid</constant>
        /// <constant name="FGVFRP-999">TESTPASS</constant>
        public override int Execute(string testName,
                                      int portNumber,
                                      testcommandclass testCommandSharp,
                                      ref CfcNexTest.DataAccess.ParametricDataStruct parametricData)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int resultValue = 0;

            try
            {
                // Overwrites any configured field name; this test always reads "frp-state".
                this.GetVarField = "frp-state";
                resultValue = base.Execute(testName, portNumber, testCommandSharp, ref parametricData);

                if (resultValue == (int)CfcNexTestErrorCodes.Sucess)
                {
                    if (string.IsNullOrEmpty(GetVarData))
                    {
                        GetVarData = string.Empty;
                    }

                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("GetVar field {0} : Phone value {1} ", GetVarField, GetVarData), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                    parametricData.TestTextValue = GetVarData;

                    // Lower-cased because the base upper-cases the value; only the exact text "no
                    // protection (0)" counts as valid, so extra spaces or other wording count as
                    // protected.
                    if (GetVarData.ToLower().Equals("no protection (0)"))
                    {
                        // This test only records valid or invalid in ResultReading and still
                        // returns success, leaving the decision to the sequence.
                        parametricData.ResultReading = (int)FastbootCheckFrpState.PreConditionEnum.FrpStateValid;                        
                    }
                    else
                    {
                        parametricData.ResultReading = (int)FastbootCheckFrpState.PreConditionEnum.FrpStateInvalid;
                    }
                }
            }
            catch (TestCommandException tce)
            {
                parametricData.ErrorMessage = tce.Message;
                resultValue = (int)CfcNexTestErrorCodes.TestCommandInterfaceError;
                string errormessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricData.ErrorMessage = e.Message;
                resultValue = (int)CfcNexTestErrorCodes.UnexpectedError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return resultValue;
        }

        /// <summary>
        /// Pre conditions for test <code>FastbootCheckFrpState</code>
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <constant name="0">N/A</constant>
            TestPassed = 0,
            /// <constant name="3">Skip</constant>
            TestSkipped = 3,
            /// <constant name="4">FRP state valid</constant>
            FrpStateValid = 4,
            /// <constant name="5">FRP state invalid</constant>
            FrpStateInvalid = 5
        }
	} // end class FastbootCheckFrpState
}
