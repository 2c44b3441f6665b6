
/*
 * Reads an unsolicited test-command response as a hex string and picks its layout by length alone:
 * 16, 18 or 28 digits. Each layout puts the last eight digits, prefixed with "0x", into the final
 * field, and fills one-byte fields at fixed hex offsets before it; any other length throws.
 */
namespace testcommandsharp
{
    public class BatchRedetectHeadsetTest : Batch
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
                // Offset is length minus 8, so "0188000008185201" gives "0x08185201".
                SecondResponseByte = "0x" + GetTestCommandDataStringHex((GetTestCommandDataStringHex().Length - 8), 8);
            }
            else if (GetTestCommandDataStringHex().Length == 18)
            {
                FirstResponseByte = GetTestCommandDataStringHex(8, 2);
                SecondResponseByte = "0x" + GetTestCommandDataStringHex((GetTestCommandDataStringHex().Length - 8), 8);
            }
            else if(GetTestCommandDataStringHex().Length == 28)
            {
                FirstResponseByte = GetTestCommandDataStringHex(8, 2);
                // At 28 digits there are two one-byte fields, at hex offsets 8 and 18.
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
