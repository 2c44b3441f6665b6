/*
 * Defines RF test commands as subclasses of RfCommand, one per FTM subcommand, with each
 * constructor storing its subcommand ID in RfSubCommand. Build appends the request payload to
 * SendDataBytes, and ParseResponseData reads results from ReceivedDataBytes at fixed byte offsets,
 * mostly starting at index 6. Several AddHeader overrides briefly change the shared CurrentRxPath
 * so the base header is built for another receive path, then restore or reassign it. Commands that
 * override RfModeId always use the RF-common mode ID. Some of them use 255 as an "unset" value and
 * refuse to build until the caller replaces it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;


namespace QualcommCommands
{
	/// <summary>
	/// Sends a PA range as one ushort payload value, using the main-path header when diversity is
	/// current.
	/// </summary>
	public class SetPaRange : RfCommand
	{
		[TestCommandInput]
		public ushort PaRange { get; set; }

		public SetPaRange()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_PA_RANGE;
		}

		protected override void AddHeader()
		{
			// The header is built as if on Main, then Diversity is restored so that later commands
			// still see the diversity path.
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main;
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
			{ base.AddHeader(); }
		}

		public override int Build()
		{
			SendDataBytes.Add(PaRange);

			return 0;
		}
	}

	public class SetSecondaryChain : RfCommand
	{
		/// <summary>
		/// OFS and SimultaneousVoice share the value 2, so comparisons and switches cannot tell
		/// them apart. SimultaneousVoiceForCall (99) is never sent as is, because Build maps it to
		/// 0.
		/// </summary>
		public enum SecondaryChainModeType : ushort
		{
			Disabled = 0,
			Diversity = 1,
			OFS = 2,
			SimultaneousVoice = 2,
			SimultaneousVoiceDiversity = 3,
			SimultaneousVoiceForCall = 99
		}

		[TestCommandInput]
		public SecondaryChainModeType SecondaryChainMode { get; set; }

		/// <summary>
		/// Static, so the value is shared by every instance, and it changes how the CDMA
		/// simultaneous-voice-diversity branches of AddHeader choose the header path.
		/// </summary>
		public static bool EnforceC3SecondaryChainMode { get; set; }

		/// <summary>
		/// The getter maps the mode to a receive path and falls back to Main for an unmatched mode.
		/// The setter leaves the mode unchanged for any path it does not list, such as
		/// MainAndDiversity.
		/// </summary>
		public RxPath Path
		{
			get
			{
				if (SecondaryChainMode == SecondaryChainModeType.Disabled)
					return RxPath.Main;
				if (SecondaryChainMode == SecondaryChainModeType.Diversity)
					return RxPath.Diversity;
				if (SecondaryChainMode == SecondaryChainModeType.OFS || SecondaryChainMode == SecondaryChainModeType.OFS)
					return RxPath.SimultaneousVoice;
				if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceForCall)
					return RxPath.SimultaneousVoiceForCall;
				if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceDiversity)
					return RxPath.SimultaneousVoiceDiversity;
				else
					return RxPath.Main;
			}
			set
			{
				if (value == RxPath.Main)
					SecondaryChainMode = SecondaryChainModeType.Disabled;
				else if (value == RxPath.Diversity)
					SecondaryChainMode = SecondaryChainModeType.Diversity;
				else if (value == RxPath.SimultaneousVoice)
					SecondaryChainMode = SecondaryChainModeType.OFS;
				else if (value == RxPath.SimultaneousVoiceForCall)
					SecondaryChainMode = SecondaryChainModeType.SimultaneousVoiceForCall;
				else if (value == RxPath.SimultaneousVoiceDiversity)
					SecondaryChainMode = SecondaryChainModeType.SimultaneousVoiceDiversity;
			}
		}

		public SetSecondaryChain()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_SECONDARY_CHAIN;
			// The response's subsystem command code is not checked for this command.
			CheckResponseSubsystemCommandCode = false;
		}

		/// <summary>
		/// Branches are tested in order and the first match wins. Technology is found by substring
		/// in the mode's enum name, so a name such as PHONE_MODE_CDMA_800 matches "_CDMA", while a
		/// name containing only "_WCDMA" does not, because a W sits between the underscore and
		/// CDMA.
		/// </summary>
		protected override void AddHeader()
		{
			//special APIs for CDMA to enable secondary chain based on secondary chain mode
			if (CurrentRfMode.ToString().Contains("_CDMA") && SecondaryChainMode == SecondaryChainModeType.Diversity)
			{
				// CDMA diversity builds the header on the diversity path and leaves CurrentRxPath
				// there.
				CurrentRxPath = RxPath.Diversity;
				base.AddHeader();
			}
			else if (CurrentRxPath == RxPath.SimultaneousVoice)
			{
				// Simultaneous voice builds the header on Main, then restores SimultaneousVoice.
				CurrentRxPath = RxPath.Main;
				base.AddHeader();
				CurrentRxPath = RxPath.SimultaneousVoice;
			}
			else if (CurrentRfMode.ToString().Contains("_CDMA") && SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceDiversity)
			{
				// The static flag decides whether the header uses the SV-diversity path or Main.
				// Either way, CurrentRxPath ends as SimultaneousVoiceDiversity.
				if (EnforceC3SecondaryChainMode)
				{
					CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
				}
				else
					CurrentRxPath = RxPath.Main;

				base.AddHeader();
				CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
			}
			else if (CurrentRfMode.ToString().Contains("_CDMA") && EnforceC3SecondaryChainMode == true && CurrentRxPath == RxPath.SimultaneousVoiceDiversity)
			{
				base.AddHeader();
			}
			else if (CurrentRxPath == RxPath.SimultaneousVoiceForCall)
			{
				CurrentRxPath = RxPath.SimultaneousVoiceForCall;
				base.AddHeader();
			}
			else if (CurrentRfMode.ToString().Contains("_WCDMA") || CurrentRfMode.ToString().Contains("_LTE"))
			{
				//special APIs for WCDMA & LTE to send the command on diversity link always
				CurrentRxPath = RxPath.Diversity;
				base.AddHeader();
				// Afterwards the path is set to Main, not to whatever it was before.
				// ParseResponseData later sets it again from the requested mode.
				CurrentRxPath = RxPath.Main;
			}
			else
			{
				//any other tech. like GW, GL etc.
				CurrentRxPath = RxPath.Main;
				base.AddHeader();
			}
		}


		/// <summary>
		/// Wire values are mapped as follows: SimultaneousVoiceForCall (99) is sent as 0,
		/// SimultaneousVoiceDiversity (3) is sent as 1, and every other mode is sent as its own
		/// value. For example, Diversity is sent as 1, the same wire value as
		/// SimultaneousVoiceDiversity.
		/// </summary>
		public override int Build()
		{
			if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceForCall)
				SendDataBytes.Add((UInt16)0);
			else if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceDiversity)
				SendDataBytes.Add((UInt16)1);
			else
				SendDataBytes.Add((UInt16)SecondaryChainMode);

			return 0;
		}

		/// <summary>
		/// Records the path that the requested mode implies, so the next command's header uses it.
		/// Because OFS equals SimultaneousVoice, either one yields RxPath.SimultaneousVoice, and an
		/// unmatched mode leaves CurrentRxPath as it is.
		/// </summary>
		protected override void ParseResponseData()
		{

			if (SecondaryChainMode == SecondaryChainModeType.Disabled)
				CurrentRxPath = RxPath.Main;
			else if (SecondaryChainMode == SecondaryChainModeType.Diversity)
				CurrentRxPath = RxPath.Diversity;
			else if (SecondaryChainMode == SecondaryChainModeType.OFS)
				CurrentRxPath = RxPath.SimultaneousVoice;
			else if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceForCall)
				CurrentRxPath = RxPath.SimultaneousVoiceForCall;
			else if (SecondaryChainMode == SecondaryChainModeType.SimultaneousVoiceDiversity)
				CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
		}
	}

	/// <summary>
	/// Sends the ADC channel followed by a zero word, then reads back one unsigned 16-bit value.
	/// </summary>
	public class GetAdc : RfCommand
	{
		[TestCommandInput]
		public ushort AdcChannel { get; set; }

		public ushort AdcValue { get; internal set; }

		public GetAdc()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_ADC_VAL;
		}

		public override int Build()
		{
			SendDataBytes.Add(AdcChannel);
			SendDataBytes.Add((UInt16)0);

			return 0;
		}

		protected override void ParseResponseData()
		{
			// The value's position depends on the mode: offset 6 for LTE and offset 8 for every
			// other mode.
			if (RfModeId == FTM_Mode_Id_Enum.FTM_MODE_ID_LTE)
				AdcValue = ReceivedDataBytes.ToUInt16(6);
			else
				AdcValue = ReceivedDataBytes.ToUInt16(8);
		}
	}

	/// <summary>
	/// Sends a channel word and a zero word, then reads a signed 16-bit AGC value at offset 6.
	/// </summary>
	public class GetRxAgc : RfCommand
	{
		ushort AgcChannel { get; set; }

		public short AgcValue { get; internal set; }

		public GetRxAgc()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_RX_AGC;
		}

		public override int Build()
		{
			SendDataBytes.Add(AgcChannel);
			SendDataBytes.Add((ushort)0);

			return 0;
		}

		protected override void ParseResponseData()
		{
			AgcValue = ReceivedDataBytes.ToInt16(6);
		}
	}

	/// <summary>
	/// Sends a single zero byte and reads the lock status from response byte 6.
	/// </summary>
	public class GetSynthesizerLockState : RfCommand
	{
		public Byte Status { get; internal set; }

		public GetSynthesizerLockState()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_SYNTH_STATE;
		}

		public override int Build()
		{
			SendDataBytes.Add((byte)0);

			return 0;
		}

		protected override void ParseResponseData()
		{
			Status = ReceivedDataBytes[6];
		}
	}

	public class SetLnaOffset : RfCommand
	{
		public RxActionType LnaOffsetIndex { get; set; }
		public Int16 OffsetValue { get; set; }

		public SetLnaOffset()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_LNA_OFFSET;
		}

		public override int Build()
		{
			// The enum is cast to byte first, so only its low eight bits survive. They are then
			// widened back and sent as a 16-bit value, followed by the signed offset.
			SendDataBytes.Add((ushort)(byte)LnaOffsetIndex);
			SendDataBytes.Add(OffsetValue);
			return 0;
		}
	}

	/// <summary>
	/// Sends three zero placeholder bytes and reads I, Q and transconductance from consecutive
	/// response bytes 6, 7 and 8.
	/// </summary>
	public class GetIm2 : RfCommand
	{
		public byte Ivalue { get; internal set; }
		public byte Qvalue { get; internal set; }
		public byte TransconductanceValue { get; internal set; }

		public GetIm2()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_CDMA_IM2;
		}

		public override int Build()
		{
			SendDataBytes.Add((byte)0);
			SendDataBytes.Add((byte)0);
			SendDataBytes.Add((byte)0);
			return 0;
		}

		protected override void ParseResponseData()
		{
			Ivalue = ReceivedDataBytes[6];
			Qvalue = ReceivedDataBytes[7];
			TransconductanceValue = ReceivedDataBytes[8];
		}

	}

	/// <summary>
	/// Uses the same layout as GetIm2 plus a signed 16-bit placeholder. The suppression value is
	/// read at offset 9, right after the three single bytes.
	/// </summary>
	public class GetIm2WithSuppression : RfCommand
	{
		public byte Ivalue { get; internal set; }
		public byte Qvalue { get; internal set; }
		public byte TransconductanceValue { get; internal set; }
		public short SuppressionValue { get; internal set; }

		public GetIm2WithSuppression()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_CDMA_IM2_WITH_SUPPRESSION;
		}

		public override int Build()
		{
			SendDataBytes.Add((byte)0);
			SendDataBytes.Add((byte)0);
			SendDataBytes.Add((byte)0);
			SendDataBytes.Add((short)0);
			return 0;
		}

		protected override void ParseResponseData()
		{
			Ivalue = ReceivedDataBytes[6];
			Qvalue = ReceivedDataBytes[7];
			TransconductanceValue = ReceivedDataBytes[8];
			SuppressionValue = ReceivedDataBytes.ToInt16(9);
		}

	}

	/// <summary>
	/// Sends one signed 16-bit DVGA offset and parses nothing back.
	/// </summary>
	public class SetDvgaOffset : RfCommand
	{
		public Int16 OffsetValue { get; set; }

		public SetDvgaOffset()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_DVGA_OFFSET;
		}

		public override int Build()
		{
			SendDataBytes.Add(OffsetValue);
			return 0;
		}
	}


	/// <summary>
	/// Sends the expected power and reads the computed signed offset at offset 6.
	/// </summary>
	public class GetDvgaOffset : RfCommand
	{
		public Int16 ExpectedPower { get; set; }
		public Int16 OffsetValue { get; internal set; }

		public GetDvgaOffset()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_DVGA_OFFSET;
		}

		public override int Build()
		{
			SendDataBytes.Add(ExpectedPower);
			return 0;
		}

		protected override void ParseResponseData()
		{
			OffsetValue = ReceivedDataBytes.ToInt16(6);
		}
	}

	/// <summary>
	/// Sends the LNA index, narrowed to eight bits as in SetLnaOffset, and the expected power. The
	/// result is read at offset 8, two bytes later than in GetDvgaOffset.
	/// </summary>
	public class GetLnaOffset : RfCommand
	{
		public RxActionType LnaOffsetIndex { get; set; }
		public Int16 ExpectedPower { get; set; }
		public Int16 OffsetValue { get; internal set; }

		public GetLnaOffset()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_LNA_OFFSET;
		}

		public override int Build()
		{
			SendDataBytes.Add((ushort)(byte)LnaOffsetIndex);
			SendDataBytes.Add(ExpectedPower);
			return 0;
		}

		protected override void ParseResponseData()
		{
			OffsetValue = ReceivedDataBytes.ToInt16(8);
		}
	}

	/// <summary>
	/// The payload layout depends on the mode. Non-LTE modes send step length and then the HDET
	/// count as 16-bit words. LTE sends a zero word, step length, a PDM step byte and the HDET
	/// count as a single byte.
	/// </summary>
	public class ConfigureTxSweep : RfCommand
	{
		[TestCommandInput]
		public UInt16 HdetsToAveragePerStep { get; set; }
		[TestCommandInput]
		public UInt16 StepLength { get; set; }
		public byte PdmStepSize { get; set; }

		public ConfigureTxSweep()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_CONFIGURE_TX_SWEEP_CAL;
		}

		/// <summary>
		/// Like the other sweep commands, the header goes out on Main while diversity is current,
		/// and Diversity is restored afterwards.
		/// </summary>
		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		public override int Build()
		{
			if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_LTE)
			{
				SendDataBytes.Add(StepLength);
				SendDataBytes.Add(HdetsToAveragePerStep);
			}
			else
			{
				// The LTE layout holds the count in one byte, so it is checked before anything is
				// appended. For example, 300 throws, while 255 is sent as 0xFF.
				if (HdetsToAveragePerStep > 255)
					throw new TestCommandException(TestCommandErrorCode.NumberOfHdetsTooBigAndWillCauseCastingError, this, "Number of HDETs to Average per step is too great, casting error would occur", TraceEventType.Error);

				SendDataBytes.Add((UInt16)0);
				SendDataBytes.Add(StepLength);
				SendDataBytes.Add(PdmStepSize);
				SendDataBytes.Add((Byte)HdetsToAveragePerStep);
			}

			return 0;
		}
	}

	/// <summary>
	/// Sends only the PDM step size byte, using the main-path header.
	/// </summary>
	public class ConfigureTxSweepPdmStepSize : RfCommand
	{
		[TestCommandInput]
		public byte PdmStepSize { get; set; }

		public ConfigureTxSweepPdmStepSize()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_SWEEP_STEP_SIZE;
		}

		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		public override int Build()
		{
			SendDataBytes.Add(PdmStepSize);
			return 0;
		}
	}

	/// <summary>
	/// Sends the sweep state as one byte: 0 for Off, 1 for On.
	/// </summary>
	public class TxSweepCal : RfCommand
	{
		public enum StateType : byte
		{
			Off = 0,
			On = 1
		}

		[TestCommandInput]
		public StateType State { get; set; }

		public TxSweepCal()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_TX_SWEEP_CAL;
		}

		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		public override int Build()
		{
			SendDataBytes.Add((byte)State);
			return 0;
		}
	}

	public class GetHdetFromTxSweepCal : RfCommand
	{
		[TestCommandInput]
		public ushort ArrayIndex { get; set; }

		public ushort Hdet { get; internal set; }

		/// <summary>
		/// A true LPM selects the low-power-mode HDET subcommand, and false matches the
		/// parameterless constructor.
		/// </summary>
		public GetHdetFromTxSweepCal(bool LPM)
		{
			if (LPM == false)
				RfSubCommand = FTM_Command_ID_Type._FTM_GET_HDET_FROM_TX_SWEEP_CAL;
			else
				RfSubCommand = FTM_Command_ID_Type._FTM_GET_LPM_HDET_FROM_TX_SWEEP_CAL;
		}

		public GetHdetFromTxSweepCal()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_HDET_FROM_TX_SWEEP_CAL;
		}

		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		public override int Build()
		{
			// The array index is followed by a zero padding word.
			SendDataBytes.Add(ArrayIndex);
			SendDataBytes.Add((ushort)0);

			return 0;
		}

		protected override void ParseResponseData()
		{
			// The HDET reading sits at response offset 8.
			Hdet = ReceivedDataBytes.ToUInt16(8);
		}


		/// <summary>
		/// Runs one Build and Execute per index from startIndex to stopIndex inclusive, so 3..5
		/// gives three calls, and collects Hdet after each call. If stopIndex is below startIndex,
		/// the computed capacity is negative and the List constructor throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public List<int> GetHdets(int startIndex, int stopIndex)
		{

			var Hdets = new List<int>(stopIndex - startIndex + 1);
			int i = 0;
			for (int j = startIndex; j <= stopIndex; j++)
			{
				ArrayIndex = (ushort)j;
				if (i > 0)
				{
					Hdet = (ushort)Hdets[i - 1];
					i++;
				}
				this.Build();
				this.Execute();
				Hdets.Add(Hdet);
			}

			return Hdets;
		}
	}

	/// <summary>
	/// Sends the on/off flag and the desired HDET target as two 16-bit values, using the main-path
	/// header.
	/// </summary>
	public class SetHdetTracking : RfCommand
	{
		public enum HdetOnOff : ushort
		{
			OFF = 0,
			ON = 1
		}

		public HdetOnOff SetHdetOnOff { get; set; }
		public ushort DesiredHdetValue { get; set; }

		/// <summary>
		/// Enables HDET tracking on Qualcomm targets
		/// </summary>
		public SetHdetTracking()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_HDET_TRACKING;
		}

		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		public override int Build()
		{
			this.SendDataBytes.Add((UInt16)SetHdetOnOff);
			SendDataBytes.Add(DesiredHdetValue);

			return 0;
		}
	}

	public class GetAllHdetFromTxSweepCal : RfCommand
	{
		/// <summary>
		/// Public field that is reused across executions and refilled by ParseResponseData.
		/// </summary>
		public System.Collections.Generic.List<byte> HdetValues;

		public GetAllHdetFromTxSweepCal()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_ALL_HDET_FROM_TX_SWEEP_CAL;
			HdetValues = new System.Collections.Generic.List<byte>();
		}

		protected override void AddHeader()
		{
			if (CurrentRxPath == RxPath.Diversity)
			{
				CurrentRxPath = RxPath.Main; // always send on main
				base.AddHeader();
				CurrentRxPath = RxPath.Diversity;
			}
			else
				base.AddHeader();
		}

		/// <summary>
		/// Cleared first so that repeated executions do not accumulate values. Exactly 32 bytes are
		/// copied, from indices 6 through 37.
		/// </summary>
		protected override void ParseResponseData()
		{
			//Hdet Values start at index 6 in the Received data list regardless of the payload length
			HdetValues.Clear();
			for (int i = 6; i < 38; i++)
			{
				HdetValues.Add(ReceivedDataBytes[i]);
			}
		}
	}

	/// <summary>
	/// Reads one unsigned 32-bit C/N value starting at response offset 6.
	/// </summary>
	public class GetCton : RfCommand
	{
		[TestCommandOutput]
		public uint CtonValue { get; internal set; }

		public GetCton()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_CTON;
		}

		protected override void ParseResponseData()
		{
			CtonValue = ReceivedDataBytes.ToUInt32(6);
		}

	}

	public class SecondChainTestCall : RfCommand
	{
		public enum RxChainModeType : byte
		{
			PRIMARY_RX_CHAIN_ONLY = 0,
			SECONDARY_RX_CHAIN_ONLY = 1,
			PRIMARY_AND_SECONDARY_RX_CHAIN = 2,
			SIMULTANEOUS_VOICE = 3
		}

		public RxChainModeType RxChainMode { get; set; }

		public SecondChainTestCall()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SECOND_CHAIN_TEST_CALL;
		}

		/// <summary>
		/// Forces the RF mode to CDMA 800 before building the header, and that mode stays set
		/// afterwards. The chain mode picks the path, and SECONDARY_RX_CHAIN_ONLY falls to the
		/// final else, which selects Diversity.
		/// </summary>
		protected override void AddHeader()
		{
			CurrentRfMode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_800;

			if (RxChainMode == RxChainModeType.PRIMARY_RX_CHAIN_ONLY)
				CurrentRxPath = RxPath.Main;
			else if (RxChainMode == RxChainModeType.SIMULTANEOUS_VOICE)
				CurrentRxPath = RxPath.SimultaneousVoiceForCall;
            else if (RxChainMode == RxChainModeType.PRIMARY_AND_SECONDARY_RX_CHAIN)
                CurrentRxPath = RxPath.MainAndDiversity;
			else
				CurrentRxPath = RxPath.Diversity;

			base.AddHeader();
		}

		public override int Build()
		{
			// Simultaneous voice (3) goes out as 0, the same wire value as PRIMARY_RX_CHAIN_ONLY,
			// and is told apart only by the header path.
			if (RxChainMode == RxChainModeType.SIMULTANEOUS_VOICE)
				SendDataBytes.Add((byte)0);
			else
				SendDataBytes.Add((byte)RxChainMode);

			return 0;
		}

		/// <summary>
		/// PRIMARY_AND_SECONDARY_RX_CHAIN is not matched here, so CurrentRxPath keeps the
		/// MainAndDiversity value set in AddHeader.
		/// </summary>
		protected override void ParseResponseData()
		{
			if (RxChainMode == RxChainModeType.PRIMARY_RX_CHAIN_ONLY)
				CurrentRxPath = RxPath.Main;
			else if (RxChainMode == RxChainModeType.SECONDARY_RX_CHAIN_ONLY)
				CurrentRxPath = RxPath.Diversity;
			else if (RxChainMode == RxChainModeType.SIMULTANEOUS_VOICE)
				CurrentRxPath = RxPath.SimultaneousVoiceForCall;
		}
	}

	/// <summary>
	/// Sends only the DC calibration subcommand, because it adds no payload or parsing of its own.
	/// </summary>
	public class DoDcCal : RfCommand
	{
		public DoDcCal()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_DO_DC_CAL;
		}
	}

	public class SetCalibrationState : RfCommand
	{
		public byte CalState { get; set; }

		public SetCalibrationState()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_SET_CALIBRATION_STATE;

			// 255 marks the state as unset, and Build refuses to run until the caller changes it.
			CalState = 255;
		}

		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
			}
		}

		public override int Build()
		{
			if (CalState == 255)
				throw new TestCommandException(TestCommandErrorCode.CalibrationStateVariableIsNotSet, this, "", TraceEventType.Critical);

			// Two zero words precede the calibration state byte.
			SendDataBytes.Add((ushort)0);
			SendDataBytes.Add((ushort)0);
			SendDataBytes.Add(CalState);

			return 0;
		}
	}

	/// <summary>
	/// Reads or writes one RFFE register. The fixed request and response lengths lead the payload.
	/// </summary>
	public class RffeReadWrite : RfCommand
	{
		public enum ActionType : byte
		{
			Write = 0x00,
			Read = 0x01
		}
		public enum ModeType : byte
		{
			NonExtended = 0x00,
			Extended = 0x01
		}
		public enum SpeedType : byte
		{
			FullSpeed = 0x00,
			HalfSpeed = 0x01
		}

		ushort RequestLength { get; set; }
		ushort ResponseLength { get; set; }
		public ActionType Action { get; set; }
		ushort Subcommand { get; set; }
		public ModeType Mode { get; set; }
		public byte Channel { get; set; }
		public byte SlaveId { get; set; }
		public ushort Address { get; set; }
		public byte WriteData { get; set; }
		public SpeedType Speed { get; set; }
		public byte ReadData { get; set; }

		public RffeReadWrite()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_RFFE_READWRITE;

			RequestLength = 10;
			ResponseLength = 20;
			ReadData = 255;
		}

		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
			}
		}

		public override int Build()
		{
			// Payload order is request length, response length, subcommand, mode, action, channel,
			// slave ID, 16-bit address, write data and speed.
			SendDataBytes.Add(RequestLength);
			SendDataBytes.Add(ResponseLength);
			SendDataBytes.Add(Subcommand);
			SendDataBytes.Add((byte)Mode);
			SendDataBytes.Add((byte)Action);
			SendDataBytes.Add(Channel);
			SendDataBytes.Add(SlaveId);
			SendDataBytes.Add(Address);
			SendDataBytes.Add(WriteData);
			SendDataBytes.Add((byte)Speed);

			// Reset on every build, so a previous read cannot be mistaken for the new one.
			ReadData = 255;

			return 0;
		}

		protected override void ParseResponseData()
		{
			base.ParseResponseData();

			// With RequestLength at 10, a response of fewer than 13 bytes is reported as not
			// implemented on the target. Otherwise the read byte is taken from index 18.
			if (ReceivedDataBytes.Count < RequestLength + 3)
				throw new TestCommandException(TestCommandResponseCode.TestCommandFunctionNotImplementedOnTarget, this, "", TraceEventType.Error);

			ReadData = ReceivedDataBytes[18];
		}
	}

	/// <summary>
	/// Queries up to five RFFE devices' IDs. Device and DeviceType start at 255 and must be set
	/// before Build.
	/// </summary>
	public class GetRffeDeviceInfo : RfCommand
	{
		public FTM_RF_Mode_Enum RfMode { get; set; }
		public byte Device { get; set; }
		public byte DeviceType { get; set; }
		public ushort status { get; set; }
		public ushort[] ManufacturingIds { get; set; }
		public ushort[] ProductIds { get; set; }
		public ushort[] RevisionIds { get; set; }

		public GetRffeDeviceInfo()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_RFFE_DEVICE_INFO;

			Device = 255;
			DeviceType = 255;
		}

		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
			}
		}

		public override int Build()
		{
			if (Device == 255 || DeviceType == 255)
				throw new TestCommandException(TestCommandErrorCode.TestCommandVariablesNotSet, this, "Test Command Variables were not set for this command", TraceEventType.Critical);

			// The RF mode is cast through ushort to byte, so only its low eight bits are sent.
			SendDataBytes.Add((byte)(ushort)RfMode);
			SendDataBytes.Add(Device);
			SendDataBytes.Add(DeviceType);

			return 0;
		}

		/// <summary>
		/// The arrays are reallocated on each parse. Status is at offset 6, and then come three
		/// blocks of five 16-bit IDs at offsets 8, 18 and 28. For example, ManufacturingIds[4] is
		/// read at offset 16 and ProductIds[0] at offset 18.
		/// </summary>
		protected override void ParseResponseData()
		{
			ManufacturingIds = new ushort[5];
			ProductIds = new ushort[5];
			RevisionIds = new ushort[5];

			status = ReceivedDataBytes.ToUInt16(6);

			for (int i = 0; i < 5; i++)
				ManufacturingIds[i] = ReceivedDataBytes.ToUInt16(8+(2*i));

			for (int i = 0; i < 5; i++)
				ProductIds[i] = ReceivedDataBytes.ToUInt16(18+(2*i));

			for (int i = 0; i < 5; i++)
				RevisionIds[i] = ReceivedDataBytes.ToUInt16(28+(2*i));
		}
	}

	/// <summary>
	/// Version 2 selects the devices by TX and RX signal path and RFM device. All five selectors
	/// start at 255 and must be set before Build.
	/// </summary>
	public class GetRffeDeviceInfoV2 : RfCommand
	{
		public FTM_RF_Mode_Enum Rf_mode { get; set; }
		public byte TxSignalPath { get; set; }
		public byte TxRfmDevice { get; set; }
		public byte RxSignalPath { get; set; }
		public byte RxRfmDevice { get; set; }
		public byte RffeDeviceType { get; set; }
		public ushort Status { get; set; }
		public ushort[] MfgId { get; set; }
		public ushort[] PrdId { get; set; }
		public ushort[] RevId { get; set; }

		public GetRffeDeviceInfoV2()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_GET_RFFE_DEVICE_INFO_V2;

			TxSignalPath = 255;
			TxRfmDevice = 255;
			RxSignalPath = 255;
			RxRfmDevice = 255;
			RffeDeviceType = 255;
		}

		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
			}
		}

		public override int Build()
		{
			if (TxSignalPath == 255 || TxRfmDevice == 255 || RxSignalPath == 255 || RxRfmDevice == 255 || RffeDeviceType == 255)
				throw new TestCommandException(TestCommandErrorCode.TestCommandVariablesNotSet, this, "Test Command Variables were not set for this command", TraceEventType.Critical);

			SendDataBytes.Add((byte)(ushort)Rf_mode);
			SendDataBytes.Add(TxSignalPath);
			SendDataBytes.Add(TxRfmDevice);
			SendDataBytes.Add(RxSignalPath);
			SendDataBytes.Add(RxRfmDevice);
			SendDataBytes.Add(RffeDeviceType);

			return 0;
		}

		/// <summary>
		/// Parses the same layout as GetRffeDeviceInfo: status at 6, then five manufacturer,
		/// product and revision IDs at offsets 8, 18 and 28.
		/// </summary>
		protected override void ParseResponseData()
		{
			MfgId = new ushort[5];
			PrdId = new ushort[5];
			RevId = new ushort[5];

			Status = ReceivedDataBytes.ToUInt16(6);

			for (int i = 0; i < 5; i++)
				MfgId[i] = ReceivedDataBytes.ToUInt16(8 + (2 * i));

			for (int i = 0; i < 5; i++)
				PrdId[i] = ReceivedDataBytes.ToUInt16(18 + (2 * i));

			for (int i = 0; i < 5; i++)
				RevId[i] = ReceivedDataBytes.ToUInt16(28 + (2 * i));
		}
	}
}
