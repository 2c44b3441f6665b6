namespace QualcommCommands
{
    /// <summary>
    /// One temperature reading per sensor, as the three ints xo, pmic and pa.
    /// </summary>
    public struct tcxomgr_temp_set_type
    {
        public int xo, pmic, pa;
    }

    /// <summary>
    /// Temperature bounds used by calibration; min and max each hold all three sensors.
    /// </summary>
    public struct tcxomgr_cal_temp_range_type
    {
        public tcxomgr_temp_set_type min;
        public tcxomgr_temp_set_type max;
    }

    /// <summary>
    /// Factory XO calibration result. c3 down to c0 are the cubic coefficients and t0, t0p and p
    /// are fields stored with them; field order must match the layout this is filled from.
    /// </summary>
    public struct tcxomgr_cal_fac_data_type
    {
        public int c3;
        public int c2;
        public int c1;
        public int c0;
        public int t0;
        public int t0p;
        public int p;
        /// <summary>
        /// Quality indicator from a type defined elsewhere; its size affects the struct layout.
        /// </summary>
        public FTM_TCXOMGR_CAL_FT_QUAL_ENUM_TYPE ft_qual_ind;
        public byte xo_trim;
    }

    /// <summary>
    /// Calibration info without frequency errors; use the _v2 layout when the error fields are
    /// present.
    /// </summary>
    public struct tcxomgr_cal_info_type
    {
        public byte init_xo_trim;     // Initial XO trim before running cal
        public byte dc_xo_trim;       // XO trim after DC calibration
        public byte fin_xo_trim;     // XO trim before Frequency Adjustment
        public byte final_xo_trim;    // Final XO trim

        /// <summary>
        /// The uints follow four bytes of trim, so there is no padding under default alignment.
        /// </summary>
        public uint s_ram_cap_cnt;    // Slow RAM Cap Count
        public uint freq_est_calc_cnt;    // Frequency Estimate Calc count

        public tcxomgr_temp_set_type init_temp;
        public tcxomgr_temp_set_type final_temp;

        public tcxomgr_cal_temp_range_type temp_range;
    }

    //Refer to TCXOMGR_CAL_INFO_TYPE
    public struct tcxomgr_cal_info_type_v2
    {
        /// <summary>
        /// Same leading fields as tcxomgr_cal_info_type, with four frequency errors added after the
        /// trims.
        /// </summary>
        public byte init_xo_trim;     // Initial XO trim before running cal
        public byte dc_xo_trim;       // XO trim after DC calibration
        public byte fin_xo_trim;     // XO trim before Frequency Adjustment
        public byte final_xo_trim;    // Final XO trim

        /// <summary>
        /// Stored as uint, so any sign of the error has to be carried by the reader's own
        /// interpretation.
        /// </summary>
        public uint init_xo_freqerr;     // Frequency error before cal
        public uint dc_xo_freqerr;     // Frequency error afte DC xo trim
        public uint fin_xo_freqerr;     // Frequency error after frequency adjustment loop
        public uint final_xo_freqerr;    // Final Frequency error

        public uint s_ram_cap_cnt;    // Slow RAM Cap Count
        public uint freq_est_calc_cnt;    // Frequency Estimate Calc count

        public tcxomgr_temp_set_type init_temp;
        public tcxomgr_temp_set_type final_temp;

        public tcxomgr_cal_temp_range_type temp_range;
        /// <summary>
        /// Stored last, so readers of the older layout never see it.
        /// </summary>
        public tcxomgr_cal_failure_enum_type fail_reason; // Reason for failure, if this cal is failed.
    }

    /// <summary>
    /// Reason a calibration failed. 0 means no failure; values 12 to 15 use an ERR_EST prefix but
    /// belong to the same range.
    /// </summary>
    public enum tcxomgr_cal_failure_enum_type
    {
        TCXOMGR_CAL_FAIL_NONE = 0,            // No Fail
        TCXOMGR_CAL_FAIL_TECH_NOT_SUPPORTED = 1,      // Tech/Mode Not Supported
        TCXOMGR_CAL_FAIL_DC_OFFSET_FAR = 2,            // DC Offset accumulator output> 9600
        TCXOMGR_CAL_FAIL_SAMPLE_XO_TEMP = 3,            // Unable to Sample XO Temp
        TCXOMGR_CAL_FAIL_SAMPLE_PMIC_TEMP = 4,            // Unable to Sample PMIC Temp
        TCXOMGR_CAL_FAIL_SAMPLE_ROTATOR = 5,            // Unable to Sample Rotator
        TCXOMGR_CAL_FAIL_TRIM_SATURATED = 6,            // XO Trim is saturated
        TCXOMGR_CAL_FAIL_TEMP_SPAN = 7,            // Temperature span not enough
        TCXOMGR_CAL_FAIL_TEMP_LESS_THAN_MIN = 8,            // XO  temp less than minimum for calibration
        TCXOMGR_CAL_FAIL_TEMP_MORE_THAN_MAX = 9,            // XO temp greater than maximum for calibration
        TCXOMGR_CAL_FAIL_NOISY_IQ = 10,           // General noisy I/Q that should/is failed
        TCXOMGR_CAL_FAIL_PHASE_JUMPS = 11,           // Phase jump above threshold
        TCXOMGR_ERR_EST_FAIL_MSGR_INIT = 12,           // Failed to create RF MSGR
        TCXOMGR_ERR_EST_FAIL_MSGR_SEND = 13,           // Failed to send msgr msg
        TCXOMGR_ERR_EST_FAIL_MSGR_RECV = 14,           // Failed to receive msgr msg
        TCXOMGR_ERR_EST_FAIL_FATAL_ERROR = 15,           // TCXO Mgr is in Fatal Error State
        TCXOMGR_CAL_FAIL_TEMP_SPAN_TIMEOUT = 16,           // TCXOMgr Traffic Diversity cal timeout

        /// <summary>
        /// 17 and 18 were added after the timeout code; keep the numbers fixed, because they are
        /// read back from the device.
        /// </summary>
        TCXOMGR_CAL_FAIL_TEMP_MAX_SAMPLES = 17, // Max no. of temp samples reached before min temp span
        TCXOMGR_CAL_FAIL_TEMP_SPAN_TOO_SMALL = 18, // Temp span too small

    }
}
