/*
 * Sends FTM log sub-command ID 0 under dispatch code 9 for the log chosen by FtmLogId, adding a
 * packet interval and a buffers-per-packet count. The first four words follow the same layout as
 * FtmLogDisable.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class FtmLogEnable : SubsystemDispatchCommand
    {
        public FtmLogEnable()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            SubsystemCommandCode = 9;
        }//FtmLogEnable


        #region Fields

        UInt16 CommandId { get { return 0; } }
        UInt16 CommandLength { get { return 20; } }

        public log_FTM2_id_enum FtmLogId { get; set; }

        public UInt32 LogPacketIntervalMsec { get; set; }

        public UInt32 NumberOfBuffersPerLogPacket { get; set; }


        #endregion








        #region Build


        public override int Build()
        {

            // Four 16-bit words (the ID, the fixed length 20, a zero word and the log ID) are
            // followed by the two 32-bit settings in the order shown.
            SendDataBytes.Add(CommandId);
            SendDataBytes.Add(CommandLength);
            SendDataBytes.Add((UInt16)0);
            SendDataBytes.Add((UInt16)FtmLogId);
            SendDataBytes.Add(LogPacketIntervalMsec);
            SendDataBytes.Add(NumberOfBuffersPerLogPacket);
            return (int)TestCommandErrorCode.NoError;
        }//Build
        #endregion

    }
}
