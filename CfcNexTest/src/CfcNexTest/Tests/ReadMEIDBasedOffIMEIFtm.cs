/*
 * Reads the same NV item as the IMEI reader but publishes the value as the phone's MEID in
 * CurrentPhoneIdentifiers. An uninitialized item is flagged in ResultReading, and its placeholder
 * is replaced by fifteen zeros before it is stored.
 */
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "RMEIME",
          Name = "READ_MEID_BASED_OFF_IMEI_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "MEID/IMEI",
          Description = "Read MEID based off IMEI using FTM command")]
    public class ReadMEIDBasedOffIMEIFtm : ReadIMEIFtmBase
    {

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            NvItemUninitialized = 4
        }

        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;                                 				
            IMEINvLocationInHex = SetProductAttributes.IMEINvLocationInHex;
            IMEI = string.Empty;
            try
            {
                int retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (IsNvLocationUnInitialized)
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.NvItemUninitialized;
                }
                return retValue;
                
            }
            finally
            {
                // This is the exact string the base assigns on status 5, so mapping it here gives
                // PhoneMeid all zeros instead of the IMEI placeholder.
                if(IMEI == "000000011234560")
                {
                    IMEI = "000000000000000";
                }
                CurrentPhoneIdentifiers.PhoneMeid = IMEI;
                // ScannedMeid is set only when empty, so an earlier value wins; on a failed read
                // both receive the empty string.
                if(string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                {
                    CurrentPhoneIdentifiers.ScannedMeid = IMEI;
                }
            }
        }
    }
}
