/*
 * Parses the TD-SCDMA firmware uplink report log, decoding only version FIELDS_FOR_G1_G6_V03. Any
 * other version leaves every property except Version at its earlier value. The parse unpacks
 * packed bit fields and signed 16-bit power values scaled by 1/16. Fields after byte 26 shift by
 * two bytes when the TX power override flag is set.
 */
namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using System.Linq;
    using testcommandsharp;

    public class TdscdmaFwUplinkReport : DiagnosticLog
    {
        #region Properties
        public Byte Version { get; private set; }

        public UInt16 Subframe { get; private set; }

        public Byte Timeslot { get; private set; }

        public Byte TpcPatternOverrideFlag { get; private set; }

        public Byte TxPowerOverrideFlag { get; private set; }

        public Byte TpcPatternOverrideValue { get; private set; }

        public Int16 TxPowerOverrideValue { get; private set; }

        public UInt32 Frequency { get; private set; }

        public Double TxOutputPower { get; private set; }

        public Double MaximumPowerRatio { get; private set; }

        public Double AnalogTxOutputPower { get; private set; }

        public Double DacBackoffData { get; private set; }

        public Double MaximumTxPowerLimitTemp { get; private set; }

        public Byte RfaGainLutIndex { get; private set; }

        public Byte PaGainState { get; private set; }

        #endregion Properties

        #region Constructors

        public TdscdmaFwUplinkReport()
        {
            this.LogCode = (int) QualcommCommands.Constants.LogCodes.TDSCDMA_FW_UL_REPORT;
         }

        #endregion Constructors

        #region Methods

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Offset becomes 2 only when an override value is present. Every later field position
            // is read relative to it.
            int offset = 0;

            this.Version = this.ReceivedDataBytes[16];

            if (this.Version == (int) QualcommCommands.Constants.TdscdmaFwUplinkReportVersions.FIELDS_FOR_G1_G6_V03)
            {
                // Responses under 43 bytes are rejected before any field is read.
                if (this.ReceivedDataBytes.Count < 43)
                {
                    throw new TestCommandException(TestCommandResponseCode.BadParameter, this,
                        "Diagnostc log '" + this.LogCode.ToString() + "' response length of " + this.ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
                }

                // One 16-bit word holds two fields: a 13-bit subframe starting at bit 3 and a
                // 3-bit timeslot in bits 0 to 2.
                UInt16 BitFieldStruct1 = this.ReceivedDataBytes.ToUInt16(18);
                this.Subframe = (UInt16)Conversion.GetBitRangeValue(BitFieldStruct1, 3, 13);
                this.Timeslot = (Byte)Conversion.GetBitRangeValue(BitFieldStruct1, 0, 3);

                Byte BitFieldStruct2 = this.ReceivedDataBytes[25];
                // Byte 25 packs two one-bit flags, at bits 3 and 2, and a two-bit TPC pattern
                // value in bits 0 and 1.
                this.TpcPatternOverrideFlag = (Byte)Conversion.GetBitRangeValue(BitFieldStruct2, 3, 1);
                this.TxPowerOverrideFlag = (Byte)Conversion.GetBitRangeValue(BitFieldStruct2, 2, 1);
                this.TpcPatternOverrideValue = (Byte)Conversion.GetBitRangeValue(BitFieldStruct2, 0, 2);

                // When the flag is set, the override value occupies bytes 26 and 27, so Frequency
                // moves from byte 28 to byte 30. When the flag is clear, TxPowerOverrideValue
                // keeps its previous value.
                if (this.TxPowerOverrideFlag == 1)
                {
                    this.TxPowerOverrideValue = this.ReceivedDataBytes.ToInt16(26);

                    offset = 2;
                }

                this.Frequency = this.ReceivedDataBytes.ToUInt32(28 + offset);

                Int16 TxPower = this.ReceivedDataBytes.ToInt16(32 + offset);
                // Power values arrive in units of 1/16. For example, a raw value of 368 gives 23.0
                // and a raw value of -32 gives -2.0.
                this.TxOutputPower = TxPower / 16.0;

                Int16 PowerRatio = this.ReceivedDataBytes.ToInt16(34 + offset);
                this.MaximumPowerRatio = PowerRatio / 16.0;

                Int16 AnalogTxPower = this.ReceivedDataBytes.ToInt16(36 + offset);
                this.AnalogTxOutputPower = AnalogTxPower / 16.0;

                Int16 DacBackoff = this.ReceivedDataBytes.ToInt16(38 + offset);
                this.DacBackoffData = DacBackoff / 16.0;

                Int16 PaGainLimit = this.ReceivedDataBytes.ToInt16(40 + offset);
                this.MaximumTxPowerLimitTemp = PaGainLimit / 16.0;

                this.RfaGainLutIndex = this.ReceivedDataBytes[41 + offset];

                Byte GainState = this.ReceivedDataBytes[42 + offset];
                // Only the top two bits, 6 and 7, of this byte form the PA gain state.
                this.PaGainState = (Byte)Conversion.GetBitRangeValue(GainState, 6, 2);
            }
        }

        #endregion Methods
    }
}
