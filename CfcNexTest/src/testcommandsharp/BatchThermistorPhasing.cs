/*
 * Stores the two-byte value at offset 4 of the response data, read with GetTestCommandDataByte, as
 * DAC.
 */
using Pritatro.DraleBex.Conversions;
using System.Security;

namespace testcommandsharp
{
    public class BatchThermistorPhasing : Batch
    {
        [TestCommandOutput]
        public int DAC { get; private set; }
        protected override void ParseUnsolicitedResponseData()
        {
            this.DAC = GetTestCommandDataByte(4, 2);
        }
    }
}
