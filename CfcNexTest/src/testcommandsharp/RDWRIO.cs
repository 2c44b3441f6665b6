/*
 * Wraps a P2K test command with opcode 0C25 that reads, writes or configures a named signal. Build
 * sends the action, reserved and signal fields, plus data and direction where needed, as one byte
 * each, and ParseResponseData stores the first reply byte in RDWRIOOutput. Callers set
 * RDWRIOAction and the matching inputs before building.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing
    
    public class RDWRIO : testcommandclass
    {
        #region Enum

        public enum Action : int
        {
            ReadSignal  = 0x00,
            WriteSignal = 0x01,
            Configure   = 0x02
        }

        /// <summary>
        /// Holds the second payload byte; the property starts at Default, which is sent as "00".
        /// </summary>
        public enum Reserved : int
        {
            Default = 0x00,
        }

        /// <summary>
        /// Each signal number is cast to a byte and sent as two hex digits, so values must stay
        /// below 256; TOGGLE_RESET, 130, goes out as "82".
        /// </summary>
        public enum Signal : int
        {
            AUDIO_PCM_IN = 48,
            AUDIO_PCM_OUT = 49,
            AUDIO_PCM_FSX = 50,
            AUDIO_PCM_CLKX = 51,
            LED_WPAN_CTL = 52,
            USB_SUSPEND_PCI = 53,
            WAN_USB_EN = 54,
            HOST_WAKE = 55,
            USB_DATA_EN = 56,
            AP_UART1_RX = 57,
            AP_UART1_TX = 58,
            AP_SPDIF_D_AUDIO = 59,
            USB_HOST_PWR_EN = 60,
            USB_HOST_PWR_OC = 61,
            AP_CHG_STAT_1 = 62,
            AP_CHG_STAT_2 = 63,
            AP_CHG_LED = 64,
            AP_CAP_PROX_INT = 65,
            AP_THERMAL_INT = 66,
            AP_HOST_WAKE_LTE = 67,
            AP_LTE_FORCE_FLASH = 68,
            AP_W_DISABLE_LTE = 69,
            AP_WAN_RESET_LTE = 70,
            AP_LTE_MDM2 = 71,
            ON2B = 72,
            AP_CHG_DISABLE = 73,
            BP_PROX_PWR_CUTBACK = 74,
            AP_STATUS0 = 75,
            AP_STATUS1 = 76,
            AP_STATUS2 = 77,
            BP_PWRON = 78,
            BP_W_DISABLE_LTE = 79,
            AP_WC_SW1_STAT_0 = 80,
            AP_WC_SW2_STAT_1 = 81,
            AP_WC_RM_EN1 = 82,
            AP_WC_RM_EN2 = 83,
            AP_WC_CHG_COMPLETE = 84,
            AP_WC_CHG_TERMINATE = 85,
            AP_WAN_USB_EN_LTE = 86,
            AP_SPDIF_1V8 = 87,
            BP_FORCE_FLASH_LTE = 89,
            LTE_UART_RX = 90,
            LTE_UART_RTS = 91,
            LTE_UART_TX = 92,
            LTE_UART_CTS = 93,
            LTE_MSM1 = 94,
            LTE_SAR_CUTBACK = 95,
            AP_WATCHDOG_KILL_PWR = 96,
            AP_FACTORY_KILL_OVERRIDE = 97,
            AP_SENSOR_HUB_INT = 98,
            AP_TMP105_INT = 99,
            AP_LVDS_WP_G = 102,
            ID_GND = 103,
            ID_FLOAT = 104,
            EMU_ALT_EN = 105,
            DMB_PPD_DET_N = 108,
            AP_WC_CHG_COMPLETE_117 = 117,
            AP_WC_CHG_TERMINATE_118 = 118,
            WL_PAD_DET_GPIO = 119,
            LCD_CABC_WLED_GPIO = 122,
            AP_WC_CHG_REDUCE = 123,  
            USB_ID = 124,
            AP_WC_SET_CHG_RATE_125 = 125,
            FACTORY_WARN = 126,
            USR_RST_SW_DIS = 127,
            FACTORY_KILL_SW_DIS = 128,
            TURBO_CHARGE_BIG_SWITCH = 129,
            TOGGLE_RESET            = 130
        }

        /// <summary>
        /// Sent as one byte after the signal for WriteSignal and Configure.
        /// </summary>
        public enum WriteData : int
        {
            LOW = 0,
            HIGH = 1
        }

        /// <summary>
        /// Sent only by Configure, as the last byte after the data byte.
        /// </summary>
        public enum SignalDirection : int
        {
            LOW = 0,
            HIGH = 1,
        }
        #endregion

        #region Properties - TestCommandInput

        [TestCommandInput]
        public RDWRIO.Action RDWRIOAction { get; set; }

        [TestCommandInput]
        public RDWRIO.Reserved RDWRIOReserved { get; set; }

        [TestCommandInput]
        public RDWRIO.Signal RDWRIOSignal { get; set; }

        [TestCommandInput]
        public RDWRIO.WriteData RDWRIOData { get; set; }

        [TestCommandInput]
        public RDWRIO.SignalDirection RDWRIOSetSignalDirection { get; set; }

        #endregion

        #region Properties - TestCommandOutput

        /// <summary>
        /// Set only by ParseResponseData, from the first byte of the reply, for every action.
        /// </summary>
        [TestCommandOutput]
        public int RDWRIOOutput { get; private set; }

        #endregion

        #region Constructor

        public RDWRIO()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C25";
        }

        #endregion

        #region Build

        public override int Build()
        {
            switch (RDWRIOAction)
            {
                case Action.ReadSignal:
                    // Reading HOST_WAKE, 55, builds "00" "00" "37": action, reserved, signal.
                    return Build(((byte)RDWRIOAction).ToString("X2") + ((byte)RDWRIOReserved).ToString("X2") + ((byte)RDWRIOSignal).ToString("X2"));
                    
                case Action.WriteSignal:
                    // Writing HIGH to HOST_WAKE appends "01", giving "01" "00" "37" "01".
                    return Build(((byte)RDWRIOAction).ToString("X2") + ((byte)RDWRIOReserved).ToString("X2") + ((byte)RDWRIOSignal).ToString("X2") + ((byte)RDWRIOData).ToString("X2"));

                case Action.Configure:
                    // RDWRIOData is still sent here, LOW by default, before the direction byte;
                    // for example "02" "00" "37" "00" "01".
                    return Build(((byte)RDWRIOAction).ToString("X2") + ((byte)RDWRIOReserved).ToString("X2") + ((byte)RDWRIOSignal).ToString("X2") + ((byte)RDWRIOData).ToString("X2") + ((byte)RDWRIOSetSignalDirection).ToString("X2"));

                default:
                    // Any other action value builds nothing and returns 0.
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
                // The first two hex digits are parsed as base 16, so the output ranges from 0 to
                // 255; "1F" gives 31.
                RDWRIOOutput = Convert.ToInt32(GetTestCommandDataStringHex(0, 2), 16);
        }

        #endregion
    }

    #endregion
}
