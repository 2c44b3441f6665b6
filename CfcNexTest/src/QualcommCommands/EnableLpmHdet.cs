/*
 * Sends the enable-LPM-HDET RF sub-command with a single payload byte from EnableDisable. While
 * the shared receive path is Diversity, the header is built as if on the main path.
 */
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;

	/// <summary>
	/// A test command class.
	/// </summary>
	public class EnableLpmHdet : RfCommand
	{
		#region Constructors

		public EnableLpmHdet()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_ENABLE_LPM_HDET;
		}

		#endregion

		#region Properties

		public byte EnableDisable { get; set; }
			  
		#endregion
		#region Methods
        protected override void AddHeader()
	    {
            // CurrentRxPath is read through the RfCommand type, so it is shared state. On
            // Diversity it is set to Main only for the base header and then set back, so later
            // code still sees Diversity.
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
        /// <summary>
        /// Build the data bytes to add to the SendData.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add(EnableDisable);
            return 0;
        }
		#endregion Methods
	}
}
