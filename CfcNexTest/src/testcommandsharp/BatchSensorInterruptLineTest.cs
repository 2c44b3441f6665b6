using System.Diagnostics;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// The hex length tells which reply shape arrived. Any other length raises
    /// BatchFailedParsingTCMDResponse.
    /// </summary>
    public class BatchSensorInterruptLineTest : Batch
    {
        public string FirstResponseByte = string.Empty;
        public string SecondResponseByte = string.Empty;

        public string ThirdResponseByte = string.Empty;

        protected override void ParseUnsolicitedResponseData()
        {
            //check length of string "77023002000701" normal pattern of single Batt line for 30 tcmd 
            if (GetTestCommandDataStringHex().Length == 16)
            {
                this.FirstResponseByte = string.Empty;
                this.SecondResponseByte = "0x" + GetTestCommandDataStringHex(GetTestCommandDataStringHex().Length - 8,8); 
            }
            //check length of string "780530080400300000008C" normal pattern of single Batt line for 28 tcmd 
            else if(GetTestCommandDataStringHex().Length == 18)
            {
                this.FirstResponseByte = GetTestCommandDataStringHex(8,2);
                this.SecondResponseByte = "0x" + GetTestCommandDataStringHex(GetTestCommandDataStringHex().Length - 8,8);
            }
            //check length of string "780530080500280000008C240000009C" normal pattern of both Batt line for 28 tcmd 
            else if (GetTestCommandDataStringHex().Length == 28)
            {
                // In the two-line shape, two status bytes come before the final 8-digit value,
                // which goes into ThirdResponseByte.
                this.FirstResponseByte = GetTestCommandDataStringHex(8,2);
                this.SecondResponseByte = GetTestCommandDataStringHex(18,2);
                this.ThirdResponseByte = "0x" + GetTestCommandDataStringHex(GetTestCommandDataStringHex().Length - 8,8);
                
            }
            else 
            {
                 throw new TestCommandException(TestCommandErrorCode.BatchFailedParsingTCMDResponse, this, "", TraceEventType.Error);

            }
        }

    }
}
