using testcommandsharp; // Test Command Library namespace.
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WCDMA "Acquire Cell" (command 0x7) packet.
    /// </summary>
    /// <remarks>
    /// Must start WCDMA mode before calling these.  Use the FTM_WCDMA_BER_START_MODE_REQ message to start WCDMA mode.  
    /// 
    /// Does not start or stop WCDMA mode.
    /// </remarks>
    public class AcquireWcdmaCell : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the type of acquistion.  Predefined by Qualcomm.
        /// </summary>
        private byte AcquistionType { get; set; }
        /// <summary>
        /// Sets the acquistion mode.  Predefined by Qualcomm.
        /// </summary>
        private byte AcquistionMode { get; set; }
        /// <summary>
        /// Sets the WCDMA downlink channel.
        /// </summary>
        public ushort DownlinkChannel { get; set; }
        /// <summary>
        /// Sets the WCDMA downlink scrambling code.
        /// </summary>
        public ushort DownlinkScramblingCode { get; set; }
        /// <summary>
        /// Sets the pn position.  Undocumented.
        /// </summary>
        public uint PnPosition { get; set; }

        /// <summary>
        /// Initializes a new instance of the AcquireWcdmaCell class.
        /// </summary>
        public AcquireWcdmaCell() // low level subsystem dispatch command
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_ACQUIRE_REQ;

            // Type and mode are fixed here and private, so callers set only the channel,
            // scrambling code and PN position.
            AcquistionType = 0;
            AcquistionMode = 1;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add( AcquistionType );
            SendDataBytes.Add( AcquistionMode );
            // Channel and scrambling code are two bytes each and the PN position is four.
            SendDataBytes.Add( DownlinkChannel );
            SendDataBytes.Add( DownlinkScramblingCode );
            SendDataBytes.Add( PnPosition);

            return 0;
        }
    }
}
