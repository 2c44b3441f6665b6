using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// class method _FTM_GSM_SETUP_RX_BURST_FOR_EXPECTED_PWR(79)
    /// </summary>
    public class GsmSetupRxBurstForExpectedPwr : RfCommand
    {
        double _ExpectedRxPowerDbm;
        /// <summary>
        /// Expected power (16th of dBm)
        /// </summary>
        public double ExpectedRxPowerDbm
        {
            get { return _ExpectedRxPowerDbm; }
            set { _ExpectedRxPowerDbm = value; }
        }

        /// <summary>
        /// Number of RF SW switches 
        /// </summary>
        public UInt16 NumberOfAverages { get; set; }

        public enum GsmSetupRxBurstForExpectedPwrErrorCode : ushort
        {
            SUCCESS,
            FAILURE = 1
        }
        /// <summary>
        /// Error Code response field
        /// </summary>
        [TestCommandOutput()]
        public GsmSetupRxBurstForExpectedPwrErrorCode ErrorCode { get; private set; }

        public GsmSetupRxBurstForExpectedPwr()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_SETUP_RX_BURST_FOR_EXPECTED_PWR;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                // The mode ID depends on the shared current receive path, so the same object can
                // build for different modes from one call to the next.
                if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoice)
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
        /// <returns></returns> \
        /// 
        public override int Build()
        {
            // This check can only fail if RfModeId is changed, because the getter above returns
            // only these two modes.
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C && RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2)
            {
                throw new TestCommandException(TestCommandResponseCode.CommandSupportedOnSimultaneousVoiceRxChainOnly,
                    this);
            }

            SendDataBytes.Add((UInt16)4); //< Command Id
            SendDataBytes.Add((UInt16)0); //< individual antenna power meas
            // ExpectedRxPowerDbm is scaled by 16 first and then rounded, so fractions are kept.
            // For example, -60.5 becomes -968 as a signed 16-bit value, sent as a 16-bit field.
            SendDataBytes.Add((UInt16)(Int16)Math.Round(ExpectedRxPowerDbm * 16)); //< RX power Scaled by 16
            SendDataBytes.Add(NumberOfAverages); //< Number of average iteration
            return 0;
        }

        protected override void ParseResponseData()
        {
            // 0 is SUCCESS ; 1 is FAILURE
            ErrorCode = (GsmSetupRxBurstForExpectedPwrErrorCode)ReceivedDataBytes.ToUInt16(10);
        }	
    }
}
