/*
 * Reads an unsolicited reply into a high and a low reading for each of six LTE lines, each reading
 * taken as one byte from a fixed offset. The parse override writes all 12 Int32 properties, and
 * their private setters leave it as the only writer.
 */
using System;
using System.Security;

namespace testcommandsharp
{
    /// <summary>
    /// Each line has a high and a low reading, one byte each, spaced 5 bytes apart.
    /// </summary>
    public class BatchCDMA_LTESignalLines : Batch
    {
        /// <summary>
        /// Only LTE_MSM1_HIGH carries the output attribute; the other 11 readings have none.
        /// </summary>
        [TestCommandOutput]
        public Int32 LTE_MSM1_HIGH { get; private set; }
        public Int32 LTE_MSM1_LOW { get; private set; }

        public Int32 LTE_SAR_CUTBACK_HIGH { get; private set; }
        public Int32 LTE_SAR_CUTBACK_LOW { get; private set; }

        public Int32 LTE_UART_CTS_HIGH { get; private set; }
        public Int32 LTE_UART_CTS_LOW { get; private set; }

        public Int32 LTE_UART_RTS_HIGH { get; private set; }
        public Int32 LTE_UART_RTS_LOW { get; private set; }

        public Int32 LTE_UART_TX_HIGH { get; private set; }
        public Int32 LTE_UART_TX_LOW { get; private set; }

        public Int32 LTE_UART_RX_HIGH { get; private set; }
        public Int32 LTE_UART_RX_LOW { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            // The pairs start at bytes 4, 14, 24, 34, 44 and 54, and each low reading sits 5 bytes
            // after its high reading.
            this.LTE_MSM1_HIGH = this.GetTestCommandDataByte(4, 1);
            // The low reading at byte 9 ends the first 10-byte group, and the next pair starts at
            // 14.
            this.LTE_MSM1_LOW = this.GetTestCommandDataByte(9, 1); 

            this.LTE_SAR_CUTBACK_HIGH = this.GetTestCommandDataByte(14, 1);
            this.LTE_SAR_CUTBACK_LOW = this.GetTestCommandDataByte(19, 1);

            this.LTE_UART_CTS_HIGH = this.GetTestCommandDataByte(24,1);
            this.LTE_UART_CTS_LOW = this.GetTestCommandDataByte(29,1);

            this.LTE_UART_RTS_HIGH = this.GetTestCommandDataByte(34,1);
            this.LTE_UART_RTS_LOW = this.GetTestCommandDataByte(39,1);

            this.LTE_UART_TX_HIGH = this.GetTestCommandDataByte(44,1);
            this.LTE_UART_TX_LOW = this.GetTestCommandDataByte(49,1);

            // The last pair reads bytes 54 and 59, so this parse uses reply bytes up to 59.
            this.LTE_UART_RX_HIGH = this.GetTestCommandDataByte(54,1);
            this.LTE_UART_RX_LOW = this.GetTestCommandDataByte(59,1);

        }
    }
}
