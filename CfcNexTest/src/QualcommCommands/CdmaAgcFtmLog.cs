using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// This class represents a Diagnostic Monitor FTM (Factory Test Mode) CDMA AGC log packet.
    /// </summary>
    public class CdmaAgcFtmLog : FtmLog
    {

        /// <summary>
        /// The current Rx AGC value in Rx AGC units.
        /// Conversion to dBm must be done by dividing by 10 and adding - 115 as described in
        /// 80-H0214-1 Rev D.
        /// </summary>
        public short RxAgc { get; protected set; }
        /// <summary>
        /// The current Tx gain control value in Tx gain control units.
        /// </summary>
        public short TxGainControl { get; protected set; }

        /// <summary>
        /// The current Tx gain adjust value in Tx gain adj units.
        /// Conversion to dBm must be done by dividing by 10 and adding the current Rx Cal DC.
        /// </summary>
        public short TxGainAdjust { get; protected set; }
        /// <summary>
        /// The current Tx open loop value in Tx open loop units.
        /// Conversion to dBm must be done by dividing by 10 and subtracting 70.
        /// </summary>
        public short TxOpenLoop { get; protected set; }
        /// <summary>
        /// The current Tx automatic gain control (AGC) adjust value in Tx AGC adj units.
        /// Conversion to dBm must be done by dividing by 10 and subtracting 70.
        /// </summary>
        public UInt16 TxAgcAdjust { get; protected set; }
        /// <summary>
        /// The current PA ratchet value.
        /// </summary>
        public byte PaRatchet { get; protected set; }
        /// <summary>
        /// The current LNA state
        /// </summary>
        public byte LnaState { get; protected set; }
        /// <summary>
        /// The current PA state
        /// </summary>
        public byte PaState { get; protected set; }
        /// <summary>
        /// The current raw HDET value
        /// </summary>
        public byte HdetRaw { get; protected set; }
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
        /// The current intelliceriver state
        /// </summary>
        public byte IntelliceiverState { get; protected set; }

        /// <summary>
        /// The current HDET value
        /// </summary>
        public UInt16 Hdet { get; protected set; }

        /// <summary>
        /// The RSSI calculated from the RxAgc units using the formula
        /// provided in 80-H0214-1
        /// </summary>
        public virtual double Rssi
        {
            // Computed on each read from the stored RxAgc, so it follows any later change to
            // RxAgc. The diversity subclass overrides it to use its own field.
            get { return ConvertRxAgcToReceiverPower( RxAgc ); }
        }

        /// <summary>
        /// Constructs a Diagnostic Monitor FTM (Factory Test Mode) CDMA AGC log packet.
        /// </summary>
        public CdmaAgcFtmLog( )
        {
            // Subclasses replace this ID in their own constructors, and the header check then
            // matches the reply against it.
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_1X_AGC;
        }

        /// <summary>
        /// Parses the CDMA AGC specific portion of the response data.
        /// </summary>
        protected override void ParseResponseData( )
        {
            // The header and the FTM log ID are validated before any field offset below is
            // trusted.
            base.ParseResponseData( );

            // The last field read is the 16-bit Hdet at offsets 38 to 39, so 40 bytes is the
            // smallest reply that holds every field.
            if ( ReceivedDataBytes.Count >= 40 )  // Response should be a minimum of 40 bytes in length
            {
                // Field offsets start at 18, just past the 16-bit FTM log ID at offsets 16 to 17.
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
                IntelliceiverState = ReceivedDataBytes[ 37 ];
                Hdet = ReceivedDataBytes.ToUInt16( 38 );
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
            // The raw value is offset by 512 and scaled by 0.1 dB. For example, rxAgc = -512 gives
            // -115.0 dBm, and rxAgc = 0 gives -115 + 51.2 = -63.8 dBm.
            return -115.0 + ( ( ( double ) rxAgc + 512.0 ) / 10.0 );
        }

        /// <summary>
        /// Returns a string representation of this CDMA AGC log depending on the outputSpecifier enumeration value.
        /// </summary>
        /// <param name="outputSpecifier">An enumeration representing the desired output type.</param>
        /// <returns>String representation of the information desired by outputSpecifier</returns>
        public string ToString( LogOutputSpecifier outputSpecifier )
        {
            // Specifiers without a case here (TxTime, TxPower, Misc) leave the result null.
            string result = null;
            switch ( outputSpecifier )
            {
                case LogOutputSpecifier.TxControl:
                    // The label PaRange shows the PaState value.
                    result = string.Format( "TxGainControl={0} | TxGainAdjust={1} | TxOpenLoop={2} | TxAgcAdj={3} | PaRange={4} | PaRatchet={5}",
                                      TxGainControl, TxGainAdjust, TxOpenLoop, TxAgcAdjust, PaState, PaRatchet );
                    break;
                case LogOutputSpecifier.RxControl:
                    result = string.Format( "RxAgc={0} | Rssi={1} | Lna={2} | Intellcvr={3}",
                                      RxAgc, Rssi, LnaState, IntelliceiverState );
                    break;
                case LogOutputSpecifier.PowerDetector:
                    result = string.Format( "HDET={0}",
                                      Hdet );
                    break;
                case LogOutputSpecifier.Temperature:
                    result = string.Format( "Thermistor={0} | ScaledThermistor={1} | TemperatureCompIndex={2} | TemperatureCompRemainder={3}",
                                      Thermistor, ScaledThermistor, TemperatureCompIndex, TemperatureCompRemainder );
                    break;
            }
            return result;
        }
    }
}
