/*
 * Sets the PA range by sending rangeIndex as the only payload byte. When CurrentRxPath is
 * Diversity, AddHeader switches it to Main just for the base header call and then restores
 * Diversity. The header is therefore built as for the main path, while the caller's path setting
 * is kept.
 */
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SetPaState : RfCommand
    {
        #region Data Members
        public byte rangeIndex { get; set; }
        #endregion

        #region methods
        public SetPaState()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_PA_STATE;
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
            SendDataBytes.Add(rangeIndex);

            return 0;
        }
        #endregion API Methods
    }
}
