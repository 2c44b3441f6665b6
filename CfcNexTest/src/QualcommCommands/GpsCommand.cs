/*
 * Base for GPS diagnostic commands. It fixes the opcode group and GPS subsystem, writes a
 * five-field header and shows the GPS command code as the opcode. Derived classes set their codes
 * in the constructor.
 */
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    public class GpsCommand : SubsystemDispatchCommand
    {
        protected gps_cmd_code_enum_type GpsCmdCode { get; set; }

        protected byte Version { get; set; }

        public enum SuccessFail : byte
        {
            success = 0,
            fail = 0x01
        }

        public GpsCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmGps;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_GPS;
            Version = 1;
        }

        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            SendDataBytes.Add(SubsystemCommandCode);
            // The GPS command code and Version each go out as single bytes.
            SendDataBytes.Add((byte)GpsCmdCode);
            SendDataBytes.Add(Version);
        }

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // The byte cast keeps only the low 8 bits; for example, 0x1A formats as "001A".
                ushort gpsCmdCode = (byte)GpsCmdCode;
                return gpsCmdCode.ToString("X4");
            }
            protected set
            {

            }
        }
    }
}
