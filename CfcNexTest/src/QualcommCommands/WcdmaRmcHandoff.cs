using System;
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WCDMA "RMC Handoff" (command 6) packet.
    /// </summary>
    public class WcdmaRmcHandoff : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the type of RMC.  Only 12.2 kbps is supported.
        /// </summary>
        public WcdmaRmcHandoff.RmcType RMC { get; set; }
        /// <summary>
        /// Sets the max power for the Mobile Station, in dBm, from -50 to 30.
        /// </summary>
        public double UplinkMaxPower { get; set; }
        /// <summary>
        /// The UL Max Power in signed byte form.
        /// </summary>
        private sbyte uplinkMaxPowerByte { get; set; }
        /// <summary>
        /// Uplink Dpch Scrambling Code, 0 - 16777215.  
        /// </summary>
        public uint UplinkDpchScramblingCode { get; set; }
        /// <summary>
        /// Sets the type of uplink power control to use.
        /// </summary>
        public WcdmaRmcHandoff.PwrCtrlAlg UplinkPowerControlAlgorithm { get; set; }
        /// <summary>
        /// Sets the TPC step size.
        /// </summary>
        public WcdmaRmcHandoff.TpcStepSize UplinkTpcStepSize { get; set; }
        /// <summary>
        /// Sets the downlink CPICH scrambling code, 0 - 511.
        /// </summary>
        public ushort DownlinkCpichScramblingCode { get; set; }
        /// <summary>
        /// Sets the downlink DPCH channel code, 4 - 255.
        /// </summary>
        public ushort DownlinkDpchChannelCode { get; set; }
        /// <summary>
        /// Sets the uplink Dpch data beta (Bc), 0 - 15, for 12.2kbps, else 0 - 255.
        /// </summary>
        public byte BetaC { get; set; }
        /// <summary>
        /// Sets the uplink Dpch data beta (Bd), 0 - 15, for 12.2kbps, else 0 - 255.
        /// </summary>
        public byte BetaD { get; set; }
        /// <summary>
        /// Sets the DPCCH power offset, in dB, from -6 to -164.
        /// </summary>
        public double DpcchPowerOffset { get; set; }
        /// <summary>
        /// The DPCCH power offset in short form.
        /// </summary>
        private short DpcchPowerOffset2dB { get; set; }
        /// <summary>
        /// Sets the UE counter N312, 0 - 255.
        /// </summary>
        public byte UeCounterN312 { get; set; }
        /// <summary>
        /// Sets the UE counter N313, 0 - 255.
        /// </summary>
        public byte UeCounterN313 { get; set; }
        /// <summary>
        /// Sets the UE counter N315, 0 - 255.
        /// </summary>
        public byte UeCounterN315 { get; set; }
        /// <summary>
        /// Sets the UE timer T312, 0 - 255.
        /// </summary>
        public byte UeTimerT312 { get; set; }
        /// <summary>
        /// Sets the UE timer T313, 0 - 255.
        /// </summary>
        public byte UeTimerT313 { get; set; }
        /// <summary>
        /// Sets the downlink channel.
        /// </summary>
        public ushort DownlinkChannel { get; set; }

        /// <summary>
        /// Sets the RMC type.
        /// </summary>
        public enum RmcType : byte
        {
            _12_2kbps = 0
            , _64kbps
            , _384kbps
            , _12_2kbpsSymmetric
            , _64kbpsSymmeteric
            , _384kbpsSymmeteric
        }
        /// <summary>
        /// Sets the uplink power control algorithm.
        /// </summary>
        public enum PwrCtrlAlg : byte
        {
            Alg1 = 0
            , Alg2
        }
        /// <summary>
        /// Sets the TPC step size.
        /// </summary>
        public enum TpcStepSize : byte
        {
            _1dB = 0
            , _2dB
        }

        /// <summary>
        /// Initializes a new instance of the WcdmaRmcHandoff class.
        /// </summary>
        public WcdmaRmcHandoff()
            : base() // command packet version is 0.
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_RMC_DCH_SETUP_REQ_V2;
            // These defaults fill every payload field, so Build sends a complete packet even when
            // callers set only DownlinkChannel.
            RMC = RmcType._12_2kbps;
            DownlinkCpichScramblingCode = 0;
            DownlinkDpchChannelCode = 9;
            UplinkDpchScramblingCode = 0;
            UplinkMaxPower = 30.0; // dBm
            DpcchPowerOffset = -120; // dB
            BetaC = 8;
            BetaD = 15;
            UeCounterN312 = 0;
            UeCounterN313 = 4;
            UeCounterN315 = 0;
            UeTimerT312 = 1;
            UeTimerT313 = 3;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            // Convert from double to bytes for a couple of values.
            uplinkMaxPowerByte = (sbyte)Math.Floor(UplinkMaxPower + 0.5);
            // Only the lower bound is clamped; values above 127 dBm still wrap in the sbyte cast.
            if ( uplinkMaxPowerByte < -50 )
            {
                uplinkMaxPowerByte = -50;
            }

            // Overwrites any value set by the caller, so the offset sent is always -120 dB and the
            // clamps below never change it.
            DpcchPowerOffset = -120; // Test Team uses 120.  FYI, value in '2dB is a signed 16 bit word ranging from -6 to -164 dB.
            if ( DpcchPowerOffset > -6 )
            {
                DpcchPowerOffset = -6;
            }
            else if ( DpcchPowerOffset < -164 )
            {
                DpcchPowerOffset = -164;
            }

            // Sent in 2 dB units, rounded half up: -120 dB becomes -60 and -7 dB becomes -3.
            DpcchPowerOffset2dB = (short)Math.Floor((DpcchPowerOffset/2) + 0.5);

            // Build the packet.
            SendDataBytes.Add( (byte)RMC );
            // Payload order and field widths must match the V2 setup request; the scrambling code
            // is four bytes, and the CPICH code, channel code and offset are two each.
            SendDataBytes.Add(uplinkMaxPowerByte);
            SendDataBytes.Add( UplinkDpchScramblingCode );
            SendDataBytes.Add((byte)UplinkPowerControlAlgorithm);
            SendDataBytes.Add((byte)UplinkTpcStepSize);
            SendDataBytes.Add( DownlinkCpichScramblingCode);
            SendDataBytes.Add( DownlinkDpchChannelCode);
            SendDataBytes.Add( BetaC );
            SendDataBytes.Add( BetaD);
            SendDataBytes.Add( DpcchPowerOffset2dB);
            SendDataBytes.Add( UeCounterN312);
            SendDataBytes.Add( UeCounterN313);
            SendDataBytes.Add( UeCounterN315);
            SendDataBytes.Add( UeTimerT312);
            SendDataBytes.Add( UeTimerT313);
            // The downlink channel is the last two bytes of the payload.
            SendDataBytes.Add( DownlinkChannel );

            return 0;
        }
    }
}
