/*
 * Checks that the pESN stored on the phone equals the one derived from its MEID. The MEID is read
 * through ReadMEIDP2KBase at a fixed location and converted with EllaNo.Moto.Convert.ToPEsn. The
 * stored pESN is then read through ReadPEsnP2k and compared with it, ignoring case. A failed or
 * throwing read returns early with its own code and the enum name in ErrorMessage. A match records
 * both values in TestTextValue, and a mismatch returns VerifyPESNFromMEIDP2kNotMatched.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
namespace CfcNexTest.Tests
{
    using static CfcTestUtilities;

    /// <summary>
    /// Verify pESN from MEID in P2K
    /// </summary>
    [Test(Code = "VPEFME",
        Name = "VERIFY_PESN_FROM_MEID_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify pESN from MEID in P2K")]
    public class VerifyPESNFromMEIDP2k : BaseTest
    {
        /// <summary>
        /// Execute function
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            //read MEID
            var readMeidP2k = new ReadMEIDP2KBase();
            readMeidP2k.MEIDSeemLocationInHex = "0797000100000007";
            // Emptied before the read, so the value logged and converted below comes only from
            // this read.
            readMeidP2k.MEID = string.Empty;
            // Starting code; every outcome of the MEID read overwrites it before it is returned.
            var retVal = (int)CfcNexTestErrorCodes.ReadPESNFromMEIDP2KVerificationFailed;
            try
            {
                // A non-success code from the helper is returned unchanged, after it is logged and
                // its enum name is put in ErrorMessage.
                retVal = readMeidP2k.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("Fail to read MEID - Error: {0}", retVal), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }
            }
            catch (Exception exp)
            {
                Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("Exception: Fail to read MEID - Error: {0}", exp.Message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // Exceptions get their own code; the exception text only goes to the log.
                retVal = (int)CfcNexTestErrorCodes.ReadPESNFromMEIDP2KExceptionUnknown;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                return retVal;
            }

            // The pESN conversion that follows sits outside any try block, so an exception from it
            // reaches the caller.
            Logger.LogMessage(BaseTest.LogGroup, methodName, String.Format("Read MEID: {0}", readMeidP2k.MEID), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            //computed pESN from read MEID
            string pEsn = EllaNo.Moto.Convert.ToPEsn(readMeidP2k.MEID);
            Logger.LogMessage(BaseTest.LogGroup, methodName, String.Format("Computed pESN (from MEID): {0}", pEsn), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            //read pESN
            var readPESNP2k = new ReadPEsnP2k();
            // The helper logs under this class's name, resolved by reflection from the declaring
            // type of Execute.
            readPESNP2k.LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            readPESNP2k.PESNSeemLocationInHex = "0000000100000004";
            // Cleared before the read, like the MEID, so only this read supplies the value.
            readPESNP2k.PESN = string.Empty;
            try
            {
                // Handled like the MEID read, but with the pESN-specific exception code.
                retVal = readPESNP2k.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("Fail to read pESN - Error: {0}", retVal), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }
            }
            catch (Exception exp)
            {
                Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("Exception: Fail to read pESN - Error: {0}", exp.Message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ReadPESNP2KExceptionUnknown;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                return retVal;
            }
            // The comparison below ignores case, so a computed "ABCD1234" matches a read
            // "abcd1234".
            Logger.LogMessage(BaseTest.LogGroup, methodName, String.Format("Read pESN: {0}", readPESNP2k.PESN), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            //match
            if (String.Compare(pEsn, readPESNP2k.PESN, true) == 0)
            {
                Logger.LogMessage(BaseTest.LogGroup, methodName, "Read pESN and computed pESN are matched", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Both values are recorded comma-separated, MEID first.
                parametricdata.TestTextValue = readMeidP2k.MEID + "," + readPESNP2k.PESN;
                // retVal is Success here, since every other code was returned earlier.
                return retVal;
            }

            Logger.LogMessage(BaseTest.LogGroup, methodName, "Read pESN and computed pESN are not matched", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            // A mismatch returns its own code; the two values are logged above but not stored in
            // TestTextValue.
            retVal = (int)CfcNexTestErrorCodes.VerifyPESNFromMEIDP2kNotMatched;
            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
            return retVal;
        }

        #region PreCondition
        /// <summary>
        /// PreCondition options
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Precondition outcomes: passed, failed or skipped.
            /// </summary>
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestFailed = (int)CfcNexTestErrorCodes.TestFail,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedBecauseOfPreCondition
        }
        #endregion
    }
}
