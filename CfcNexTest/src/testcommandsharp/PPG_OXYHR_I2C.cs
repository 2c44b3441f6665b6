/*
 * Decodes two signed 24-bit readings from an RDWR_I2C response: each is built from three
 * little-endian bytes, sign-extended to eight hex digits and converted to a decimal, alongside one
 * separate byte at offset 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.DraleBex.Conversions;


namespace testcommandsharp
{
    public class PPG_OXYHR_I2C : RDWR_I2C
    {
        [TestCommandOutput]
        public string RDWR_I2CFinalResultString { get; private set; }

        public string RDWR_I2CFinalResultString2 { get; private set; }

        public int RDWR_I2COutputbyte01 { get; private set; }

        public double RDWR_I2CFinalResultDEC { get; private set; }

        public double RDWR_I2CFinalResultDEC2 { get; private set; }

        protected override void ParseResponseData(string responseData)
        {
            // 동적으로 사이즈를 할당, 즉 크기가정해져 있지 않으므로 임의로 추가가능
            List<string> respdata = new List<string>();
            List<string> respdata2 = new List<string>();

            // Bytes at hex offsets 6, 8 and 10 are the low, middle and high bytes of the first
            // reading; the byte at 12 only fills a slot and is replaced after the reverse.
            respdata.Add(GetTestCommandDataStringHex(6, 2));
            respdata.Add(GetTestCommandDataStringHex(8, 2));
            respdata.Add(GetTestCommandDataStringHex(10, 2));
            respdata.Add(GetTestCommandDataStringHex(12, 2));

            // The second reading uses bytes at 14, 16 and 18 the same way, with 20 as the
            // discarded slot.
            respdata2.Add(GetTestCommandDataStringHex(14, 2));
            respdata2.Add(GetTestCommandDataStringHex(16, 2));
            respdata2.Add(GetTestCommandDataStringHex(18, 2));
            respdata2.Add(GetTestCommandDataStringHex(20, 2));

            // List 순서 바꾸기
            respdata.Reverse();

            // 뒤집기
            respdata2.Reverse();

            // 0x80(128) 이상이면 FF, 아니면 00 으로 입력한다
            if (Convert.ToInt32(respdata[1], 16) >= 128)
            {
                // The high byte's top bit decides the sign: for bytes 34, 12, F0 the reversed list
                // is [x, F0, 12, 34] and becomes FFF01234, the 24-bit value F01234 sign-extended.
                respdata[0] = "FF";
            }
            else
            {
                respdata[0] = "00";
            }

            // 0x80(128) 이상이면 FF, 아니면 00 으로 입력한다
            if (Convert.ToInt32(respdata2[1], 16) >= 128)
            {
                respdata2[0] = "FF";
            }
            else
            {
                respdata2[0] = "00";
            }

            // 리스트 결합
            RDWR_I2CFinalResultString = respdata[0] + respdata[1] + respdata[2] + respdata[3];
            RDWR_I2CFinalResultString2 = respdata2[0] + respdata2[1] + respdata2[2] + respdata2[3];

            // 2의 보수를 10진수로 바꾸기
            RDWR_I2CFinalResultDEC = Conversion.HexToSignedDecimal(RDWR_I2CFinalResultString);
            RDWR_I2CFinalResultDEC2 = Conversion.HexToSignedDecimal(RDWR_I2CFinalResultString2);


            RDWR_I2COutputbyte01 = Convert.ToInt32(GetTestCommandDataStringHex(4, 2), 16);
        }
    }
}
