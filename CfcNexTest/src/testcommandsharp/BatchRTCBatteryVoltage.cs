/*
 * Stores one value from GetTestCommandDataBitRange, called with 18, 2, 0 and 12, as the RTC
 * battery voltage DAC reading.
 */
using System;
using System.Security;

namespace testcommandsharp
{
    public class BatchRTCBatteryVoltage : Batch
    {
        [TestCommandOutput]
        public UInt64 RTCBatteryVoltageDAC { get; private set; }
        protected override void ParseUnsolicitedResponseData()
        {
            this.RTCBatteryVoltageDAC = GetTestCommandDataBitRange(18, 2, 0, 12);
        }
    }
}
