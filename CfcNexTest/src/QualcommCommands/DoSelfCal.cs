/*
 * Sends the _FTM_DO_SELF_CAL sub-command under the common RF mode, with a single zero UInt32 as
 * its only payload, then reads the result from byte 10 of the reply into ErrorCode.
 */
using Pritatro.DraleBex.Conversions;
using System;

namespace QualcommCommands
{
    public class DoSelfCal : RfCommand
    {
        #region properties
        public ErrorCodeEnum ErrorCode { get; set; }
        #endregion

        public DoSelfCal()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_DO_SELF_CAL;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt32)0x00000000);
            return 0;
        }
        #endregion API Methods
        protected override void ParseResponseData()
        {
            // Any byte other than 0 or 1 is kept as an unnamed ErrorCodeEnum value rather than
            // rejected.
            ErrorCode = (ErrorCodeEnum)ReceivedDataBytes[10];
        }

        public enum ErrorCodeEnum : byte
        {
            FTM_DO_SELF_CAL_SUCCESS = 0,
            FTM_DO_SELF_CAL_FAILED = 1
        }
    }
}
