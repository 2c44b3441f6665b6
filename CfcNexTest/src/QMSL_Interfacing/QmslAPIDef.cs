using System;

namespace QMSL_Interfacing
{
    /// <summary>
    /// Represents the connection type currently in use.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Connection class type is a COM Port type.
        /// </summary>
        ComPort = 1,

        /// <summary>
        /// Connection class type is a User Defined Transport type.
        /// </summary>
        UserDefinedTransport,

        /// <summary>
        /// Connection class type is a LogicalPortID type. 
        /// </summary>
        LogicalPort,

        /// <summary>
        /// Connection class type is a QPST type.
        /// </summary>
        QPST,
    }

    /// <summary>
    /// The values are explicit and start at 0, so each API selector keeps its number if the members
    /// are reordered.
    /// </summary>
    public enum QmslApiType
    {
        /// <summary>
        /// Notifies whether the CURRENT connected phones are in
        /// Factory Test Mode (FTM) or not. This cannot be used 
        /// to change phone over to FTM.
        /// 
        /// Description for release builds (Rescue builds): Determines 
        /// if the connected phone is in Factory Test Mode (FTM).
        /// </summary>
        QLIB_IsPhoneConnected = 0,

        /// <summary>
        /// Gets FTM Mode Status (see QmslApiType.QLIB_IsPhoneConnected).
        /// </summary>
        QLIB_IsFTM_Mode = 1,

        /// <summary>
        /// Put the connected phone in Factory Test Mode (FTM) or changes from FTM to Quiet Mode.
        /// 
        /// Description for release builds (Rescue builds): Places a connected device in 
        /// Factory Test Mode (FTM) or changes from FTM to Quiet Mode.
        /// </summary>
        QLIB_ChangeFTM_ModeRuntime = 2,
        
        /// <summary>
        /// Gets Analog to Digital Converter (ADC) value.
        /// 
        /// Description for release builds (Rescue builds): Gets ADC value from a phone.
        /// </summary>
        QLIB_FTM_GET_ADC_VAL = 3,
    }

    /// <summary>
    /// Defines GSM Polar Cal Frequency Slots.
    /// </summary>
    public enum QMSL_GSM_Polar_Cal_Frequency
    {
        /// <summary>
        /// This is lowest frequency segment.  
        /// </summary>
        QMSL_POLAR_CAL_F1_CHANNEL = 0x01,
        /// <summary>
        /// This is mid frequency segment. 
        /// </summary>
        QMSL_POLAR_CAL_F2_CHANNEL,
        /// <summary>
        /// This is highest frequency segment. 
        /// </summary>
        QMSL_POLAR_CAL_F3_CHANNEL,
    }
}
