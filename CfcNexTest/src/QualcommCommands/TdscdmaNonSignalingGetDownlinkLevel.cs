using System;
// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a "SCDMA Get Downlink Level" (command 0x1295205) command.  Directs the phone to return the instantaneous downlink (Rx chain) signal level.
    /// Note this is a non-signaling command that gets Rx levels on TD-SCDMA only - not compatible with FTM_MODE_COMMON commands.
    /// </summary>
    public class TdscdmaNonSignalingGetDownlinkLevel : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the phone Rx cachain to return the signal level for.
        /// </summary>
        public TdscdmaNonSignalingGetDownlinkLevel.RxChainType RxChain { get; set; }
        /// <summary>
        /// Gets the phone's Rx chain AGC register value.
        /// </summary>
        public ushort RxAgc { get; private set; }
        /// <summary>
        /// Gets the phone's Rx chain level, in dBm.
        /// </summary>
        public double RxLevel { get; private set; }

        /// <summary>
        /// Sets the Rx chain to return the signal level for.  Only Primary is supported.
        /// </summary>
        public enum RxChainType : byte
        {
            /// <summary>
            /// The primary Rx chain.
            /// </summary>
            Primary = 0
            /// <summary>
            /// The diversity Rx chain, not supported.
            /// </summary>
            , Secondary
        }

        /// <summary>
        /// Initializes a new instance of the TdscdmaNonSignalingGetDownlinkLevel class.
        /// </summary>
        public TdscdmaNonSignalingGetDownlinkLevel()
            : base() // command packet version is 0.
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_BER_RX_LEVEL_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            // Only the Rx chain byte follows the header.
            SendDataBytes.Add((byte)RxChain);

            return 0;
        }

        /// <summary>
        /// Performs additional validation on the command response packet after basic validation is done.  This is where command specific payload data field should be parsed and validated.
        /// </summary>
        protected override void ParseResponseData()
        {
            // Base parsing runs first so the header and status are validated before the level
            // fields are read.
            base.ParseResponseData();
            // The AGC and level fields end at byte 15, so a response shorter than 16 bytes is
            // rejected.
            if (ReceivedDataBytes.Count < 16)
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "", System.Diagnostics.TraceEventType.Error);
            }
            RxAgc = ReceivedDataBytes.ToUInt16(12);
            short rxLevelTenthsOfDb = ReceivedDataBytes.ToInt16(14);
            // The level arrives in tenths of a dB, so a raw value of -855 gives -85.5 dBm.
            RxLevel = (double)rxLevelTenthsOfDb / 10;
        }
    }
}
