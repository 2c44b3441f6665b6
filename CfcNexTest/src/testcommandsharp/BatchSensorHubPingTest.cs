/*
 * Parses the two hex characters at text offset 8 of the response as one base-16 value, 0 to 255,
 * into FirstResponseByte.
 */
using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchSensorHubPingTest : Batch
    {
        [TestCommandOutput]
        public UInt16 FirstResponseByte { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {

            this.FirstResponseByte = Convert.ToUInt16(GetTestCommandDataStringHex(8, 2), 16);

        }
    }
}
