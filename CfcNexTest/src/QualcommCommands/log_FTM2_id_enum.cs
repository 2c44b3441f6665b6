namespace QualcommCommands
{
    /// <summary>
    /// FTM2 log codes, stored as ushort. Values are set explicitly and are not contiguous, so code
    /// must not treat them as array indexes.
    /// </summary>
    public enum log_FTM2_id_enum : ushort
    {
        LOG_FTM2_LOG_PRINTF = 0,
        /* Printf code */
        LOG_FTM2_LOG_BT = 1,
        /* Bluetooth commands testing log code */
        LOG_FTM2_LOG_DACC_ACCUM = 2,
        /// <summary>
        /// The C0 variant takes the next code rather than a separate block.
        /// </summary>
        LOG_FTM2_LOG_DACC_ACCUM_C0 = 3,

        /// <summary>
        /// AGC codes 4 to 7; the C1 variants come after both base codes, not next to each other.
        /// </summary>
        LOG_FTM2_LOG_1X_AGC = 4,
        LOG_FTM2_LOG_HDR_AGC = 5,
        LOG_FTM2_LOG_1X_AGC_C1 = 6,
        LOG_FTM2_LOG_HDR_AGC_C1 = 7,
        /* Log FTM AGC messages */
        LOG_FTM2_LOG_IM2_DFT = 8,
        /* Contains the IM2 DFT with up to 32 coefficients */
        LOG_FTM2_LOG_FFT = 9,
        /* Log fast fourier trasform data */
        LOG_FTM2_GSM_AUTOCAL = 10,
        LOG_FTM2_LOG_TX_RX_SWEEP = 11,
        /* Log TX and RX sweep */
        LOG_FTM2_LOG_GSM_RX_SWEEP = 12,
        /* Log GSM RX sweep */
        LOG_FTM2_LOG_ANT = 13,
        /* ANT Cmd Log Code */
        LOG_FTM2_LOG_HDET_TRACKING = 16,
        /* HDET Tracking log data */
        LOG_FTM2_LOG_ICI_CAL = 32,     /* ICI Cal log data */
        /// <summary>
        /// This value sits between 16 and 32, so declaration order here is not numeric order.
        /// </summary>
        LOG_FTM2_SEQ_LOG_ID = 17,

        /* Log Codes added for FTM 2 */

        //Start  from  4100, reserve space for 3 line 1xHDR FTM log and 1 WCDMA AGC log
        LOG_FTM2_LOG_WCDMA_AGC = 0x1004,
        /// <summary>
        /// WCDMA and GSM BER codes follow 0x1004 (4100) in the same block.
        /// </summary>
        LOG_FTM2_LOG_GSM_BER = 0x1005,
        LOG_FTM2_LOG_WCDMA_BER = 0x1006,
        LOG_FTM2_LOG_WCDMA_AGC_V2 = 0x1007,
        /// <summary>
        /// 0x1008 is left unassigned between AGC_V2 and SE_BER.
        /// </summary>
        LOG_FTM2_LOG_SE_BER = 0x1009,
        /// <summary>
        /// 0x1010 is hexadecimal, so it comes six codes after 0x1009 (0x100A to 0x100F are
        /// unassigned).
        /// </summary>
        LOG_FTM2_LOG_WCDMA_AGC_ENH = 0x1010,

        /* LTE */
        LOG_FTM2_LOG_LTE_TX_AGC = 0x1111,
        /// <summary>
        /// LTE codes use the 0x1111 block.
        /// </summary>
        LOG_FTM2_LOG_LTE_RX_AGC = 0x1112,
        /* TDSCDMA */
        LOG_FTM2_LOG_TDSCDMA_RX_AGC = 0x1120,
        /// <summary>
        /// TDSCDMA codes run from 0x1120 to 0x1123.
        /// </summary>
        LOG_FTM2_LOG_TDSCDMA_TX_AGC = 0x1121,
        LOG_FTM2_LOG_TDSCDMA_BER = 0x1122,
        LOG_FTM2_LOG_TDSCDMA_TXPLIM = 0x1123,

        /// <summary>
        /// Upper sentinel, one past the last TDSCDMA code; it is not the numeric maximum of every
        /// earlier entry plus one.
        /// </summary>
        LOG_FTM2_LOG_INVALID_MAX = 0x1124,
    }
}
