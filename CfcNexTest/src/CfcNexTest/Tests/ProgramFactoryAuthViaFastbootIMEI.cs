/*
 * Programs a factory authentication datablock over fastboot by reusing the inherited
 * CID-programming test: Execute logs entry, swaps in a factory_auth request command and hands the
 * rest of the run to the base class.
 */
using System.Diagnostics;
using System.Linq;
using CfcNexTest.DataAccess;
using testcommandsharp;
using CfcNexTest;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The unit data set must supply an IMEI field with a value, and the attribute names the error
    /// code used when the field or value is missing.
    /// </summary>
    [Test(Code = "PFAFBI",
    Name = "PROGRAM_FACTORY_AUTH_VIA_FASTBOOT_IMEI",
    Group = "PKI", CqaGroup = "PKI", Description = "programs factory auth datablock from fastboot")]
    [UnitDataSet(FieldName = "IMEI",
    IsValueRequired = true,
    FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class ProgramFactoryAuthViaFastbootIMEI : ProgramCIDViaFastbootIMEI
    {
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Marked as the precondition set, listing passed (0) and skipped (3).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Inside a field initializer GetCurrentMethod returns the constructor, so this yields this
        /// class's own name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            // Set before delegating; this command string is the only change from the inherited
            // run.
            prov_req_command_string = "cid_prov_req factory_auth";
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }
}
