/*
 * Parses a reply into a hex string and its unsigned decimal value, while the request itself is
 * built by the inherited RDWR_I2C code.
 */
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// Reads 4 bytes starting at character offset 4, in reply order, as one unsigned value.
    /// </summary>
    public class EKG_READ : RDWR_I2C
    {
        [TestCommandOutput]
        public string RDWR_I2CFinalResultString { get; private set; }

        public int RDWR_I2COutputbyte01 { get; private set; }

        public double RDWR_I2CFinalResultDEC { get; private set; }

        public double RDWR_I2CFinalResultDEC2 { get; private set; }

        protected override void ParseResponseData(string responseData)
        {
            RDWR_I2CFinalResultString = "";

            RDWR_I2CFinalResultString = GetTestCommandDataStringHex(4, 8);

            // RDWR_I2COutputbyte01 and RDWR_I2CFinalResultDEC2 are never written here, so they
            // keep whatever an earlier parse on this instance left.
            RDWR_I2CFinalResultDEC = Conversion.HexToUnsignedDecimal(RDWR_I2CFinalResultString);
        }
    }
}
