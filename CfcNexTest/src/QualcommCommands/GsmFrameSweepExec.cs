using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// This command has a variable length request string that provides a mechanism for a client to submit UL waveforms over FTM to PHL1 to be played during bursts without using the FTM functionality that supports the searching of UL characterized waveforms.
    /// Prior to using this command, FTM_SET_PROGRAMMED_UL_PA_CONTROL should be used to program the UL static PA controls.
    /// - Command(ID 139) FTM_GSM_EXT_C / FTM_GSM_V4_CAL_EXEC
    /// </summary>
    public class GsmFrameSweepExec : RfCommand
    {
        public GsmFrameSweepExec()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_V4_CAL_EXEC;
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
            // The request has a fixed size even though these fields are placeholders, so the field
            // widths have to stay the same.
            SendDataBytes.Add((UInt16)0); //< CRC, sent as 0
            SendDataBytes.Add((UInt16)0); //< num_slots placeholder, not used by L1 > Version 4.4
            // The literal 0 is an int, so this field goes out at the width of the int overload,
            // not as a UInt16.
            SendDataBytes.Add(0); //< num_pairs placeholder, not used by L1
            return 0;

        }
    }
}
