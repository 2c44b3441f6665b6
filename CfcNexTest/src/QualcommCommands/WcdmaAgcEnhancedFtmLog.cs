using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// This class represents a Diagnostic Monitor FTM (Factory Test Mode) WCDMA AGC Enhanced log packet.
    /// </summary>
    public class WcdmaAgcEnhancedFtmLog : FtmLog
    {
        /// <summary>
        /// /rx power calc in dBm
        /// </summary>
        public double RxRssi { get; private set; }

        /// <summary>
        /// /tx power calc in dBm
        /// </summary>
        public double TxOutputPower { get; private set; }

        /// <summary>
        /// Maximum Tx Power limit 
        /// </summary>
        public double MaximumTxPowerLimit { get; private set; }
        /// <summary>
        /// The current Rx AGC value in Rx AGC units.
        /// Conversion to dBm must be done by dividing by 10 and adding - 106 as described in
        /// 80-H0214-3 Rev C.
        /// </summary>
        public Int16 RxAgc { get; private set; }
        /// <summary>
        /// The current Tx gain control value in Tx gain (power mapped to 20 mV) units.
        /// Conversion to dBm must be done by dividing diff ttn by 10 and adding - 70 as described in
        /// 80-H0214-3 Rev C.
        /// </summary>
        public Int16 TxAgc { get; private set; }

        /// <summary>
        /// raw value that is to be written to hardware
        /// </summary>
        public Int16 TxPdm { get; private set; }

        /// <summary>
        /// actually a 14 bit number, used to put its DAC output on backoff
        /// </summary>
        public Int16 IqGain { get; private set; }
        
        /// <summary>
        /// Current LNA state
        /// </summary>
        public byte LnaState { get; private set; }

        /// <summary>
        /// /Current PA state from tx header
        /// </summary>
        public byte PaState { get; private set; }

        /// <summary>
        /// HDET ADC represented as 10bit value 0 to 1023
        /// </summary> 
        public UInt16 HdetAdc { get; private set; }
        /// <summary>
        /// thermistor ADC represented as 10bit value 0 to 1023
        /// </summary>
        public UInt16 ThermistorAdc { get; private set; }
        /// <summary>
        /// scaled thermistor
        /// </summary>
        public byte ScaledThermistor { get; private set; }
        /// <summary>
        /// temperature compensation index
        /// </summary>
        public byte TemperatureCompIndex { get; private set; }
        /// <summary>
        /// temperature compensation remainder
        /// </summary>
        public byte TemperatureCompRemainder { get; private set; }
        /// <summary>
        /// HDET power in dBm
        /// </summary>
        public double HdetPower { get; private set; }
        /// <summary>
        /// is actually a 12 bit number
        /// </summary>
        public UInt16 SMPS { get; private set; }
        /// <summary>
        /// /is actually a 12 bit number
        /// </summary>
        public UInt16 IcqCurrent { get; private set; }
        /// <summary>
        /// enevelope scale backoff
        /// </summary>
        public UInt16 EnvelopeScaleBackoff { get; private set; }
        /// <summary>
        /// 0=Disabled, non-zero=Enabled
        /// </summary>
        public byte XptModeByte { get; private set; }
        /// <summary>
        /// XPT Mode Type
        /// </summary>
        public XptModeType XptMode { get; private set; }

        /// <summary>
        /// /index into the DPD LUT
        /// </summary>
        public UInt16 DpdIndex { get; private set; }

        /// <summary>
        /// dpd compensation [ x 0.1 dB ]
        /// </summary>
        public double PowerInCompensation { get; private set; }
        /// <summary>
        /// dpd compensation [ x 0.1 dB ]
        /// </summary>
        public double PowerOutCompensation { get; private set; }
        /// <summary>
        /// delay in terms MTC clk ticks, one tick=.37879ns
        /// </summary>
        public double XptDelay { get; private set; }

        /// <summary>
        /// __data1[0] primary, __data1[1] 2ndry, sec should be equal to primary
        /// </summary>
        public UInt16 RxAgcCarrier0Chain1 { get; private set; }

        /// <summary>
        /// Constructs a Diagnostic Monitor FTM (Factory Test Mode) WCDMA AGC Enhanced log packet.
        /// </summary>
        public WcdmaAgcEnhancedFtmLog( )
        {
            // This ID selects the enhanced WCDMA log, and the header check requires the reply to
            // carry the same ID.
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_WCDMA_AGC_ENH;
        }

        /// <summary>
        /// Parses the WCDMA AGC Enhanced specific portion of the response data.
        /// </summary>
        protected override void ParseResponseData( )
        {
            base.ParseResponseData( );

            // The last field is the 16-bit RxAgcCarrier0Chain1 at offsets 54 to 55, so 56 bytes is
            // the minimum reply length.
            if ( ReceivedDataBytes.Count >= 56 )  // Response should be a minimum of 56 bytes in length
            {
                // tmpValue holds raw signed fields that are stored only after conversion or
                // scaling.
                Int16 tmpValue = 0;
                //RxAgc = 2 bytes
                RxAgc = ReceivedDataBytes.ToInt16( 18 );
                // The dBm values are computed once during parsing and stored. They are not
                // recomputed if RxAgc or TxAgc change later.
                RxRssi = ConvertRxAgcToReceiverPower( RxAgc );
                //TxOutputAgc =  4 bytes
                TxAgc = ReceivedDataBytes.ToInt16( 20 );
                // The Tx AGC, the maximum Tx limit and the HDET power all use the same Tx
                // conversion.
                TxOutputPower = ConvertTxAgcToTxPower( TxAgc );
                //TxPdm = 6 bytes
                TxPdm = ReceivedDataBytes.ToInt16( 22 );
                //MaximumTxPowerLimit = 8
                tmpValue = ReceivedDataBytes.ToInt16( 24 );
                // The raw limit value is not kept; only the converted dBm value is stored.
                MaximumTxPowerLimit = ConvertTxAgcToTxPower( tmpValue );

                //IqGain = 10
                IqGain = ReceivedDataBytes.ToInt16( 26 );
                //Current LnaState  = 12
                LnaState = ReceivedDataBytes[ 28 ];
               // PaState = 13
                PaState = ReceivedDataBytes[ 29 ];
                //HdetAdc = 14
                HdetAdc = ReceivedDataBytes.ToUInt16( 30 );
               //ThermistorAdc = 16
                ThermistorAdc = ReceivedDataBytes.ToUInt16( 32 );
               //ScaledThermistor = 18
                ScaledThermistor = ReceivedDataBytes[ 34 ];
               //TemperatureCompIndex = 19
                TemperatureCompIndex = ReceivedDataBytes[ 35 ];
               //TemperatureCompRemainder = 20
                TemperatureCompRemainder = ReceivedDataBytes[ 36 ];
               //HdetPower  =21
                tmpValue = ReceivedDataBytes.ToInt16(37);
                // The raw HDET power field at offsets 37 to 38 is stored only in its converted
                // form.
                HdetPower = ConvertTxAgcToTxPower(tmpValue);
                //smps = 23
                SMPS = ReceivedDataBytes.ToUInt16( 39 );
                //IcqCurrent= 25
                IcqCurrent = ReceivedDataBytes.ToUInt16( 41 );
                //EnvelopeScaleBackoff = 27
                EnvelopeScaleBackoff = ReceivedDataBytes.ToUInt16( 43 );
                //xptModeByte = 29
                XptMode = XptModeType.Unknown;
                // The raw mode byte is kept alongside the enum value, so a value with no named
                // member can still be inspected.
                XptModeByte = ReceivedDataBytes[45];
                try
                {
                    // Casting a byte to an enum keeps any value, so a value such as 5 is stored as
                    // XptModeType 5 rather than Unknown.
                    XptMode = ( XptModeType ) XptModeByte;

                }
                catch
                {
                    Log( "", string.Format( "XptModeByte value of {0} is not a recognized value in the XptModeType enum", XptModeByte ), TraceEventType.Error );
                }
                //DpdIndex = 30
                DpdIndex = ReceivedDataBytes.ToUInt16( 46 );
                //PowerInCompensation = 32
                tmpValue = ReceivedDataBytes.ToInt16( 48 );
                // The raw value is in 0.1 dB steps. For example, a raw value of 25 becomes 2.5.
                PowerInCompensation = tmpValue / 10.0;
                //PowerOutCompensation = 34
                tmpValue = ReceivedDataBytes.ToInt16( 50 );
                PowerOutCompensation = tmpValue / 10.0;
                //XptDelay = 36
                tmpValue = ReceivedDataBytes.ToInt16( 52 );
                // The raw value is divided by 10, the same as the compensation fields.
                XptDelay = tmpValue / 10.0;
                //RxAgcCarrier0Chain1 = 38
                RxAgcCarrier0Chain1 = ReceivedDataBytes.ToUInt16( 54 );

            }
            else // Response length not valid
            {
                throw new TestCommandException( ( TestCommandResponseCode ) QualcommDiagResponseCode.AcknowledgeError,
                                                this,
                                                "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                                                System.Diagnostics.TraceEventType.Error );
            }
        }

        /// <summary>
        /// Converts the RxAgc value to receiver power in dBm using the Qualcomm defined method
        /// </summary>
        /// <param name="rxAgc">The RxAgc value to be converted</param>
        /// <returns>The receiver power in dBm</returns>
        protected virtual double ConvertRxAgcToReceiverPower( short rxAgc )
        {
            // Same formula as the plain WCDMA log. For example, rxAgc = 0 gives -106 + 51.2 =
            // -54.8 dBm.
            return -106.0 + ( ( ( double ) rxAgc + 512.0 ) / 10.0 );
        }
        /// <summary>
        /// Converts the TxAgc value to Tx power in dBm using the Qualcomm defined method
        /// </summary>
        /// <param name="txAgc">the tx agc value to be converted</param>
        /// <returns>the transmit power in dBm</returns>
        protected double ConvertTxAgcToTxPower( Int16 txAgc )
        {
            //we need to get rid of 0.1 scale factor
            return txAgc / 10.0 - 70 + ( 51.2 );
        }
        /// <summary>
        /// Converts FTM Enhance log information into a printable string
        /// </summary>
        /// <param name="outputSpecifier">determines what information gets placed into this string</param>
        /// <returns>printable string of log information</returns>
        public string ToString( LogOutputSpecifier outputSpecifier )
        {
            // Specifiers without a case here (TxTime, TxPower) leave the result null.
            string result = null;
            switch ( outputSpecifier )
            {
                case LogOutputSpecifier.RxControl:
                    result = string.Format( "RxRssi={0}dBm | RxAgc={1} | LnaState={2} | RxAgcCarrier0Chain1={3}",
                                      RxRssi, RxAgc, LnaState, RxAgcCarrier0Chain1 );
                    break;
                case LogOutputSpecifier.TxControl:

                    // PaRange shows PaState. The compensation values are printed with a dBm label
                    // even though they are scaled in 0.1 dB steps.
                    result = string.Format( "TxOutputPower={0}dBm | TxAgc={1} | TxPdm={2} | PaRange={3} | MaximumTxPowerLimit={4}dBm | PowerInCompensation={5}dBm | PowerOutCompensation={6}dBm",
                                      TxOutputPower, TxAgc, TxPdm, PaState, MaximumTxPowerLimit, PowerInCompensation, PowerOutCompensation );
                    break;
                case LogOutputSpecifier.PowerDetector:
                    result = string.Format( "HdetAdc={0} | HdetPower={1}dBm",
                                      HdetAdc, HdetPower );
                    break;
                case LogOutputSpecifier.Temperature:
                    result = string.Format( "ThermistorAdc={0} | ScaledThermistor={1} | TemperatureCompIndex={2} | TemperatureCompRemainder={3}",
                                      ThermistorAdc, ScaledThermistor, TemperatureCompIndex, TemperatureCompRemainder );
                    break;
                case LogOutputSpecifier.Misc:
                    // XptDelay is printed with an ns label.
                    result = string.Format( "XptMode={0} | XptDelay={1}ns | IqGain={2} | SMPS={3} | IcqCurrent={4} | EnvelopeScaleBackoff={5} | DpdIndex={6}",
                                      XptMode, XptDelay, IqGain, SMPS, IcqCurrent, EnvelopeScaleBackoff, DpdIndex );
                    break;
            }
            return result;
        }

        /// <summary>
        /// Unknown is -1 and serves only as the default set before the mode byte is cast. A byte
        /// can never produce -1, so the value is otherwise unused.
        /// </summary>
        public enum XptModeType { Unknown = -1, APT = 0, EPT, ET };
    }
}
