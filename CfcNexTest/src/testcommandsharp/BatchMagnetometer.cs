using System;
using System.Linq;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// Reads sign-magnitude values for the three magnetometer axes. The offset values are filled
    /// only when the reply came from the file named below.
    /// </summary>
    public class BatchMagnetometer : Batch
    {
        [TestCommandOutput]
        public int XAxisRelativeDataMag { get; private set; }
        public int YAxisRelativeDataMag { get; private set; }
        public int ZAxisRelativeDataMag { get; private set; }
        public SByte XAxisOffsetDataMag { get; private set; }
        public SByte YAxisOffsetDataMag { get; private set; }
        public SByte ZAxisOffsetDataMag { get; private set; }
        protected override void ParseUnsolicitedResponseData()
        {
            // parse the X axis 8 digits after the header (9th digit is the first digit of X axis magnitude)
            string hexval = GetTestCommandDataStringHex(8, 8);
            // Hex offsets 8, 16 and 24 each give eight digits, one sign-magnitude field per axis.
            this.XAxisRelativeDataMag = convertSignMagintudeHexToDecimal(hexval);

            // parse the Y axis 16 digits after the header (17th digit is the first digit of Y axis magnitude)
            hexval = GetTestCommandDataStringHex(16, 8);
            this.YAxisRelativeDataMag= convertSignMagintudeHexToDecimal(hexval);

            // parse the Z axis 24 digits after the header (25th digit is the first digit of Z axis magnitude)
            hexval = GetTestCommandDataStringHex(24, 8);
            this.ZAxisRelativeDataMag = convertSignMagintudeHexToDecimal(hexval);

            // For any other file name the offset properties keep their default of 0.
            if (this.FileName.Contains("Magnetometer_tcmd.bat"))
            {
                // the offset is only for 0x3D1 tcmd responses, the format is same as above for this values but only 1 byte and lower nible starts at 42 and upper nible at 44
                hexval = GetTestCommandDataStringHex(42, 2);
                // Convert.ToSByte throws OverflowException when the decoded value is outside -128
                // to 127.
                this.XAxisOffsetDataMag = Convert.ToSByte(convertSignMagintudeHexToDecimal(hexval));

                hexval = GetTestCommandDataStringHex(44, 2);
                this.YAxisOffsetDataMag = Convert.ToSByte(convertSignMagintudeHexToDecimal(hexval));

                hexval = GetTestCommandDataStringHex(46, 2);
                this.ZAxisOffsetDataMag = Convert.ToSByte(convertSignMagintudeHexToDecimal(hexval));
            }

        }

    }
}
