/*
 * Sends the GSM loopback-type configuration request, carrying the chosen type as one byte after
 * the shared non-signaling header.
 */
using testcommandsharp;

using Pritatro.NexTestEquipment;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class ConfigLoopbackType : GsmNonSignalingCommand
    {
        public FTM_GSM_BER_LoopbackType_Enum loopback_type { get; set; }

        public ConfigLoopbackType()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_CONFIG_LOOPBACK_TYPE_REQ;
        }

        public override int Build()
        {
            // The cast keeps only the enum's low byte.
            SendDataBytes.Add((byte)loopback_type);

            return (int)TestCommandErrorCode.NoError;
        }
    }
}
