/*
 * Builds the request for a calibration step that runs in the RF common mode. The constructor fixes
 * the sub-command id and sets Version to 2. The caller fills the input properties, and Build then
 * appends them to SendDataBytes in a fixed order. The reply is decoded by the parser inherited
 * from XoCal.
 */
using System;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class DoEnhXoDcCal : XoCal
    {
        public DoEnhXoDcCal()
        {
            // The sub-command id is what tells this class apart from DoEnhXoFtCurveCal, which has
            // the same inputs and the same Build layout.
            RfSubCommand = FTM_Command_ID_Type._FTM_DO_ENH_XO_DC_CAL_V2;
            Version = 0x02;
        }

        // inputs
        [TestCommandInput]
        public UInt32 FrequencyOffset { get; set; }

        [TestCommandInput]
        public UInt32 TemperatureSpan { get; set; }

        [TestCommandInput]
        public UInt16 MinFTSamples { get; set; }

        [TestCommandInput]
        public UInt16 MaxFtSamples { get; set; }

        [TestCommandInput]
        public UInt16 SubstageTime { get; set; }

        [TestCommandInput]
        public UInt16 Timeout { get; set; }

        [TestCommandInput]
        public Technology SendTechnology { get; set; }

        [TestCommandInput]
        public UInt32 RxFrequency { get; set; }

        [TestCommandInput]
        public WriteNv SendWriteNv { get; set; }


        // build sending bits
        public override int Build()
        {
            // the two reserved values
            SendDataBytes.Add((UInt16)0); SendDataBytes.Add((UInt16)0);

            SendDataBytes.Add((UInt16)0);

            // The order of these Add calls is the request layout, so moving one shifts every later
            // field in the request.
            SendDataBytes.Add(FrequencyOffset);
            SendDataBytes.Add(TemperatureSpan);
            SendDataBytes.Add(MinFTSamples);
            SendDataBytes.Add(MaxFtSamples);
            SendDataBytes.Add(SubstageTime);
            SendDataBytes.Add(Timeout);
            // Technology is backed by a byte, so the cast sends its underlying number; for
            // example, LTE goes out as 3.
            SendDataBytes.Add((byte)SendTechnology);
            SendDataBytes.Add((byte)0); // xo_trim_src
            SendDataBytes.Add((UInt16)0); // search_range
            SendDataBytes.Add(RxFrequency);
            // WriteNv is backed by a uint and is sent as 32 bits; for example, UPDATE_NV_AND_RAM
            // goes out as 3. A value outside the enum passes through unchanged.
            SendDataBytes.Add((UInt32)SendWriteNv);

            // Build only appends and returns 0; the inputs are sent as given, without any range
            // check.
            return 0;
        }


    }
}
