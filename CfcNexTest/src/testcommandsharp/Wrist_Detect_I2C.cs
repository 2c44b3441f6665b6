/*
 * Keeps the raw RDWR_I2C response string and extracts two single bytes from the hex data, at
 * characters 4–5 and 10–11.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class Wrist_Detect_I2C : RDWR_I2C
    {
        [TestCommandOutput]
        public int RDWR_I2COutputbyte01 { get; private set; }

        public int RDWR_I2COutputbyte04 { get; private set; }

        public int RDWR_I2COutput { get; private set; }

        public string RDWR_I2COutputString { get; private set; }

        protected override void ParseResponseData(string responseData)
        {
            RDWR_I2COutputString = responseData;

            RDWR_I2COutputbyte01 = Convert.ToInt32(GetTestCommandDataStringHex(4, 2), 16);
            // Offset 10 is the sixth byte of the hex data string, since each byte takes two
            // characters.
            RDWR_I2COutputbyte04 = Convert.ToInt32(GetTestCommandDataStringHex(10, 2), 16);
        }
    }
}
