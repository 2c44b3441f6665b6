// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a "WCDMA Set Uplink Power" (command 0x0A) command.  Sets the WCDMA Tx chain to either an absolute power level (fixed) or to adjust with TPC power control bits.
    /// </summary>
    public class WcdmaSetUplinkPower : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the power control mode for the phone's Tx chain.
        /// </summary>
        public WcdmaSetUplinkPower.PowerControlType PowerControl { get; set; }
        /// <summary>
        /// Sets the target power level (fixed) or Tx power control bits (adjust), in dBm, from -50 dBm to +27 dBm.
        /// </summary>
        public double PowerLevel { get; set; }

        /// <summary>
        /// Sets the power control mode for the phone's Tx chain.
        /// </summary>
        public enum PowerControlType : byte
        {
            /// <summary>
            /// Sets a fixed (absolute) Tx output power level.
            /// </summary>
            AgcSetPoint = 0
            /// <summary>
            /// Sets the Tx power control mode to power control bits (TPC.)
            /// </summary>
            , RpcEnabled
            /// <summary>
            /// Unsupported.
            /// </summary>
            , AllUpBits
            /// <summary>
            /// Unsupported.
            /// </summary>
            , AllDownBits
        }

        /// <summary>
        /// Initializes a new instance of the WcdmaSetUplinkPower class.
        /// </summary>
        public WcdmaSetUplinkPower() : base() // command packet version is 0.
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_BER_SET_UL_POWER;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add((byte)PowerControl);
            // Tenths of a dB as a signed 16-bit value, truncated toward zero: 21.5 dBm sends 215.
            SendDataBytes.Add((short)(PowerLevel*10)); // Power level in 10u dBm.

            return 0;
        }
    }
}
