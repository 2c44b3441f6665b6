/*
 * Sets the GSM linear PA range for one slot. Build accepts only the two GSM mode IDs, then sends a
 * zero word, the slot number and the PA range as UInt16 values.
 */
using System;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;

	/// <summary>
	/// A test command class.
	/// </summary>
	public class SetGsmLinearPaRange : RfCommand
	{
		#region Constructors

		public SetGsmLinearPaRange()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_GSM_LINEAR_PA_RANGE;
		}

		#endregion

		#region Properties
		[TestCommandInput, TestCommandOutput]
		public UInt16 SlotNumber { get; set; }
		[TestCommandInput, TestCommandOutput]
		public UInt16 PaRange { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			// The mode check comes first, so a non-GSM mode throws BadMode before any bytes are
			// added.
			if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM && RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2)
			{
     			throw new TestCommandException(TestCommandResponseCode.BadMode, this, "", TraceEventType.Critical);
			}

			SendDataBytes.Add(((UInt16)0));
			SendDataBytes.Add(SlotNumber);
			SendDataBytes.Add(PaRange);
			return 0;
		}

		#endregion Methods
	}
}
