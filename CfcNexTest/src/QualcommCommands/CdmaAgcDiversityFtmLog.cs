using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// This class represents a Diagnostic Monitor FTM (Factory Test Mode) CDMA AGC Diversity log packet.
    /// </summary>
    public class CdmaAgcDiversityFtmLog : CdmaAgcFtmLog
    {

        /// <summary>
        /// The current diversity Rx AGC value in Rx AGC units.
        /// Conversion to dBm must be done by dividing by 10 and adding - 115 as described in
        /// 80-H0214-1 Rev D.
        /// </summary>
        public Int16 RxAgcDiversity { get; private set; }
      
        /// <summary>
        /// The current diversity LNA state
        /// </summary>
        public byte LnaStateDiversity { get; private set; }

        /// <summary>
        /// The RSSI calculated from the RxAgc units using the formula
        /// provided in 80-H0214-1
        /// </summary>
        public override double Rssi
        {
            // For this log, RSSI is computed from the diversity chain value, not from the primary
            // RxAgc.
            get { return ConvertRxAgcToReceiverPower( RxAgcDiversity ); }
        }
    
        /// <summary>
        /// Constructs a FTM (Factory Test Mode) CDMA AGC Diversity log packet.
        /// </summary>
        public CdmaAgcDiversityFtmLog( )
        {
            // This ID selects the diversity variant, and the header check requires the reply to
            // carry the same ID.
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_1X_AGC_C1;
        }

        /// <summary>
        /// Parses the CDMA AGC Diversity specific portion of the response data.
        /// </summary>
        protected override void ParseResponseData( )
        {
            // The base parse runs first and already requires 40 bytes. It fills the fields at the
            // non-diversity offsets, and those are all reassigned below.
            base.ParseResponseData( );

            // The two diversity fields are inserted at offset 37, which shifts IntelliceiverState
            // to 40 and Hdet to 41 to 42. The reply therefore needs 43 bytes.
            if ( ReceivedDataBytes.Count >= 43 )  // Response should be a minimum of 43 bytes in length
            {
                RxAgc = ReceivedDataBytes.ToInt16( 18 );
                TxGainControl = ReceivedDataBytes.ToInt16( 20 );
                TxGainAdjust = ReceivedDataBytes.ToInt16( 22 );
                TxOpenLoop = ReceivedDataBytes.ToInt16( 24 );
                TxAgcAdjust = ReceivedDataBytes.ToUInt16( 26 );
                PaRatchet = ReceivedDataBytes[ 28 ];
                LnaState = ReceivedDataBytes[ 29 ];
                PaState = ReceivedDataBytes[ 30 ];
                HdetRaw = ReceivedDataBytes[ 31 ];
                Thermistor = ReceivedDataBytes.ToUInt16( 32 );
                ScaledThermistor = ReceivedDataBytes[ 34 ];
                TemperatureCompIndex = ReceivedDataBytes[ 35 ];
                TemperatureCompRemainder = ReceivedDataBytes[ 36 ];
                // The diversity Rx AGC takes the place that IntelliceiverState has in the base
                // layout, so the two layouts cannot share offsets from 37 onward.
                RxAgcDiversity = ReceivedDataBytes.ToInt16( 37 );
                LnaStateDiversity = ReceivedDataBytes[ 39 ];
                IntelliceiverState = ReceivedDataBytes[ 40 ];
                Hdet = ReceivedDataBytes.ToUInt16( 41 );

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
        /// Constructs a string representation of the CDMA AGC Diversity log fields.
        /// </summary>
        /// <returns></returns>
        public override string ToString( )
        {
            // The RxAgc and Lna labels show the diversity values, and Rssi is derived from the
            // diversity chain as well.
            return string.Format( "RxAgc={0} | Rssi={1} | TxGainCtrl={2} | TxGainAdj={3} | TxOpenLoop={4} | TxAgcAdj={5} | PaRatchet={6} | Lna={7} | PaRng={8} | HDET={9} | Therm={10} | ScaledTherm={11} | TempCompIdx={12} | TempCompRemdr={13} | Intellcvr={14}",
                                  RxAgcDiversity, Rssi, TxGainControl, TxGainAdjust, TxOpenLoop, TxAgcAdjust, PaRatchet, LnaStateDiversity, PaState, Hdet, Thermistor, ScaledThermistor, TemperatureCompIndex, TemperatureCompRemainder, IntelliceiverState );
        }
    }
}
