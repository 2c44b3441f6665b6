/*
 * Splits the response hex text into string fields according to its length. Only 8 or 24 characters
 * are accepted, and any other length throws a TestCommandException.
 */
using System.Diagnostics;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchTurboChargerLineTest : Batch
    {
        /// <summary>
        /// Fields start empty, so any field a branch does not set stays an empty string rather than
        /// null.
        /// </summary>
        public string FirstResponseByte = string.Empty;
        public string SecondResponseByte = string.Empty;

        public string ThirdResponseByte = string.Empty;

        protected override void ParseUnsolicitedResponseData()
        {
           
            // 77027025006A0000001BC8941ACF141CA700001D6C1E051CB12000001C2C000000000000000000000000000000000000000000000000000000000000000000000000000081 
            if (GetTestCommandDataStringHex().Length == 8)
            {
                // Length minus 8 is 0 here, so the whole 8-character text is taken, prefixed with
                // "0x".
                this.FirstResponseByte = "0x" + GetTestCommandDataStringHex(GetTestCommandDataStringHex().Length - 8,8); 

            }
            //check length of string normal pattern of single Batt line for 28 tcmd 
            else if(GetTestCommandDataStringHex().Length == 24)
            {
                // For 24 characters, characters 8 to 15 are kept unchanged, and the last 8, from
                // offset 16, get the "0x" prefix; the first 8 are not kept.
                this.FirstResponseByte = GetTestCommandDataStringHex(8,8);
                this.SecondResponseByte = "0x" + GetTestCommandDataStringHex(GetTestCommandDataStringHex().Length - 8,8);
            }
            else
            {
                // Any other length, including an empty response, ends parsing here.
                throw new TestCommandException(TestCommandErrorCode.BatchFailedParsingTCMDResponse, this, "", TraceEventType.Error); 
            }
        }

    }
}
