/*
 * Runs the IMEI-based CID fastboot provisioning inherited from ProgramCIDViaFastbootIMEI and
 * changes only the provisioning request command, to its factory form, before handing control to
 * the inherited Execute. The class attributes register it under code FCDFBI in the PKI group and
 * declare IMEI as a required unit data field.
 */
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "FCDFBI", Name = "PROGRAM_FACTORY_CID_VIA_FASTBOOT_IMEI", Group = "PKI", CqaGroup = "PKI", Description = "programs the CID datablock from fastboot")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class ProgramFactoryCIDViaFastbootIMEI : ProgramCIDViaFastbootIMEI
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Assigned before the base call so the factory command string is already in place when
            // the inherited Execute runs; that call's return value is passed back unchanged.
            prov_req_command_string = "cid_prov_req factory";
            return base.Execute( testname, portNumber, testcommandsharp, ref parametricdata );
        }
    }
}
