/*
 * Parses the two hex characters at text offset 8 of the response as one byte, 0 to 255, into
 * FirstResponseByte.
 */
using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchUniversalDetectICTest : Batch
    {
        public byte FirstResponseByte { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {

            this.FirstResponseByte = Convert.ToByte(GetTestCommandDataStringHex(8, 2), 16);

        }
    }
}
