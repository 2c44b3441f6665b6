/*
 * When an unsolicited response is parsed, stores all of its test-command data as hex text in
 * UnsolicitedResponseString, which starts empty rather than null.
 */
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchAMPSHSICLoopbackTestUnsolicitedResp : Batch
    {
        public string UnsolicitedResponseString = string.Empty;

        protected override void ParseUnsolicitedResponseData()
        {

            this.UnsolicitedResponseString = GetTestCommandDataStringHex();
        }
    }
}
