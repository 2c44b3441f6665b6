/*
 * Sends FTM log sub-command ID 1 under dispatch code 9 for the log chosen by FtmLogId.
 * FtmLogEnable uses ID 0 with the same leading layout.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class FtmLogDisable : SubsystemDispatchCommand
    {
        public FtmLogDisable()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            SubsystemCommandCode = 9;
        }//FtmLogDisable


        #region Fields

        UInt16 CommandId { get { return 1; } }
        /// <summary>
        /// This is a fixed value written as the second payload word.
        /// </summary>
        UInt16 CommandLength { get { return 12; } }

        public log_FTM2_id_enum FtmLogId { get; set; }

        #endregion








        #region Build


        public override int Build()
        {

            // The payload is four 16-bit words: the command ID, the fixed length 12, a zero word,
            // and the log ID truncated to 16 bits.
            SendDataBytes.Add(CommandId);
            SendDataBytes.Add(CommandLength);
            SendDataBytes.Add((UInt16)0);
            SendDataBytes.Add((UInt16)FtmLogId);

            return (int)TestCommandErrorCode.NoError;
        }//Build
        #endregion

    }
}
