namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    using System;
   
    //! Controls event reporting
    /*! The Event Controller sends this command to a Mobile. */
    /*! ON - Mobile shall start reporting debug events EVENT_REPORT 
     * (0x60) periodically and uses the event mask configured by an Event Mask 
     * Request message. 
     * OFF - Mobile shall stop reporting debug events and unlock its event mask variable. */
    public class EventReportControl : QualcommCommand
    {
        #region Properties

        public Scheduling OperationSwitch { get; set; }
        #endregion Properties

        #region Constructors

        public EventReportControl()
            : base()
        {
            this.CommandCode = (byte)QualcommCommands.Constants.CommandCodes.EVENT_REPORT_CONTROL;
        }
        #endregion Constructors

        #region Methods

        public override Int32 Build()
        {
            // Convert.ToByte turns the enum value into the byte OFF = 0 or ON = 1.
            this.SendDataBytes.Add(Convert.ToByte(this.OperationSwitch));

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }
        #endregion Methods
        #region Enums
        public enum Scheduling : int
        {
            OFF = 0,
            ON = 1,
        }
        #endregion Enums
    }
}
