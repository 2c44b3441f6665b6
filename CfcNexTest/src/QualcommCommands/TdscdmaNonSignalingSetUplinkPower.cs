// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a "SCDMA Set Uplink Power" (command 0x1295211) command.  Sets the TD-SCDMA Tx chain to either an absolute power level (fixed) or to adjust with TPC power control bits.
    /// </summary>
    public class TdscdmaNonSignalingSetUplinkPower : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the power control mode for the phone's Tx chain.
        /// </summary>
        public TdscdmaNonSignalingSetUplinkPower.PowerControlModeType PowerControlMode { get; set; }
        /// <summary>
        /// Sets the target Tx power level (fixed) or Tx power control bits (adjust), in dBm, from -50 dBm to +30 dBm.
        /// </summary>
        public double PowerLevel { get; set; }

        /// <summary>
        /// Sets the power control mode for the phone's Tx chain.
        /// </summary>
        public enum PowerControlModeType : byte
        {
            /// <summary>
            /// Sets a fixed (absolute) Tx output power level.
            /// </summary>
            DirectTxLevelSetting = 0
            /// <summary>
            /// Sets the phone Tx power control mode to adjust (TPC) power level.
            /// </summary>
            , EnablePowerControlBits = 1
        }

        /// <summary>
        /// Initializes a new instance of the TdscdmaNonSignalingSetUplinkPower class.
        /// </summary>
        public TdscdmaNonSignalingSetUplinkPower()
            : base() // command packet version is 0.
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_BER_SET_UL_POWER;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add((byte)PowerControlMode);
            // Level goes out as a signed 16-bit value in tenths of a dB; the cast truncates toward
            // zero, so -12.37 sends -123 and 23.49 sends 234.
            SendDataBytes.Add((short)(PowerLevel * 10)); // Power level in 10u dBm.

            return 0;
        }
    }
}
