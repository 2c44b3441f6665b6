namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// Specifies the RF band of a test-set or phone measurement.  The member names are parsed
    /// (RfCorrectionGroup.ConvertRfBandToSignalType reads "WCDMA", "TD_SCDMA", "CDMA", "GSM" and
    /// "BAND_&lt;n&gt;"), so a band's technology and number must stay in its name.  The value -1 marks
    /// a band that is not valid.
    /// </summary>
    public enum RfBand
    {
        NONE = 0,
        CDMA_800 = 1,
        CDMA_1900 = 2,
        CDMA_1800 = 3,
        CDMA_AWS = 4,
        CDMA_BC10 = 5,
        CDMA_BC14 = 6,
        GSM_850 = 7,
        GSM_900 = 8,
        GSM_1800 = 9,
        GSM_1900 = 10,
        WCDMA_2100 = 11,
        WCDMA_1900 = 12,
        WCDMA_1800 = 13,
        WCDMA_1700 = 14,
        WCDMA_850 = 15,
        WCDMA_900 = 16,
        WCDMA_BAND_6 = 17,
        WCDMA_BAND_9 = 18,
        WCDMA_BAND_11 = 19,
        WCDMA_BAND_19 = 20,
        TD_SCDMA_BAND_34 = 21,
        TD_SCDMA_BAND_39 = 22,
        TD_SCDMA_BAND_40 = 23,
        BAND_1 = 24,
        BAND_2 = 25,
        BAND_3 = 26,
        BAND_4 = 27,
        BAND_5 = 28,
        BAND_6 = 29,
        BAND_7 = 30,
        BAND_8 = 31,
        BAND_9 = 32,
        BAND_10 = 33,
        BAND_11 = 34,
        BAND_12 = 35,
        BAND_13 = 36,
        BAND_14 = 37,
        BAND_15 = 38,
        BAND_16 = 39,
        BAND_17 = 40,
        BAND_18 = 41,
        BAND_19 = 42,
        BAND_20 = 43,
        BAND_21 = 44,
        BAND_22 = 45,
        BAND_23 = 46,
        BAND_24 = 47,
        BAND_25 = 48,
        BAND_26 = 49,
        BAND_27 = 50,
        BAND_28 = 51,
        BAND_29 = 52,
        BAND_30 = 53,
        BAND_31 = 54,
        BAND_32 = 55,
        BAND_33 = 56,
        BAND_34 = 57,
        BAND_35 = 58,
        BAND_36 = 59,
        BAND_37 = 60,
        BAND_38 = 61,
        BAND_39 = 62,
        BAND_40 = 63,
        BAND_41 = 64,
        BAND_42 = 65,
        BAND_45 = 66,
        BAND_66 = 67,
        AM = 68,
        FM = 69,
        LBAND = 70,
        ISM = 71,
        ISDB_T_UHF = 72,
        ISDB_T_VHF = 73,
        ISDB_Tb_UHF = 74,
        ISDB_Tb_VHF = 75,
    }

    /// <summary>
    /// Specifies the signal (air interface) type generated or measured by the test set.
    /// </summary>
    public enum SignalType
    {
        NONE = 0,
        DO_NOT_CARE,
        CW,
        CDMA,
        CDMA2000,
        EVDO_REV0,
        EVDO_REVA,
        GSM,
        EDGE,
        WCDMA,
        WCDMA_HSDPA,
        WCDMA_HSPA,
        WCDMA_HSPA_PLUS,
        TD_SCDMA,
        LTE_FDD,
        LTE_TDD,
        NR5GFR1,
        NR5GFR2,
        WLAN,
        BLUETOOTH,
        GPS,
        RADIO_BROADCAST,
        ISDB_T,
        ISDB_Tb,
    }

    /// <summary>
    /// Status of a WiFi (WLAN TLV) command.  The value is reported as a test command response code,
    /// so the members take byte values above those of TestCommandResponseCode's failure codes.
    /// </summary>
    public enum WiFiStatus : byte
    {
        ERROR_TLV_CMD_FAILED = 253,
        ERROR_INSUFFICIENT_RSP_DATA = 254,
    }
}
