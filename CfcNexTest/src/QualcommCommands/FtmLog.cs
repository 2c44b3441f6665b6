using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{

    /// <summary>
    /// This class represents a Diagnostic Monitor FTM (Factory Test Mode) Log Packet
    /// </summary>
    public class FtmLog : DiagnosticLog
    {

        /// <summary>
        /// Specifies the desired output for the ToString( LogOutputSpecifier ) method
        /// </summary>
        public enum LogOutputSpecifier
        {
            /// <summary>
            /// Each value selects one group of fields for ToString(LogOutputSpecifier). A subclass
            /// returns null for groups it does not handle.
            /// </summary>
            TxTime,
            TxPower,
            TxControl,
            PowerDetector,
            Temperature,
            RxControl,
            Misc,
            General
        }

        /// <summary>
        /// The identifier of the FTM log for this Diagnostic Monitor Log
        /// </summary>
        public log_FTM2_id_enum FtmLogId { get; set; }

        /// <summary>
        /// The id of the FTM log from the response.  This is checked to ensure it
        /// matches what was requested.
        /// </summary>
        public log_FTM2_id_enum ResponseFtmLogId { get; protected set; }
      
        /// <summary>
        /// Constructs a Diagnostic Monitor FTM Log Packet
        /// </summary>
        public FtmLog()
        {
            // Every FTM log shares the 0x117C log code; the specific log is told apart by
            // FtmLogId.
            OpCodeGroup = OpCodeGroupType.QualcommFtmLogging;

            LogCode = 0x117C;      // The log code for Diagnostic Monitor FTM Logging is 0x117C.
        }

        /// <summary>
        /// Parses any header bytes and validates that the whole response is as expected.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            // The base header is validated first, so an error at that level is reported before the
            // FTM-specific checks run.
            base.ParseResponseHeaderAndValidate();

            // Response should consist of at least 17 bytes
            if ( ReceivedDataBytes.Count >= 17 )     
            {
                // Receive sample type
                ResponseFtmLogId = ( log_FTM2_id_enum ) ReceivedDataBytes.ToUInt16( 16 );

                // A reply for a different FTM log is rejected. Otherwise the subclass would decode
                // its fields at the wrong offsets.
                if ( ResponseFtmLogId != FtmLogId )   // Check that ResponseFtmLogId is equal to FtmLogId
                {
                    throw new TestCommandException( TestCommandErrorCode.FtmLogIdMismatch,  
                                                    this,
                                                    "Response FTM log ID '" + ResponseFtmLogId.ToString() + "' does not match expected FTM log ID of '" + FtmLogId.ToString() + "'.", 
                                                    System.Diagnostics.TraceEventType.Error );
                }
            }
            else // Invalid response length
            {
                // A short reply is reported with the acknowledge-error response code, the same
                // code the subclasses use for their own length checks.
                throw new TestCommandException( ( TestCommandResponseCode ) QualcommDiagResponseCode.AcknowledgeError,
                                                this,
                                                "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.",
                                                System.Diagnostics.TraceEventType.Error );
            }
        }

        /// <summary>
        /// The op code is derived from FtmLogId as four hex digits (for example, id 0x0001 becomes
        /// "0001"). The empty setter means assigned values are discarded.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get { return ((ushort)FtmLogId).ToString("X4"); }
            protected set { }
        }
    }
}
