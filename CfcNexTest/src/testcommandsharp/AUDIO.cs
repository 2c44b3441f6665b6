/*
 * Builds and parses one audio test command in the P2K group with opcode 0079. The constructor
 * fixes the action, and the caller then sets the input properties it needs. Build writes the
 * action as four hex digits, appends that action's fields in a fixed order, and passes the hex
 * string to the inherited Build overload. When a reply arrives, ParseResponseData reads it back
 * according to the same action: SampleAudio fills ResponseData with signed 16-bit samples, and
 * Calibrate fills the calibration outputs for the chosen calibration action. Tone frequencies and
 * levels build up in AudioToneData through addTone until clearTones empties the list.
 */
namespace testcommandsharp
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using System.Collections.Generic;
    public class AUDIO : testcommandclass
    {
        /// <summary>
        /// Backing field for AudioVolume; its setter keeps the value within 0 to 100.
        /// </summary>
        private byte _AudioVolume;

        /// <summary>
        /// The action is set only here, because AudioAction has a private setter, so one instance
        /// builds one kind of audio command. Mutes start as NotSet, which leaves the optional Rx
        /// mute bytes out of loopback and sampling commands. Calibration outputs start at 0xFF or
        /// int.MinValue, so any result a reply does not fill keeps that value.
        /// </summary>
        public AUDIO(Action action)
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0079";
            this.AudioAction = action;
            this.AudioToneData = new List<ushort>();
            this.AudioRightRxMute = Mute.NotSet;
            this.AudioRightTxMute = Mute.NotSet;
            this.AudioLeftRxMute = Mute.NotSet;
            this.AudioLeftTxMute = Mute.NotSet;
            this.AudioCalibrationDcResistanceDeviceZero = 0xFF;
            this.AudioCalibrationTemperatureDeviceZero = 0xFF;
            this.AudioCalibrationDcResistanceDeviceOne = 0xFF;
            this.AudioCalibrationTemperatureDeviceOne = 0xFF;
            // int.MinValue is stored as a double and stays until a
            // NormalCalibrationWithMoreDataOption reply overwrites it; the Calibrate parse does
            // not reset these two properties.
            this.AudioCalibrationDcResistanceDeviceZeroWithMoreData = -2147483648;
            this.AudioCalibrationDcResistanceDeviceOneWithMoreData = -2147483648;
        }


        /// <summary>
        /// Appends one tone as a frequency followed by a level, so the list holds frequency/level
        /// pairs in order. A level above 32767 is clamped, so 40000 becomes 32767 and is sent as
        /// 7FFF. The frequency is not range-checked.
        /// </summary>
        public void addTone(ushort Frequency, ushort Level)
        {
            if (Level > 32767)
            {
                Level = 32767;
            }
            this.AudioToneData.Add(Frequency);
            this.AudioToneData.Add(Level);
        }

        public void clearTones()
        {
            this.AudioToneData.Clear();
        }

        /// <summary>
        /// Each case appends its fields as fixed-width uppercase hex, two digits per byte field and
        /// four per tone value, so the order here is the command layout. For example,
        /// StartToneGeneration to StereoHeadset, with both Tx mutes unmuted, volume 50 and one tone
        /// of 1000 at level 16000, gives 0001 03 00 00 32 03E8 3E80 without spaces.
        /// StopActiveAudioCommand reaches the default case and sends only its action code, 0000.
        /// </summary>
        public override int Build()
        {
            string Command;

            // The action is written as four hex digits, so Calibrate becomes 0006; Undefined would
            // be FFFF but is rejected in the switch below.
            Command = ((UInt16)this.AudioAction).ToString("X4");

            switch (this.AudioAction)
            {
                case (Action.StartToneGeneration):
                    Command += ((byte)this.AudioOutputPath).ToString("X2");
                    // Mute is a ushort enum, yet X2 is wide enough because its values are 0, 1 and
                    // 0xFF; a NotSet Tx mute goes out as FF.
                    Command += ((UInt16)this.AudioLeftTxMute).ToString("X2");
                    Command += ((UInt16)this.AudioRightTxMute).ToString("X2");
                    // The setter has already clamped volume to 100, so it always fits in two hex
                    // digits.
                    Command += this.AudioVolume.ToString("X2");
                    // Each list entry becomes four hex digits in list order, and no tone count is
                    // written before them.
                    foreach (UInt16 ToneData in this.AudioToneData)
                    {
                        Command += ToneData.ToString("X4");
                    }
                    break;
                case (Action.PlayMediaFile):
                    Command += ((byte)this.AudioOutputPath).ToString("X2");
                    Command += ((UInt16)this.AudioLeftTxMute).ToString("X2");
                    Command += ((UInt16)this.AudioRightTxMute).ToString("X2");
                    Command += this.AudioVolume.ToString("X2");
                    // The file name is converted by the library call in big-endian order, and 0000
                    // is appended after it as a terminating zero value.
                    Command += Conversion.AsciiStringToUnicodeHexString(AudioFileName, ByteOrder.BigEndian) + "0000";
                    break;
                case (Action.StartLoopback):
                    Command += ((byte)this.AudioInputPath).ToString("X2");
                    Command += ((byte)this.AudioOutputPath).ToString("X2");
                    Command += ((UInt16)this.AudioLeftTxMute).ToString("X2");
                    Command += ((UInt16)this.AudioRightTxMute).ToString("X2");
                    Command += this.AudioVolume.ToString("X2");
                    Command += ((byte)this.AudioLoopbackType).ToString("X2");
                    // The Rx mutes are sent only when both are set; if either is NotSet, neither
                    // byte is added and the shorter command form is used.
                    if (this.AudioLeftRxMute != Mute.NotSet && this.AudioRightRxMute != Mute.NotSet)
                    {
                        Command += ((UInt16)this.AudioLeftRxMute).ToString("X2");
                        Command += ((UInt16)this.AudioRightRxMute).ToString("X2");
                    }
                    break;
                case (Action.SampleAudio):
                    Command += ((byte)this.AudioInputPath).ToString("X2");
                    // A fixed zero byte sits between the input path and the sample rate.
                    Command += "00";
                    // ParseResponseData uses this same sample rate code to choose the samples per
                    // segment, so AudioSampleRate must not change between Build and parsing.
                    Command += ((byte)this.AudioSampleRate).ToString("X2");
                    Command += ((byte)this.AudioSamplingProcessor).ToString("X2");
                    Command += this.AudioNumberOfSegments.ToString("X2");
                    if (this.AudioLeftRxMute != Mute.NotSet && this.AudioRightRxMute != Mute.NotSet)
                    {
                        Command += ((UInt16)this.AudioLeftRxMute).ToString("X2");
                        Command += ((UInt16)this.AudioRightRxMute).ToString("X2");
                    }
                    break;
                case (Action.Calibrate):
                    Command += ((byte)this.AudioCalibrationAction).ToString("X2");
                    break;
                // Undefined is the only action that stops the build with an exception; every other
                // action, including those with no case of their own, still produces a command.
                case (Action.Undefined):
                    throw new TestCommandException(TestCommandErrorCode.AudioActionNotSet, this, "Audio Action must be set before building command", System.Diagnostics.TraceEventType.Error);
                default:
                    break;
            }

            // The inherited overload receives only the action and field digits, while the opcode
            // stays in the OpCode property; its int result is returned unchanged.
            return this.Build(Command);
        }

        /// <summary>
        /// Only SampleAudio and Calibrate replies are decoded; for other actions the outputs keep
        /// their previous values. Offsets and lengths passed to GetTestCommandDataStringHex count
        /// hex characters, two per byte, as the two-character byte reads show.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            if (this.AudioAction == Action.SampleAudio)
            {
                // A new list is created on each parse, so samples from an earlier reply are not
                // kept.
                this.ResponseData = new List<short>();

                // The first data byte is the number of segments actually returned, which can
                // differ from the requested AudioNumberOfSegments; the sample count below uses
                // this returned value.
                this.NumberOfResponseSegments = Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16);

                // This holds a total sample count, not a byte size: 16 kHz with 3 returned
                // segments gives 320 × 3 = 960 samples.
                int SegmentSize;

                // Any rate code other than 8, 16 and 48 kHz falls to the last branch; among the
                // defined codes, that is 44.1 kHz.
                if (this.AudioSampleRate == SampleRate._8_KHz)
                {
                    // 160 samples at 8 kHz
                    SegmentSize = 160 * this.NumberOfResponseSegments;
                }
                else if (this.AudioSampleRate == SampleRate._16_KHz)
                {
                    // 320 samples at 16 kHz
                    SegmentSize = 320 * this.NumberOfResponseSegments;
                }
                else if (this.AudioSampleRate == SampleRate._48_KHz)
                {
                    // 960 samples at 48 kHz
                    SegmentSize = 960 * this.NumberOfResponseSegments;
                }
                else
                {
                    // 882 samples at 44.1 kHz
                    SegmentSize = 882 * this.NumberOfResponseSegments;
                }

                // In the CORRECT layout, sample i starts at hex offset 2 + 4i, so samples are
                // packed two bytes each after the count byte: i = 0 reads characters 2–5 and i = 1
                // reads 6–9. Convert.ToInt16 with base 16 reads the four digits as two's
                // complement, so FFFF becomes -1.
                if (this.SampleParseType == SampParse.CORRECT)
                {
                    for (int i = 0; i < SegmentSize; i++)
                    {
                        this.ResponseData.Add(Convert.ToInt16(this.GetTestCommandDataStringHex((i * 4) + 2, 4), 16));
                    }
                }
                else if (this.SampleParseType == SampParse.LEGACY)
                {
                    // In the LEGACY layout, sample i starts at hex offset 2(i + 1), so the start
                    // moves one byte per sample while each read still takes two bytes: i = 0 reads
                    // characters 2–5 and i = 1 reads 4–7.
                    for (int i = 0; i < SegmentSize; i++)
                    {
                        this.ResponseData.Add(Convert.ToInt16(this.GetTestCommandDataStringHex((i + 1) * 2, 4), 16));
                    }
                }
            }
            else if (this.AudioAction == Action.Calibrate)
            {
                // The byte outputs are reset to 0xFF first. A calibration action with no branch
                // below, such as ForceCalibrateAudio, or a reply without device one, therefore
                // leaves 0xFF in place.
                this.AudioCalibrationDcResistanceDeviceZero = 0xFF;
                this.AudioCalibrationTemperatureDeviceZero = 0xFF;
                this.AudioCalibrationDcResistanceDeviceOne = 0xFF;
                this.AudioCalibrationTemperatureDeviceOne = 0xFF;
                this.AudioCalibrationTemperatureDeviceOne = 0xFF;

                if (this.AudioCalibrationAction == CalibrationActionType.CalibrateAudio || this.AudioCalibrationAction == CalibrationActionType.QueryCalibrationData)
                {
                    // Device zero's temperature is the first byte and its DC resistance the
                    // second; device one's pair follows in the third and fourth bytes.
                    this.AudioCalibrationTemperatureDeviceZero = Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16);
                    this.AudioCalibrationDcResistanceDeviceZero = Convert.ToByte(this.GetTestCommandDataStringHex(2, 2), 16);

                    // Device one is read only when responseData is longer than four characters;
                    // otherwise its outputs keep the 0xFF set above.
                    if (responseData.Length > 4)
                    {
                        this.AudioCalibrationTemperatureDeviceOne = Convert.ToByte(this.GetTestCommandDataStringHex(4, 2), 16);
                        this.AudioCalibrationDcResistanceDeviceOne = Convert.ToByte(this.GetTestCommandDataStringHex(6, 2), 16);
                    }
                }

                if (this.AudioCalibrationAction == CalibrationActionType.NormalCalibrationWithMoreDataOption)
                {
                    this.AudioCalibrationTemperatureDeviceZero = Convert.ToByte(this.GetTestCommandDataStringHex(0, 1 * 2), 16);
                    // The value from GetTestCommandDataByte(1, 2) is divided by 100 as a double,
                    // so 850 becomes 8.5.
                    this.AudioCalibrationDcResistanceDeviceZeroWithMoreData = (double)(this.GetTestCommandDataByte(1, 2)) / 100;
                    // Device one is read only when responseData is longer than six characters. Its
                    // temperature comes from hex offset 6, the fourth byte, and its resistance
                    // from GetTestCommandDataByte(4, 2), scaled by 100 in the same way.
                    if (responseData.Length > 6)
                    {
                        this.AudioCalibrationTemperatureDeviceOne = Convert.ToByte(this.GetTestCommandDataStringHex(6, 1 * 2), 16);
                        this.AudioCalibrationDcResistanceDeviceOneWithMoreData = (double)(this.GetTestCommandDataByte(4, 2)) / 100;
                    }
                }

                if (this.AudioCalibrationAction == CalibrationActionType.NormalCalibrationForCirrusChipset)
                {
                    // Each device record is 28 hex characters (14 bytes), so the device count is
                    // the data length divided by 28 with any remainder dropped: 56 characters give
                    // two devices, and 60 still give two.
                    this.NumberOfDevices = (this.GetTestCommandDataStringHex().Length) / 28;
                    // All six arrays are reallocated at the device count on every parse, so they
                    // are empty when the data is shorter than one record.
                    this.AudioCalibrationTemperatureDeviceN = new byte[this.NumberOfDevices];
                    this.AudioCalibrationCountDeviceN = new byte[this.NumberOfDevices];
                    this.AudioCalibrationResonanceFrequencyDeviceN = new uint[this.NumberOfDevices];
                    this.AudioCalibrationRawImpedenceDeviceN = new uint[this.NumberOfDevices];
                    this.AudioCalibrationCalculatedImpedenceDeviceN = new double[this.NumberOfDevices];
                    this.AudioCalibrationReferenceDiffDeviceN = new uint[this.NumberOfDevices];
                    for (int i = 0; i < this.NumberOfDevices; i++)
                    {
                        // Record layout from this offset: temperature at 0–1, count at 2–3, raw
                        // impedance at 4–11, resonance frequency at 12–19 and reference difference
                        // at 20–27, each read as unsigned hex.
                        int offset = i * 28;
                        this.AudioCalibrationTemperatureDeviceN[i] = Convert.ToByte(this.GetTestCommandDataStringHex(offset, 2), 16);
                        this.AudioCalibrationCountDeviceN[i] = Convert.ToByte(this.GetTestCommandDataStringHex(offset + 2, 2), 16);
                        this.AudioCalibrationRawImpedenceDeviceN[i] = Convert.ToUInt32(this.GetTestCommandDataStringHex(offset + 4, 8), 16);
                        // The same eight raw impedance digits are divided by count × 8192 and
                        // multiplied by 2.6945. For a raw value of 0x4000 (16384) and a count of
                        // 2, that is 16384 / 16384 × 2.6945 = 2.6945. A count of zero makes the
                        // divisor 0.0, which gives infinity, or NaN when the raw value is also
                        // zero, rather than an exception.
                        this.AudioCalibrationCalculatedImpedenceDeviceN[i] = Convert.ToUInt32(this.GetTestCommandDataStringHex(offset + 4, 8), 16) / (double)(this.AudioCalibrationCountDeviceN[i] * 8192) * 2.6945;
                        this.AudioCalibrationResonanceFrequencyDeviceN[i] = Convert.ToUInt32(this.GetTestCommandDataStringHex(offset + 12, 8), 16);
                        this.AudioCalibrationReferenceDiffDeviceN[i] = Convert.ToUInt32(this.GetTestCommandDataStringHex(offset + 20, 8), 16);
                    }
                }
            }
        }

        /// <summary>
        /// The private setter means the action can only be chosen through the constructor.
        /// </summary>
        [TestCommandInput]
        private AUDIO.Action AudioAction { get; set; }

        [TestCommandInput]
        public AUDIO.InputPath AudioInputPath { get; set; }

        [TestCommandInput]
        public AUDIO.OutputPath AudioOutputPath { get; set; }

        [TestCommandInput]
        public AUDIO.Mute AudioLeftTxMute { get; set; }

        [TestCommandInput]
        public AUDIO.Mute AudioRightTxMute { get; set; }

        [TestCommandInput]
        public AUDIO.Mute AudioLeftRxMute { get; set; }

        [TestCommandInput]
        public AUDIO.Mute AudioRightRxMute { get; set; }

        /// <summary>
        /// Values above 100 are stored as 100, so setting 150 reads back as 100 and is sent as 64.
        /// </summary>
        [TestCommandInput]
        public byte AudioVolume
        {
            get { return this._AudioVolume; }
            set
            {
                this._AudioVolume = value;
                if (_AudioVolume > 100)
                {
                    this._AudioVolume = 100;
                }
            }
        }

        /// <summary>
        /// The value is derived from AudioToneData. An odd leftover entry is dropped by the integer
        /// division, and more than 255 pairs are truncated by the byte cast in an unchecked
        /// context.
        /// </summary>
        [TestCommandInput]
        public byte AudioNumberOfFrequencies
        {
            get
            {
                return (byte)(this.AudioToneData.Count / 2);
            }
            private set
            {
                // Do Nothing
            }
        }

        [TestCommandInput]
        public List<ushort> AudioToneData { get; set; }

        [TestCommandInput]
        public String AudioFileName { get; set; }

        [TestCommandInput]
        public AUDIO.LoopbackType AudioLoopbackType { get; set; }

        [TestCommandInput]
        public AUDIO.SampleRate AudioSampleRate { get; set; }

        [TestCommandInput]
        public AUDIO.SamplingProcessor AudioSamplingProcessor { get; set; }

        /// <summary>
        /// This is the segment count sent by SampleAudio; parsing uses NumberOfResponseSegments
        /// from the reply instead.
        /// </summary>
        [TestCommandInput]
        public byte AudioNumberOfSegments { get; set; }

        [TestCommandInput]
        public AUDIO.CalibrationActionType AudioCalibrationAction { get; set; }

        [TestCommandOutput]
        public byte NumberOfResponseSegments { get; private set; }

        [TestCommandOutput]
        public List<Int16> ResponseData { get; private set; }

        [TestCommandOutput]
        public byte AudioCalibrationTemperatureDeviceZero { get; private set; }

        [TestCommandOutput]
        public byte AudioCalibrationDcResistanceDeviceZero { get; private set; }

        [TestCommandOutput]
        public byte AudioCalibrationTemperatureDeviceOne { get; private set; }

        [TestCommandOutput]
        public byte AudioCalibrationDcResistanceDeviceOne { get; private set; }

        [TestCommandOutput]
        public double AudioCalibrationDcResistanceDeviceZeroWithMoreData { get; private set; }

        [TestCommandOutput]
        public double AudioCalibrationDcResistanceDeviceOneWithMoreData { get; private set; }

        /// <summary>
        /// Selects the CORRECT or LEGACY sample layout when a SampleAudio reply is parsed. It
        /// defaults to CORRECT (0), and its public setter lets the caller change it before the
        /// reply is parsed.
        /// </summary>
        [TestCommandOutput]
        public AUDIO.SampParse SampleParseType { get; set; }

        [TestCommandOutput]
        public int NumberOfDevices { get; private set; }

        [TestCommandOutput]
        public byte[] AudioCalibrationTemperatureDeviceN { get; private set; }

        [TestCommandOutput]
        public byte[] AudioCalibrationCountDeviceN { get; private set; }

        [TestCommandOutput]
        public UInt32[] AudioCalibrationRawImpedenceDeviceN { get; private set; }

        [TestCommandOutput]
        public double[] AudioCalibrationCalculatedImpedenceDeviceN { get; private set; }

        [TestCommandOutput]
        public UInt32[] AudioCalibrationResonanceFrequencyDeviceN { get; private set; }

        [TestCommandOutput]
        public UInt32[] AudioCalibrationReferenceDiffDeviceN { get; private set; }

        /// <summary>
        /// Calibrate is 6 and is sent as 0006; Undefined is 0xFFFF, which Build refuses.
        /// </summary>
        public enum Action : ushort
        {
            Undefined = 0xFFFF, StopActiveAudioCommand = 0, StartToneGeneration = 1, PlayMediaFile = 2, StartLoopback = 3, SampleAudio = 4, Calibrate = 6
        }

        public enum CalibrationActionType : byte
        {
            CalibrateAudio = 0x00,
            ForceCalibrateAudio = 0x01,
            QueryCalibrationData = 0x02,
            NormalCalibrationWithMoreDataOption = 0x03,
            NormalCalibrationForCirrusChipset = 0x04
        }

        public enum InputPath : byte
        {
            PrimaryHandsetMic = 0x00,
            HeadsetMic = 0x01,
            EMUHeadsetMic = 0x02,
            SecondaryHandsetMic = 0x03,
            BluetoothMic = 0x04,
            FMAnalog = 0x05,
            FMDigital = 0x06,
            HeadsetTTYFull = 0x07,
            TertiaryHandsetMic = 0x08,
            QuaternaryHandsetMic = 0x09,
            PrimaryHandsetMicModemLoopback = 0x0A,
            SecondaryHandsetMicModemLoopback = 0x0B,
            PrimaryHandsetMicLPA = 0x0C,
            SecondaryHandsetMicLPA = 0x0D,
            TertiaryHandsetMicLPA = 0x0E,
            /// <summary>
            /// Members without an explicit value continue from 0x0E, so Mic5 is 0x0F, LowPowerMic4
            /// is 0x10 and LowPowerMic5 is 0x11.
            /// </summary>
            Mic5,
            LowPowerMic4,
            LowPowerMic5
        }

        public enum LoopbackType : byte
        {
            AudioIC = 0x00, EFR = 0x01, FR = 0x02, HR = 0x03, AMR = 0x04, AP_SAP1 = 0x05, AP_SAP2 = 0x06
        }

        /// <summary>
        /// NotSet is 0xFF, so it still fits in the two hex digits Build writes for mute fields.
        /// </summary>
        public enum Mute : ushort
        {
            ChannelUnMuted = 0, ChannelMuted = 1, NotSet = 0xFF
        }

        public enum OutputPath : byte
        {
            InternalSpeakerEarpiece = 0x00,
            MonoOrDualAlert = 0x01,
            SpeakerPhone = 0x02,
            StereoHeadset = 0x03,
            MonoHeadset = 0x04,
            StereoEMUHeadset = 0x05,
            MonoEMUHeadset = 0x06,
            MonoBluetooth = 0x07,
            HeadsetTTYFull = 0x08,
            HDMI = 0x09,
            SpeakerOrientationA = 0x0A,
            SpeakerOrientationB = 0x0B,
            SpeakerOrientationC = 0x0C,
            SpeakerOrientationD = 0x0D
        }

        public enum SampParse : byte
        {
            CORRECT = 0x00, LEGACY = 0x01
        }

        /// <summary>
        /// The codes are not in rate order, since 16 kHz is 0x3 and comes after 48 kHz at 0x2;
        /// ParseResponseData compares against these members, not their numeric order.
        /// </summary>
        public enum SampleRate : byte
        {
            _8_KHz = 0x0, _44_1_KHz = 0x1, _48_KHz = 0x2, _16_KHz = 0x3
        }

        public enum SamplingProcessor : byte
        {
            BP = 0x0, AP = 0x1
        }
    }
}
