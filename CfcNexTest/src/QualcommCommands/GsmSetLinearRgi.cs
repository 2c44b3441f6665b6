/*
 * Builds the GSM set-linear-RGI sub-command. Build rejects any mode other than the two GSM mode
 * IDs, then writes a zero word, the slot number, the RGI index and a one-byte modulation type.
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
	public class GsmSetLinearRgi : RfCommand
	{
		#region Constructors

		public GsmSetLinearRgi()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GSM_SET_LINEAR_RGI;
		}

		#endregion

		#region Properties

		[TestCommandInput]
		public UInt16 SlotNumber { get; set; }
		[TestCommandInput]
		public UInt16 RgiIndex { get; set; }
		[TestCommandInput]
		public GsmSetLinearRgiModulationType ModulationType { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			// The check runs before anything is added to SendDataBytes, so a wrong mode throws
			// BadMode with nothing appended.
			if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM && RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2)
			{
				throw new TestCommandException(TestCommandResponseCode.BadMode, this, "", TraceEventType.Critical);
			}

			SendDataBytes.Add(((UInt16)0));
			SendDataBytes.Add(SlotNumber);
			SendDataBytes.Add(RgiIndex);

			SendDataBytes.Add(((Byte)this.ModulationType));

			return 0;
		}
		#endregion Methods
		/// <summary>
		/// Sent as the single byte cast in Build, so 8PSK goes out as 0 and GMSK as 1.
		/// </summary>
		public enum GsmSetLinearRgiModulationType : byte
		{
			_8PSK = 0,
			GMSK = 1,
		}
	}
}
