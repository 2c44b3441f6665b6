/*
 * Sends smpsBiasValue as a single UInt16 field, which is the whole payload of the
 * _FTM_SET_SMPS_PA_BIAS_VAL sub-command. Its AddHeader override briefly sets CurrentRxPath to Main
 * when it is Diversity, so the base header is built as for the main path, then puts Diversity back
 * for later code.
 */
using Pritatro.DraleBex.Conversions;
using System;

namespace QualcommCommands
{
    public class SetSmpsPabias : RfCommand
    {
        #region Data Members
        public UInt16 smpsBiasValue { get; set; }
        #endregion

        #region methods
        public SetSmpsPabias()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_SMPS_PA_BIAS_VAL;
        }
        protected override void AddHeader()
        {
            if (CurrentRxPath == RxPath.Diversity)
            {
                CurrentRxPath = RxPath.Main;
                base.AddHeader();
                CurrentRxPath = RxPath.Diversity;
            }
            else
            {
                base.AddHeader();
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add(smpsBiasValue);

            return 0;
        }
        #endregion API Methods
    }
}
