using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// This class represents a Diagnostic Monitor FTM (Factory Test Mode) WCDMA AGC log packet.
    /// </summary>
    public class WcdmaAgcFtmLog : FtmLog
    {

        /// <summary>
        /// The current Rx AGC value in Rx AGC units.
        /// Conversion to dBm must be done by dividing by 10 and adding - 106 as described in
        /// 80-H0214-3 Rev C.
        /// </summary>
        public short RxAgc { get; protected set; }
        /// <summary>
        /// The current Tx gain control value in Tx gain (power mapped to 20 mV) units.
        /// Conversion to dBm must be done by dividing diff ttn by 10 and adding - 70 as described in
        /// 80-H0214-3 Rev C.
        /// </summary>
        public short TxGainControl { get; protected set; }

        /// <summary>
        /// The current Tx gain adjust value in Tx gain adj (linear in dB steps) units.
        /// Needed for converting Tx gain control value to power, but not useful in and of itself.
        /// </summary>
        public short TxGainAdjust { get; protected set; }
       
        /// <summary>
        /// The current LNA state
        /// </summary>
        public byte LnaState { get; protected set; }
        /// <summary>
        /// The current PA state
        /// </summary>
        public byte PaState { get; protected set; }
        /// <summary>
        /// The current HDET value
        /// </summary>
        public byte Hdet { get; protected set; }
        /// <summary>
        /// The current thermistor value
        /// </summary>
        public UInt16 Thermistor { get; protected set; }
        /// <summary>
        /// The current scaled thermistor value
        /// </summary>
        public byte ScaledThermistor { get; protected set; }
        /// <summary>
        /// The current temperature compensation index
        /// </summary>
        public byte TemperatureCompIndex { get; protected set; }

        /// <summary>
        /// The current temperature compensation remainder
        /// </summary>
        public byte TemperatureCompRemainder { get; protected set; }

        /// <summary>
        /// The RSSI calculated from the RxAgc units using the formula
        /// provided in 80-H0214-3
        /// </summary>
        public virtual double Rssi
        {
            // Uses the WCDMA conversion below, which has a different constant from the CDMA one.
            get { return ConvertRxAgcToReceiverPower( RxAgc ); }
        }

        /// <summary>
        /// Constructs a Diagnostic Monitor FTM (Factory Test Mode) WCDMA AGC log packet.
        /// </summary>
        public WcdmaAgcFtmLog( )
        {
            // This ID selects the WCDMA AGC log, and the header check requires the reply to carry
            // the same ID.
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_WCDMA_AGC;
        }

        /// <summary>
        /// Parses the WCDMA AGC specific portion of the response data.
        /// </summary>
        protected override void ParseResponseData( )
        {
            base.ParseResponseData( );

            // The last field is the single byte at offset 31, so 32 bytes is the minimum reply
            // length.
            if ( ReceivedDataBytes.Count >= 32 )  // Response should be a minimum of 32 bytes in length
            {
                RxAgc = ReceivedDataBytes.ToInt16( 18 );
                TxGainControl = ReceivedDataBytes.ToInt16( 20 );
                TxGainAdjust = ReceivedDataBytes.ToInt16( 22 );
                LnaState = ReceivedDataBytes[ 24 ];
                PaState = ReceivedDataBytes[ 25 ];
                // In this log Hdet is a single byte, unlike the 16-bit HDET in the CDMA logs. This
                // moves every later field back by one.
                Hdet = ReceivedDataBytes[ 26 ];
                // The thermistor value starts at the odd offset 27 because of the one-byte Hdet
                // before it.
                Thermistor = ReceivedDataBytes.ToUInt16( 27 );
                ScaledThermistor = ReceivedDataBytes[ 29 ];
                TemperatureCompIndex = ReceivedDataBytes[ 30 ];
                TemperatureCompRemainder = ReceivedDataBytes[ 31 ];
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
            // Same scaling as the CDMA conversion, but with a -106 base. For example, rxAgc = -512
            // gives -106.0 dBm, and rxAgc = 0 gives -54.8 dBm.
            return -106.0 + ( ( ( double ) rxAgc + 512.0 ) / 10.0 );
        }

        /// <summary>
        /// Constructs a string representation of the WCDMA AGC log fields.
        /// </summary>
        /// <returns></returns>
        public override string ToString( )
        {
            // PaRng shows the PaState value.
            return string.Format( "RxAgc={0} | Rssi={1} | TxGainCtrl={2} | TxGainAdj={3} | Lna={4} | PaRng={5} | HDET={6} | Therm={7} | ScaledTherm={8} | TempCompIdx={9} | TempCompRemdr={10}",
                                  RxAgc, Rssi, TxGainControl, TxGainAdjust, LnaState, PaState, Hdet, Thermistor, ScaledThermistor, TemperatureCompIndex, TemperatureCompRemainder );
        }
    }
}
