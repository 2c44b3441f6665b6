using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;
	/// <summary>
	/// A test command class.
	/// </summary>
	public class LteSetRxBandwidth : RfCommand
	{
		#region Constructors

		public LteSetRxBandwidth()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_RX_BANDWIDTH;
		}

		#endregion

		#region Properties
		public LteSetBandwidth Band { get; set; }
		public byte ErrorCode { get; set; }

		#endregion

		#region Methods

		protected override void AddHeader()
		{
			// Builds the header on the main path while the shared setting is Diversity, then puts
			// Diversity back for later commands.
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
			SendDataBytes.Add((byte)Band);
			return 0;
		}
			
		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			// The status is the single byte at offset 6.
			this.ErrorCode = this.ReceivedDataBytes[6];
		}

		#endregion Methods
	}
}
