using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// class method  FTM_GSM_GET_MEAS_PWR(80)
    /// </summary>
    public class GsmGetMeasPwr : RfCommand
    {
        public enum GsmGetMeasPwrErrorCode : ushort
        {
            SUCCESS,
            FAILURE = 1
        }
        /// <summary>
        /// Error Code response field
        /// </summary>
        [TestCommandOutput()]
        public GsmGetMeasPwrErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// The Measured RX Power
        /// </summary>
        public double MeasuredRxPowerDbm { get;  set; }

        /// <summary>
        ///The Raw Rssi value 
        /// </summary>
        public UInt32 RawRssi { get; set; }

        UInt32 ResonsePacketLength { get; set; }


        /// <summary>
        /// constructor
        /// </summary>
        public GsmGetMeasPwr()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_GET_MEAS_PWR;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoice )
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
                }
                else
                {
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
                }
            }
        }

        /// <summary>
        /// Packet Format
        /// </summary>
        /// <returns>0</returns>
        public override int Build()
        {
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C && RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2)
            {
                throw new TestCommandException(TestCommandResponseCode.CommandSupportedOnSimultaneousVoiceRxChainOnly, this);
            }

            // These zero fields only reserve space in the request, and their sizes must match the
            // layout the firmware expects.
            SendDataBytes.Add((UInt16)0); //< Dummy byte
            SendDataBytes.Add((UInt16)0); //< Dummy word
            SendDataBytes.Add((UInt16)0); //< Secondary Measured RX Power
            SendDataBytes.Add((UInt32)0); //< Secondary Raw RSSI
            SendDataBytes.Add((UInt16)0); //< Secondary RX Measurement Quality Figure
            return 0;
        }

        /// <summary>
        /// ParseRsponse
        /// </summary>
        protected override void ParseResponseData()
        {
            // The response length is read as 16 bits at offset 8 and stored in a UInt32.
            ResonsePacketLength = ReceivedDataBytes.ToUInt16(8);
            // The power is a signed 16-bit value in sixteenths of a dBm. For example, a raw value
            // of -1000 gives -62.5 dBm.
            MeasuredRxPowerDbm = ReceivedDataBytes.ToInt16(10) / 16.0; //< scaled by 16
            RawRssi = ReceivedDataBytes.ToUInt32(12);
            // The error code sits after the 4-byte RSSI, at offset 16.
            ErrorCode = (GsmGetMeasPwrErrorCode)ReceivedDataBytes.ToUInt16(16);
        }
        
    }

}
