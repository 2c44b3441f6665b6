/*
 * Builds an FTM subsystem-dispatch request that carries a 16-bit Address (0x8041 unless changed)
 * and one zero byte, then reads a single Status byte from the reply.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class CheckFtmReady : SubsystemDispatchCommand
    {
        public CheckFtmReady()
        {

            OpCodeGroup = OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            SubsystemCommandCode = 32768;
            Address = 0x8041;

        }

        public UInt16 Address { get; set; }

        public byte Status { get; private set; }

        public override int Build()
        {
            SendDataBytes.Add(Address);
            SendDataBytes.Add((byte)0);
            return (int)TestCommandErrorCode.NoError;
        }

        protected override void ParseResponseData()
        {
            // Status is the reply byte at offset 6, two bytes past the 4-byte header that the base
            // class checks.
            Status = this.ReceivedDataBytes[6];
        }
    }
}
