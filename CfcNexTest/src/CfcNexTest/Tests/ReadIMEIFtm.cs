/*
 * Reads the IMEI from the NV location named in the product attributes and publishes it to
 * CurrentPhoneIdentifiers. The base read does the logging and error mapping; this class only flags
 * an uninitialized item in ResultReading and copies the result out.
 */
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "RIMFTM",
          Name = "READ_IMEI_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "MEID/IMEI",
          Description = "Read IMEI using FTM command")]
    public class ReadIMEIFtm : ReadIMEIFtmBase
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

                // The base sets this only for a read that reported status 5; the return code is
                // still Pass then and IMEI holds the placeholder.
                if (IsNvLocationUnInitialized)
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.NvItemUninitialized;
                }
                return retValue;
                
            }
            finally
            {
                // Runs even when the read fails, and then IMEI is the empty string the base reset
                // it to. ScannedImei is filled only when still empty, so an earlier value is kept.
                CurrentPhoneIdentifiers.PhoneImei = IMEI;
                if(string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                {
                    CurrentPhoneIdentifiers.ScannedImei = IMEI;
                }
            }
        }
    }
}
