using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Pritatro.NexTestEquipment.TestSet;
using Pritatro.DraleBex.Conversions;

using testcommandsharp;

namespace QualcommCommands
{
    /// <summary> This command is used to reconfigure the GSM channel, band, TSC, slot, mode and power level. </summary>
    public class GsmChannelReconfigure : GsmNonSignalingCommand // _FTM_GSM_CHANNEL_RECONFIGURE_REQ
    {
        public ushort channel                           { get; set; }
        public byte tsc                                 { get; set; } 
        public FTM_GSM_BER_Slot_Enum slot               { get; set; }
        public FTM_GSM_BER_Channel_Modes_Enum mode      { get; set; }
        public byte power_level                         { get; set; }

        private RfBand band;
        private FTM_GSM_BER_Band_Enum BandClass { get; set; }
        public RfBand Band
        {
            get { return band; }
            set
            {
                band = value;
                // The band class is worked out when Band is set, so Build sends the band that was
                // last assigned. If Band is never set, BandClass keeps its default.
                BandClass = ConvertRfBandToRfBandClass(value);
            }
        }

        public GsmChannelReconfigure()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_CHANNEL_RECONFIGURE_REQ;
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add(channel);
            SendDataBytes.Add((byte)BandClass);
            SendDataBytes.Add(tsc);
            SendDataBytes.Add((byte)slot);
            SendDataBytes.Add((byte)mode);
            SendDataBytes.Add(power_level);
            return 0;
        }
    }
    
    /// <summary> This command is used to clear currently stored GSM event status for the event types specified in the event bitmask.  The intended clear sequence is to first call this command to clear the events, then call  _FTM_GSM_BER_EVENT_STATUS_REQ to poll for new event status. </summary>
    public class GsmEventStatusClear : GsmNonSignalingCommand // _FTM_GSM_BER_EVENT_STATUS_CLEAR_REQ
    {
        public GsmEventStatusClear()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_BER_EVENT_STATUS_CLEAR_REQ;
        }
    }
    
    /// <summary> This command is used to request whether the specified event has occurred. </summary>
    public class GsmEventStatus : GsmNonSignalingCommand // _FTM_GSM_BER_EVENT_STATUS_REQ 
    {
        public FTM_GSM_BER_EVENT_STATUS_Enum event_type { get; set; }
        public uint timout_ms                           { get; set; }

        public GsmEventStatus()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_BER_EVENT_STATUS_REQ;
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add((byte)event_type);
            // The timeout goes out as 32 bits after the one-byte event type.
            SendDataBytes.Add(timout_ms);
            return 0;
        }
    }

    public class GsmRxLevelRequest : GsmNonSignalingCommand // _FTM_GSM_BER_RX_LEVEL_REQ 
    {

        public ushort Status    { get; private set; }
        public uint Rssi        { get; private set; }
        public double RxPower   { get; private set; }

        public GsmRxLevelRequest()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_BER_RX_LEVEL_REQ;
        }
        /// <summary>
        /// Object Function: Parse Command data items from returned buffer and store them into corresponding items.
        /// Syntax: Parse Response
        /// Calling Conditions: For response packet data parsing
        /// Processing and Settings: NA
        /// Return Value: None
        /// Exceptions: TestCommandException 
        /// Notes: None
        /// </summary>
        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            //parse data
            if (ReceivedDataBytes.Count >= 18)
            {
                // The offsets 10, 12 and 16 depend on the length check above. The last field ends
                // at byte 18, which is why a shorter response throws instead of reading past the
                // end.
                Status  = ByteListExtension.ToUInt16(ReceivedDataBytes, 10);
                Rssi = ByteListExtension.ToUInt32(ReceivedDataBytes, 12);
                // The signed 16-bit field is in sixteenths of a dBm, so a raw -1600 becomes -100.0
                // dBm. It is read as Int16 so that negative levels keep their sign.
                RxPower = ByteListExtension.ToInt16(ReceivedDataBytes, 16) / 16.0;
            }
            else
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this,
                    "GSM event Request '" + CommandId + "' response length of " + ReceivedDataBytes.Count + " bytes is invalid.",
                    TraceEventType.Error);
        }
    }
    /// <summary> This command is used to allow the UE to find and camp on a GPRS cell without reselecting to a new cell.  This command is used in preparation for GPRS and EDGE Non Signaling commands. </summary>
    public class StartGprsIdleMode : GsmNonSignalingCommand // _FTM_EGPRS_BER_START_GPRS_IDLE_MODE_REQ 
    {
        public StartGprsIdleMode()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_START_GPRS_IDLE_MODE_REQ;
        }
    }
    
    /// <summary> This command is used to configure a single-slot downlink TBF. </summary>
    public class ConfigureDlTbf : GsmNonSignalingCommand // _FTM_EGPRS_BER_CONFIGURE_DL_TBF 
    {
        public byte dl_tsc              { get; set; }   // downlink TSC
        public byte dl_tfi              { get; set; }   // temporary flow identifier
        public ushort Channel           { get; set; }   // Arfcn
        public byte FirstSlotActiveFlag     { get; set; }   // whether it is active
        public byte FirstSlotTimeslotNumber { get; set; }   // number of timeslot
        public byte SecondSlotActiveFlag        { get; set; }
        public byte SecondSlotTimeslotNumber    { get; set; }

        private RfBand band;
        private FTM_GSM_BER_Band_Enum BandClass { get; set; }
        public RfBand Band
        {
            get { return band; }
            set
            {
                band = value;
                // The band class is worked out when Band is set, so Build sends the band that was
                // last assigned. If Band is never set, BandClass keeps its default.
                BandClass = ConvertRfBandToRfBandClass(value);
            }
        }

        public ConfigureDlTbf()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_CONFIGURE_DL_TBF;
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add(dl_tsc);
            SendDataBytes.Add(dl_tfi);
            // The ARFCN goes out as 16 bits, between the TFI and the band byte.
            SendDataBytes.Add(Channel);
            SendDataBytes.Add((byte)BandClass);
            SendDataBytes.Add(FirstSlotActiveFlag);
            SendDataBytes.Add(FirstSlotTimeslotNumber);
            SendDataBytes.Add(SecondSlotActiveFlag);
            SendDataBytes.Add(SecondSlotTimeslotNumber);

            return 0;
        }
    }
    
    /// <summary> This command is used to configure a single-slot uplink TBF. </summary>
    public class ConfigureUlTbf : GsmNonSignalingCommand // _FTM_EGPRS_BER_CONFIGURE_UL_TBF 
    {
        public byte ul_tsc              { get; set; }   // uplink TSC
        public byte usf                 { get; set; }   // uplink state flag
        public byte gamma_1             { get; set; }
        public byte FirstSlotActiveFlag        { get; set; }
        public byte FirstSlotTimeslotNumber    { get; set; }
        public byte gamma_2             { get; set; }
        public byte SecondSlotActiveFlag       { get; set; }
        public byte SecondSlotTimeslotNumber   { get; set; }
        public ConfigureUlTbf()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_CONFIGURE_UL_TBF;
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add(ul_tsc);        
            SendDataBytes.Add(usf);     
            SendDataBytes.Add(gamma_1);     
            SendDataBytes.Add(FirstSlotActiveFlag); 
            SendDataBytes.Add(FirstSlotTimeslotNumber);
            SendDataBytes.Add(gamma_2); 
            SendDataBytes.Add(SecondSlotActiveFlag);
            SendDataBytes.Add(SecondSlotTimeslotNumber);
            return 0;
        }
    }

    /// <summary> This command is used to establish a SRB-mode loopback with the UE. </summary>
    public class EstablishSrbLoopback : GsmNonSignalingCommand // _FTM_EGPRS_BER_ESTABLISH_SRB_LOOPBACK 
    {
        public EstablishSrbLoopback()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_ESTABLISH_SRB_LOOPBACK;
        }
    }
    
    /// <summary> This command is used to release all TBF (DL & UL). </summary>
    public class ReleaseAllTbf : GsmNonSignalingCommand // _FTM_EGPRS_BER_RELEASE_ALL_TBF 
    {
        public ReleaseAllTbf()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_RELEASE_ALL_TBF;
        }
    }

    /// <summary> This command is used to configure a multi-slot downlink TBF. </summary>
    public class ConfigureDlTbfV2 : GsmNonSignalingCommand // _FTM_EGPRS_BER_CONFIGURE_DL_TBF_V2 
    {
        public byte dl_tsc                                   { get; set; }   // downlink TSC

        public byte dl_tfi                                   { get; set; }   // temporary flow identifier

        public ushort Channel                                { get; set; }   // Arfcn

        public List<byte> ActiveSlotFlagList                    { get; private set; } // whether it is active

        public List<byte> TimeslotNumberList                    { get; private set; } // number of timeslot

        private RfBand band;
        private FTM_GSM_BER_Band_Enum BandClass { get; set; }
        public RfBand Band
        {
            get { return band; }
            set
            {
                band = value;
                // The band class is worked out when Band is set, so Build sends the band that was
                // last assigned. If Band is never set, BandClass keeps its default.
                BandClass = ConvertRfBandToRfBandClass(value);
            }
        }

        public ConfigureDlTbfV2()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_CONFIGURE_DL_TBF_V2;
            // Eight zero entries are created up front so Build can always send all eight slot
            // pairs. Unset slots go out as inactive zeros.
            ActiveSlotFlagList = new List<byte>();
            TimeslotNumberList = new List<byte>();
            for(int i=0;i < 8; i++)
            {
                ActiveSlotFlagList.Add(0);
                TimeslotNumberList.Add(0);
            }
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add(dl_tsc);
            SendDataBytes.Add(dl_tfi);
            SendDataBytes.Add(Channel);
            SendDataBytes.Add((byte)BandClass);
            // There is a fixed 8 × 2 bytes after the header fields, whatever the number of slots
            // actually set.
            for (int i = 0; i < 8; i++)
            {
                SendDataBytes.Add(ActiveSlotFlagList[i]);
                SendDataBytes.Add(TimeslotNumberList[i]);
            }
            return 0;
        }

        public void AddSlotInfo(byte SlotNumber, byte ActiveFlag, byte TimeslotNumber)
        {
            // The byte parameter is never below zero, so only the upper bound matters. Slots 0..7
            // index the eight preset entries.
            if (SlotNumber < 0 || SlotNumber > 7)
            {
                throw new TestCommandException(TestCommandResponseCode.InvalidParameter, this, "", TraceEventType.Error);
            }
            ActiveSlotFlagList[SlotNumber] = ActiveFlag;
            TimeslotNumberList[SlotNumber] = TimeslotNumber;
        }
    }

    /// <summary> This command is used to configure a multi-slot uplink TBF. </summary>
    public class ConfigureUlTbfV2 : GsmNonSignalingCommand // _FTM_EGPRS_BER_CONFIGURE_UL_TBF_V2 
    {
        public byte ul_tsc                                   { get; set; }   // uplink TSC

        public byte usf                                      { get; set; }   // uplink state flag

        public List<byte> GammaList                     { get; private set; }

        public List<byte> ActiveSlotFlagList         { get; private set; } // whether it is active

        public List<byte> TimeslotNumberList         { get; private set; } // number of timeslot
        public ConfigureUlTbfV2()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_CONFIGURE_UL_TBF_V2;
            // Eight zero entries are created up front so Build can always send all eight slot
            // triples. Unset slots go out as zeros.
            GammaList = new List<byte>();
            ActiveSlotFlagList = new List<byte>();
            TimeslotNumberList = new List<byte>();
            for (int i = 0; i < 8; i++)
            {
                GammaList.Add(0);
                ActiveSlotFlagList.Add(0);
                TimeslotNumberList.Add(0);
            }
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add(ul_tsc);
            SendDataBytes.Add(usf);     
            // There is a fixed 8 × 3 bytes, in the order gamma, active flag, timeslot per slot.
            for (int i = 0; i < 8; i++)
            {
                SendDataBytes.Add(GammaList[i]);
                SendDataBytes.Add(ActiveSlotFlagList[i]);
                SendDataBytes.Add(TimeslotNumberList[i]);
            }

            return 0;
        }
        public void AddSlotInfo(byte SlotNumber, byte Gamma, byte ActiveFlag, byte TimeslotNumber)
        {
            // The byte parameter is never below zero, so only the upper bound matters. Slots 0..7
            // index the eight preset entries.
            if (SlotNumber < 0 || SlotNumber > 7)
            {
                throw new TestCommandException(TestCommandResponseCode.InvalidParameter, this, "", TraceEventType.Error);
            }
            GammaList[SlotNumber] = Gamma;
            ActiveSlotFlagList[SlotNumber] = ActiveFlag;
            TimeslotNumberList[SlotNumber] = TimeslotNumber;
        }
    }
    
    /// <summary> This command is used to clear currently stored event status for the event types specified in the event bitmask.  The intended clear sequence is to first call this command to clear the events, then call  _FTM_EGPRS_BER_EVENT_STATUS_REQ to poll for new event status. </summary>
    public class EventStatusClear : GsmNonSignalingCommand // _FTM_EGPRS_BER_EVENT_STATUS_CLEAR_REQ 
    {
        public EventStatusClear()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_EVENT_STATUS_CLEAR_REQ;
        }
    }
    
    /// <summary> This command is used to request whether the specified event has occurred. </summary>
    public class EventStatus : GsmNonSignalingCommand // _FTM_EGPRS_BER_EVENT_STATUS_REQ 
    {
        public FTM_EGPRS_BER_TBF_Event_Type_Enum event_type { get; set; }
        public uint timout_ms                               { get; set; }
        public EventStatus()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_EGPRS_BER_EVENT_STATUS_REQ;
        }

        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add((byte)event_type);
            // The timeout goes out as 32 bits after the one-byte event type.
            SendDataBytes.Add(timout_ms);
            return 0;
        }
    }

    /// <summary> Base test command class for all QUALCOMM LTE Non-Signaling commands. </summary>
    [Serializable()]
    public class LteNonSignalingCommand : SubsystemDispatchCommand
    {
        protected FTM_Mode_Id_Enum RfModeId { get; set; }
        protected ushort RfSubCommand { get; set; }

        /// <remarks>For some LTE commands, the status response can take alternative
        /// enum values depending on specifics of operation.</remarks>
        public enum StatusType : uint
        {
            Success = 0,
            Failure = 1,
            NotAllowed = 2,
            InProgress = 0xC,
            AlreadyDone = 0xD,
            InvalidArgument = 0x10,
            BadData = 0x14,
            Busy = 0x37,
            Unknown = 0xFFFFFFFF,
        };


        /// <summary> Execution <see cref="StatusType"/> value of command. </summary>
        public StatusType Status { get; private set; }

        public LteNonSignalingCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmLteNonSig;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_LTE_NS;
            // The RF mode ID doubles as the subsystem command code, so the two always agree.
            SubsystemCommandCode = (ushort)RfModeId;
            Status = StatusType.Unknown;
        }

        /// <summary>
        /// Build the fixed header of the request.
        /// </summary>
        protected override void AddHeader()
        {
            //Fixed header
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            SendDataBytes.Add((ushort)RfModeId);
            SendDataBytes.Add((ushort)RfSubCommand);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            // Parse the fixed headers first
            base.ParseResponseHeaderAndValidate();

            // Received data length should include DIAG command code + DIAG subsystem ID +
            // RF subsystem command ID + RF sub-command code
            if (ReceivedDataBytes.Count < 10)
            {
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this, "",
                    TraceEventType.Error);
            }

            // The echoed sub-command sits after the command code, subsystem ID and RF mode ID. A
            // mismatch means this response belongs to a different request.
            ushort tmpRfSubCommand = ReceivedDataBytes.ToUInt16(4);
            if (tmpRfSubCommand != RfSubCommand)
            {
                throw new TestCommandException(TestCommandResponseCode.RfSubCommandCodeMismatch, this, "",
                    TraceEventType.Error);
            }
        }

        // parse received data bytes: RF subsystem command ID + RF sub-command code + Status + "command-specific Payload"
        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            // The status word sits at offset 6, right after the 6-byte header that AddHeader sends
            // and the phone echoes back.
            uint tStatus = ReceivedDataBytes.ToUInt32(6);
            // A code outside StatusType leaves Status unchanged. On a fresh command that is
            // Unknown, which the check below treats as a failure.
            if (Enum.IsDefined(typeof(StatusType), tStatus))
            {
                Status = (StatusType)tStatus;
            }

            // AlreadyDone counts as success, so starting or stopping something that is already in
            // that state does not throw.
            if ((Status != StatusType.Success)
                && (Status != StatusType.AlreadyDone))
            {
                throw new TestCommandException(TestCommandResponseCode.NegativeAckFailure, this,
                    String.Format("LTE non-signaling command failed with response status of '{0}'.", Status),
                    TraceEventType.Error);
            }
        }

        /// <summary>
        /// Op code
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            // Shows the RF sub-command as four hex digits. The setter is empty, so the op code
            // always follows RfSubCommand.
            get { return (string.Format("{0:X4}", (uint)RfSubCommand)); }
            protected set { }
        }
    }

    /// <summary> Start command for LTE Non-Signaling testing. </summary>
    public class LteNonSignalingStart : LteNonSignalingCommand
    {
        public LteNonSignalingStart()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_START;
        }
    }

    /// <summary> Acquire LTE Non-Signaling downlink. </summary>
    public class LteNonSignalingAcquireDownlink : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets RF LTE Band component of command input parameters.
        /// </summary>
        public RfBand Band { get; set; }

        /// <summary>
        /// Gets or sets downlink EARFCN number component of command input parameters.
        /// </summary>
        public uint DownlinkEARFCN { get; set; }

        /// <summary>
        /// Gets RF LTE band component of command response parameters.
        /// </summary>
        public byte ResponseBand { get; private set; }

        /// <summary>
        /// Gets downlink EARFCN number component of command response parameters.
        /// </summary>
        public ushort ResponseDownlinkEARFCN { get; private set; }

        /// <summary>
        /// Gets LTE cell ID component of command response parameters.
        /// </summary>
        public ushort LteCellId { get; private set; }

        public LteNonSignalingAcquireDownlink()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_ACQUIRE_DOWNLINK;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            byte bandClass = (byte)(Conversion.ConvertRfBandToBandClass(Band) - 1);
            SendDataBytes.Add(bandClass);
            // The EARFCN goes out as 32 bits here, but the response returns it as 16 bits.
            SendDataBytes.Add(DownlinkEARFCN);

            return 0;
        }

        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            // The band byte at 10 and two 16-bit fields at 11 and 13 need 15 bytes in all.
            if (ReceivedDataBytes.Count < 15)
            {
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this, "",
                    TraceEventType.Error);
            }

            ResponseBand = ReceivedDataBytes[10];
            ResponseDownlinkEARFCN = ReceivedDataBytes.ToUInt16(11);
            LteCellId = ReceivedDataBytes.ToUInt16(13);
        }
    }

    /// <summary> Establish LTE Non-Signaling data path. </summary>
    public class LteNonSignalingEstablishDataPath : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets UL timing advancement (us) component of command input parameters.
        /// </summary>
        public uint UplinkTimingAdvancement { get; set; }

        /// <summary>
        /// Gets or sets Cell Radio Network Temporary Identifier (C-RNTI) component of command input parameters.
        /// </summary>
        public ushort C_RNTI { get; set; }

        /// <summary>
        /// Gets or sets Additional Spectrum Emission component of command input parameters.
        /// </summary>
        public byte AdditionalSpectrumEmission { get; set; }

        /// <summary>
        /// Gets or sets maximum allowed transmit power component of command input parameters.
        /// </summary>
        public sbyte P_MAX { get; set; }

        /// <summary>
        /// Gets or sets downlink DL-SCH logical channel ID component of command input parameters.
        /// </summary>
        public byte DownlinkLogicalChannelId { get; set; }

        /// <summary>
        /// Gets or sets uplink UL-SCH logical channel ID component of command input parameters.
        /// </summary>
        public byte UplinkLogicalChannelId { get; set; }

        public LteNonSignalingEstablishDataPath()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_ESTABLISH_DATA_PATH;
            // The defaults here are a timing advance of 0 and spectrum emission 1. C-RNTI, P_MAX
            // and the channel IDs stay zero unless the caller sets them.
            UplinkTimingAdvancement = 0;
            AdditionalSpectrumEmission = 1;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            SendDataBytes.Add(UplinkTimingAdvancement);
            SendDataBytes.Add((ushort)C_RNTI);
            SendDataBytes.Add(AdditionalSpectrumEmission);
            SendDataBytes.Add(P_MAX);
            SendDataBytes.Add(DownlinkLogicalChannelId);
            SendDataBytes.Add(UplinkLogicalChannelId);
            return 0;
        }
    }

    /// <summary> Stop LTE Non-Signaling data path. </summary>
    public class LteNonSignalingStop : LteNonSignalingCommand
    {
        public LteNonSignalingStop()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_STOP;
        }
    }

    /// <summary> Query if Link is connected in LTE Non-Signaling data path. </summary>
    public class LteNonSignalingIsConnected : LteNonSignalingCommand
    {
        public enum ConnectionStateType
        {
            Connected = 0,
            NotConnected,
            Unknown,
        }

        /// <summary>
        /// Gets LTE connection state component of command response parameters.
        /// </summary>
        public ConnectionStateType ConnectionState { get; private set; }

        public LteNonSignalingIsConnected()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_IS_CONNECTED;
            ConnectionState = ConnectionStateType.Unknown;
        }

        /// <summary>
        /// <see cref="TestCommandBase.ParseResponseData"/>
        /// </summary>
        /// <returns></returns>
        protected override void ParseResponseData()
        {
            // This skips base.ParseResponseData, so a non-zero status is not thrown as a failure
            // here. Any non-zero status means not connected, and no length check guards the
            // offset-6 read.
            if (ReceivedDataBytes.ToUInt32(6) == 0)
            {
                ConnectionState = ConnectionStateType.Connected;
            }
            else
            {
                ConnectionState = ConnectionStateType.NotConnected;
            }
        }
    }

    /// <summary> Configure LTE Non-Signaling uplink waveform. </summary>
    public class LteNonSignalingConfigureUplinkWaveform : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets grant override component of command input parameters.
        /// </summary>
        public byte GrantOverride { get; set; }

        /// <summary>
        /// Gets or sets TX chain component of command input parameters.
        /// </summary>
        public byte TxChain { get; set; }

        /// <summary>
        /// Gets or sets start resource block index component of command input parameters.
        /// </summary>
        public byte StartResourceBlockIndex { get; set; }

        /// <summary>
        /// Gets or sets number of active resource blocks component of command input parameters.
        /// </summary>
        public byte NumberOfActiveResourceBlocks { get; set; }

        /// <summary>
        /// Gets or sets LTE modulation type component of command input parameters.
        /// </summary>
        public LteModulation ModulationType { get; set; }

        public LteNonSignalingConfigureUplinkWaveform()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_CONFIGURE_UPLINK_WAVEFORM;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            SendDataBytes.Add(GrantOverride);
            SendDataBytes.Add(TxChain);
            SendDataBytes.Add(StartResourceBlockIndex);
            SendDataBytes.Add(NumberOfActiveResourceBlocks);
            // Each modulation is sent as its own phone code: 0, 11 or 20. Any other LteModulation
            // value adds no byte at all, which shortens the payload.
            if (ModulationType == LteModulation.QPSK)
            {
                SendDataBytes.Add(0);
            } 
            if (ModulationType == LteModulation._16QAM)
            {
                SendDataBytes.Add(11);
            }
            if (ModulationType == LteModulation._64QAM)
            {
                SendDataBytes.Add(20);
            }
            return 0;
        }
    }

    /// <summary> Configure LTE Non-Signaling uplink power. </summary>
    public class LteNonSignalingConfigureUplinkPower : LteNonSignalingCommand
    {
        public enum PowerControlModeType : byte
        {
            EnablePowerControlBits = 0,
            DirectTxLevelSetting
        }

        /// <summary>
        /// Gets or sets TX chain component of command input parameters.
        /// </summary>
        public byte TxChain { get; set; }

        /// <summary>
        /// Gets or sets transmit power control mode component of command input parameters.
        /// </summary>
        public PowerControlModeType PowerControlMode { get; set; }

        /// <summary>
        /// Gets or sets power level component of command input parameters.
        /// </summary>
        public double PowerLevel { get; set; }

        public LteNonSignalingConfigureUplinkPower()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_CONFIGURE_UPLINK_POWER;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            SendDataBytes.Add(TxChain);
            SendDataBytes.Add((byte)PowerControlMode);
            // Power is sent in tenths of a dBm as a signed 16-bit value, so 23.45 dBm becomes 234.
            // The cast truncates toward zero, and values beyond about ±3276.7 dBm overflow.
            SendDataBytes.Add((Int16)(PowerLevel * 10)); //Units are dbm * 10
            return 0;
        }
    }

    /// <summary> Get LTE Non-Signaling received power level. </summary>
    public class LteNonSignalingGetDownlinkLevel : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets RF chain component of command input parameters.
        /// </summary>
        public byte RxChain { get; set; }

        /// <summary>
        /// Gets AGC component of command response parameters.
        /// </summary>
        public ushort RxAgc { get; private set; }

        /// <summary>
        /// Gets level component of command response parameters.
        /// </summary>
        public double RxLevel { get; private set; }

        public LteNonSignalingGetDownlinkLevel()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_GET_DOWNLINK_LEVEL;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            SendDataBytes.Add(RxChain);
            return 0;
        }

        /// <summary>
        /// <see cref="TestCommandBase.ParseResponseData"/>
        /// </summary>
        /// <returns></returns>
        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            // AGC at 10 and the level at 12 each take 2 bytes, so the response needs 14.
            if (ReceivedDataBytes.Count < 14)
            {
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this, "",
                    TraceEventType.Error);
            }

            RxAgc = ReceivedDataBytes.ToUInt16(10);
            // Both readers take the level from offset 12 as a signed value, so negative dBm
            // survives. The phone reports tenths of a dBm, so a raw -853 becomes -85.3 dBm after
            // the divide below.
            Int16 signedRxLevel = ReceivedDataBytes.ToInt16(12); //level is in units of (dbm * 10) on the phone, which the driver converts to dbm
            RxLevel = ((double)signedRxLevel) / 10.0;
        }
    }

    /// <summary> Reset LTE Non-Signaling downlink BLER report. </summary>
    public class LteNonSignalingResetDownlinkBlerReport : LteNonSignalingCommand
    {
        public LteNonSignalingResetDownlinkBlerReport()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_RESET_DOWNLINK_BLER_REPORT;
        }
    }

    /// <summary> Get LTE Non-Signaling downlink BLER report. </summary>
    public class LteNonSignalingGetDownlinkBlerReport : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets TotalBlocksReceived component of command response parameters.
        /// </summary>
        public uint TotalBlocksReceived { get; private set; }

        /// <summary>
        /// Gets TotalBlockErrors component of command response parameters.
        /// </summary>
        public uint TotalBlockErrors { get; private set; }

        /// <summary>
        /// Gets Throughput component of command response parameters.
        /// </summary>
        public uint Throughput { get; private set; }

        public LteNonSignalingGetDownlinkBlerReport()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_GET_DOWNLINK_BLER_REPORT;
        }

        /// <summary>
        /// <see cref="TestCommandBase.ParseResponseData"/>
        /// </summary>
        /// <returns></returns>
        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            // Three 32-bit counters from offset 10 end at byte 22.
            if (ReceivedDataBytes.Count < 22)
            {
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this, "",
                    TraceEventType.Error);
            }

            TotalBlocksReceived = (uint)ReceivedDataBytes.ToUInt32(10);
            TotalBlockErrors = (uint)ReceivedDataBytes.ToUInt32(14);
            Throughput = (uint)ReceivedDataBytes.ToUInt32(18);
        }

        public override string ToString()
        {
            return string.Format("TotalBlockErrors = {0} | TotalBlocks = {1} | Throughput = {2}bps", TotalBlockErrors, TotalBlocksReceived, Throughput);
        }
    }

    /// <summary> Get LTE Non-Signaling downlink BLER report for all downlinks. </summary>
    public class LteNonSignalingGetAllDownlinksBlerReport : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets MaximumNumberOfCarriers component of command response parameters.
        /// </summary>
        public byte MaximumNumberOfCarriers { get; private set; }

        /// <summary>
        /// Gets NumberOfCarriers component of command response parameters.
        /// </summary>
        public byte NumberOfCarriers { get; private set; }

        /// <summary>
        /// Gets CarrierId component of command response parameters.
        /// </summary>
        public byte[] CarrierId { get; private set; }

        /// <summary>
        /// Gets TotalBlocksReceived component of command response parameters.
        /// </summary>
        public uint[] TotalBlocksReceived { get; private set; }

        /// <summary>
        /// Gets TotalBlockErrors component of command response parameters.
        /// </summary>
        public uint[] TotalBlockErrors { get; private set; }

        /// <summary>
        /// Gets Throughput component of command response parameters.
        /// </summary>
        public uint[] Throughput { get; private set; }

        public LteNonSignalingGetAllDownlinksBlerReport()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_GET_ALL_DOWNLINKS_BLER_REPORT;
            // This is the number of carrier slots expected in every response. It drives both the
            // length check and the array sizes.
            MaximumNumberOfCarriers = 5;
        }

        /// <summary>
        /// <see cref="TestCommandBase.ParseResponseData"/>
        /// </summary>
        /// <returns></returns>
        protected override void ParseResponseData()
        {
            // Always call base class first
            base.ParseResponseData();

            // Carrier records start at offset 11 and are 13 bytes each: a one-byte ID followed by
            // three 32-bit counters. With the default of 5 carriers the response must hold at
            // least 11 + 65 = 76 bytes.
            if (ReceivedDataBytes.Count < 11 + (MaximumNumberOfCarriers * 13))
            {
                throw new TestCommandException(TestCommandResponseCode.BadResponse, this, "",
                    TraceEventType.Error);
            }

            // The count is reset on every parse, so a repeated parse does not add to a stale
            // total. A carrier is counted only when it received at least one block, so slots with
            // zero blocks stay in the arrays but are not counted.
            NumberOfCarriers = 0;

            // The arrays are always sized to MaximumNumberOfCarriers, never to NumberOfCarriers.
            // Callers index them by slot position, and inactive slots hold whatever the phone
            // reported for them.
            CarrierId = new byte[MaximumNumberOfCarriers];
            TotalBlocksReceived = new uint[MaximumNumberOfCarriers];
            TotalBlockErrors = new uint[MaximumNumberOfCarriers];
            Throughput = new uint[MaximumNumberOfCarriers];

            for (int i = 0; i < MaximumNumberOfCarriers; i++)
            {
                // Each field of carrier i sits at a 13-byte stride. For i = 2 the ID is at 37,
                // blocks at 38, errors at 42 and throughput at 46.
                CarrierId[i] = ReceivedDataBytes[11 + (i * 13)];
                TotalBlocksReceived[i] = (uint)ReceivedDataBytes.ToUInt32(12 + (i * 13));
                TotalBlockErrors[i] = (uint)ReceivedDataBytes.ToUInt32(16 + (i * 13));
                Throughput[i] = (uint)ReceivedDataBytes.ToUInt32(20 + (i * 13));
                if (TotalBlocksReceived[i] > 0)
                {
                    ++NumberOfCarriers;
                }
            }
        }

        /// <summary>
        /// This relies on ParseResponseData having filled the arrays first. Before that they are
        /// null and the loop throws.
        /// </summary>
        public override string ToString()
        {
            string outputString = "CarrierIndex\tCarrierID#\tTotalBlockErrors\tTotalBlocks\tThroughput(bps)\r\n";
            for (int i = 0; i < MaximumNumberOfCarriers; i++)
            {
                outputString = string.Format("{0}{1}\t{2}\t{3}\t{4}\t{5}", outputString, i, CarrierId[i], TotalBlockErrors[i], TotalBlocksReceived[i], Throughput[i]);
                // The line break goes between rows only, so the last row has no trailing newline.
                if (i < (MaximumNumberOfCarriers - 1))
                {
                    outputString = string.Format("{0}\r\n", outputString);
                }
            }

            return outputString;
        }

        public string ToString(int carrierIndex)
        {
            // Out-of-range indexes return a message string instead of throwing, so callers that
            // log this text keep running.
            if (carrierIndex < 0 || carrierIndex >= MaximumNumberOfCarriers)
            {
                return string.Format("Carrier index {0} is out of range; maximum number of carriers is {1}.", carrierIndex, MaximumNumberOfCarriers);
            }
            return string.Format("CarrierID#{0}: TotalBlockErrors = {1} | TotalBlocks = {2} | Throughput = {3}bps", CarrierId[carrierIndex], TotalBlockErrors[carrierIndex], TotalBlocksReceived[carrierIndex], Throughput[carrierIndex]);
        }
    }

    /// <summary> Handoff LTE Non-Signaling link. </summary>
    public class LteNonSignalingHandoff: LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets RF LTE Band component of command input parameters.
        /// </summary>
        public RfBand Band { get; set; }

        /// <summary>
        /// Gets or sets downlink EARFCN number component of command input parameters.
        /// </summary>
        public uint Channel { get; set; }

        public LteNonSignalingHandoff()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_CMD_HANDOFF;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            byte bandClass = (byte)(Conversion.ConvertRfBandToBandClass(Band) - 1);
            SendDataBytes.Add(bandClass);
            SendDataBytes.Add((uint)Channel);
            return 0;
        }
    }

    /// <summary> Configure LTE TDD non-signaling special frame configuration </summary>
    public class LteNonSignalingTddConfig : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets subframe assignment component of command input parameters.
        /// </summary>
        public LteTddUplinkDownlinkConfiguration SubframeAssignment { get; set; }

        /// <summary>
        /// Gets or sets special subframe configuration component of command input parameters.
        /// </summary>
        public LteTddSpecialSubframeConfiguration SpecialSubframePatterns { get; set; }

        public LteNonSignalingTddConfig()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_NS_SET_TDD_CONFIG;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting
            SendDataBytes.Add((byte)SubframeAssignment);
            SendDataBytes.Add((byte)SpecialSubframePatterns);
            return 0;
        }
    }

    /// <summary> Enable Secondary Cell for LTE Non-Signaling test. </summary>
    public class LteNonSignalingEnableSecondaryCell : LteNonSignalingCommand
    {
        /// <summary>
        /// Gets or sets RF LTE Band component of command input parameters.
        /// </summary>
        public RfBand Band { get; set; }

        /// <summary>
        /// Gets or sets downlink EARFCN number component of command input parameters.
        /// </summary>
        public uint DownlinkEARFCN { get; set; }

        /// <summary>
        /// Gets or sets LTE cell ID component of command input parameters.
        /// </summary>
        public ushort LteCellId { get; set; }

        public LteNonSignalingEnableSecondaryCell()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_CMD_ENABLE_SECONDARY_CELL;
        }

        /// <summary>
        /// <see cref="SubsystemDispatchCommand.Build"/>
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //parameter setting 
            byte bandClass = (byte)(Conversion.ConvertRfBandToBandClass(Band) - 1);
            SendDataBytes.Add(bandClass);
            SendDataBytes.Add(DownlinkEARFCN);
            SendDataBytes.Add((ushort)LteCellId);
            return 0;
        }
    }

    /// <summary> Disable Secondary Cell for LTE Non-Signaling test. </summary>
    public class LteNonSignalingDisableSecondaryCell : LteNonSignalingCommand
    {
        public LteNonSignalingDisableSecondaryCell()
            : base()
        {
            RfSubCommand = (ushort)FTM_LTE_NS_SubCmd_Id_Enum._FTM_LTE_CMD_DISABLE_SECONDARY_CELL;
        }
    }
}
