/*
 * Builds a request whose variable data is "00", then the frequency as 4 hex digits with its two
 * bytes swapped, then the level as hex.
 */
using System;
using System.Security;

namespace testcommandsharp
{
    public class BatchTIBluetooth : Batch
    {

        [TestCommandOutput]
        public double frequency { get; set; }
        public Int32 level { get; set; }
        public int frequencyInt { get; set; }
        public string freqString { get; private set; }
        public string levelString { get; private set; }
        public string freqStringTemp { get; private set; }
        public string tempString1 { get; private set; }
        public string tempString2 { get; private set; }



        public override int Build()
        {
            levelString = level.ToString("X2");
            frequencyInt = (int)frequency;
            freqStringTemp = frequencyInt.ToString("X4");
            tempString1 = freqStringTemp.Substring(0, 2);
            tempString2 = freqStringTemp.Substring(2, 2);

            // Example: frequency 2402.7 truncates to 2402, which is "0962" and swaps to "6209";
            // level 5 gives "05", so VariableData is "00620905".
            freqString = tempString2 + tempString1;

            VariableData = "00" + freqString + levelString;
            return base.Build();
        }
    }
}
