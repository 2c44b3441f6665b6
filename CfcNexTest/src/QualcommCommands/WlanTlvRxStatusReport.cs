/*
 * Parses the Rx status report that generic NART commands return and exposes it as packet counters,
 * timing, byte counts, per-chain RSSI and EVM values, and derived RSSI and PER. It serves only as
 * a base: Build throws, and subclasses such as WlanTlvGetRxStatus and WlanTlvRxStop supply the
 * command, the error message and whether a report is required. ParseResponseData runs the generic
 * NART checks first and then reads response parameters by index, with parameter 0 being the report
 * count. ToLogHeader and ToLog give a matching tab-separated header and data row.
 */
using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlvRxStatusReport : WlanTlvGenericNart
    {
        #region Protected fields

        /// <summary>
        /// Message thrown when the DUT returns zero reports and a report is required; subclasses
        /// replace it in their constructors so that the error names the command used.
        /// </summary>
        protected string RxStatusReportNotAvailableErrorMessage;

        #endregion Protected fields

        #region Public Properties

        public uint NumberOfReports { get; private set; }

        public uint TotalPackets { get; private set; }

        public uint TotalGoodPackets { get; private set; }

        public uint TotalOtherErrorPackets { get; private set; }

        public uint TotalCrcErrorPackets { get; private set; }

        public uint TotalDecryptedErrorPackets { get; private set; }

        public uint RateBit { get; private set; }

        public uint StartTime { get; private set; }

        public uint EndTime { get; private set; }

        public uint NumberOfBytesCounted { get; private set; }

        public uint NumberOfBytesNotCounted { get; private set; }

        /// <summary>
        /// Stays NaN unless the last parse saw at least one good packet.
        /// </summary>
        public double Rssi { get; private set; }

        int RssiHisto { get; set; }

        public int RssiC0 { get; private set; }

        public int RssiC1 { get; private set; }

        public int RssiC2 { get; private set; }

        public int RssiE0 { get; private set; }

        public int RssiE1 { get; private set; }

        public int RssiE2 { get; private set; }

        public int EVM0 { get; private set; }

        public int EVM1 { get; private set; }

        public int EVM2 { get; private set; }

        public int BadRssi { get; private set; }

        public int BadRssiC0 { get; private set; }

        public int BadRssiC1 { get; private set; }

        public int BadRssiC2 { get; private set; }

        public int BadRssiE0 { get; private set; }

        public int BadRssiE1 { get; private set; }

        public int BadRssiE2 { get; private set; }

        public int BadEVM0 { get; private set; }

        public int BadEVM1 { get; private set; }

        public int BadEVM2 { get; private set; }

        /// <summary>
        /// Percentage of packets that were not good, or NaN when the report counted no packets at
        /// all.
        /// </summary>
        public double PER { get; private set; }

        /// <summary>
        /// Derived on each read from the two totals; for example, 1000 total and 950 good gives 50.
        /// </summary>
        public uint TotalErrorPackets { get { return TotalPackets - TotalGoodPackets; } }

        #endregion

        #region Protected fields
        /// <summary>
        /// When true, a reply with zero reports throws; when false, it is accepted and every
        /// counter keeps the value it had before.
        /// </summary>
        protected bool IsRxStatusReportRequired = true;
        #endregion Protected fields

        #region Constructors
        public WlanTlvRxStatusReport()
        {
            RxStatusReportNotAvailableErrorMessage = "WlanTlvRxStatusReport error:  No Rx status report is available from the DUT.  Ensure the DUT WLAN receiver is running in continous mode using command WlanTlvRxCommand before getting a Rx status report.";
        }
        #endregion Constructors

        #region Public Methods
        public override int Build()
        {
            throw new NotSupportedException("WlanTlvRxStatusReport is not a test command class.  This class only serves as base class for any TLV command that parses Rx status report data.  Use WlanTlvGetRxStatus or WlanTlvRxStop test command classes instead.");
        }
        #endregion Public Methods

        #region Protected Methods

        protected override void ParseResponseData()
        {
            // Reset before the base parse, so that a failed or report-less parse never leaves an
            // RSSI from an earlier report behind.
            Rssi = double.NaN;
            base.ParseResponseData();

            // Parameter 0 holds the report count. Parameters 1 to 30 are read only when the count
            // is nonzero, and each is cast by position to uint or int.
            NumberOfReports = (uint)ResponseParameterValues[0];
            if (NumberOfReports > 0)
            {
                TotalPackets = (uint)ResponseParameterValues[1];
                TotalGoodPackets = (uint)ResponseParameterValues[2];
                TotalOtherErrorPackets = (uint)ResponseParameterValues[3];
                TotalCrcErrorPackets = (uint)ResponseParameterValues[4];
                TotalDecryptedErrorPackets = (uint)ResponseParameterValues[5];
                RateBit = (uint)ResponseParameterValues[6];
                StartTime = (uint)ResponseParameterValues[7];
                EndTime = (uint)ResponseParameterValues[8];
                NumberOfBytesCounted = (uint)ResponseParameterValues[9];
                NumberOfBytesNotCounted = (uint)ResponseParameterValues[10];
                RssiHisto = (int)ResponseParameterValues[11];

                RssiC0 = (int)ResponseParameterValues[12];
                RssiC1 = (int)ResponseParameterValues[13];
                RssiC2 = (int)ResponseParameterValues[14];
                RssiE0 = (int)ResponseParameterValues[15];
                RssiE1 = (int)ResponseParameterValues[16];
                RssiE2 = (int)ResponseParameterValues[17];
                EVM0 = (int)ResponseParameterValues[18];
                EVM1 = (int)ResponseParameterValues[19];
                EVM2 = (int)ResponseParameterValues[20];

                BadRssi = (int)ResponseParameterValues[21];
                BadRssiC0 = (int)ResponseParameterValues[22];
                BadRssiC1 = (int)ResponseParameterValues[23];
                BadRssiC2 = (int)ResponseParameterValues[24];
                BadRssiE0 = (int)ResponseParameterValues[25];
                BadRssiE1 = (int)ResponseParameterValues[26];
                BadRssiE2 = (int)ResponseParameterValues[27];
                BadEVM0 = (int)ResponseParameterValues[28];
                BadEVM1 = (int)ResponseParameterValues[29];
                BadEVM2 = (int)ResponseParameterValues[30];

                // RSSI is taken from parameter 11 only when at least one packet was good;
                // otherwise it stays the NaN set at the start.
                if (this.TotalGoodPackets > 0)
                {
                    this.Rssi = RssiHisto;
                }
                if (this.TotalPackets > 0)
                {
                    // For example, 1000 packets with 950 good gives 50 / 1000 * 100 = 5.0 percent.
                    PER = ((double)TotalErrorPackets / (double)TotalPackets) * 100.0;
                }
                else
                {
                    PER = double.NaN;
                }
            }
            else if (IsRxStatusReportRequired)
            {
                // Zero reports is an error only while a report is required; with
                // IsRxStatusReportRequired false, the method returns with only Rssi reset.
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvRxStatusReportNotAvailable, this, RxStatusReportNotAvailableErrorMessage, TraceEventType.Error);
            }
        }
        #endregion Protected Methods

        #region Public Methods
        /// <summary>
        /// Column order here must match the argument order in ToLog; both have 20 columns, and the
        /// Bad values are not logged.
        /// </summary>
        public string ToLogHeader()
        {
            return "RSSI\tPER\tTotalPackets\tTotalGoodPackets\tTotalCrcErrorPackets\tTotalDecryptedErrorPackets\tTotalOtherErrorPackets\tStartTime\tEndTime\tRssiC0\tRssiC1\tRssiC2\tRssiE0\tRssiE1\tRssiE2\tEVM0\tEVM1\tEVM2\tNumberOfBytesCounted\tNumberOfBytesNotCounted";
        }

        public string ToLog()
        {
            // RSSI and PER print as NaN when the report had no good packets or no packets.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}\t{18}\t{19}",
                this.Rssi,
                this.PER,
                this.TotalPackets,
                this.TotalGoodPackets,
                this.TotalCrcErrorPackets,
                this.TotalDecryptedErrorPackets,
                this.TotalOtherErrorPackets,
                this.StartTime,
                this.EndTime,
                this.RssiC0,
                this.RssiC1,
                this.RssiC2,
                this.RssiE0,
                this.RssiE1,
                this.RssiE2,
                this.EVM0,
                this.EVM1,
                this.EVM2,
                this.NumberOfBytesCounted,
                this.NumberOfBytesNotCounted);
        }
        #endregion Public Methods
    }
}
