/*
 * Base for subsystem dispatch commands that carry a 16-bit subsystem command code. It writes a
 * header of command code 0x80, a subsystem id byte and the subsystem code. On the reply, after the
 * base checks, it requires a minimum length, an echoed subsystem id and, by default, an echoed
 * subsystem command code. Subclasses set SubsystemId and SubsystemCommandCode in their
 * constructors before the header is built.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    public class SubsystemDispatchV2Command : QualcommCommand
    {
        protected DiagPkt_Subsys_cmd_enum_type SubsystemId { get; set; }
        protected ushort SubsystemCommandCode { get; set; }
        protected bool CheckResponseSubsystemCommandCode { get; set; }

        public SubsystemDispatchV2Command()
        {
            CommandCode = 0x80;
            CheckResponseSubsystemCommandCode = true;
        }

        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            // The response check reads this value back as a UInt16 at offset 2, right after the
            // subsystem id byte.
            SendDataBytes.Add(SubsystemCommandCode);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // Rejecting short replies here means the reads at offsets 1 and 2 below stay inside
            // the buffer.
            if (ReceivedDataBytes.Count < 7)
            {
                throw new TestCommandException(TestCommandResponseCode.DataSizeMismatch, this);
            }

            // Byte 1 of the reply must echo the subsystem id that was sent.
            if ((byte)SubsystemId != ReceivedDataBytes[1])
            {
                throw new TestCommandException(TestCommandResponseCode.SubsystemIdMismatch, this, "Send subsystem ID not match response subsystem ID."); 
            }

            // Subclasses can set this flag to false when the reply does not echo the subsystem
            // command code.
            if (CheckResponseSubsystemCommandCode)
            {
                var receivedSubsystemCommandCode = ReceivedDataBytes.ToUInt16(2);
                if (SubsystemCommandCode != receivedSubsystemCommandCode)
                {
                    throw new TestCommandException(TestCommandResponseCode.SubsystemCommandCodeMismatch, this, "Send subsystem command code not match response subsystem command code.");
                }
            }
        }
    }
}
