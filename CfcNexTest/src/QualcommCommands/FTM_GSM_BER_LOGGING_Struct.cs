/*
 * Byte-backed enums give the GSM BER event types, sync-status results, channel modes, timeslots,
 * bands and loopback types, and a ushort enum gives the GSM and EGPRS BER subcommand IDs. Except
 * for the subcommand IDs, every enum here takes implicit values that count up from zero in
 * declaration order.
 */
namespace QualcommCommands
{
    /// <summary>
    /// FTM_GSM_BER_EVENT_STATUS_Enum
    /// </summary>
    public enum FTM_GSM_BER_EVENT_STATUS_Enum : byte
    {
        /// <summary>
        /// Because values follow declaration order, inserting or reordering a member changes the
        /// number of every member after it.
        /// </summary>
        FTM_GSM_BER_START_GSM_MODE_SYNC_STATUS,
        FTM_GSM_BER_SELECT_SPECIFIC_BCCH_CNF_SYNC_STATUS,
        FTM_GSM_BER_START_IDLE_MODE_SYNC_STATUS,
        FTM_GSM_BER_CHANNEL_ASSIGN_SYNC_STATUS,
        FTM_GSM_BER_CHANNEL_RELEASE_SYNC_STATUS,
        FTM_GSM_BER_STOP_GSM_MODE_SYNC_STATUS,
        FTM_GSM_BER_SACCH_SYNC_STATUS
    }
    /// <summary>
    /// FTM_GSM_BER_SYNC_STATUS_ERROR_CODE_Enum
    /// </summary>
    public enum FTM_GSM_BER_SYNC_STATUS_ERROR_CODE_Enum : byte 
    {
        /// <summary>
        /// SUCCESS is zero, so a default-initialized value of this enum reads as success.
        /// </summary>
        FTM_GSM_BER_SYNC_STATUS_SUCCESS,
        FTM_GSM_BER_SYNC_STATUS_GEN_FAILURE,
        FTM_GSM_BER_SYNC_STATUS_TIMEOUT_EXPIRED,
        FTM_GSM_BER_SYNC_STATUS_EVENT_STATUS_FAILED
    }  
    /// <summary>
    /// GSM channel modes used 
    /// FTM_GSM_BER_Channel_Modes_Enum
    /// </summary>
    public enum FTM_GSM_BER_Channel_Modes_Enum : byte
    {
        /// <summary>
        /// Values run from 0 for full-rate speech to 6 for 9.6 kbps data.
        /// </summary>
        FTM_GSM_BER_SPEECH_FULL_RATE,
        FTM_GSM_BER_SPEECH_HALF_RATE ,
        FTM_GSM_BER_SPEECH_ENHANCED_FULL_RATE ,
        FTM_GSM_BER_AMR_FULL_RATE ,
        FTM_GSM_BER_AMR_HALF_RATE ,
        FTM_GSM_BER_DATA_14_4_KBPS_FULL_RATE ,
        FTM_GSM_BER_DATA_9_6_KBPS_FULL_RATE
    }
    /// <summary>
    /// timeslot for the traffic channel 
    /// FTM_GSM_BER_Slot_Enum
    /// </summary>
    public enum FTM_GSM_BER_Slot_Enum : byte{
        /// <summary>
        /// Each member's number equals its timeslot index, from SLOT_0 = 0 to SLOT_7 = 7.
        /// </summary>
        FTM_GSM_BER_SLOT_0,
        FTM_GSM_BER_SLOT_1,
        FTM_GSM_BER_SLOT_2,
        FTM_GSM_BER_SLOT_3,
        FTM_GSM_BER_SLOT_4,
        FTM_GSM_BER_SLOT_5,
        FTM_GSM_BER_SLOT_6,
        FTM_GSM_BER_SLOT_7
    }
    /// <summary>
    /// FTM GSM bands band enum
    /// </summary>
    public enum FTM_GSM_BER_Band_Enum : byte{
        /// <summary>
        /// Values follow declaration order, not frequency: PGSM 900 is 0, PCS 1900 is 2 and CELL
        /// 850 is 4.
        /// </summary>
        FTM_GSM_BER_PGSM_900,
        FTM_GSM_BER_EGSM_900,
        FTM_GSM_BER_PCS_1900,
        FTM_GSM_BER_DCS_1800,
        FTM_GSM_BER_CELL_850
    }
    /// <summary>
    /// FTM_GSM_BER_LoopbackType_Enum
    /// </summary>
    public enum FTM_GSM_BER_LoopbackType_Enum : byte{
        /// <summary>
        /// Disable_Loopback is 0, so a default value means no loopback, and Type A through Type C
        /// are 1 to 3.
        /// </summary>
        FTM_GSM_BER_Disable_Loopback,
        FTM_GSM_BER_Loopback_Type_A ,
        FTM_GSM_BER_Loopback_Type_B ,
        FTM_GSM_BER_Loopback_Type_C
    }
    /// <summary>
    /// FTM_GSM_BER_SubCmd_Id_Enum
    /// </summary>
    public enum FTM_GSM_BER_SubCmd_Id_Enum : ushort
    {
        /// <summary>
        /// GSM subcommand IDs take the low byte with a high byte of zero, running 0 to 10.
        /// </summary>
        _FTM_GSM_START_MODE_REQ                             = 0,
        _FTM_GSM_SELECT_SPECIFIC_BCCH_REQ                   = 1,
        _FTM_GSM_START_IDLE_MODE_REQ                        = 2,
        _FTM_GSM_CONFIG_LOOPBACK_TYPE_REQ                   = 3,
        _FTM_GSM_CHANNEL_ASSIGN_REQ                         = 4,
        _FTM_GSM_CHANNEL_RELEASE_REQ                        = 5,
        _FTM_GSM_STOP_GSM_MODE_REQ                          = 6,
        _FTM_GSM_CHANNEL_RECONFIGURE_REQ                    = 7,
        _FTM_GSM_BER_EVENT_STATUS_CLEAR_REQ                 = 8,
        _FTM_GSM_BER_EVENT_STATUS_REQ                       = 9,
        _FTM_GSM_BER_RX_LEVEL_REQ                           = 10,          

        /// <summary>
        /// EGPRS IDs set the high byte to 1 and put the index in the low byte, so 1*256 + 0 is 256
        /// (0x0100) and 1*256 + 8 is 264.
        /// </summary>
        _FTM_EGPRS_BER_START_GPRS_IDLE_MODE_REQ                = 1*256 + 0,  
        _FTM_EGPRS_BER_ESTABLISH_SRB_LOOPBACK                  = 1*256 + 1,  
        _FTM_EGPRS_BER_CONFIGURE_DL_TBF                        = 1*256 + 2,  
        _FTM_EGPRS_BER_CONFIGURE_UL_TBF                        = 1*256 + 3, 
        _FTM_EGPRS_BER_RELEASE_ALL_TBF                         = 1*256 + 4,  
        _FTM_EGPRS_BER_RELEASE_UL_TBF                          = 1*256 + 5,  
        _FTM_EGPRS_BER_CONFIGURE_DL_TBF_V2                     = 1*256 + 6,  
        _FTM_EGPRS_BER_CONFIGURE_UL_TBF_V2                     = 1*256 + 7,  
        _FTM_EGPRS_BER_EXEC_VFS_REQ                            = 1*256 + 8,  
        /// <summary>
        /// Index 9 is not used, so the clear request is 266 and the status request 267.
        /// </summary>
        _FTM_EGPRS_BER_EVENT_STATUS_CLEAR_REQ                  = 1*256 + 10, 
        _FTM_EGPRS_BER_EVENT_STATUS_REQ                        = 1*256 + 11, 
    }
}
