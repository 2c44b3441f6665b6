using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// class FTM_GSM_V4_CLEANUP(142)
    /// Sets UL waveform sweep instance for cleanup.
    /// </summary>
    public class GsmFrameSweepCleanup : RfCommand
    {
        public GsmFrameSweepCleanup()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_V4_CLEANUP;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            // Because the mode is fixed here, the check in Build always passes.
            get { return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C; }
        }

        public override int Build()
        {
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C)
            {
                throw new TestCommandException(TestCommandResponseCode.IncorrectRadioConfiguration, this);
            }
            // The layout matches the exec command: two UInt16 zeros followed by one int-sized
            // zero.
            SendDataBytes.Add((UInt16)0); //< CRC not relevant for this command
            SendDataBytes.Add((UInt16)0); //< num_slots placeholder, not used by L1 > Version 4.4
            // The literal 0 is an int, so this field goes out at the width of the int overload,
            // not as a UInt16.
            SendDataBytes.Add(0); //< num_pairs placeholder, not used by L1
            return 0;
        }
    }

}
