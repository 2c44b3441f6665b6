/*
 * Builds the parameter string for the P2K transmitter command with opcode "1001" by joining
 * uppercase hex fields in a fixed order. The order is action, duration, channel, the converted
 * transmit power, then path, bandwidth, modulation, RB start, RB stop and data pattern. Only
 * TransmitPower goes through a conversion, Conversion.ConvertingDecimalNumberToSevenToEight, whose
 * output text is inserted as it comes; every other input is a plain integer or enum value.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    // E_CARRIER Test Command: OPCode 1001 --> Used for starting the transmitter
    public class E_CARRIER : testcommandclass
    {
        public override int Build()
        {
            string param_double = null;

            Conversion.ConvertingDecimalNumberToSevenToEight(this.TransmitPower, out param_double);

            // Example: StartTransmitter, Duration 10 and ChannelID 100 give "01000A0064" before
            // the power text. Path Main, BW10_0, QPSK, RBStart 0, RBStop 49 and AllZeros then add
            // "010300003100". Int32 values above a field's width widen that field and shift the
            // fields after it.
            string param_str = ((int)E_CarrierAction).ToString("X2") + this.Duration.ToString("X4") + this.ChannelID.ToString("X4") + param_double +
            ((int)E_CarrierPath).ToString("X2") + ((int)E_CarrierBandwidth).ToString("X2") +
            ((int)E_CarrierModulation).ToString("X2") + this.RBStart.ToString("X2") + this.RBStop.ToString("X2") +
            ((int)E_CarrierDataPattern).ToString("X2");

            return Build(param_str);
        }

        public enum Action
        {
            StopTransmitter = 0x00,
            StartTransmitter = 0x01
        }

        public enum Path
        {
            Main = 0x01,
            Diversity = 0x02,
            Both = 0x03
        }

        public enum Bandwidth
        {
            BW1_4_LTE_bandwidth = 0x00,
            BW3_0_LTE_bandwidth = 0x01,
            BW5_0_LTE_bandwidth = 0x02,
            BW10_0_LTE_bandwidth = 0x03,
            BW15_0_LTE_bandwidth = 0x04,
            BW20_0_LTE_bandwidth = 0x05
        }

        public enum Modulation
        {
            QPSK = 0x00,
            SixteenQAM = 0x01,
            SixtyFourQAM = 0x02,
            BPSK = 0x03
        }

        public enum DataPattern
        {
            AllZeros = 0x00,
            AllOnes = 0x01,
            PN9 = 0x02,
            CW = 0x03,
			/// <summary>
			/// 04 is a decimal literal, equal in value to 0x04.
			/// </summary>
			eIQ_loaded_vector = 04
        }
        
        /// <summary>
        /// The attribute gives StartTransmitter as this input's default value; the attribute on
        /// E_CarrierPath gives Main.
        /// </summary>
        [TestCommandInput(DefaultValue = Action.StartTransmitter)]
        public Action E_CarrierAction { get; set; }

        [TestCommandInput]
        public Int32 Duration { get; set; }

        [TestCommandInput]
        public Int32 ChannelID { get; set; }

        [TestCommandInput]
        public Double TransmitPower { get; set; }

        [TestCommandInput(DefaultValue = Path.Main)]
        public Path E_CarrierPath { get; set; }

        [TestCommandInput]
        public Bandwidth E_CarrierBandwidth { get; set; }

        [TestCommandInput]
        public Modulation E_CarrierModulation { get; set; }

        [TestCommandInput]
        public Int32 RBStart { get; set; }

        [TestCommandInput]
        public Int32 RBStop { get; set; }


        [TestCommandInput]
        public DataPattern E_CarrierDataPattern { get; set; }

        public E_CARRIER()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "1001";
        }
    }
}
