using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Set the transmit parameters required before turning on continous waveform
    /// </summary>
	public class WlanSetTxFrame : WLAN
	{
	    /// <summary>
	    /// Each member's value is the rate index sent to the device, so inserting or reordering
	    /// members changes which rate is requested.
	    /// </summary>
	    public enum DataRateType:uint
        {	
            _80211b_Long_1Mbps = 0,
	        _80211b_Long_2Mbps = 1,
	        _80211b_Long_5p5Mbps = 2,
	        _80211b_Long_11Mbps = 3,
	        _80211b_Short_2Mbps = 4,
	        _80211b_Short_5p5Mbps = 5,
	        _80211b_Short_11Mbps = 6,
	        _80211g_6Mbps = 7,
	        _80211g_9Mbps = 8,
	        _80211g_12Mbps = 9,
	        _80211g_18Mbps = 10,
	        _80211g_24Mbps = 11,
	        _80211g_36Mbps = 12,
	        _80211g_48Mbps = 13,
	        _80211g_54Mbps = 14,
	        _80211a_6Mbps = 15,
	        _80211a_9Mbps = 16,
	        _80211a_12Mbps = 17,
	        _80211a_18Mbps = 18,
	        _80211a_24Mbps = 19,
	        _80211a_36Mbps = 20,
	        _80211a_48Mbps = 21,
	        _80211a_54Mbps = 22,
	        _80211n_MCS0_6p5Mbps = 23,
	        _80211n_MCS1_13Mbps = 24,
	        _80211n_MCS2_19p5Mbps = 25,
	        _80211n_MCS3_26Mbps = 26,
	        _80211n_MCS4_39Mbps = 27,
	        _80211n_MCS5_52Mbps = 28,
	        _80211n_MCS6_58p5Mbps = 29,
	        _80211n_MCS7_65Mbps = 30,
	        _80211n_MCS0_MM_SG_7p2Mbps = 31,
	        _80211n_MCS1_MM_SG_14p4Mbps = 32,
	        _80211n_MCS2_MM_SG_21p7Mbps = 33,
	        _80211n_MCS3_MM_SG_28p9Mbps = 34,
	        _80211n_MCS4_MM_SG_43p3Mbps = 35,
	        _80211n_MCS5_MM_SG_57p8Mbps = 36,
	        _80211n_MCS6_MM_SG_65Mbps = 37,
	        _80211n_MCS7_MM_SG_72p2Mbps = 38
        }

        /// <summary>
        /// Values 0 to 3 are sent as they are, matching the comment in Build.
        /// </summary>
        public enum PayloadDataType:uint
        {
            None = 0,
            FillByte,
            Random,
            Ramp,
        }

        [TestCommandInput]
	    uint testPackets { get; set; }
        [TestCommandInput]
        uint interFrameSpace { get; set; }
        /// <summary>'Data rate in each PPDU preamble'</summary>
        [TestCommandInput]
        public DataRateType DataRate { get; set; }
        [TestCommandInput]
        PayloadDataType PayloadType { get; set; }
        [TestCommandInput]
        ushort payloadLength { get; set; }
        [TestCommandInput]
        byte fillByte { get; set; }
        [TestCommandInput]
        byte autoSeqNum { get; set; }
        [TestCommandInput]
        List<ushort> macAddr { get; set; }
        [TestCommandInput]
        byte txScramblerSeed { get; set; }
        [TestCommandInput]
        testcommandsharp.OnOff FcsCalculated { get; set; }
        [TestCommandInput]
        public uint Preamble { get; set; }                //0 for Long preamble, 1 for short preamble (New)
        
		/// <summary>
		/// The fixed fields add up to 44 bytes: packets 4, spacing 4, rate 4, payload type 4,
		/// length 2, fill 1, sequence 1, address list 9 × 2 = 18, seed 1, FCS 1, preamble 4. So
		/// PttMessageLength is 8 + 44 = 52.
		/// </summary>
		public WlanSetTxFrame()
			:base()
		{
		    	
            CommandLength = 66;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12417;
            PttMessageLength = 52;

            // With the private properties left at these defaults, callers of this class only
            // choose DataRate and Preamble.
            testPackets = 0;
            interFrameSpace = 20;
            PayloadType = PayloadDataType.Random;
            payloadLength = 1000;
            fillByte= 0xA5;
            autoSeqNum = 0x01;
            /*randomly picked mac addr*/
            macAddr = new List<ushort>{0x2222,0x5555,0x3333,0x2222,0x4444,0x3333,0x2222,0xAAAA,0x3333};
            txScramblerSeed = 0;
            FcsCalculated = testcommandsharp.OnOff.On;
            // uint.MaxValue marks the preamble as not chosen yet, so Build refuses to send until a
            // caller sets it.
            Preamble = uint.MaxValue;
        }

		/// <summary>
		/// The field order and widths below make up the wire layout, so none may be reordered or
		/// retyped.
		/// </summary>
		public override int Build()
		{
            // Rejects an unset preamble instead of sending the marker value to the device.
            if (Preamble == uint.MaxValue)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.FtmWlanCommandParameterNotSet, this, "Preamble Parameter not set before sending WlanSetTxFrame command", System.Diagnostics.TraceEventType.Error);
            }

			SendDataBytes.Add(testPackets);               
            SendDataBytes.Add(interFrameSpace);           
            SendDataBytes.Add((uint)DataRate);			          
            /*Payload Data Type (0->No Data, 1->FillByte 2->Random, 3->Ramp)*/
            SendDataBytes.Add((uint)PayloadType);
            SendDataBytes.Add(payloadLength);
            SendDataBytes.Add(fillByte);			
            SendDataBytes.Add(autoSeqNum);      
            SendDataBytes.AddRange(macAddr.ToArray());
            SendDataBytes.Add(txScramblerSeed);
            SendDataBytes.Add((byte)FcsCalculated);
            SendDataBytes.Add(Preamble);                
            /*command params not handled for FTM tx continous waveform*/
			return 0;
		}
	}

    /// <summary>
    /// The payload is chain 4 + RF gain 2 + digital gain 2 = 8 bytes, so PttMessageLength is 16.
    /// </summary>
    public class WlanSetTxRfWaveformGain : WLAN
    {
        [TestCommandInput]
        uint txChainSelect { get; set; }
        [TestCommandInput]
        public ushort rfGain { get; set; }
        [TestCommandInput]
        public ushort digitalGain { get; set; }

        public WlanSetTxRfWaveformGain()
            : base()
        {
            CommandLength = 30;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12407;
            PttMessageLength = 16;
            txChainSelect = 0;
            // ushort.MaxValue marks the gain as not set, so 65535 itself can never be sent for
            // either gain.
            rfGain = ushort.MaxValue;
            digitalGain = ushort.MaxValue;
        }

        /// <summary>
        /// Both gains must be set explicitly before the message is built.
        /// </summary>
        public override int Build()
        {
            if (rfGain == ushort.MaxValue)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.FtmWlanCommandParameterNotSet, this, "RF Gain Parameter not set before sending WlanSetTxFrame command", System.Diagnostics.TraceEventType.Error);
            }

            if (digitalGain == ushort.MaxValue)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.FtmWlanCommandParameterNotSet, this, "Ditial Gain Parameter not set before sending WlanSetTxFrame command", System.Diagnostics.TraceEventType.Error);
            }
            SendDataBytes.Add(txChainSelect);
            SendDataBytes.Add(rfGain);
            SendDataBytes.Add(digitalGain);

            return 0;
        }
    }

    /// <summary>
    /// Start the Test Mode waveform based on the values set in the payload
    /// </summary>
    public class WlanSetTxWaveform : WLAN
    {
        /// <summary>
        /// This limit fixes the message size: 500 I/Q pairs × 4 bytes = 2000 bytes, plus count 2,
        /// Clk80 1 and pad 1 = 2004, and 8 + 2004 = 2012.
        /// </summary>
        public const int MAX_TEST_WAVEFORM_SAMPLES = 500;

        /// <summary>The number of I and Q samples
        /// *No greater than MAX_TEST_WAVEFORM_SAMPLES. Will throw if greater</summary>
        [TestCommandInput]
        public ushort NumberOfSamples { get; set; }

        /// <summary>
        /// 80 MHz clock flag sent with the waveform
        /// </summary>
        [TestCommandInput]
        public byte Clk80 { get; set; }

        /// <summary>
        /// Amplitude of waveform
        /// </summary>
        [TestCommandInput]
        public sbyte Amplitude { get; set; }


        /// <summary>
        /// OFDM tone number of waveform
        /// </summary>
        [TestCommandInput]
        public int OfdmToneNumber { get; set; }

        public WlanSetTxWaveform()
            : base()
        {
            /*Packet Size to fit the max 500 samples*/
            CommandLength = 2026;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12401;
            PttMessageLength = 2012;
            Clk80 = 1;
        }

        /// <summary>
        /// Throws before adding anything when the count is over the limit, so a partly built
        /// message is never left behind.
        /// </summary>
        public override int Build()
        {
            if (NumberOfSamples > MAX_TEST_WAVEFORM_SAMPLES)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.InvalidParameterSentForCommand, this, string.Format("NumberOfSamples is set to a value of {0} but NumberOfSamples maximum value is {1}.", NumberOfSamples, MAX_TEST_WAVEFORM_SAMPLES), System.Diagnostics.TraceEventType.Critical);
            }

            /*generate cosine and sin wave and fill it up 
             * I + j.Q 
             * phi = 2*PI*f/T, A.cos(phi)+jA.sin(phi), f = Ofdm Tone Number
             * */

            for (int i = 0; i < NumberOfSamples; i++)
            {
                // The sample angle is 2π·i·tone/256, so the waveform repeats every 256/tone
                // samples. For tone 1 and i = 64, cos is 0 and sin is 1, so Q is about Amplitude.
                // The +0.5 and floor round to the nearest integer, sent as a signed 16-bit value.
                ushort iValue = (ushort)(short)Math.Floor(Amplitude * Math.Cos(2 * Math.PI * i * OfdmToneNumber / (256)) + 0.5);
                ushort qValue = (ushort)(short)Math.Floor(Amplitude * Math.Sin(2 * Math.PI * i * OfdmToneNumber / (256)) + 0.5);
                SendDataBytes.Add(iValue);
                SendDataBytes.Add(qValue);
                 
                /*after i = 256 samples will just start replaying current waveform because we started i from 0*/
            }
            /*pad with 0 out to match packet size*/
            for (int i = 0; i < MAX_TEST_WAVEFORM_SAMPLES-NumberOfSamples; i++)
            {
                // Each 4-byte zero takes the place of one missing I/Q pair, so the sample area is
                // always 2000 bytes. With 100 samples, 400 zeros are added.
                SendDataBytes.Add((uint)0);
            }

            // The count, clock flag and pad byte follow the full 500-pair area, so they always sit
            // at the same offsets whatever NumberOfSamples is.
            SendDataBytes.Add(NumberOfSamples);
            SendDataBytes.Add(Clk80);
            SendDataBytes.Add((byte)0);

            return 0;
        }
    }


    /// <summary>
    /// The payload is start/stop 1 + calc 1 + power 2 = 4 bytes, so PttMessageLength is 12.
    /// </summary>
    public class WlanTxPacketTransmissionStartStop : WLAN
	{
		/// <summary>
        /// start or stop the tx of packets 
		/// </summary>
		[TestCommandInput]
		public testcommandsharp.StartStop PacketTransmission { get; set; }


		/// <summary>
        /// PacketTransmission -> Start transmitting packets or not. (1 -> start, 0- stop)
        /// </summary>
		public WlanTxPacketTransmissionStartStop()
			:base()
        {
            CommandLength = 26;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12418;
			
			PttMessageLength = 12;
		}


		public override int Build()
		{
            // PacketTransmission is sent as a single byte, so its enum values must fit in a byte.
            SendDataBytes.Add((byte)PacketTransmission);	// 0 - Stop, 1 - Start  
            SendDataBytes.Add((byte)0);                     // Default to Perform Calc
            SendDataBytes.Add((ushort)0);                   // desired Power - NA
            
            /*there are other parameters that should be set too but for IST purpose they are not needed*/
            return 0;
        }
    }


    /// <summary>
	/// Set the target TX power
	/// </summary>
	public class WlanSetTxTargetPower : WLAN
	{
		/// <summary>The target TX power to be set. Units of dBm.</summary>
		[TestCommandInput]
		public double TargetTxPower { get; set; }
		
		public WlanSetTxTargetPower()
			:base()
        {
            CommandLength = 26;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12453;
            PttMessageLength = 12;
			TargetTxPower = double.NaN;			
		}

		/// <summary>
		/// NaN marks the power as not set, and Build throws rather than sending it.
		/// </summary>
		public override int Build()
		{
            if (double.IsNaN(TargetTxPower))
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.FtmWlanCommandParameterNotSet, this, "Tx Target Power Parameter not set before sending WlanSetTxTargetPower command", System.Diagnostics.TraceEventType.Critical);
            }

            // The power goes out in hundredths of a dBm as a uint. For example, 15.5 dBm is sent
            // as 1550, and any fraction beyond two decimals is truncated.
            SendDataBytes.Add((uint)(TargetTxPower * 100));

            return 0;
        }
    }

    /// <summary>
    /// The payload is one 4-byte uint, so PttMessageLength is 12.
    /// </summary>
    public class WlanPowerControlMode : WLAN
    {

        /// <summary>
        /// 0 and 1 are the values sent to the device.
        /// </summary>
        public enum PowerControlModeType:uint
        {
            OpenLoop        = 0,
            ClosedLoop      = 1,
        }

        [TestCommandInput]
        public PowerControlModeType PowerControlMode { get; set; }

        public WlanPowerControlMode()
            : base()
        {
            CommandLength = 26;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 13001;
            PttMessageLength = 12;
            PowerControlMode = PowerControlModeType.ClosedLoop;
        }

        public override int Build()
        {
            SendDataBytes.Add((uint)PowerControlMode);
            return 0;
        }
    }

    public class WlanStartTxContinousWaveform : WLAN
    {
        /// <summary>
        /// There is no payload, only the 8-byte base message, and the command is sent as given by
        /// the base class. The TX frame and gain parameters are set by the commands above.
        /// </summary>
        public WlanStartTxContinousWaveform()
			:base()
		{
            CommandLength = 22;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12404;
			PttMessageLength = 8;
		}
	}


    public class WlanStopTxContinousWaveform : WLAN
    {
        /// <summary>
        /// Uses the same empty 8-byte message as the start command, with its own message ID.
        /// </summary>
        public WlanStopTxContinousWaveform()
            : base()
        {
            CommandLength = 22;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12405;
            PttMessageLength = 8;
        }
    }

    /// <summary>
    /// Disable digital pre-distortion
    /// </summary>
    public class WlanDisableDPD : WLAN
    {
        [TestCommandInput]
        ushort PreDistortion { get; set; }
        [TestCommandInput]
        ushort PreDistortionData { get; set; }
        [TestCommandInput]
        uint payloadType { get; set; }

        /// <summary>
        /// The payload is 2 + 2 + 4 = 8 bytes, so PttMessageLength is 16.
        /// </summary>
        public WlanDisableDPD()
            : base()
        {
            CommandLength = 30;
            CommandType = FTMCmdType.WlanPttMessage;
            PttMessageID = 12352;
            PttMessageLength = 16;

            // These fixed values are what this command sends. The properties are private, so
            // callers cannot change them.
            PreDistortion = 32768;
            PreDistortionData = 0xFB01;
            payloadType = 0;
        }


        public override int Build()
        {
            SendDataBytes.Add(PreDistortion);
            SendDataBytes.Add(PreDistortionData);
            SendDataBytes.Add(payloadType);

            return 0;
        }
    }

}
