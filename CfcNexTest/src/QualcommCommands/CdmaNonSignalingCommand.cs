/*
 * Builds FTM CDMA2000 non-signaling requests for the subsystem dispatch path and decodes two of
 * their responses. CdmaNonSignalingCommand writes a shared header of command code, subsystem id,
 * RF mode, sub-command and payload length. Each subclass picks its sub-command and payload length
 * in its constructor, and the ones that carry a payload append its fields in Build in a fixed
 * order. Commands keyed by band convert their RfBand to a band class as soon as Band is set.
 * GetCdmaFchStats and CdmaGetRxLevel read a status byte at offset 10 and fill their results only
 * when it is zero; otherwise they clear the results and throw.
 */
namespace QualcommCommands
{
    using System;
    using global::IMoto;
    using Pritatro.DraleBex.Conversions;
    using Pritatro.NexTestEquipment.TestSet;
    using testcommandsharp;

    /// <summary>
    /// Base for the non-signaling commands: it fixes the opcode group, subsystem and RF mode, and
    /// each subclass sets SubCommand and CmdDataLength in its own constructor.
    /// </summary>
    public class CdmaNonSignalingCommand : SubsystemDispatchCommand
    {
        /// <summary>
        /// Selects the CDMA2000 operation; it is written into the header and also reported as
        /// OpCode.
        /// </summary>
        protected FTM_CDMA2000_Cmd_Id_Enum SubCommand { get; set; }

        /// <summary>
        /// Set to the 1x call mode by the constructor and written into the header by AddHeader.
        /// </summary>
        protected FTM_Mode_Id_Enum RfModeId { get; set; }

        /// <summary>
        /// Must equal the number of payload bytes Build appends. For example,
        /// AcquireCdmaForwardPilot adds a 4-byte band class, a 2-byte channel and a 4-byte mode,
        /// which gives 10. Commands without a payload set it to 0.
        /// </summary>
        protected UInt16 CmdDataLength { get; set; }

        #region CDMA1xRtt related stuff
        public CdmaNonSignalingCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmCdmaNonSig;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_CDMA_1X_CALL;
            // Kept equal to RfModeId, although this class's AddHeader writes RfModeId directly.
            SubsystemCommandCode = (ushort)RfModeId;
        }

        /// <summary>
        /// Writes the header in a fixed order: command code, subsystem id as one byte, then RF
        /// mode, sub-command, payload length and a trailing zero as 16-bit values. If the command
        /// code is one byte, the header is 10 bytes, which matches the offset where the status byte
        /// is read in responses. The base header is not called.
        /// </summary>
        protected override void AddHeader()
        {
            this.SendDataBytes.Add(this.CommandCode);
            this.SendDataBytes.Add((byte)SubsystemId);
            this.SendDataBytes.Add((ushort)RfModeId);
            this.SendDataBytes.Add((ushort)SubCommand);
            this.SendDataBytes.Add(CmdDataLength);
            this.SendDataBytes.Add((UInt16)0);
        }

        /// <summary>
        /// Maps the five supported bands: CDMA_800 to BC0, CDMA_1900 to BC1, CDMA_AWS to BC15, and
        /// BC10 and BC14 to their same-numbered classes. Any other band throws
        /// COMMAND_ARGUMENT_ERROR with a message naming the concrete command type.
        /// </summary>
        protected FTM_CDMA2000_BandClasstype ConvertRfBandToRfBandClass(RfBand band)
        {
            FTM_CDMA2000_BandClasstype bandClass;
            if (band == RfBand.CDMA_800)
            {
                bandClass = FTM_CDMA2000_BandClasstype.FTM_CDMA2000_BAND_BC0;
            }
            else if (band == RfBand.CDMA_1900)
            {
                bandClass = FTM_CDMA2000_BandClasstype.FTM_CDMA2000_BAND_BC1;
            }
            else if (band == RfBand.CDMA_AWS)
            {
                bandClass = FTM_CDMA2000_BandClasstype.FTM_CDMA2000_BAND_BC15;
            }
            else if (band == RfBand.CDMA_BC10)
            {
                bandClass = FTM_CDMA2000_BandClasstype.FTM_CDMA2000_BAND_BC10;
            }
            else if (band == RfBand.CDMA_BC14)
            {
                bandClass = FTM_CDMA2000_BandClasstype.FTM_CDMA2000_BAND_BC14;
            }
            else
            {
                throw new TestCommandException(
                    TestCommandResponseCode.COMMAND_ARGUMENT_ERROR,
                    this,
                    "RF band '" + band + "' does not have an associated RF band class enum value in order to perform " + GetType().Name,
                    System.Diagnostics.TraceEventType.Critical);
            }

            return bandClass;            
        }
        #endregion

        /// <summary>
        /// Reports SubCommand as four uppercase hex digits, so a value of 0x2A gives "002A". The
        /// setter discards writes, so OpCode always follows SubCommand.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get { return ((ushort)this.SubCommand).ToString("X4"); }
            protected set { }
        }
    }

    /// <summary>
    /// CDMA Pilot Acquisiton command for non-signaling.
    /// </summary>
    public class AcquireCdmaForwardPilot : CdmaNonSignalingCommand
    {
        // --------
        // PRIVATE PROPERTIES
        // --------
        private FTM_CDMA2000_BandClasstype bandClass { get; set; }

        /// <summary>
        /// Backing field for Band. bandClass is recomputed from it on every set.
        /// </summary>
        private RfBand band;

        // --------
        // PUBLIC PROPERTIES
        // --------
        public UInt16 Channel { get; set; }

        /// <summary>
        /// Private and fixed at 0 by the constructor, so every acquisition is sent with mode 0.
        /// </summary>
        private UInt32 AcquireMode { get; set; }

        /// <summary>
        /// The conversion runs inside the setter, so an unmapped band throws at assignment, not in
        /// Build. If Band is never set, Build sends the zero value of the band class enum.
        /// </summary>
        public RfBand Band
        {
            get { return band; }
            set
            {
                this.band = value;
                this.bandClass = ConvertRfBandToRfBandClass(value);
            }
        }

        // --------
        // COMMAND METHODS
        // --------
        public AcquireCdmaForwardPilot()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_PILOT_ACQ;
            // 4 + 2 + 4 bytes: band class, channel and acquire mode, in the order Build appends
            // them.
            CmdDataLength = 10;
            AcquireMode = 0;
        }

        /// <summary>
        /// Appends band class widened to 32 bits, then the 16-bit channel, then the 32-bit mode.
        /// Changing a field or its width needs CmdDataLength changed to match.
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((UInt32)this.bandClass);
            this.SendDataBytes.Add(this.Channel);
            this.SendDataBytes.Add(this.AcquireMode);

            return 0;
        }
    }

    /// <summary>
    /// CDMA Sync channel acquisiton command for non-signaling.
    /// </summary>
    public class AcquireCdmaSyncChannel : CdmaNonSignalingCommand
    {
        // --------
        // COMMAND METHODS
        // --------
        public AcquireCdmaSyncChannel()
        {
            // Header-only request: payload length is zero and this class adds no payload fields.
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_DEMOD_SYNC;
            CmdDataLength = 0;
        }
    }

    /// <summary>
    /// The Assign CDMA Forward FCH command instructs the phone to start demodulating on the FCH.
    /// </summary>
    public class AssignCdmaForwardFCH : CdmaNonSignalingCommand
    {
        // --------
        // PUBLIC PROPERTIES
        // --------
        public FTM_CDMA2000_NS_FWD_RC_Enum RadioConfig { get; set; }

        /// <summary>
        /// Defaults to 0x0A from the constructor. RadioConfig and BypassLC default to zero if not
        /// set.
        /// </summary>
        public byte WalshCode { get; set; }

        /// <summary>
        /// This and the other private properties below are constants sent on every request.
        /// FFPCEnable is the only nonzero one.
        /// </summary>
        private byte QOFMaskId { get { return 0x00; } }

        public byte BypassLC { get; set; }

        private byte FrameOffset { get { return 0x00; } }

        private byte SubChannelGain { get { return 0x00; } }

        private byte FFPCEnable { get { return 0x1; } }

        private UInt32 FPCMode { get { return 0x00000000; } }

        private byte InitSETPT { get { return 0x0; } }

        private byte TargetFer { get { return 0x0; } }

        private byte MinSETPT { get { return 0x0; } }

        private byte MaxSETPT { get { return 0x0; } }

        // --------
        // COMMAND METHODS
        // --------
        public AssignCdmaForwardFCH()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_DEMOD_FCH;
            // 0x12 = 18 bytes: the 32-bit RadioConfig and FPCMode plus ten single-byte fields.
            CmdDataLength = 0x12;
            WalshCode = 0x0A;
        }

        /// <summary>
        /// The order of the Add calls is the payload layout. FPCMode, a 32-bit value, sits between
        /// FFPCEnable and InitSETPT.
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((UInt32)RadioConfig);
            this.SendDataBytes.Add(WalshCode);
            this.SendDataBytes.Add(QOFMaskId);
            this.SendDataBytes.Add(BypassLC);
            this.SendDataBytes.Add(FrameOffset);
            this.SendDataBytes.Add(SubChannelGain);
            this.SendDataBytes.Add(FFPCEnable);
            this.SendDataBytes.Add(FPCMode);
            this.SendDataBytes.Add(InitSETPT);
            this.SendDataBytes.Add(TargetFer);
            this.SendDataBytes.Add(MinSETPT);
            this.SendDataBytes.Add(MaxSETPT);

            return 0;
        }
    }

    /// <summary>
    /// The Assign CDMA Reverse FCH command starts the reverse channel rate determination algorithm.
    /// </summary>
    public class AssignCdmaReverseFCH : CdmaNonSignalingCommand
    {
        /// <summary>
        /// Sent as one byte: Off is 0 and On is 1.
        /// </summary>
        public enum ReversePowerControlState : byte
        {
            Off,
            On
        };

        // --------
        // PUBLIC PROPERTIES
        // --------
        public FTM_CDMA2000_NS_FWD_RC_Enum RadioConfig { get; set; }

        public byte FrameOffset { get; set; }

        public FTM_CDMA2000_NS_REV_FCH_Rates_Enum Rate { get; set; }

        public ReversePowerControlState ReversePowerControl { get; set; }

        public UInt16 NumberOfPreambles { get; set; }

        public UInt32 TxPattern { get; set; }

        // --------
        // COMMAND METHODS
        // --------
        public AssignCdmaReverseFCH()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_MOD_FCH;
            // 0x10 = 16 bytes: 32-bit RadioConfig, Rate and TxPattern, a 16-bit preamble count,
            // and one byte each for frame offset and power control.
            CmdDataLength = 0x10;

            // Set defaults
            FrameOffset = 0;
            NumberOfPreambles = 0;
            TxPattern = 0;
        }

        /// <summary>
        /// Appends the fields in payload order. RadioConfig, Rate and ReversePowerControl have no
        /// constructor defaults, so unset ones go out as their zero values.
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((UInt32)RadioConfig);
            this.SendDataBytes.Add(FrameOffset);
            this.SendDataBytes.Add((UInt32)Rate);
            this.SendDataBytes.Add((byte)ReversePowerControl);
            this.SendDataBytes.Add(NumberOfPreambles);
            this.SendDataBytes.Add(TxPattern);

            return 0;
        }
    }

    /// <summary>
    /// This command enables FCHLoopback.  FCH data is routed from the FCH to encoder, modulator and transmitter.
    /// </summary>
    public class EnableCdmaFchLoopback : CdmaNonSignalingCommand
    {
        public EnableCdmaFchLoopback()
        {
            // Header-only request with a zero payload length.
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_FCH_LOOPBACK;
            CmdDataLength = 0;
        }
    }

    /// <summary>
    /// This command deassigns all traffic channels.
    /// </summary>
    public class DeassignAllCdmaTrafficChannels : CdmaNonSignalingCommand
    {
        // --------
        // COMMAND METHODS
        // --------
        public DeassignAllCdmaTrafficChannels()
        {
            // Header-only request with a zero payload length.
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_CMD_RELEASE;
            CmdDataLength = 0;
        }
    }

    /// <summary>
    /// This command instructs the UE to transition to/from a non-indexed paging or traffic channel in a 
    /// different band class/channel than the one the UE is currently operating in.  
    /// </summary>
    public class CdmaHardHandoff : CdmaNonSignalingCommand
    {
        /// <summary>
        /// Sent as a single byte in Build: Off is 0 and On is 1.
        /// </summary>
        public enum ReversePowerControlState : byte
        {
            Off,
            On
        };

        // --------
        // PRIVATE PROPERTIES
        // --------
        private FTM_CDMA2000_BandClasstype bandClass { get; set; }
        private RfBand band;

        // --------
        // PUBLIC PROPERTIES
        // --------
        public UInt16 Channel { get; set; }
  
        public ReversePowerControlState ReversePowerControl { get; set; }
 
        /// <summary>
        /// Converted on assignment like AcquireCdmaForwardPilot.Band, so an unmapped band throws
        /// here.
        /// </summary>
        public RfBand Band
        {
            get { return band; }
            set
            {
                this.band = value;
                this.bandClass = ConvertRfBandToRfBandClass(value);
            }
        }

        // --------
        // COMMAND METHODS
        // --------

        /// <summary>
        /// Constructor
        /// </summary>
        public CdmaHardHandoff()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_FWD_HHO_SC;
            CmdDataLength = 8;
        }

        /// <summary>
        /// Builds the command into an array.
        /// </summary>
        public override int Build()
        {
            // Appends band class widened to 32 bits, the 16-bit channel and the power control
            // state as a byte, followed by the rate placeholder.
            this.SendDataBytes.Add((UInt32)this.bandClass);
            this.SendDataBytes.Add(this.Channel);
            this.SendDataBytes.Add((byte)this.ReversePowerControl);
            this.SendDataBytes.Add(0x00); // FCH/DCCH rate is not used
            return 0;
        }
    }

    /// <summary>
    /// This command sets the CDMA reverse link power control.
    /// </summary>
    public class SetReverseLinkPower : CdmaNonSignalingCommand
    {
        public enum ReversePowerControlState : byte
        {
            Off,
            On
        };

        // --------
        // PUBLIC PROPERTIES
        // --------
        public FTM_CDMA2000_NS_Set_Rev_Power_Type_Enum PowerType { get; set; }

        /// <summary>
        /// Build sends this value times 10, rounded to the nearest integer.
        /// </summary>
        public Double PowerLevel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SetReverseLinkPower()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_SET_REV_PWR;
            // 5 bytes: a one-byte power type and a 32-bit scaled level.
            CmdDataLength = 5;
            PowerType = FTM_CDMA2000_NS_Set_Rev_Power_Type_Enum.FTM_1X_TX_POWER_TYPE_RPC_ENABLE;
        }

        /// <summary>
        /// Builds the command into an array.
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((byte)this.PowerType);

            // Adding 0.5 before Floor rounds half up. 12.34 gives 123.4 + 0.5 = 123.9, which
            // becomes 123. -7.25 gives -72.5 + 0.5 = -72.
            Int32 powerLevelDbmX10 = (Int32)Math.Floor((PowerLevel * 10) + 0.5);
            this.SendDataBytes.Add(powerLevelDbmX10);
            return 0;
        }
    }

    /// <summary>
    /// Header-only request carrying the _FTM_CDMA2000_RESET_FCH_STAT sub-command.
    /// </summary>
    public class ResetCdmaFchStats : CdmaNonSignalingCommand
    {
        public ResetCdmaFchStats()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_RESET_FCH_STAT;
            CmdDataLength = 0;
        }
    }

    public class GetCdmaFchStats : CdmaNonSignalingCommand
    {
        // Response Properties
        public Byte Status { get; private set; }
        public UInt32 TotalFrames { get; private set; }
        public UInt32 TotalFrameErrors { get; private set; }
        public UInt32 TotalSymbols { get; private set; }
        public UInt32 TotalSymbolErrors { get; private set; }

        // --------
        // COMMAND METHODS
        // --------
        public GetCdmaFchStats()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_GET_FCH_STAT;
            CmdDataLength = 0;
        }

        /// <summary>
        /// The base parse runs first, and the status check decides whether the counters are read or
        /// cleared.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Offset 10 is the status byte. The four 32 bit counters follow it at offsets 11, 15, 19
            // and 23, and they are only read when the status is 0.
            Status = this.ReceivedDataBytes[10];
            
            if (Status == 0)
            {
                TotalFrames = this.ReceivedDataBytes.ToUInt32(11);
                TotalFrameErrors = this.ReceivedDataBytes.ToUInt32(15);
                TotalSymbols = this.ReceivedDataBytes.ToUInt32(19);
                TotalSymbolErrors = this.ReceivedDataBytes.ToUInt32(23);
            }
            else
            {
                // The counters are zeroed before the throw, so a caller that catches the exception
                // does not see counts from an earlier response.
                TotalFrames = 0;
                TotalFrameErrors = 0;
                TotalSymbols = 0;
                TotalSymbolErrors = 0;
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "GetCdmaFchStats response status byte indicates command failed.",
                    System.Diagnostics.TraceEventType.Error);
            }
        }
    }

    public class CdmaGetRxLevel : CdmaNonSignalingCommand
    {
        /// <summary>
        /// Sent as one byte: Primary is 0 and Secondary is 1.
        /// </summary>
        public enum RxChainType : byte
        {
            Primary,
            Secondary
        }

        // --------
        // PUBLIC PROPERTIES
        // --------
        public RxChainType RxChain { get; set; }

        // Response Properties
        public Byte Status { get; private set; }
        public UInt16 RxAgc { get; private set; }
        public Double RxLevel { get; private set; }

        public CdmaGetRxLevel()
        {
            SubCommand = FTM_CDMA2000_Cmd_Id_Enum._FTM_CDMA2000_RX_LEVEL_REQ;
            // One payload byte: the chosen receive chain.
            CmdDataLength = 1;
        }

        /// <summary>
        /// Builds the command into an array.
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((byte)RxChain);
            return 0;
        }

        /// <summary>
        /// Parses the command's response.
        /// </summary>
        protected override void ParseResponseData()
        {
            // This call will parse the header and subsystem bytes, as well as validate the response
            base.ParseResponseData();
 
            // At least 18 bytes are required, although the reads below only use offsets 10 through
            // 14. A shorter response throws with an empty message.
            if (ReceivedDataBytes.Count < 18)
            {
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "",
                    System.Diagnostics.TraceEventType.Error);
            }

            Status  = this.ReceivedDataBytes[10];
            if (Status == 0)
            {
                RxAgc                    = this.ReceivedDataBytes.ToUInt16(11);
                 
                // Signed tenths, so a raw value of -755 becomes -75.5.
                short rxLevelDbmX10      = this.ReceivedDataBytes.ToInt16(13);
                RxLevel                  = rxLevelDbmX10 / 10.0;  // Unit: Dbm, need to divide by 10
            }
            else
            {
                // RxAgc becomes 0 and RxLevel NaN before the throw, so readings from an earlier
                // response do not remain.
                RxAgc = 0;
                RxLevel = Double.NaN;
                throw new TestCommandException(
                    TestCommandSubSystemExecutionErrorCode.ModeConfigurationInvalidParameter,
                    this,
                    "CdmaGetRxLevel response status byte indicates command failed.",
                    System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
