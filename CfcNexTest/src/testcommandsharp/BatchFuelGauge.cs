/*
 * Parses a fuel gauge response into battery current, voltage and temperature, plus two interrupt
 * values, all as unsigned 16-bit numbers. Each battery value is joined from two 2-character hex
 * pieces, 2 positions apart, whose order is chosen by ResultParse, so it must be set before
 * parsing. The interrupt values are single 2-character pieces at 44 and 54.
 */
using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchFuelGauge : Batch
    {
        [TestCommandOutput]
        public UInt16 BatteryCurrent { get; private set; }
        public UInt16 BatteryVoltage { get; private set; }
        public UInt16 BatteryTemperature { get; private set; }
        public UInt16 InterutptBefore { get; private set; }
        public UInt16 InteruptAfter { get; private set; }
        
        /// <summary>
        /// Left unset this is SWAP, since 0 is the enum's default value.
        /// </summary>
        public ParseMethod ResultParse { get; set; }

        public enum ParseMethod : byte
        {
            SWAP = 0,
            DIRECT = 1,

        }

        protected override void ParseUnsolicitedResponseData()
        {
            string BatteryCurrentStr = string.Empty;
            string BatteryVoltageStr = string.Empty;
            string BatteryTemperatureStr = string.Empty;

            // with the default at 0
            if ((byte)ResultParse == 0)
            {
                // SWAP puts the piece at 10 first. With "12" at 8 and "34" at 10, the text is
                // "3412", 0x3412 = 13330, while DIRECT gives "1234", 0x1234 = 4660.
                BatteryCurrentStr = GetTestCommandDataStringHex(10, 2);
                BatteryCurrentStr += GetTestCommandDataStringHex(8, 2);

                BatteryVoltageStr = GetTestCommandDataStringHex(22, 2);
                BatteryVoltageStr += GetTestCommandDataStringHex(20, 2);

                BatteryTemperatureStr = GetTestCommandDataStringHex(34, 2);
                BatteryTemperatureStr += GetTestCommandDataStringHex(32, 2);

            }
            else if (ResultParse == ParseMethod.DIRECT)
            {
                BatteryCurrentStr = GetTestCommandDataStringHex(8, 2);
                BatteryCurrentStr += GetTestCommandDataStringHex(10, 2);

                BatteryVoltageStr = GetTestCommandDataStringHex(20, 2);
                BatteryVoltageStr += GetTestCommandDataStringHex(22, 2);

                BatteryTemperatureStr = GetTestCommandDataStringHex(32, 2);
                BatteryTemperatureStr += GetTestCommandDataStringHex(34, 2);
            }
            // A ResultParse value other than 0 or 1 matches neither branch, so the three strings
            // reach these calls still empty.
            this.BatteryCurrent = Convert.ToUInt16(BatteryCurrentStr, 16);
            this.BatteryVoltage = Convert.ToUInt16(BatteryVoltageStr, 16);
            this.BatteryTemperature = Convert.ToUInt16(BatteryTemperatureStr, 16);
            this.InterutptBefore = Convert.ToUInt16(GetTestCommandDataStringHex(44, 2), 16);
            this.InteruptAfter = Convert.ToUInt16(GetTestCommandDataStringHex(54, 2), 16);

        }
    }
}
