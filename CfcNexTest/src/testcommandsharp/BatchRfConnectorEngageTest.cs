
/*
 * Splits an unsolicited batch reply, read as a hex string, into up to three text fields chosen
 * only by that string's length: 16, 18 or 28 characters; any other length throws
 * TestCommandException.
 */
namespace testcommandsharp
{
    public class BatchRfConnectorEngageTest : Batch
    {
        #region 输出属性

        public string FirstResponseByte = string.Empty;
        public string SecondResponseByte = string.Empty;
        public string ThirdResponseByte = string.Empty;
        #endregion

        //ParseResponse
        protected override void ParseUnsolicitedResponseData()
        {
            if (GetTestCommandDataStringHex().Length == 16)//e.g 0188000008185201
            {
                FirstResponseByte = string.Empty;
                // The offset Length − 8 takes the last eight hex characters, so for the
                // 16-character example the offset is 8, and the result gets a 0x prefix.
                SecondResponseByte = "0x" + GetTestCommandDataStringHex((GetTestCommandDataStringHex().Length - 8), 8);
            }
            else if (GetTestCommandDataStringHex().Length == 18)
            {
                FirstResponseByte = GetTestCommandDataStringHex(8, 2);
                SecondResponseByte = "0x" + GetTestCommandDataStringHex((GetTestCommandDataStringHex().Length - 8), 8);
            }
            else if (GetTestCommandDataStringHex().Length == 28)
            {
                // In the 28-character form, two-character fields come from offsets 8 and 18, and
                // the last eight characters become ThirdResponseByte.
                FirstResponseByte = GetTestCommandDataStringHex(8, 2);
                SecondResponseByte = GetTestCommandDataStringHex(18, 2);
                ThirdResponseByte = "0x" + GetTestCommandDataStringHex((GetTestCommandDataStringHex().Length - 8), 8);
            }
            else
            {
                throw new TestCommandException(TestCommandErrorCode.BatchFailedParsingTCMDResponse, this, "", System.Diagnostics.TraceEventType.Error);
            }
        }




    }
}
