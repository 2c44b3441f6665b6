/*
 * Sends the stop-LTE-waveform sub-command and adds no payload of its own. Only the header is
 * customised: while the shared receive path is Diversity, it is built with the path forced to Main
 * and then set back.
 */
using testcommandsharp;

namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    /// <summary>
    /// A test command class.
    /// </summary>
    public class LteStopTxWaveform : RfCommand
    {
        #region Constructors

        public LteStopTxWaveform()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_STOP_LTE_WAVEFORM;
        }

        #endregion

        #region Methods

        protected override void AddHeader()
        {
            if (RfCommand.CurrentRxPath == RxPath.Diversity)
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else
            {
                base.AddHeader();
            }
        }
        #endregion Methods
    }
}
