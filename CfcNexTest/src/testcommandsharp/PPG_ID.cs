/*
 * Parses an RDWR_I2C response by keeping just one byte, read from hex characters 4–5, and
 * resetting the other results to empty and zero.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class PPG_ID : RDWR_I2C
    {
        [TestCommandOutput]
        public string RDWR_I2CFinalResultString { get; private set; }

        public int RDWR_I2COutputbyte01 { get; private set; }

        public double RDWR_I2CFinalResultDEC { get; private set; }

        public double RDWR_I2CFinalResultDEC2 { get; private set; }

        protected override void ParseResponseData(string responseData)
        {
            RDWR_I2CFinalResultString = "";
            RDWR_I2CFinalResultDEC = 0;
            RDWR_I2CFinalResultDEC2 = 0;
            // Two hex digits give 0–255; a non-hex character would make Convert.ToInt32 throw.
            RDWR_I2COutputbyte01 = Convert.ToInt32(GetTestCommandDataStringHex(4, 2), 16);
        }
    }
}
