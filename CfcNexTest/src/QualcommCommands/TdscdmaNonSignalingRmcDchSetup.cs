using System;
// NexTest namespaces.
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a T-SCDMA "RMC DCH Setup Request" (command 0x1295208) command.
    /// Note this is a non-signaling command that establishes an RMC datapath on SCDMA only - not compatible with FTM_MODE_COMMON commands.
    /// </summary>
    public class TdscdmaNonSignalingRmcDchSetup : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// The rate and datapath for DPDCH.  Only "12.2 kbps single coded" is supported.
        /// </summary>
        public TdscdmaNonSignalingRmcDchSetup.RmcType RMC { get; set; }
        /// <summary>
        /// Sets the time slot for downlink (MS Rx) DPDCH, from 1 to 6.  Net.TimeslotNumbers must also be set accordingly for downlink time slots 1 and 6.
        /// </summary>
        public byte DownlinkTimeslot { get; set; }
        /// <summary>
        /// Sets the time slot for uplink (MS Tx) DPDCH, from 1 to 6.  Net.TimeslotNumbers must also be set accordingly for downlink time slots 1 and 6.
        /// </summary>
        public byte UplinkTimeslot { get; set; }
        /// <summary>
        /// Sets the max power for the Mobile Station, in dBm, from -50 to +30.
        /// </summary>
        public double UplinkMaxPower { get; set; }
        /// <summary>
        /// The UL Max Power in signed byte form.
        /// </summary>
        private sbyte uplinkMaxPowerByte { get; set; }
        /// <summary>
        /// Sets the TPC step size, from: 0 = 1dB; 1 = 2dB; 2 = 3dB.
        /// </summary>
        public TdscdmaNonSignalingRmcDchSetup.TpcStepSize UplinkTpcStepSize { get; set; }
        /// <summary>
        /// Sets the downlink channel.
        /// </summary>
        public ushort DownlinkChannel { get; set; }

        /// <summary>
        /// Sets the RMC type.
        /// </summary>
        public enum RmcType : byte
        {
            _12p2kbpsSingleCodedCh = 0
            , _12p2kbpsMultiCodedCh = 1
        }
        
        /// <summary>
        /// Sets the TPC step size.
        /// </summary>
        public enum TpcStepSize : byte
        {
            _1dB = 0
            , _2dB = 1
            , _3dB = 2
        }

        /// <summary>
        /// Initializes a new instance of the TdscdmaNonSignalingRmcDchSetup class.
        /// </summary>
        public TdscdmaNonSignalingRmcDchSetup()
            : base() // command packet version is 0.
        {
            // Sets the TD-SCDMA sub-command the base header sends; the response is checked against
            // this ID.
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_RMC_DCH_SETUP_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            // Rounds half up before the cast, so 12.5 becomes 13 and -2.5 becomes -2; the cast is
            // unchecked, so values outside the sbyte range wrap instead of clamping.
            uplinkMaxPowerByte = (sbyte)Math.Floor(UplinkMaxPower + 0.5);
            
            // Field order here is the payload layout the handset parses; reordering or resizing
            // any field shifts every later byte.
            SendDataBytes.Add((byte)RMC);
            SendDataBytes.Add(DownlinkTimeslot);
            SendDataBytes.Add(UplinkTimeslot);
            SendDataBytes.Add(uplinkMaxPowerByte);
            SendDataBytes.Add((byte)UplinkTpcStepSize);
            // DownlinkChannel is a ushort, so this adds two bytes, unlike the single-byte fields
            // before it.
            SendDataBytes.Add(DownlinkChannel);
            
            // Timing offset for cell 1 is always sent as zero, taking eight bytes of payload.
            SendDataBytes.Add((ulong)0); // byte 0-7, Cell 1 timing offset.  We don't know how to calculate this, yet.
            // Cell 2 timing offset is always zero, two bytes, to keep the payload at its full
            // length.
            SendDataBytes.Add((ushort)0); // byte 8-9, Cell 2 timing offset.  Not used.
            
            return 0;
        }
    }
}
