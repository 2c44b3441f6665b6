/*
 * Builds the sample-collection request for XO calibration at version 2. Build uses the same field
 * order as the DC and curve commands, but it has no WriteNv input and always sends zero in that
 * final slot. The caller sets the inputs before Build runs. XoCal parses the reply.
 */
using System;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class DoEnhXoFtCollectSample : XoCal
    {
        public DoEnhXoFtCollectSample()
        {
            // The sub-command id alone selects the collection step, since the field layout matches
            // the other two commands with this version.
            RfSubCommand = FTM_Command_ID_Type._FTM_DO_ENH_XO_FT_COLLECT_SAMPLE_V2;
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


        // build sending bits
        public override int Build()
        {
            // the reserved values
            SendDataBytes.Add((UInt16)0); SendDataBytes.Add((UInt16)0);
            SendDataBytes.Add((UInt16)0);

            // These fields follow the reserved zeros in a fixed order, and each cast or property
            // type selects the Add overload that sets the field's width.
            SendDataBytes.Add(FrequencyOffset);
            SendDataBytes.Add(TemperatureSpan);
            SendDataBytes.Add(MinFTSamples);
            SendDataBytes.Add(MaxFtSamples);
            SendDataBytes.Add(SubstageTime);
            SendDataBytes.Add(Timeout);
            // The cast sends the Technology member's number, so WCDMA is sent as 1.
            SendDataBytes.Add((byte)SendTechnology);
            SendDataBytes.Add((byte)0); // xo_trim_src
            SendDataBytes.Add((UInt16)0); // search_range
            SendDataBytes.Add(RxFrequency);
            // The slot where the DC and curve commands place the caller's WriteNv choice is fixed
            // to zero here.
            SendDataBytes.Add((UInt32)0);

            return 0;
        }



    }
}
