namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test that records whether the phone powered up as mass storage. The answer goes in
    /// ResultReading, using the values 4 and 5 from PreConditionEnum.
    /// </summary>
    [Test(Code = "DPEMSD", Name = "WAS_PHONE_CONNECTED_AS_MSD", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "check if phone was connected as msd")]
    public class DidPhoneEnumerateAsMSD : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            //These are the results for the actual test
            //The response to a passed test condition
            //If the connect was successful
            PhoneConnectedAsMSD = 4,
            //The response to a failed test condition
            //If the connect was not successful
            PhoneNotConnectedAsMSD = 5
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Always returns NoErrorValue, so the result is carried only by ResultReading.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (CurrentPhoneIdentifiers.DidPhonePowerUpAsMSD)
            {
                parametricdata.ResultReading = (int)PreConditionEnum.PhoneConnectedAsMSD;
            }
            else
            {
                parametricdata.ResultReading = (int)PreConditionEnum.PhoneNotConnectedAsMSD;
            }
                      
            return (int)CfcNexTestErrorCodes.NoErrorValue;
        }
    }
}
