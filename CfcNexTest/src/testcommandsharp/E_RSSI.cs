/*
 * Builds the P2K RSSI command with opcode "1004" from channel, path, bandwidth and measurement
 * count. After a response, it parses the echoed path and the two readings into the output
 * properties.
 */
using System;

namespace testcommandsharp
{
    // E_RSSI Test Command: OPCode 1004 --> Used for reading RSSI values in P2K
    public class E_RSSI : testcommandclass
    {
        public override int Build()
        {
            // UInt16 and byte inputs cannot exceed the X4 and X2 widths. Example: EARFCN 1300,
            // Both, BW_10MHz and 5 measurements give "0514"+"03"+"03"+"05".
            string cmd = EARFCN.ToString("X4");
            cmd += ((byte)Path).ToString("X2");
            cmd += ((byte)Bandwidth).ToString("X2");
            cmd += NumberOfMeasurements.ToString("X2");

            return Build(cmd);
        }

        protected override void ParseResponseData(String responseData)
        {
            // The cast to RssiPath does not check range, so a byte outside 1 to 3 is kept as it
            // is; non-hex text makes Convert.ToByte throw.
            ResponsePath = (RssiPath)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);

            // The main and diversity slices are adjacent: offset 2 plus length 4 gives the
            // diversity offset of 6.
            string myStr_mainPathReading = GetTestCommandDataStringHex(2, 4);
            string myStr_divPathReading = GetTestCommandDataStringHex(6, 4);

            RssiMainPath = RetrievingHexNumberFromSevenToEight(pCDM, "PHASING_CALCULATOR", myStr_mainPathReading);
            RssiDiversityPath = RetrievingHexNumberFromSevenToEight(pCDM, "PHASING_CALCULATOR", myStr_divPathReading);
        }

        public enum RssiPath : byte
        {
            Main = 1,
            Diversity = 2,
            Both = 3,
        }

        public enum RssiBandwidth : byte
        {
            BW_1_4MHz = 0,
            BW_3MHz = 1,
            BW_5MHz = 2,
            BW_10MHz = 3,
            BW_15MHz = 4,
            BW_20MHz = 5
        }

        [TestCommandInput]
        public UInt16 EARFCN { get; set; }

        [TestCommandInput]
        public RssiPath Path { get; set; }

        [TestCommandInput]
        public RssiBandwidth Bandwidth { get; set; }

        [TestCommandInput]
        public byte NumberOfMeasurements { get; set; }

        [TestCommandOutput]
        public RssiPath ResponsePath { get; private set; }

        [TestCommandOutput]
        public Double RssiMainPath { get; private set; }

        [TestCommandOutput]
        public Double RssiDiversityPath { get; private set; }

        public E_RSSI()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "1004";
        }
    }
}
