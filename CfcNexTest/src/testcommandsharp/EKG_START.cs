/*
 * Overrides RDWR_I2C parsing so that each response only resets the result string to empty and both
 * decimal results to zero; no response bytes are read here.
 */
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class EKG_START : RDWR_I2C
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
        }
    }
}
