/*
 * Sends pathSelIndex as one UInt32 field, which is the whole payload of the
 * _FTM_SET_PATH_SEL_INDEX sub-command; Build returns 0.
 */
using Pritatro.DraleBex.Conversions;
using System;

namespace QualcommCommands
{
    public class SetPathSelIndex : RfCommand
    {
        public UInt32 pathSelIndex { get; set; }

        #region methods
        public SetPathSelIndex()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_PATH_SEL_INDEX;
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add(pathSelIndex);
            return 0;
        }
        #endregion API Methods
    }
}
