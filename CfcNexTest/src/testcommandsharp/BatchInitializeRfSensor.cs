/*
 * Stores the single byte at offset 4 of the unsolicited response data, read with
 * GetTestCommandDataByte, as FirstResponseByte.
 */
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchInitializeRfSensor : Batch
    {
        [TestCommandOutput]
        public int FirstResponseByte { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            
            this.FirstResponseByte = GetTestCommandDataByte(4, 1);
        }
    }
}
