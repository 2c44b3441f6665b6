/*
 * Reads two 2-character hex values, at text offsets 8 and 18, as the first and second response
 * bytes. It also takes two TX flags with Conversion.GetBitRangeValue, using arguments 7 and 1,
 * from the bytes at offsets 4 and 9.
 */
using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchPAOnNoFlash : Batch
    {
        [TestCommandOutput]
        public UInt16 TXFlagNotTriggered { get; private set; }
        public UInt16 TXFlagTriggered { get; private set; }
        public UInt16 FirstResponseByte { get; private set; }
        public UInt16 SecondResponseByte { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {

            this.FirstResponseByte = Convert.ToUInt16(GetTestCommandDataStringHex(8, 2), 16);
            this.SecondResponseByte = Convert.ToUInt16(GetTestCommandDataStringHex(18, 2), 16);


            this.TXFlagNotTriggered = (UInt16)Conversion.GetBitRangeValue(GetTestCommandDataByte(4,1),7,1);
            this.TXFlagTriggered = (UInt16)Conversion.GetBitRangeValue(GetTestCommandDataByte(9,1),7,1);

        }
    }
}
