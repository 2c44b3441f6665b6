using System;
// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a "WCDMA Get Downlink Level" (command 5) command.  Directs the phone to return the instantaneous downlink (Rx chain) signal level.
    /// </summary>
    public class WcdmaGetRxLevel : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the phone Rx cachain to return the signal level for.
        /// </summary>
        public WcdmaGetRxLevel.RxChainType RxChain { get; set; }
        /// <summary>
        /// Gets the phone's Rx chain AGC register value.
        /// </summary>
        public ushort RxAgc { get; private set; }
        /// <summary>
        /// Gets the phone's Rx chain level, in dBm.
        /// </summary>
        public double RxLevel { get; private set; }

        /// <summary>
        /// Sets the primary or secondary (diversity) Rx chain to return the signal level for.
        /// </summary>
        public enum RxChainType : byte
        {
            /// <summary>
            /// The primary Rx chain.
            /// </summary>
            Primary = 0
            /// <summary>
            /// The diversity Rx chain (note, unverified firmware support.)
            /// </summary>
            , Secondary
        }

        /// <summary>
        /// Initializes a new instance of the WcdmaGetRxLevel class.
        /// </summary>
        public WcdmaGetRxLevel() : base() // command packet version is 0.
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_BER_RX_LEVEL_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add((byte)RxChain);

            return 0;
        }

        /// <summary>
        /// Validates the subsystem-dispatched portion of the response packet.
        /// </summary>
        protected override void ParseResponseData()
        {
            // Base parsing has already rejected a nonzero status, so this only adds the length
            // check and level decoding.
            base.ParseResponseData();
            // AGC at bytes 12-13 and level at 14-15 need at least 16 bytes.
            if (ReceivedDataBytes.Count < 16)
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "", System.Diagnostics.TraceEventType.Error);
            }

            RxAgc = ReceivedDataBytes.ToUInt16(12);
            short rxLevelTenthsOfDb = ReceivedDataBytes.ToInt16(14);
            // Tenths of a dB: raw -600 gives -60.0 dBm.
            RxLevel = (double)rxLevelTenthsOfDb / 10;
        }
    }
}
