/*
 * Collects EnvDC sweep segments in two parallel lists, each segment a step duration plus an EnvDC
 * value. Build sends them as interleaved pairs after a byte-length word and a zero word.
 * AddDataSegment appends to both lists together, which keeps them the same length, and
 * ParseResponseData reads back a success or failure code. The RF mode comes from the current
 * receive path, not from a settable value.
 */
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;


	/// <summary>
	/// A test command class.
	/// </summary>
	public class GsmTxEnvDcCsSweep : RfCommand
	{
		#region Constructors

		public GsmTxEnvDcCsSweep()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GSM_TX_ENVDC_CS_SWEEP;
			StepDuration = new List<ushort>();
			EnvDcValSetting = new List<ushort>();
		}

		#endregion

		#region Properties
		[TestCommandInput]
		public List<ushort> StepDuration { get; internal set; }
		[TestCommandInput]
		public List<ushort> EnvDcValSetting { get; internal set; }
		[TestCommandOutput]
		public GsmTxEnvDcCsSweepErrorCodeErrorCode ErrorCode { get; internal set; }
		/// <summary>
		/// The RF mode (0...n)
		/// </summary>
		protected override FTM_Mode_Id_Enum RfModeId
		{
			// SimultaneousVoice maps to the GSM C2 mode ID; every other path maps to the extended
			// C mode ID.
			get
			{
				// Return extended C band for everything except for simultaneous voice... 
				if (CurrentRxPath == RxPath.SimultaneousVoice)
				{
					return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
				}
				else
				{
					return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
				}
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			// Both lists must be non-null before they are counted; either being null throws a
			// critical setup exception.
			if (StepDuration == null || EnvDcValSetting == null)
			{
				throw new TestCommandException(TestCommandErrorCode.GsmTxEnvDcCsSweepSetupErrorBecauseOneSendListIsNull, this, "", TraceEventType.Critical);
			}

			int segmentCount = StepDuration.Count;

			if (StepDuration.Count != segmentCount || EnvDcValSetting.Count != segmentCount)
			{
				throw new TestCommandException(TestCommandErrorCode.GsmTxEnvDcCsSweepSetupErrorBecauseMismatchInNumberOfElementsInSendLists, this, "", TraceEventType.Critical);
			}

			// Each segment is two ushorts of two bytes each, so this is the payload length in
			// bytes: three segments give 3 * 4 = 12.
			SendDataBytes.Add((ushort)(StepDuration.Count * 4));
			SendDataBytes.Add((ushort)0);

			for (int i = 0; i < segmentCount; i++)
			{
				SendDataBytes.Add(StepDuration[i]);
				SendDataBytes.Add(EnvDcValSetting[i]);
			}

			return 0;
		}

		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			// The status sits at byte offset 10 of the response; it is read as a 16-bit value and
			// cast to the byte-based enum.
			ErrorCode = (GsmTxEnvDcCsSweepErrorCodeErrorCode)ReceivedDataBytes.ToUInt16(10);
		}

		public void AddDataSegment(ushort duration, ushort EnvDcSetting)
		{
			StepDuration.Add(duration);
			EnvDcValSetting.Add(EnvDcSetting);
		}

		public enum GsmTxEnvDcCsSweepErrorCodeErrorCode : byte
		{
			SUCCESS = 0,
			FAILURE = 1
		}
		#endregion Methods
	}
}
