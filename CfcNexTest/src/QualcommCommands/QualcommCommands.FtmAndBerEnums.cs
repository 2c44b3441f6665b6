namespace QualcommCommands
{
    /// <summary>
    /// FTM mode ids, sent as the 16-bit subsystem command code of every FTM request and echoed at
    /// offset 2 of the reply. FTM_MODE_FTM_RF_TEST is 0x69 (see FtmRfTestCommand.SelfTest). The
    /// other ids only have to be distinct; 4, 9, 11, 22, 36 and 0x8000 are left out because other
    /// FTM commands send them (Bluetooth, FTM log, WLAN, CheckFtmReady and raw requests).
    /// </summary>
    public enum FTM_Mode_Id_Enum : ushort
    {
        FTM_MODE_ID_CDMA_1X = 0,
        FTM_MODE_ID_WCDMA = 1,
        FTM_MODE_ID_GSM = 2,
        FTM_MODE_ID_CDMA_1X_RX1 = 3,
        FTM_MODE_ID_CDMA_1X_C2 = 5,
        FTM_MODE_ID_1X_C3_C = 6,
        FTM_MODE_ID_1X_C4_C = 7,
        FTM_MODE_ID_CDMA_1X_CALL = 8,
        FTM_MODE_CDMA_API_V2 = 10,
        FTM_MODE_WCDMA_RX1 = 12,
        FTM_MODE_WCDMA_BER = 13,
        FTM_MODE_ID_GSM_C2 = 14,
        FTM_MODE_ID_GSM_EXTENDED_C = 15,
        FTM_MODE_ID_GSM_EXTENDED_C2 = 16,
        FTM_MODE_ID_GSM_BER_C2 = 17,
        FTM_MODE_GSM_BER = 18,
        FTM_MODE_ID_LTE = 19,
        FTM_MODE_LTE_RX1 = 20,
        FTM_MODE_LTE_NS = 21,
        FTM_MODE_ID_TDSCDMA = 23,
        FTM_MODE_ID_TDSCDMA_RX1 = 24,
        FTM_MODE_ID_TDSCDMA_BER = 25,
        FTM_MODE_RF_COMMON = 26,
        FTM_MODE_RFM_C = 27,
        FTM_MODE_RFNV = 28,
        FTM_MODE_SEQUENCER = 29,
        FTM_MODE_SE_BER = 30,
        FTM_MODE_FTM_RF_ANT_TUNER = 31,
        FTM_MODE_FTM_RF_TEST = 0x69,
        /// <summary>
        /// Not a mode: RfCommand.getRfModeId returns it when the current RF mode names no
        /// technology, and the command then falls back to its own mode id.
        /// </summary>
        UNDEFINED = 0xFFFF,
    }

    /// <summary>
    /// RF (band) modes of FTM_SET_MODE, sent as 16 bits. The technology part of each name
    /// ("_CDMA", "_WCDMA", "_GSM", "_LTE", "_TDSCDMA") is read by RfCommand.getRfModeId, so it
    /// must stay in the name. No member is 0, so the default value of a static mode names no
    /// technology.
    /// </summary>
    public enum FTM_RF_Mode_Enum : ushort
    {
        PHONE_MODE_CDMA_800 = 1,
        PHONE_MODE_CDMA_1900 = 2,
        PHONE_MODE_CDMA_1800 = 3,
        PHONE_MODE_CDMA_BC15 = 4,
        PHONE_MODE_CDMA_800_SEC = 5,
        PHONE_MODE_CDMA_1900_EXT = 6,
        PHONE_MODE_GSM_850 = 7,
        PHONE_MODE_GSM_900 = 8,
        PHONE_MODE_GSM_1800 = 9,
        PHONE_MODE_GSM_1900 = 10,
        PHONE_MODE_WCDMA_IMT = 11,
        PHONE_MODE_WCDMA_800 = 12,
        PHONE_MODE_WCDMA_800A = 13,
        PHONE_MODE_WCDMA_1800 = 14,
        PHONE_MODE_WCDMA_1500 = 15,
        PHONE_MODE_WCDMA_1900B = 16,
        PHONE_MODE_WCDMA_BC4 = 17,
        PHONE_MODE_WCDMA_BC8 = 18,
        PHONE_MODE_WCDMA_BC9 = 19,
        PHONE_MODE_WCDMA_BC19 = 20,
        PHONE_MODE_LTE_B1 = 21,
        PHONE_MODE_LTE_B2 = 22,
        PHONE_MODE_LTE_B3 = 23,
        PHONE_MODE_LTE_B4 = 24,
        PHONE_MODE_LTE_B5 = 25,
        PHONE_MODE_LTE_B6 = 26,
        PHONE_MODE_LTE_B7 = 27,
        PHONE_MODE_LTE_B8 = 28,
        PHONE_MODE_LTE_B9 = 29,
        PHONE_MODE_LTE_B10 = 30,
        PHONE_MODE_LTE_B11 = 31,
        PHONE_MODE_LTE_B12 = 32,
        PHONE_MODE_LTE_B13 = 33,
        PHONE_MODE_LTE_B14 = 34,
        PHONE_MODE_LTE_B15 = 35,
        PHONE_MODE_LTE_B16 = 36,
        PHONE_MODE_LTE_B17 = 37,
        PHONE_MODE_LTE_B18 = 38,
        PHONE_MODE_LTE_B19 = 39,
        PHONE_MODE_LTE_B20 = 40,
        PHONE_MODE_LTE_B21 = 41,
        PHONE_MODE_LTE_B22 = 42,
        PHONE_MODE_LTE_B23 = 43,
        PHONE_MODE_LTE_B24 = 44,
        PHONE_MODE_LTE_B25 = 45,
        PHONE_MODE_LTE_B26 = 46,
        PHONE_MODE_LTE_B27 = 47,
        PHONE_MODE_LTE_B28 = 48,
        PHONE_MODE_LTE_B29 = 49,
        PHONE_MODE_LTE_B30 = 50,
        PHONE_MODE_LTE_B31 = 51,
        PHONE_MODE_LTE_B32 = 52,
        PHONE_MODE_LTE_B33 = 53,
        PHONE_MODE_LTE_B34 = 54,
        PHONE_MODE_LTE_B35 = 55,
        PHONE_MODE_LTE_B36 = 56,
        PHONE_MODE_LTE_B37 = 57,
        PHONE_MODE_LTE_B38 = 58,
        PHONE_MODE_LTE_B39 = 59,
        PHONE_MODE_LTE_B40 = 60,
        PHONE_MODE_LTE_B41 = 61,
        PHONE_MODE_LTE_B42 = 62,
        PHONE_MODE_LTE_B45 = 63,
        PHONE_MODE_LTE_B66 = 64,
        PHONE_MODE_TDSCDMA_B34 = 65,
        PHONE_MODE_TDSCDMA_B39 = 66,
        PHONE_MODE_TDSCDMA_B40 = 67,
    }

    /// <summary>
    /// Sub-commands of the FTM RF test command (mode FTM_MODE_FTM_RF_TEST). Radio configure is 1
    /// and Rx measure is 2, as in the FtmRfTestCommand.SelfTest replies.
    /// </summary>
    public enum FTM_RF_TEST_Command_Enum_Type : ushort
    {
        _FTM_RF_TEST_CMD_RADIO_CONFIGURE = 1,
        _FTM_RF_TEST_CMD_RX_MEASURE = 2,
        _FTM_RF_TEST_CMD_TX_CONTROL = 3,
        _FTM_RF_TEST_CMD_TX_MEASURE = 4,
        _FTM_RF_TEST_CMD_QUERY_RECOMMENDED_RADIO_ALLOCATION = 5,
    }

    /// <summary>
    /// LTE non-signaling sub-commands (mode FTM_MODE_LTE_NS), sent as 16 bits and echoed at
    /// offset 4 of the reply.
    /// </summary>
    public enum FTM_LTE_NS_SubCmd_Id_Enum : ushort
    {
        _FTM_LTE_NS_CMD_START = 0,
        _FTM_LTE_NS_CMD_STOP = 1,
        _FTM_LTE_NS_CMD_ACQUIRE_DOWNLINK = 2,
        _FTM_LTE_NS_CMD_ESTABLISH_DATA_PATH = 3,
        _FTM_LTE_NS_CMD_IS_CONNECTED = 4,
        _FTM_LTE_NS_CMD_CONFIGURE_UPLINK_WAVEFORM = 5,
        _FTM_LTE_NS_CMD_CONFIGURE_UPLINK_POWER = 6,
        _FTM_LTE_NS_CMD_GET_DOWNLINK_LEVEL = 7,
        _FTM_LTE_NS_CMD_RESET_DOWNLINK_BLER_REPORT = 8,
        _FTM_LTE_NS_CMD_GET_DOWNLINK_BLER_REPORT = 9,
        _FTM_LTE_NS_CMD_GET_ALL_DOWNLINKS_BLER_REPORT = 10,
        _FTM_LTE_NS_CMD_HANDOFF = 11,
        _FTM_LTE_NS_SET_TDD_CONFIG = 12,
        _FTM_LTE_CMD_ENABLE_SECONDARY_CELL = 13,
        _FTM_LTE_CMD_DISABLE_SECONDARY_CELL = 14,
    }

    /// <summary>
    /// Quality of an XO (TCXO manager) factory calibration, one byte in the reply.
    /// </summary>
    public enum FTM_TCXOMGR_CAL_FT_QUAL_ENUM_TYPE : byte
    {
    }

    /// <summary>
    /// TD-SCDMA non-signaling events to wait for, sent as one byte.
    /// </summary>
    public enum FTM_TDSCDMA_BER_EVENT_STATUS_Enum : byte
    {
    }

    /// <summary>
    /// Status word of a TD-SCDMA wait-for-event reply (16 bits at offset 10; 0 is success), with
    /// the members of FTM_GSM_BER_SYNC_STATUS_ERROR_CODE_Enum.
    /// </summary>
    public enum FTM_TDSCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum : ushort
    {
        FTM_TDSCDMA_BER_SYNC_STATUS_SUCCESS = 0,
        FTM_TDSCDMA_BER_SYNC_STATUS_GEN_FAILURE = 1,
        FTM_TDSCDMA_BER_SYNC_STATUS_TIMEOUT_EXPIRED = 2,
        FTM_TDSCDMA_BER_SYNC_STATUS_EVENT_STATUS_FAILED = 3,
    }

    /// <summary>
    /// TD-SCDMA non-signaling sub-commands (mode FTM_MODE_ID_TDSCDMA_BER), sent as 16 bits and
    /// echoed at offset 6 of the reply.
    /// </summary>
    public enum FTM_TDSCDMA_BER__SubCmd_Id_Enum : ushort
    {
        _FTM_TDSCDMA_START_MODE_REQ = 0,
        _FTM_TDSCDMA_STOP_MODE_REQ = 1,
        _FTM_TDSCDMA_ACQUIRE_REQ = 2,
        _FTM_TDSCDMA_RMC_DCH_SETUP_REQ = 3,
        _FTM_TDSCDMA_DROP_ALL_REQ = 4,
        _FTM_TDSCDMA_BER_RMC_DCH_TFCS_CONFIG_REQ = 5,
        _FTM_TDSCDMA_BER_SET_UL_POWER = 6,
        _FTM_TDSCDMA_BER_RX_LEVEL_REQ = 7,
        _FTM_TDSCDMA_BER_EVENT_STATUS_REQ = 8,
        _FTM_TDSCDMA_BER_EVENT_STATUS_CLEAR_REQ = 9,
    }

    /// <summary>
    /// WCDMA non-signaling events to wait for, sent as one byte.
    /// </summary>
    public enum FTM_WCDMA_BER_EVENT_STATUS_Enum : byte
    {
        FTM_WCDMA_BER_START_MODE_CNF = 0,
        FTM_WCDMA_BER_ACQ_CNF = 1,
        FTM_WCDMA_PHYCHAN_ESTABLISHED_IND = 2,
    }

    /// <summary>
    /// Status word of a WCDMA wait-for-event reply (16 bits at offset 10; 0 is success), with the
    /// members of FTM_GSM_BER_SYNC_STATUS_ERROR_CODE_Enum.
    /// </summary>
    public enum FTM_WCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum : ushort
    {
        FTM_WCDMA_BER_SYNC_STATUS_SUCCESS = 0,
        FTM_WCDMA_BER_SYNC_STATUS_GEN_FAILURE = 1,
        FTM_WCDMA_BER_SYNC_STATUS_TIMEOUT_EXPIRED = 2,
        FTM_WCDMA_BER_SYNC_STATUS_EVENT_STATUS_FAILED = 3,
    }

    /// <summary>
    /// WCDMA non-signaling sub-commands (mode FTM_MODE_WCDMA_BER), sent as 16 bits and echoed at
    /// offset 6 of the reply.
    /// </summary>
    public enum FTM_WCDMA_BER__SubCmd_Id_Enum : ushort
    {
        _FTM_WCDMA_START_MODE_REQ = 0,
        _FTM_WCDMA_STOP_MODE_REQ = 1,
        _FTM_WCDMA_ACQUIRE_REQ = 2,
        _FTM_WCDMA_RMC_DCH_SETUP_REQ_V2 = 3,
        _FTM_WCDMA_BER_RMC_DCH_TFCS_CONFIG_REQ = 4,
        _FTM_WCDMA_BER_SET_UL_POWER = 5,
        _FTM_WCDMA_BER_RX_LEVEL_REQ = 6,
        _FTM_WCDMA_BER_EVENT_STATUS_REQ = 7,
        _FTM_WCDMA_BER_EVENT_STATUS_CLEAR_REQ = 8,
    }

    /// <summary>
    /// Carrier of an HDR radio request, one byte.
    /// </summary>
    public enum carrier_index_enum : byte
    {
        CARRIER_0 = 0,
        CARRIER_1 = 1,
        CARRIER_2 = 2,
    }

    /// <summary>
    /// GPS subsystem command codes, one byte after the subsystem command code.
    /// </summary>
    public enum gps_cmd_code_enum_type : byte
    {
        _GPS_CMD_CODE_GPS_START_IQ_TEST = 0,
        _GPS_CMD_CODE_GPS_SA_RF_VERIF_MODE_SWITCH = 1,
    }

    /// <summary>
    /// Diagnostic log equipment id: the high nibble of a log code (0x1xxx codes are equipment 1,
    /// 0xD11B is 13). Sent in the low byte of a 32-bit field.
    /// </summary>
    public enum LogEquipmentId : byte
    {
        Oem = 0,
        Cdma1x = 1,
        TdScdma = 13,
    }

    /// <summary>
    /// GSM BER event log ids, one byte at offset 18 of the FTM GSM BER log.
    /// </summary>
    public enum log_FTM2_GSM_BER_log_id_enum : byte
    {
        LOG_FTM2_START_GSM_MODE_CNF = 0,
        LOG_FTM2_SELECT_SPECIFIC_BCCH_CNF = 1,
        LOG_FTM2_START_IDLE_MODE_CNF = 2,
        LOG_FTM2_CHANNEL_ASSIGN_CNF = 3,
        LOG_FTM2_CHANNEL_RELEASE_CNF = 4,
        LOG_FTM2_STOP_GSM_MODE_CNF = 5,
        LOG_FTM2_PH_DATA_IND = 6,
        LOG_FTM2_FTM_LOG_GSM_BER_DED_RPT = 7,
        FTM_LOG_EGPRS_BER_SERVING_MEAS_IND = 8,
        FTM_LOG_EGPRS_BER_TBF_IND = 9,
    }

    /// <summary>
    /// Logical channel of a GSM PH data indication, one byte at offset 19.
    /// </summary>
    public enum log_FTM2_GSM_BER_PH_Channel_Type_enum : byte
    {
    }

    /// <summary>
    /// LTE bandwidth of FTM_SET_TX_BANDWIDTH / FTM_SET_RX_BANDWIDTH, one byte.
    /// </summary>
    public enum LteSetBandwidth : byte
    {
        _1_4MHz = 0,
        _3MHz = 1,
        _5MHz = 2,
        _10MHz = 3,
        _15MHz = 4,
        _20MHz = 5,
    }

    /// <summary>
    /// Path select override of FTM_SET_PATH_SEL_OVERRIDE_INDEX, one byte; any other value is a
    /// path index.
    /// </summary>
    public enum PathSelectOverride : byte
    {
        Normal_Online_Operation = 0xFF,
    }

    /// <summary>
    /// Pre-DRX mode override of FTM_SET_RX_ATTENUATIONSTATE_AND_BW, one byte.
    /// </summary>
    public enum PreDrxMode : byte
    {
        Unused = 0,
        RoteEnabled = 1,
        RoteDisabled = 2,
    }

    /// <summary>
    /// LNA (gain) state of an Rx action, one byte.
    /// </summary>
    public enum RxActionType : byte
    {
        LnaState0 = 0,
        LnaState1 = 1,
        LnaState2 = 2,
        LnaState3 = 3,
        LnaState4 = 4,
        LnaState5 = 5,
    }

    /// <summary>
    /// Receive chain, sent as one byte by the CDMA calibration V2 commands. Primary is the main
    /// chain under another name.
    /// </summary>
    public enum RxPath : byte
    {
        Main = 0,
        Primary = 0,
        Diversity = 1,
        SimultaneousVoice = 2,
        SimultaneousVoiceDiversity = 3,
        SimultaneousVoiceForCall = 4,
        MainAndDiversity = 5,
        SCC = 6,
    }

    /// <summary>
    /// UIM diag (MMGSDI) sub-commands, the 16-bit subsystem command code of subsystem UIMDIAG
    /// (0 and 23 are taken by the SIM read and USIM detect commands).
    /// </summary>
    public enum UIMDIAG_SubCommand_ID_Type : ushort
    {
        UIMDIAG_MMGSDI_CLIENT_ID_AND_EVT_REG_CMD = 1,
        UIMDIAG_MMGSDI_CLIENT_ID_AND_EVT_DEREG_CMD = 2,
        UIMDIAG_MMGSDI_GET_ALL_AVAILABLE_APPS_CMD = 3,
    }
}
