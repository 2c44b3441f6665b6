using System;

namespace testcommandsharp
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    /// <summary>
    /// SDTV
    /// </summary>
    public class DigitalTV : testcommandclass
    {
        #region Enumerations

        /// <summary>
        /// Action that are supported by the DIGITAL_TV
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Enums should appear after constructors")]
        public enum ActionType : byte
        {
            /// <summary>
            /// Description: Sets test mode
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            SetTestMode = 0x00,

            /// <summary>
            /// Description: Tunes to channel
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            TuneChannel = 0x01,

            /// <summary>
            /// Description: Request for BER and RSSI measurments
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadBerAndRssi = 0x02,

            /// <summary>
            /// Description: Request for Ber measurment
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadBer = 0x03,

            /// <summary>
            /// Description: Request for RSSI measurment
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadRssi = 0x04,

            /// <summary>
            /// Description: Request for PER measurment
            /// Command Direction:= Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadPer = 0x05,

            /// <summary>
            /// Description: Request for BER HD measurment
            /// Command Direction:= Down
            /// Functional Area: ISDB-T_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadBerHD = 0x06,

            /// <summary>
            /// Description: Request for PER HD measurment
            /// Command Direction:= Down
            /// Functional Area: ISDB-T_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            ReadPerHD = 0x07
        }

        /// <summary>
        /// TEst mode that supported by the DIGITAL_TV
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Enums should appear after constructors")]
        public enum TestModeType : byte
        {
            /// <summary>
            /// This action is added to keep with the MAS position of Action 
            /// as the first element in the command based on the MAS Spec V1.0
            /// REQUIREMENT PROBLEM: TEST_DRIVER_ERROR: MAS Spec Requirement: 3.2.05 - Undefined Action input parameter NOT handled by Test Driver.
            /// </summary>
            None = 0xFF,

            /// <summary>
            /// This action is added to keep with the MAS position of TestMode as the second element in the command based on the MAS Spec V1.0
            /// REQUIREMENT PROBLEM: TEST_DRIVER_ERROR: MAS Spec Requirement: 3.2.05 - Undefined Action input parameter NOT handled by Test Driver.
            /// </summary>
            DisableIsdbT = 0x00,

            /// <summary>
            /// Description: TEst mode
            /// Command Direction: Down
            /// Functional Area: SDTV_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            EnableIsdbT = 0x01,

            /// <summary>
            /// Description: TEst mode
            /// Command Direction: Down
            /// Functional Area: ISDB-T_Test_Mode
            /// Message Source: Test Host
            /// Message Destination: Device
            /// </summary>
            EnableIsdbTUhfAndVhf = 0x03
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the action of digital tv test.
        /// </summary>
        [TestCommandInput]
        public ActionType Action { get; set; }

        /// <summary>
        /// Gets or sets the Test Mode of the Digital TV test.
        /// </summary>
        [TestCommandInput]
        public TestModeType TestMode { get; set; }

        /// <summary>
        /// Gets or sets the channel to be tuned.
        /// </summary>
        [TestCommandInput]
        public byte Channel { get; set; }

        /// <summary>
        /// Gets value of RSSI measurment.
        /// </summary>
        [TestCommandOutput]
        public double Rssi { get; private set; }

        /// <summary>
        /// Gets value of BER measurment.
        /// </summary>
        [TestCommandOutput]
        public double Ber { get; private set; }

        /// <summary>
        /// Gets value of PER measurment.
        /// </summary>
        [TestCommandOutput]
        public double Per { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DigitalTV class.
        /// </summary>
        public DigitalTV()
            : base()
        {
            // The measurements start as NaN so that a value that was never read can be told apart
            // from a real zero.
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "010E";

            this.Rssi = double.NaN;
            this.Ber = double.NaN;
            this.Per = double.NaN;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Build the packet.
        /// </summary>
        /// <returns>Returns the value of 0 if successful.</returns>
        public override int Build()
        {
            // The measurements are reset on every build so that no result carries over from an
            // earlier action.
            this.Rssi = double.NaN;
            this.Ber = double.NaN;
            this.Per = double.NaN;
            // Each action sends only its action byte, except SetTestMode, which adds a mode byte,
            // and TuneChannel, which adds a channel byte.
            if ((byte)this.Action == (byte)DigitalTV.ActionType.SetTestMode)
            {
                return this.Build(((byte)this.Action).ToString("X2") + ((byte)this.TestMode).ToString("X2"));
            }
            else if (this.Action == DigitalTV.ActionType.TuneChannel)
            {
                // Only channels 2 to 63 (0x02 to 0x3F) are sent. Any other channel throws before
                // anything is transmitted.
                if (this.Channel >= 0x02 && this.Channel <= 0x3F)
                {
                    return this.Build(((byte)this.Action).ToString("X2") + this.Channel.ToString("X2"));
                }
                else
                {
                    throw new TestCommandException(TestCommandErrorCode.DigitalTvChannelOutOfRange, this, string.Format("Channel {0} is out of range.", this.Channel), TraceEventType.Critical);
                }
            }
            else if (this.Action == DigitalTV.ActionType.ReadBerAndRssi || this.Action == DigitalTV.ActionType.ReadBer || this.Action == DigitalTV.ActionType.ReadRssi || this.Action == DigitalTV.ActionType.ReadPer || this.Action == DigitalTV.ActionType.ReadBerHD || this.Action == DigitalTV.ActionType.ReadPerHD)
            {
                return this.Build(((byte)this.Action).ToString("X2"));
            }

            // An undefined Action value builds no packet and returns 0.
            return 0;
        }

        /// <summary>
        /// Overrides the Execute methods to make sure rssi value is valid before returning.
        /// </summary>
        /// <returns>Returns 0 if successful.</returns>
        public override int Execute()
        {
            int responseStatus = -1;
            if ((this.Action == DigitalTV.ActionType.ReadRssi) || (this.Action == DigitalTV.ActionType.ReadBerAndRssi))
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do
                {
                    responseStatus = base.Execute();
                    // If the parse fails and RSSI stays NaN, the value is nonzero and the loop
                    // stops. A genuine 0.0 reading is retried until the timeout.
                    if (this.Rssi == 0.0)
                    {
                        Thread.Sleep(100);
                    }

                    if (this.Rssi != 0.0)
                    {
                        break;
                    }
                }
                while (sw.ElapsedMilliseconds < testcommandclass.ReceiveTimeOut);
            }
            else
            {
                responseStatus = base.Execute();
            }

            // After a timeout this returns the last status received, and Rssi may still be 0.0.
            return responseStatus;
        }

        /// <summary>
        /// Parses the response data
        /// </summary>
        /// <param name="responseData">Response data interpretted by command framework.
        /// Opcode and Response codes are stripped out by the framework before the
        /// response is passed to this method, so the response codes must be parsed by the user.
        /// The total packet includes: TestCommandOpcode{2 bytes}, PayloadSize{2 bytes}
        /// and TestCommand{pyload size}</param>
        protected override void ParseResponseData(string responseData)
        {
            int tempInt = Int32.MinValue;
            uint uiBer = uint.MaxValue;
            uint uiPer = uint.MaxValue;

            if (this.Action == DigitalTV.ActionType.ReadBerAndRssi)
            {
                // The BER word comes first and the RSSI word second, each 8 hex digits. The RSSI
                // word is signed so that negative levels decode.
                uiBer = Convert.ToUInt32(this.GetTestCommandDataStringHex(0, 8), 16);
                tempInt = Convert.ToInt32(this.GetTestCommandDataStringHex(8, 8), 16);

                // BER is scaled by 1e-6. For example, 0x000003E8 (1000) gives 0.001.
                this.Ber = uiBer / 1000000.0;
                // RSSI is in hundredths. For example, 0xFFFFDE2C (-8660) gives -86.6.
                this.Rssi = tempInt / 100.0;
            }
            else if (this.Action == DigitalTV.ActionType.ReadBer || this.Action == DigitalTV.ActionType.ReadBerHD)
            {
                // The whole data string is read as one 32-bit value, so a longer reply throws.
                uiBer = Convert.ToUInt32(this.GetTestCommandDataStringHex(), 16);
                this.Ber = uiBer / 1000000.0;
            }
            else if (this.Action == DigitalTV.ActionType.ReadRssi)
            {
                tempInt = Convert.ToInt32(this.GetTestCommandDataStringHex(), 16);
                this.Rssi = tempInt / 100.0;
            }
            else if (this.Action == DigitalTV.ActionType.ReadPer || this.Action == DigitalTV.ActionType.ReadPerHD)
            {
                uiPer = Convert.ToUInt32(this.GetTestCommandDataStringHex(), 16);
                this.Per = uiPer / 1000000.0;
            }
        }
        #endregion
    }
}
