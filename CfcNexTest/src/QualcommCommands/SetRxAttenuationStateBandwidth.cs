/*
 * Sends an AGC state byte, then the AGC override value in tenths as an Int16, then the PreDrx mode
 * byte, then a PreDrx value whose encoding depends on that mode.
 */
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    public class SetRxAttenuationStateBandwidth : RfCommand
    {
        public byte AGCStateOverride { get; set; }
        public double AGCOverrideValue { get; set; }

        public PreDrxMode PreDrxModeOverride { get; set; }
        public double PreDrxValueOverride { get; set; }

        public SetRxAttenuationStateBandwidth()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_RX_ATTENUATIONSTATE_AND_BW;
        }
        public override int Build()
        {
            Int16 BinaryAGCValue;
            Int16 BinaryPreDrxValue;

            SendDataBytes.Add(AGCStateOverride);

            BinaryAGCValue = (Int16)Math.Round((10 * AGCOverrideValue), 0);
            SendDataBytes.Add(BinaryAGCValue);

            SendDataBytes.Add((byte)PreDrxModeOverride);

            // Unused sends 0 whatever PreDrxValueOverride holds. RoteEnabled and RoteDisabled send
            // tenths, so 12.34 becomes 123. Any other mode sends the value rounded to a whole
            // number with halves to even, so 12.34 becomes 12 and 12.5 also becomes 12.
            if (PreDrxModeOverride == PreDrxMode.Unused)
            {
                BinaryPreDrxValue = 0;
            }
            else if ((PreDrxModeOverride == PreDrxMode.RoteEnabled) || (PreDrxModeOverride == PreDrxMode.RoteDisabled))
            {
                BinaryPreDrxValue = (Int16)Math.Round((10 * PreDrxValueOverride), 0);
            }
            else
            {
                BinaryPreDrxValue = (Int16)Math.Round(PreDrxValueOverride);
            }
            SendDataBytes.Add(BinaryPreDrxValue);
            
            return (int)TestCommandErrorCode.OK;
        }
    }
}
