/*
 * Parses a Bluetooth HCI event from a diagnostic log: after the base parse, it copies the single
 * bytes at positions 16, 17 and 18 of the received data into the event code, parameter total
 * length and command op code.
 */
namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    public class BluetoothHciEvent : DiagnosticLog
    {
        #region Properties

        public byte EventCode { get; private set; }

        public byte ParameterTotalLength { get; private set; }

        public byte CommandOpCode { get; private set; }

        #endregion Properties

        #region Constructors

        public BluetoothHciEvent()
        {
            this.CacheResponsesEnabled = true;
            this.LogCode = (int)QualcommCommands.Constants.LogCodes.QC_LOG_BT_LMP;
        }
        #endregion Constructors
        #region Methods

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // A response shorter than 19 bytes makes these list indexers throw.
            this.EventCode = this.ReceivedDataBytes[16];
            this.ParameterTotalLength = this.ReceivedDataBytes[17];
            this.CommandOpCode = this.ReceivedDataBytes[18];
        }
        #endregion Methods
    }
}
