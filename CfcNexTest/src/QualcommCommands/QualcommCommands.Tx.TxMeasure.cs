/*
 * Builds a transmit-measurement RF test request from one or more property collections, sends it,
 * and gathers the results that arrive as a chain of delayed responses. Callers add collections
 * with AddPropertyCollection and set their inputs; Build then writes a total property count
 * followed by each collection's bytes in the order they were added. Execute sends the request
 * through the base class, then keeps reading delayed responses into fresh TxMeasure buffers and
 * appending their bytes to this command's received data until a response's ResponseCount top bit
 * is clear. ParseResponseHeaderAndValidate pulls status, delayed response id and response count
 * from a response, and the nested collection turns raw integer readings into scaled doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class TxMeasure : FtmRfTestCommand
    {
        /// <summary>
        /// Collections in the order they were added; Build serializes them in this same order, so
        /// the device sees the first added collection first.
        /// </summary>
        public List<PropertyCollection> Properties;

        /// <summary>
        /// Raw 32-bit status word read from bytes 8 to 11 of the received data.
        /// </summary>
        [TestCommandOutput]
        private uint Status { get; set; }

        [TestCommandOutput]
        private ushort DelayedResponseId { get; set; }

        /// <summary>
        /// Only the top bit (0x8000) is tested in this class, as a flag that more delayed responses
        /// follow.
        /// </summary>
        [TestCommandOutput]
        private ushort ResponseCount { get; set; }

        /// <summary>
        /// Fixes the command and subcommand identifiers for every instance, including the throwaway
        /// instances Execute creates as read buffers. Properties starts empty, so Build with no
        /// collections sends a count of zero and no property bytes.
        /// </summary>
        public TxMeasure()
        {
            CommandCode = 0x80;
            RfSubCommand = FTM_RF_TEST_Command_Enum_Type._FTM_RF_TEST_CMD_TX_MEASURE;
            Properties = new List<PropertyCollection>();
        }

        /// <summary>
        /// Sums each collection's SendPropertyCount into one count, e.g. collections with 3 and 2
        /// properties give 5, then appends that count followed by the concatenated bytes of all
        /// collections. Property bytes are gathered in a local list first so the count can be
        /// written ahead of them.
        /// </summary>
        public override int Build()
        {
            // Reset because Build only appends; the count sums SendPropertyCount across every
            // collection.
            SendNumberOfProperties = 0;
            List<byte> propertyBytes = new List<byte>();
            foreach (PropertyCollection property in Properties)
            {
                propertyBytes.AddRange(property.ToSendByteArray());
                // The cast keeps the running total in the uint type of SendNumberOfProperties.
                SendNumberOfProperties = SendNumberOfProperties + (uint)property.SendPropertyCount;
            }

            // Unlike RxMeasure there is no leading subscription or technology field; those travel
            // as per-collection properties.
            SendDataBytes.Add(SendNumberOfProperties);
            SendDataBytes.AddRange(propertyBytes);
            return 0;
        }

        /// <summary>
        /// Binds the new collection to this command and appends it, so it takes part in the next
        /// Build; the caller sets its inputs on the returned instance.
        /// </summary>
        public PropertyCollection AddPropertyCollection()
        {
            PropertyCollection newProperty = new PropertyCollection(this);
            Properties.Add(newProperty);
            return newProperty;
        }

        /// <summary>
        /// The return value comes only from the base send and first read; the delayed reads below
        /// do not change it.
        /// </summary>
        public override int Execute(int portNumber1, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // The first response only acknowledges the request; the measurement results arrive as
            // delayed responses read below.
            int returnValue = base.Execute(portNumber1, type, sendTimeout, receiveTimeout);

            // Sampled first from the first response header, then refreshed from each delayed
            // response header.
            bool areMoreResponsesToFollow = AreMoreResponsesToFollow;

            // Runs at least once, so one delayed response is always awaited even when no more are
            // flagged.
            do
            {
                // A fresh instance is used only as a read buffer; its bytes are appended to this
                // command's received data for parsing.
                TxMeasure delayedResponse = new TxMeasure();
                // Each pass blocks on one more response; the loop has no count limit of its own,
                // so how long it runs rests on the flag the device sends.
                delayedResponse.ExecuteAsynchronousRead();
                // Delayed response bytes go after the first response's bytes, so ReceivedDataBytes
                // holds the first response followed by each delayed response in arrival order.
                base.ReceivedDataBytes.AddRange(delayedResponse.ReceivedDataBytes);
                // Top bit of the delayed response's ResponseCount flags further responses.
                areMoreResponsesToFollow = (delayedResponse.ResponseCount & 0x8000) == 0x8000;
            } while (areMoreResponsesToFollow);

            // If the loop ran twice, for example, the result is still the base call's value while
            // ReceivedDataBytes has grown by both delayed responses.
            return returnValue;
        }

        /// <summary>
        /// Reads the DelayedResponseId and ResponseCount last stored by
        /// ParseResponseHeaderAndValidate, so it reflects whichever response was parsed most
        /// recently on this instance.
        /// </summary>
        private bool AreMoreResponsesToFollow
        {
            get
            {
                // Stays false only when both tests below fail, e.g. ResponseCount 0x0001 with
                // DelayedResponseId 0.
                bool areMoreResponsesToFollow = false;
                // Taken from B38507.022/Source/FTM/Src/ftm_rf.c
                // Byte 3               Byte 2               Byte 1               Byte 0
                // 1000 0000 0000 0000  00xx xxxx xxxx xxxx  xxxx xxxx xxxx xxxx  xxxx xxxx xxxx xxxx
                //      |                     |       
                //      |                     |---> Delayed Response Id (Bits 0-13), max 16383 delayed responses
                //      |
                //      |---> Flag to indicate, "there are more responses to be received'
                //
                if ((ResponseCount & 0x8000) == 0x8000)
                {
                    // Top bit of ResponseCount set, as in 0x8001, means further responses follow.
                    areMoreResponsesToFollow = true;
                }
                else if (DelayedResponseId > 0)
                {
                    // A nonzero delayed response id also counts as more to follow, even with the
                    // flag bit clear.
                    areMoreResponsesToFollow = true;
                }
                return areMoreResponsesToFollow;
            }
        }
        /// <summary>
        /// The base parse runs first, so its header checks happen before these fields are read; the
        /// received data must reach at least byte 15 for the last read.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();
            // These three fields follow the eight-byte header: status at 8, delayed response id at
            // 12, response count at 14.
            Status = ReceivedDataBytes.ToUInt32(8);
            DelayedResponseId = ReceivedDataBytes.ToUInt16(12);
            ResponseCount = ReceivedDataBytes.ToUInt16(14);
        }

        /// <summary>
        /// Hands the bit index to the shared converter with this class's bit enum, e.g. index 18
        /// maps to ACLR_MEASUREMENT_FAILED.
        /// </summary>
        protected override string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            return ConvertErrorCodeBitIndexToName(errorCodeBitIndex, typeof(SubcommandErrorCodeBit));
        }

        /// <summary>
        /// Holds the inputs for one measurement request and, after a response, the raw readings and
        /// their scaled values. The same enum is passed to the base for both send and receive
        /// property types.
        /// </summary>
        public class PropertyCollection : FtmRfTestCommand.PropertyCollectionBase
        {
            /// <summary>
            /// Numbers are not contiguous: 9, 33 and 37 to 41 are absent. Member names match the
            /// input and raw reading properties below.
            /// </summary>
            protected enum PropertyType : uint
            {
                NumberOfAverages = 1,
                TxCarrierIndex = 2,
                TxDevice = 3,
                MeasurePower = 4,
                MeasureEvm = 5,
                MeasureAclr = 6,
                MeasureVswr = 7,
                ReportDebugData = 8,
                MeasureSpectrumFlatness = 10,
                PowerReading = 11,
                EvmReading = 12,
                AclrUpperUtra1Reading = 13,
                AclrLowerUtra1Reading = 14,
                AclrUpperUtra2Reading = 15,
                AclrLowerUtra2Reading = 16,
                AclrUpperEutraReading = 17,
                AclrLowerEutraReading = 18,
                VswrRatioReading = 19,
                VswrReturnLossReading = 20,
                VswrS11MagnitudeReading = 21,
                VswrS11PhaseReading = 22,
                VswrForwardPowerReading = 23,
                VswrReversePowerReading = 24,
                SpectrumFlatnessR1RippleReading = 25,
                SpectrumFlatnessR2RippleReading = 26,
                SpectrumFlatnessR1MaxR2MinRippleReading = 27,
                SpectrumFlatnessR2MaxR1MinRippleReading = 28,
                SpectrumFlatnessR1RippleExtremeReading = 29,
                SpectrumFlatnessR2RippleExtremeReading = 30,
                SpectrumFlatnessR1MaxR2MinRippleExtremeReading = 31,
                SpectrumFlatnessR2MaxR1MinRippleExtremeReading=32,
                MeasureTxTotalPower=34,
                TotalPowerAcrossAllCarriersReading=35,
                DebugData =36,
                Technology = 42,
                Subscriber = 43
            }

            /// <summary>
            /// Plain long inputs have no null state, unlike the nullable measurement switches
            /// below.
            /// </summary>
            [TestCommandInput]
            public long NumberOfAverages { get; set; }

            [TestCommandInput]
            public long TxCarrierIndex { get; set; }

            [TestCommandInput]
            public long TxDevice { get; set; }

            /// <summary>
            /// Nullable, so a collection can leave this switch without a value instead of forcing
            /// on or off.
            /// </summary>
            [TestCommandInput]
            public MeasurementOnState? MeasurePower { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureEvm { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureAclr { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureVswr { get; set; }

            [TestCommandInput]
            public MeasurementOnState? ReportDebugData { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureSpectrumFlatness { get; set; }

            [TestCommandInput]
            public MeasurementOnState? MeasureTxTotalPower { get; set; }

            /// <summary>
            /// Carried as a per-collection property rather than a command-level field, so each
            /// collection states its own technology.
            /// </summary>
            [TestCommandInput]
            public FtmRfTestCommand.TechnologyType Technology { get; set; }

            [TestCommandInput]
            public FtmRfTestCommand.SubscriptionIdType Subscriber { get; set; }


            #region "Responses"
            /// <summary>
            /// Null until a response carries this reading, which makes Power return NaN.
            /// </summary>
            [TestCommandOutput]
            private long? PowerReading { get; set; }

            /// <summary>
            /// Reported in hundredths, so 2350 reads as 23.5; NaN when the response lacked this
            /// reading.
            /// </summary>
            [TestCommandOutput]
            public double Power { get { if (PowerReading != null) { return (double)PowerReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? EvmReading { get; set; }

            /// <summary>
            /// Same hundredths scaling as Power, e.g. a raw -4500 gives -45.0; NaN when EvmReading
            /// is null.
            /// </summary>
            [TestCommandOutput]
            public double Evm { get { if (EvmReading != null) { return (double)EvmReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrUpperUtra1Reading { get; set; }

            /// <summary>
            /// The six ACLR values all divide by 100, e.g. raw -3612 gives -36.12; NaN when the
            /// reading is absent.
            /// </summary>
            [TestCommandOutput]
            public double AclrUpperUtra1 { get { if (AclrUpperUtra1Reading != null) { return (double)AclrUpperUtra1Reading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrLowerUtra1Reading { get; set; }

            [TestCommandOutput]
            public double AclrLowerUtra1 { get { if (AclrLowerUtra1Reading != null) { return (double)AclrLowerUtra1Reading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrUpperUtra2Reading { get; set; }

            [TestCommandOutput]
            public double AclrUpperUtra2 { get { if (AclrUpperUtra2Reading != null) { return (double)AclrUpperUtra2Reading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrLowerUtra2Reading { get; set; }

            [TestCommandOutput]
            public double AclrLowerUtra2 { get { if (AclrLowerUtra2Reading != null) { return (double)AclrLowerUtra2Reading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrUpperEutraReading { get; set; }

            [TestCommandOutput]
            public double AclrUpperEutra { get { if (AclrUpperEutraReading != null) { return (double)AclrUpperEutraReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? AclrLowerEutraReading { get; set; }

            [TestCommandOutput]
            public double AclrLowerEutra { get { if (AclrLowerEutraReading != null) { return (double)AclrLowerEutraReading / 100; } else { return double.NaN; } } }

            /// <summary>
            /// Raw VSWR ratio is scaled by ten, not by one hundred as the other readings are.
            /// </summary>
            [TestCommandOutput]
            private long? VswrRatioReading { get; set; }

            /// <summary>
            /// VSWR ratio alone is in tenths, so 15 reads as 1.5; every other reading here is in
            /// hundredths.
            /// </summary>
            [TestCommandOutput]
            public double VswrRatio { get { if (VswrRatioReading != null) { return (double)VswrRatioReading / 10; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? VswrReturnLossReading { get; set; }

            /// <summary>
            /// Return loss and the S11 magnitude, S11 phase and forward and reverse power values
            /// that follow all divide their raw reading by 100.
            /// </summary>
            [TestCommandOutput]
            public double VswrReturnLoss { get { if (VswrReturnLossReading != null) { return (double)VswrReturnLossReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? VswrS11MagnitudeReading { get; set; }

            [TestCommandOutput]
            public double VswrS11Magnitude { get { if (VswrS11MagnitudeReading != null) { return (double)VswrS11MagnitudeReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? VswrS11PhaseReading { get; set; }

            [TestCommandOutput]
            public double VswrS11Phase { get { if (VswrS11PhaseReading != null) { return (double)VswrS11PhaseReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? VswrForwardPowerReading { get; set; }

            [TestCommandOutput]
            public double VswrForwardPower { get { if (VswrForwardPowerReading != null) { return (double)VswrForwardPowerReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? VswrReversePowerReading { get; set; }

            [TestCommandOutput]
            public double VswrReversePower { get { if (VswrReversePowerReading != null) { return (double)VswrReversePowerReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR1RippleReading { get; set; }

            /// <summary>
            /// All eight spectrum flatness values divide by 100, e.g. raw 87 gives 0.87; each
            /// returns NaN on its own when its raw reading is null.
            /// </summary>
            [TestCommandOutput]
            public double SpectrumFlatnessR1Ripple { get { if (SpectrumFlatnessR1RippleReading != null) { return (double)SpectrumFlatnessR1RippleReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR2RippleReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR2Ripple { get { if (SpectrumFlatnessR2RippleReading != null) { return (double)SpectrumFlatnessR2RippleReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR1MaxR2MinRippleReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR1MaxR2MinRipple { get { if (SpectrumFlatnessR1MaxR2MinRippleReading != null) { return (double)SpectrumFlatnessR1MaxR2MinRippleReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR2MaxR1MinRippleReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR2MaxR1MinRipple { get { if (SpectrumFlatnessR2MaxR1MinRippleReading != null) { return (double)SpectrumFlatnessR2MaxR1MinRippleReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR1RippleExtremeReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR1RippleExtreme { get { if (SpectrumFlatnessR1RippleExtremeReading != null) { return (double)SpectrumFlatnessR1RippleExtremeReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR2RippleExtremeReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR2RippleExtreme { get { if (SpectrumFlatnessR2RippleExtremeReading != null) { return (double)SpectrumFlatnessR2RippleExtremeReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR1MaxR2MinRippleExtremeReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR1MaxR2MinRippleExtreme { get { if (SpectrumFlatnessR1MaxR2MinRippleExtremeReading != null) { return (double)SpectrumFlatnessR1MaxR2MinRippleExtremeReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? SpectrumFlatnessR2MaxR1MinRippleExtremeReading { get; set; }

            [TestCommandOutput]
            public double SpectrumFlatnessR2MaxR1MinRippleExtreme { get { if (SpectrumFlatnessR2MaxR1MinRippleExtremeReading != null) { return (double)SpectrumFlatnessR2MaxR1MinRippleExtremeReading / 100; } else { return double.NaN; } } }

            [TestCommandOutput]
            private long? TotalPowerAcrossAllCarriersReading { get; set; }

            /// <summary>
            /// Divides by 100 like the single-carrier Power value, e.g. raw 2612 gives 26.12.
            /// </summary>
            [TestCommandOutput]
            public double TotalPowerAcrossAllCarriers { get { if (TotalPowerAcrossAllCarriersReading != null) { return (double)TotalPowerAcrossAllCarriersReading / 100; } else { return double.NaN; } } }
            #endregion

            /// <summary>
            /// Passes the owning command to the base so the collection is tied to the command that
            /// created it.
            /// </summary>
            public PropertyCollection(FtmRfTestCommand testCommand)
                : base(typeof(PropertyType), typeof(PropertyType), testCommand)
            {
            }
        }

        /// <summary>
        /// Covers only bit positions 15 to 30; lower bits have no name here.
        /// </summary>
        protected enum SubcommandErrorCodeBit : int
        {
            /// <summary>
            /// Values are bit positions within the subcommand error code, not codes themselves.
            /// </summary>
            IQ_CAPTURE_FAILED = 15,
            /// <summary>
            /// Names keep their spelling as written, since the converter uses them as they stand.
            /// </summary>
            POWER_MEASUREMEMT_FAILED = 16,
            EVM_MEASUREMENT_FAILED = 17,
            ACLR_MEASUREMENT_FAILED = 18,
            VSWR_MEASRUREMENT_FAILED = 19,
            SPECTRUM_FLATNESS_MEASUREMENT_FAILED = 20,
            MISMATCHED_NUM_UL_CARRIERS = 21,
            INVALID_TX_DEVICE = 22,
            INVALID_TX_HANDLE=23,
            FBRX_BUFF_ALLOCATION_FAILED=24,
            RFLM_API_FAILURE=25,
            NULL_PTR=26,
            FAIL_TO_LOAD_UNDROOP_NV=27,
            PVT_MEASRUEMENT_FAILED=28,
            INVALID_CAPTURE_TYPE=29,
            /// <summary>
            /// The last named bit; a set bit at 30 converts to this name.
            /// </summary>
            OOS_MEASRUEMENT_FAILED=30,
  
        }
    }
}
