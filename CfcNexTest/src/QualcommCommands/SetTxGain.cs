using System;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;

	/// <summary>
	/// A test command class.
	/// </summary>
	public class SetTxGain : RfCommand
	{
		#region Constructors

		public SetTxGain()
		{
			// Both starting values go to the same shared field, so it begins at 65535 until a
			// caller sets it.
			TxGain = UInt16.MaxValue;
			Pdm = UInt16.MaxValue;
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_PDM;
			PdmId = PdmIdType.TxAgcAdjust;
		}

		public SetTxGain(Pritatro.NexTestEquipment.TestSet.SignalType signal)
		{
			TxGain = UInt16.MaxValue;
			Pdm = UInt16.MaxValue;
			// Any signal type whose name contains "LTE" uses the gain-index sub-command; all
			// others use the PDM sub-command.
			if (signal.ToString().Contains("LTE"))
			{
				RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_GAIN_INDEX;
			}
			else
			{
				RfSubCommand = FTM_Command_ID_Type._FTM_SET_PDM;
			}
			// GSM and EDGE select VCTCXO_ADJ as the PDM ID; every other signal uses TxAgcAdjust.
			if (signal == Pritatro.NexTestEquipment.TestSet.SignalType.GSM || signal == Pritatro.NexTestEquipment.TestSet.SignalType.EDGE)
			{
				PdmId = PdmIdType.VCTCXO_ADJ;
			}
			else
			{
				PdmId = PdmIdType.TxAgcAdjust;
			}
		}

		#endregion

		#region Properties

		public UInt16 TxGain
		{
			get { return txGain; }
			set { txGain = value; }
		}

		/// <summary>
		/// Pdm and TxGain read and write the same field, so setting one also changes the other.
		/// </summary>
		public UInt16 Pdm
		{
			get { return txGain; }
			set { txGain = value; }
		}

		private PdmIdType PdmId { get; set; }
		public byte ErrorCode { get; set; }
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

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			//For all RAT except LTE,both _FTM_SET_PDM and _FTM_SET_TX_GAIN_INDEX 
			//commands expect 2 bytes for PDM ID as well
			if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_LTE)
			{
				SendDataBytes.Add((UInt16)this.PdmId); //FTM_SET_PDM_TYPE
			}
			SendDataBytes.Add(this.txGain);

			return 0;
		}

		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			this.ErrorCode = this.ReceivedDataBytes[6];
		}
		#endregion Methods

		#region Data

		private enum PdmIdType : UInt16
		{
			VCTCXO_ADJ = 0,
			TxAgcAdjust = 2,
			TrkLoAdjust = 4,

		}

		private UInt16 txGain;

		#endregion
	}
}
