using Pritatro.DraleBex.Conversions;
using System;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// WlanTlv2 RxStatus command
    /// </summary>
    public class WlanTlv2RxStatus : WlanTlv2
    {
        #region Command variables
        /// <summary>
        /// Physical ID
        /// Use PhysicalIdType enumeration.
        /// </summary>
        [TestCommandInput]
        public PhysicalIdType PhysicalID { get; set; }

        /// <summary>
        /// Whether to stop receiving after reporting the current stats.
        /// Use YesNo enumeration
        /// </summary>
        [TestCommandInput]
        public YesNo StopRx { get; set; }

        /// <summary>
        /// Frequency in MHz
        /// </summary>
        [TestCommandInput]
        public Nullable<UInt16> Frequency { get; set; }

        /// <summary>
        /// The number of reports available.
        /// </summary>
        [TestCommandOutput]
        public byte NumberOfReports { get; private set; }

        /// <summary>
        /// The total packet count.
        /// </summary>
        [TestCommandOutput]
        public uint TotalPacketsReceived { get; private set; }

        /// <summary>
        /// The total good packet count.
        /// </summary>
        [TestCommandOutput]
        public uint TotalGoodPacketsReceived { get; private set; }

        /// <summary>
        /// The total CRC error packet count.
        /// </summary>
        [TestCommandOutput]
        public uint TotalCrcErrorPackets { get; private set; }

        /// <summary>
        /// The total decryption error count.
        /// </summary>
        [TestCommandOutput]
        public uint TotalDecryptedErrorPackets { get; private set; }

        /// <summary>
        /// The total count of packets with other errors.
        /// </summary>
        [TestCommandOutput]
        public uint TotalOtherErrorPackets { get; private set; }

        /// <summary>
        /// The total RSSI value (sum of each good RSSI value, where each good RSSI value is sum of rssi0 and rssi1).
        /// </summary>
        [TestCommandOutput]
        public double Rssi { get; private set; }

        /// <summary>
        /// The total PER (total CRC error packet count / total packet count) which represents PER of received good and CRC error packets.
        /// </summary>
        [TestCommandOutput]
        public double PER { get; private set; }
        #endregion

        public WlanTlv2RxStatus()
        {
            SendCommandCode = Tlv2CommandCode.CMD_RXSTATUS;
            SendCommandSignature = 0x041360B7;
            ResponseCommandCode = Tlv2CommandCode.CMD_RXSTATUSRSP;
        }

        /// <summary>
        /// Builds command to be sent.
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            SendParameters.Clear();

            // required parameters
            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, PhysicalID);
            // StopRx decides whether reception ends after this report. Send No to poll repeatedly
            // during a single reception.
            AddParameter(Tlv2Parameter.CodeType.PARM_STOPRX, StopRx);
            AddParameter(Tlv2Parameter.CodeType.PARM_FREQ, Frequency);

            base.Build();

            return 0;
        }

        #region Response parsing
        protected override void ParseResponseData()
        {
            // RSSI and PER start as NaN so that a parse failing partway leaves them as NaN rather
            // than as values from an earlier run.
            Rssi = double.NaN;
            PER = double.NaN;
            base.ParseResponseData();

            // The report count is read before anything else. When it is zero, the remaining
            // counters are not present in any meaningful form.
            NumberOfReports = Convert.ToByte(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_NUMOFREPORTS));
            
            if(NumberOfReports > 0)
            {
                TotalPacketsReceived = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_TOTALPACKETS));
                TotalGoodPacketsReceived = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_GOODPACKETS));
                TotalCrcErrorPackets = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_CRCPACKETS));
                TotalDecryptedErrorPackets = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_DECRYPERRORS));
                TotalOtherErrorPackets = Convert.ToUInt32(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_OTHERERROR));
                Rssi = Convert.ToDouble(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_RSSI));
                // If no good packets were received, then the data received is bogus and we must report NaN
                if (TotalGoodPacketsReceived == 0)
                {
                    Rssi = Double.NaN;
                }

                if(TotalPacketsReceived > 0)
                {
                    // PER counts only CRC errors, as a percentage of all packets. For example, 5
                    // CRC errors in 200 packets gives 5 / 200 * 100 = 2.5. Decryption errors and
                    // other errors do not count toward it.
                    PER = ((double)TotalCrcErrorPackets / TotalPacketsReceived) * 100;
                }
                else
                {
                    // With zero total packets the division is skipped, so PER is never Infinity or
                    // 0/0, only NaN.
                    PER = Double.NaN;
                }
            }
            else
            {
                // A missing report is treated as a test failure rather than as zero counts, so
                // callers never receive an all-zero result that looks valid.
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvRxStatusReportNotAvailable, this, "No Rx status report is available possibly due to DUT WLAN receiver issue or issue with WLAN downlink signal.", TraceEventType.Error);
            }
        }

        /// <summary>
        /// The column order here must match the field order in ToLog, so keep the two methods in
        /// step.
        /// </summary>
        public string ToLogHeader()
        {
            return "RSSI" + "\t" + "PER" + "\t" + "TotalPackets" + "\t" + "TotalGoodPackets" + "\t" + "TotalCrcErrorPackets" + "\t" + "TotalDecryptedErrorPackets" + "\t" + "TotalOtherErrorPackets";
        }

        public string ToLog()
        {
            // RSSI and PER print as "NaN" when no good packets or no packets were received.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", Rssi, PER, TotalPacketsReceived, TotalGoodPacketsReceived, TotalCrcErrorPackets, TotalDecryptedErrorPackets, TotalOtherErrorPackets);
        }
        #endregion
    }
}
