/*
 * Builds 1x and HDR radio requests that all use the FTM_MODE_RFM_C mode id and share one payload
 * prefix: two zero UInt16 fields followed by the rf_device byte. After the prefix, the enter,
 * sleep and wake-up-Tx commands end with a zero UInt32. The power commands add a zero byte and a
 * signed 16-bit power value. The wake-up-Rx commands add a zero UInt32 plus band and channel data.
 * Every Build returns 0.
 */
using Pritatro.DraleBex.Conversions;
using System;

namespace QualcommCommands
{
    /// <summary>
    /// Enters the 1x radio on rf_device; the enum is cast to byte, so only its low eight bits are
    /// sent.
    /// </summary>
    public class rfm1xRadioEnter : RfCommand
    {
        #region Data Members
        /// <summary>
        /// The constructor does not set rf_device, so it goes out as the enum's zero value unless
        /// assigned before Build.
        /// </summary>
        public rf_device_enum rf_device { get; set; }
        #endregion
        #region methods
        public rfm1xRadioEnter()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_1X_RADIO_ENTER;
        }
        /// <summary>
        /// Overriding RfModeId is what places these sub-commands under FTM_MODE_RFM_C; every class
        /// here returns the same value.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Wakes the 1x receive path: the common prefix and its zero UInt32 are followed by one band
    /// byte and the 16-bit rf_channel.
    /// </summary>
    public class rfm1xWakeupRx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public rf_band_enum rf_band { get; set; }
        public UInt16 rf_channel { get; set; }
        #endregion
        #region methods
        public rfm1xWakeupRx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_1X_RADIO_WAKEUP_RX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods
        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            // The band is cast to byte and keeps only its low eight bits, while rf_channel keeps
            // its full 16-bit range of 0 to 65535.
            SendDataBytes.Add((byte)rf_band);
            SendDataBytes.Add(rf_channel);
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Wakes the 1x transmit path; its payload is only the common prefix ending in a zero UInt32.
    /// </summary>
    public class rfm1xWakeupTx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public rf_band_enum rf_band { get; set; }
        public UInt16 rf_channel { get; set; }
        #endregion
        #region methods
        public rfm1xWakeupTx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_1X_RADIO_WAKEUP_TX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods
        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Puts the 1x transmit path to sleep with the same prefix-only payload as rfm1xWakeupTx.
    /// </summary>
    public class rfm1xSleepTx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        #endregion
        #region methods
        public rfm1xSleepTx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_1X_RADIO_SLEEP_TX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// After the prefix and one reserved zero byte, sends rfm_1x_set_tx_ol_pwr_val as a signed
    /// 16-bit value exactly as given, with no scaling or rounding, so -100 goes out as Int16 -100.
    /// </summary>
    public class rfm1xSetTxOlPwr : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public Int16 rfm_1x_set_tx_ol_pwr_val { get; set; }
        #endregion
        #region methods
        public rfm1xSetTxOlPwr()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_1X_RADIO_SET_TX_POWER;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods
        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((byte)0);     //reserved=0x00
            SendDataBytes.Add(rfm_1x_set_tx_ol_pwr_val);
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Enters the HDR radio on rf_device with the same payload as rfm1xRadioEnter; only the
    /// sub-command differs.
    /// </summary>
    public class rfmHdrEnter : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        #endregion
        #region methods
        public rfmHdrEnter()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_HDR_RADIO_ENTER;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Wakes the HDR receive path with three fixed band, channel and carrier slots. rf_bandchan_num
    /// is sent as a byte, but all three slots are always appended, so slots beyond that count go
    /// out as whatever their properties hold, which is zero unless set.
    /// </summary>
    public class rfmHdrWakeupRx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public rf_bandchan_num_enum rf_bandchan_num { get; set; }
        public rf_band_enum rf_band_0 { get; set; }
        public UInt16 rf_channel_0 { get; set; }
        public carrier_index_enum carrier_index_0 { get; set; }
        public rf_band_enum rf_band_1 { get; set; }
        public UInt16 rf_channel_1 { get; set; }
        public carrier_index_enum carrier_index_1 { get; set; }
        public rf_band_enum rf_band_2 { get; set; }
        public UInt16 rf_channel_2 { get; set; }
        public carrier_index_enum carrier_index_2 { get; set; }
        public Byte agc_mode { get; set; }
        public UInt32 rtc_offset { get; set; }
        public UInt16 prev_agc { get; set; }
        #endregion
        #region methods
        public rfmHdrWakeupRx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_HDR_RADIO_WAKEUP_RX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            // After the prefix the fields are: the count byte, three groups of band byte, UInt16
            // channel and carrier byte, then the agc_mode byte, the UInt32 rtc_offset and the
            // UInt16 prev_agc, in that order.
            SendDataBytes.Add((byte)rf_bandchan_num);
            SendDataBytes.Add((byte)rf_band_0);
            SendDataBytes.Add(rf_channel_0);
            SendDataBytes.Add((byte)carrier_index_0);
            SendDataBytes.Add((byte)rf_band_1);
            SendDataBytes.Add(rf_channel_1);
            SendDataBytes.Add((byte)carrier_index_1);
            SendDataBytes.Add((byte)rf_band_2);
            SendDataBytes.Add(rf_channel_2);
            SendDataBytes.Add((byte)carrier_index_2);
            SendDataBytes.Add(agc_mode);
            SendDataBytes.Add(rtc_offset);
            SendDataBytes.Add(prev_agc);
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Wakes the HDR transmit path; as with rfm1xWakeupTx, the payload is only the common prefix
    /// with its trailing zero UInt32.
    /// </summary>
    public class rfmHdrWakeupTx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public rf_band_enum rf_band { get; set; }
        public UInt16 rf_channel { get; set; }
        #endregion
        #region methods
        public rfmHdrWakeupTx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_HDR_RADIO_WAKEUP_TX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Puts the HDR transmit path to sleep; its payload and mode match rfm1xSleepTx, and only the
    /// sub-command differs.
    /// </summary>
    public class rfmHdrSleepTx : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        #endregion
        #region methods
        public rfmHdrSleepTx()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_HDR_RADIO_SLEEP_TX;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((UInt32)0);   //reserved=0x00
            return 0;
        }
        #endregion API Methods
    }
    /// <summary>
    /// Uses the same layout as rfm1xSetTxOlPwr: the prefix, one reserved zero byte, then
    /// rfm_hdr_set_tx_ol_pwr_val as an unscaled signed 16-bit value.
    /// </summary>
    public class rfmHdrSetTxOlPwr : RfCommand
    {
        #region Data Members
        public rf_device_enum rf_device { get; set; }
        public Int16 rfm_hdr_set_tx_ol_pwr_val { get; set; }
        #endregion
        #region methods
        public rfmHdrSetTxOlPwr()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_HDR_RADIO_SET_TX_POWER;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFM_C;
            }
        }
        #endregion methods

        #region API Methods
        public override int Build()
        {
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((UInt16)0);   //reserved=0x00
            SendDataBytes.Add((byte)rf_device);
            SendDataBytes.Add((byte)0);     //reserved=0x00
            SendDataBytes.Add(rfm_hdr_set_tx_ol_pwr_val);
            return 0;
        }
        #endregion API Methods
    }
}
