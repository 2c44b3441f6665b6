/*
 * Reads a four-digit hex result and one separate byte from an RDWR_I2C response, keeping the
 * result both as text and as a decimal.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class ALS_I2C : RDWR_I2C
    {
        [TestCommandOutput]
        public string RDWR_I2CFinalResultString { get; private set; }

        public int RDWR_I2COutputbyte01 { get; private set; }

        public double RDWR_I2CFinalResultDEC { get; private set; }

        public double RDWR_I2CFinalResultDEC2 { get; private set; }

        protected override void ParseResponseData(string responseData)
        {
            // Four hex characters starting at offset 6, so two response bytes in the order they
            // arrive.
            RDWR_I2CFinalResultString = GetTestCommandDataStringHex(6, 4);
            RDWR_I2CFinalResultDEC = Conversion.HexToUnsignedDecimal(RDWR_I2CFinalResultString);
            RDWR_I2CFinalResultDEC2 = 0;

            RDWR_I2COutputbyte01 = Convert.ToInt32(GetTestCommandDataStringHex(4, 2), 16);
        }
    }
}
