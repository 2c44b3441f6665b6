using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// The raw reading is parsed as hex. The two interrupt fields are parsed as hex.
    /// </summary>
    public class BatchDigitalTempSensor : Batch
    {
        [TestCommandOutput]
        public Int32 RAW_DIGITAL_TEMP_READING { get; private set; }

        public Int32 DIGITAL_TEMP_SENSOR_INTERUPT_LOW { get; private set; }
        public Int32 DIGITAL_TEMP_SENSOR_INTERUPT_HIGH { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            // Three hex digits give a raw value from 0 to 4095.
            this.RAW_DIGITAL_TEMP_READING = Int32.Parse(GetTestCommandDataStringHex(8, 3), System.Globalization.NumberStyles.HexNumber);
            // Convert.ToInt16 with base 16 reads the digits as hex, so a hex digit from A to
            // F is accepted.
            this.DIGITAL_TEMP_SENSOR_INTERUPT_LOW = Convert.ToInt16(GetTestCommandDataStringHex(20, 2), 16);
            this.DIGITAL_TEMP_SENSOR_INTERUPT_HIGH = Convert.ToInt16(GetTestCommandDataStringHex(30, 2), 16);
        }

    }
}
