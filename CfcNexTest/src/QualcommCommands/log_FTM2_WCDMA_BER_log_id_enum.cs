/*
 * Byte-sized identifiers 0 to 7 for FTM2 WCDMA BER log events, from mode confirms to failure
 * indications.
 */
namespace QualcommCommands
{
    public enum log_FTM2_WCDMA_BER_log_id_enum : byte
    {
        LOG_FTM2_WCDMA_START_MODE_CNF = 0,
        LOG_FTM2_WCDMA_STOP_MODE_CNF = 1,
        LOG_FTM2_WCDMA_START_IDLE_MODE_REQ = 2,
        LOG_FTM2_WCDMA_ACQUIRE_CNF = 3,
        LOG_FTM2_WCDMA_CPHY_SETUP_CNF = 4,
        LOG_FTM2_WCDMA_PHYCHAN_ESTABLISHED_IND = 5,
        LOG_FTM2_WCDMA_CPHY_ERROR_IND = 6,
        LOG_FTM2_WCDMA_RL_FAILURE_IND = 7,
        /// <summary>
        /// Equals the count of entries before it.
        /// </summary>
        LOG_FTM2_WCDMA_BER_Max = 8,
    }
}
