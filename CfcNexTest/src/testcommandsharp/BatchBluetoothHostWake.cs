/*
 * Reads four one-character fields from the hex response text, 10 positions apart at 9, 19, 29 and
 * 39. They are stored as the high and low levels of two wake lines.
 */
using System;


namespace testcommandsharp
{
    public class BatchBluetoothHostWake : Batch
    {
        [TestCommandOutput]
        public ushort BluetoothHostWakeHigh { get; private set; }
        public ushort BluetoothHostWakeLow { get; private set; }

        public ushort BluetoothWakeHigh { get; private set; }
        public ushort BluetoothWakeLow { get; private set; }


        protected override void ParseUnsolicitedResponseData()
        {
            // Convert.ToUInt64 with no base parses decimal, so only a digit 0 to 9 is accepted
            // here; A to F throws a FormatException.
            BluetoothHostWakeHigh = (ushort)Convert.ToUInt64(GetTestCommandDataStringHex(9,1));
            BluetoothHostWakeLow = (ushort)Convert.ToUInt64(GetTestCommandDataStringHex(19, 1));

            BluetoothWakeHigh = (ushort)Convert.ToUInt64(GetTestCommandDataStringHex(29,1));
            BluetoothWakeLow = (ushort)Convert.ToUInt64(GetTestCommandDataStringHex(39,1));
        }

    }
}
