// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WCDMA "Configure TFCS" (command 0x100F) packet.
    /// Note this is a non-signaling command that configures TFCS on WCDMA only - not compatible with FTM_MODE_COMMON commands.
    /// This command is only needed if you want to use 64 kbps or higher data rates - required for various MAC layer tests, for example.
    /// </summary>
    public class ConfigureTfcs : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the target direction to configure TFCS settings.
        /// </summary>
        public ConfigureTfcs.TfcsSelectType TfcsSelect { get; set; }
        /// <summary>
        /// Sets the configuration details of the Transport Format Combination Set.
        /// </summary>
        public byte[] TfcsConfig { get; set; }

        /// <summary>
        /// Sets the target direction of the TFCS settings.
        /// </summary>
        public enum TfcsSelectType : byte
        {
            Uplink = 0
            , Downlink
        }

        /// <summary>
        /// Initializes a new instance of the ConfigureTfcs class.
        /// </summary>
        public ConfigureTfcs() : base() // command packet version is 0.
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_BER_RMC_DCH_TFCS_CONFIG_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            // The direction byte goes first; the configuration bytes follow exactly as given, with
            // no length field.
            SendDataBytes.Add((byte)TfcsSelect);
            foreach (byte oneByte in TfcsConfig)
            {
                SendDataBytes.Add(oneByte);
            }

            return 0;
        }
    }
}
