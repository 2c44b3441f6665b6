/*
 * Builds a WLAN transmit command in which many settings are fixed rather than taken from the
 * caller. When TxMode is Off, Build sends only the PHY id plus stop-transmit and need-report, each
 * set to 1, and no PARM_TXMODE. Otherwise it queues the caller's frequency, chain, mode,
 * bandwidth, antenna, packet, pattern, power-mode, station and PARM_RATE values. Guard interval,
 * duty cycle, gain, DAC and PA sweep parameters, the Wi-Fi standard and NSS are fixed. TxPower is
 * doubled and rounded into half units before sending, and the reply is expected as a basic
 * response.
 */
using System;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;
namespace QualcommCommands
{
	public class WlanTlv2TxCommand_2 : WlanTlv2
	{
		/// <summary>
		/// Implicit numbering gives Sine = 1, Frame = 2, TX99 = 3 and TX100 = 4, then jumps to
		/// CWTONE = 7 and CLPCPKT = 8.
		/// </summary>
		public enum TxModeType : byte
		{
			Off = 0,
			Sine,
			Frame,
			TX99,
			TX100,
			CWTONE = 7,
			CLPCPKT
		}

		/// <summary>
		/// Numbered 0 through 5 in order and sent as PARM_TPCM.
		/// </summary>
		public enum TxPowerControlModeType : byte
		{
			TPC_TX_PWR = 0,
			TPC_FORCED_GAIN,
			TPC_TGT_PWR,
			TPC_TX_FORCED_GAIN,
			TPC_FORCED_GAINIDX,
			TPC_FORCED_TGTPWR
		}

		/// <summary>
		/// With implicit numbering, TxChain1 is 2 and the combined value is 3, so the three values
		/// form a two-bit chain mask.
		/// </summary>
		public enum TxChain : ushort
		{
			TxChain0 = 1,
			TxChain1,
			TxChain0AndTxChain1
		}

		/// <summary>
		/// Numbered 0 to 6 and sent as PARM_TXPATTERN. Raw pattern bytes go separately through
		/// DataPattern as PARM_DATAPATTERN.
		/// </summary>
		public enum TxDataPatternType : ushort
		{
			ZEROES_PATTERN = 0,
			ONES_PATTERN,
			REPEATING_10,
			PN7_PATTERN,
			PN9_PATTERN,
			PN15_PATTERN,
			USER_DEFINED_PATTERN
		}

		[TestCommandInput(Position = 0)]
		public WlanTlv2.PhysicalIdType PhysicalID
		{
			get;
			set;
		}

		[TestCommandInput(Position = 1)]
		public WlanTlv2TxCommand_2.TxModeType TxMode
		{
			get;
			set;
		}

		[TestCommandInput(Position = 2)]
		public ushort? Frequency
		{
			get;
			set;
		}

		[TestCommandInput(Position = 9)]
		public ushort? Frequency2
		{
			get;
			set;
		}

		[TestCommandInput(Position = 27)]
		public WlanTlv2TxCommand_2.TxChain? TxChainPath
		{
			get;
			set;
		}

		[TestCommandInput(Position = 6)]
		public WlanTlv2.WlanModeType? WlanMode
		{
			get;
			set;
		}

		[TestCommandInput(Position = 7)]
		public WlanTlv2.BandwidthType? Bandwidth
		{
			get;
			set;
		}

		[TestCommandInput(Position = 16)]
		public WlanTlv.AntennaType? Antenna
		{
			get;
			set;
		}

		[TestCommandInput(Position = 8)]
		public uint? PacketSize
		{
			get;
			set;
		}

		[TestCommandInput(Position = 10)]
		public ushort? NumberOfTransmitPackets
		{
			get;
			set;
		}

		[TestCommandInput(Position = 11)]
		public WlanTlv2TxCommand_2.TxDataPatternType? TxDataPattern
		{
			get;
			set;
		}

		[TestCommandInput(Position = 12)]
		public WlanTlv2TxCommand_2.TxPowerControlModeType? TxPowerControlMode
		{
			get;
			set;
		}

		[TestCommandInput(Position = 17)]
		public byte? GainIndex
		{
			get;
			set;
		}

		[TestCommandInput(Position = 18)]
		public sbyte? DacGain
		{
			get;
			set;
		}

		[TestCommandInput(Position = 19)]
		public sbyte? DacGainEnd
		{
			get;
			set;
		}

		[TestCommandInput(Position = 20)]
		public sbyte? DacGainStep
		{
			get;
			set;
		}

		[TestCommandInput(Position = 21)]
		public byte? PaConfig
		{
			get;
			set;
		}

		[TestCommandInput(Position = 22)]
		public byte? PaConfigEnd
		{
			get;
			set;
		}

		[TestCommandInput(Position = 23)]
		public byte? PaConfigStep
		{
			get;
			set;
		}

		[TestCommandInput(Position = 31)]
		public double? TxPower
		{
			get;
			set;
		}

		/// <summary>
		/// Not an input. Build fills it from TxPower, and it keeps its last value when TxPower is
		/// null, though nothing is sent for it then.
		/// </summary>
		private ushort? TxPowerX2
		{
			get;
			set;
		}

		[TestCommandInput(Position = 26)]
		public byte[] BSSID
		{
			get;
			set;
		}

		[TestCommandInput(Position = 28)]
		public byte[] TxStationID
		{
			get;
			set;
		}

		[TestCommandInput(Position = 29)]
		public byte[] RxStationID
		{
			get;
			set;
		}

		[TestCommandInput(Position = 12)]
		public WlanDataRateType? DataRate
		{
			get;
			set;
		}

		[TestCommandInput(Position = 12)]
		public byte[] DataPattern
		{
			get;
			set;
		}

		[TestCommandInput(Position = 12)]
		public byte[] GuardInterval
		{
			get;
			set;
		}

		[TestCommandInput(Position = 12)]
		public byte[] RateBitIndex
		{
			get;
			set;
		}

		/// <summary>
		/// A non-nullable byte, so PARM_RATE is queued in every non-Off build, as 0 if it was never
		/// set.
		/// </summary>
		[TestCommandInput(Position = 12)]
		public byte PARM_RATE
		{
			get;
			set;
		}

		/// <summary>
		/// Uses the same command code, signature and basic response as the other transmit builder,
		/// so only the queued parameters differ.
		/// </summary>
		public WlanTlv2TxCommand_2()
		{
			this.SendCommandCode = Tlv2CommandCode.CMD_TX;
			this.SendCommandSignature = 788880175u;
			this.ResponseCommandCode = Tlv2CommandCode.CMD_BASICRSP;
		}

		public override int Build()
		{
			// Clearing first keeps a repeated Build from resending entries queued by a previous
			// call.
			this.SendParameters.Clear();
			this.AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, this.PhysicalID);
			// Off is signalled by stop-transmit and need-report flags instead of a PARM_TXMODE
			// value, and none of the transmit settings are queued.
			if (this.TxMode == TxModeType.Off)
			{
				this.AddParameter(Tlv2Parameter.CodeType.PARM_STOPTX, 1);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_NEEDREPORT, 1);
			}
			else
			{
				this.AddParameter(Tlv2Parameter.CodeType.PARM_TXMODE, this.TxMode);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_FREQ, this.Frequency);
				// The caller's Frequency2 is overwritten, so PARM_FREQ2 always goes out as 0.
				this.Frequency2 = 0;
				this.AddParameter(Tlv2Parameter.CodeType.PARM_FREQ2, this.Frequency2);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_CHAINMASK, this.TxChainPath);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_WLANMODE, this.WlanMode);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_BANDWIDTH, this.Bandwidth);
				// The guard interval is fixed at 2 and passed as an int literal, as are AGG,
				// FLAGS, WIFISTANDARD and NSS. Most other fixed values are cast to byte.
				this.AddParameter(Tlv2Parameter.CodeType.PARM_GI, 2);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_ANTENNA, this.Antenna);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_ENANI, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_SCRAMBLEROFF, (byte)0);
				// AIFSN is 0 here, while the other transmit builder sends 1.
				this.AddParameter(Tlv2Parameter.CodeType.PARM_AIFSN, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_BROADCAST, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_AGG, 1);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_SHORTGUARD, (byte)0);
				// Duty cycle is 10 here, while the other transmit builder sends 100.
				this.AddParameter(Tlv2Parameter.CodeType.PARM_DUTYCYCLE, (byte)10);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_FLAGS, 24);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_IR, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_PKTSZ, this.PacketSize);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_TXNUMPACKETS, this.NumberOfTransmitPackets);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_TXPATTERN, this.TxDataPattern);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_DATAPATTERN, this.DataPattern);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_NPATTERN, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_TPCM, this.TxPowerControlMode);
				// Gain index and the DAC gain and PA config sweep parameters are all sent as byte
				// zeros.
				this.AddParameter(Tlv2Parameter.CodeType.PARM_GAINIDX, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_DACGAIN, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_DACGAINEND, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_DACGAINSTEP, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIG, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIGEND, (byte)0);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_PACONFIGSTEP, (byte)0);
				if (this.DataRate.HasValue)
				{
					this.AddParameter(Tlv2Parameter.CodeType.PARM_RATEBITINDEX, 27);
				}
				this.AddParameter(Tlv2Parameter.CodeType.PARM_BSSID, this.BSSID);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_TXSTATION, this.TxStationID);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_RXSTATION, this.RxStationID);
				if (this.TxPower.HasValue)
				{
					// The power is doubled and rounded to the nearest half unit. For 15.75, 31.5 +
					// 0.5 = 32.0, which stays 32. For 15.7, 31.4 + 0.5 = 31.9, which floors to 31.
					this.TxPowerX2 = (ushort)Math.Floor(this.TxPower.Value * 2.0 + 0.5);
					this.AddParameter(Tlv2Parameter.CodeType.PARM_TXPOWER, this.TxPowerX2);
				}
				// The Wi-Fi standard is fixed at 2 and NSS at 1. PARM_RATE between them comes from
				// the caller's byte.
				this.AddParameter(Tlv2Parameter.CodeType.PARM_WIFISTANDARD, 2);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_RATE, this.PARM_RATE);
				this.AddParameter(Tlv2Parameter.CodeType.PARM_NSS, 1);
			}
			// Reached in both branches. Its return value is ignored, and Build reports 0.
			base.Build();
			return 0;
		}
	}
}
