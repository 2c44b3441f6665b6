using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;
	/// <summary>
	/// A test command class.
	/// </summary>
	public class LteConfigureTxWaveform : RfCommand
	{
		#region Constructors

		public LteConfigureTxWaveform()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_LTE_WAVEFORM;
		}

		#endregion

		#region Properties

		public LteWaveform Waveform { get; set; }
		public byte numRBsPUSCH { get; set; }
		public byte numRBsPUCCH { get; set; }
		public byte PUSCHStartRBIndex { get; set; }
		public byte ErrorCode { get; set; }

		#endregion

		#region Methods

		protected override void AddHeader()
		{
			// The header is built with the path set to Main when the shared path is Diversity, and
			// the static value is restored afterwards.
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
			SendDataBytes.Add((byte)this.Waveform);
			// A CW tone request carries only the waveform byte; every other waveform also sends
			// the PUSCH and PUCCH RB counts and the start index.
			if ((byte)this.Waveform != (byte)LteWaveform._1MhzOffsetCwTone)
			{
				SendDataBytes.Add(numRBsPUSCH);
				SendDataBytes.Add(numRBsPUCCH);
				SendDataBytes.Add(PUSCHStartRBIndex);
			}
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
		public enum LteWaveform : byte
		{
			_1MhzOffsetCwTone = 0x0,
			LTE_PUSCH = 0x1,
			LTE_PUCCH = 0x2,
			LTE_PRACH = 0x3,
			LTE_SRS = 0x4,
			UpPTS = 0x5,
		}
	}
}
