/*
 * Builds an RF antenna-tuner request that applies a tune-code action to one antenna. It packs
 * fixed length and version words, the action, an 8-byte tune code parsed from a 16-character hex
 * string, two scenario bytes and seven padding bytes. The 32-bit reply status at offset 12 is
 * mapped to ErrorCode, and any value other than 1 throws. A caller therefore sees Failed or
 * Unknown only by catching that exception.
 */
using System;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SetAntennaTunerProperties : RfCommand
    {
        /// <summary>
        /// This is the tune-code length in bytes. Build checks TuneCodeData for 16 characters, two
        /// hex digits per byte.
        /// </summary>
        public const int TUNE_CODE_DATA_BYTE_LENGTH = 8;

        // ************************************************************************************
        // *                         #INPUT DECLARATIONS                                      *
        // ************************************************************************************     
        
        [TestCommandInput]
        private ushort RequestLength { get; set; }

        /// <summary>
        /// The constructor sets this to 40. It is written as the second request word, after
        /// RequestLength's 36.
        /// </summary>
        [TestCommandInput]
        private ushort ResponseLength { get; set; }

        [TestCommandInput]
        private ushort RequestVersion { get; set; }

        [TestCommandInput]
        private ushort SubcommandRequestVersion { get; set; }

        [TestCommandInput]
        public Byte AntennaNumber { get; set; }

        [TestCommandInput]
        public TuneCodeUpdateType TuneCodeUpdateAction { get; set; }


        /// <summary>
        /// Sent as given; Build does not compare it with the 8 bytes taken from TuneCodeData.
        /// </summary>
        [TestCommandInput]
        public Byte TuneCodeSize { get; set; }

        [TestCommandInput]
        public string TuneCodeData { get; set; }

        [TestCommandInput]
        public Byte ImpedanceScenario { get; set; }

        [TestCommandInput]
        public Byte ApertureScenario { get; set; }


        // ************************************************************************************
        // *                         #OUTPUT DECLARATIONS                                     *
        // ************************************************************************************      
        [TestCommandOutput]
        private UInt32 Status { get; set; }

        /// <summary>
        /// Reset to Unknown by the constructor and by each Build, so it reflects only the latest
        /// reply.
        /// </summary>
        [TestCommandOutput]
        public StatusErrorCode ErrorCode { get; set; }

        // ************************************************************************************
        // *                         #CONSTRUCTORS                                            *
        // ************************************************************************************ 

        public SetAntennaTunerProperties()
        {
          

            RfSubCommand = FTM_Command_ID_Type._FTM_RF_ANT_TUNER_SET_TUNER_PROPERTIES;
            RequestVersion = 0;
            SubcommandRequestVersion = 0;

            ErrorCode = StatusErrorCode.Unknown;

            RequestLength = 36;
            ResponseLength = 40;

        }



        protected override void AddHeader()
        {
            base.AddHeader();           
        }



        public override int Build()
        {
            // Cleared first so that a failed send or receive leaves Unknown rather than the
            // previous result.
            ErrorCode = StatusErrorCode.Unknown;

            // Request layout: two length words, a zero status word and two version words, then the
            // antenna, action and size bytes.
            SendDataBytes.Add(RequestLength);
            SendDataBytes.Add(ResponseLength);
            SendDataBytes.Add((UInt16)0);     // 'status' for request that's padding
            SendDataBytes.Add(RequestVersion);
            SendDataBytes.Add(SubcommandRequestVersion);
            SendDataBytes.Add(AntennaNumber);
            SendDataBytes.Add((byte)TuneCodeUpdateAction);
            SendDataBytes.Add(TuneCodeSize);


         
            
            // Each character pair is parsed in base 16, so "0102030405060708" gives bytes 0x01
            // through 0x08. Non-hex characters make Convert.ToByte throw FormatException.
            if (TuneCodeData.Length == 16)
            {
                for (int i = 0; i < TUNE_CODE_DATA_BYTE_LENGTH; i++)
                {
                    Byte val = Convert.ToByte(TuneCodeData.Substring(i * 2, 2),16);
                    SendDataBytes.Add(val);
                }
            }
            else
            {
                throw new ArgumentException(String.Format("TuneCodeData must be a hex data string of {0} bytes in length.", TUNE_CODE_DATA_BYTE_LENGTH),"TuneCodeData");
            }

            // The two scenario bytes and the seven zero bytes below complete the fixed-size
            // request.
            SendDataBytes.Add(ImpedanceScenario);
            SendDataBytes.Add(ApertureScenario);

            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding
            SendDataBytes.Add((Byte)0); // padding


          
          



            return (int)TestCommandErrorCode.NoError;
        }

        public override int Execute()
        {
            // The parameterless Execute always passes the antenna-tuner RF mode.
            return Execute(FTM_Mode_Id_Enum.FTM_MODE_FTM_RF_ANT_TUNER);
        }

        public enum TuneCodeUpdateType : byte
        {
            DisableTuneCodeOverride = 0,
            EnableTuneCodeOverride = 1,
            UpdateTuneCodeOnce = 2,
            ScenarioOverride = 3,
            EnableACL = 4,
            DisableACL = 5,
            AOLScenarioOverride = 6
        }

        /// <summary>
        /// Failed and Passed mirror raw statuses 0 and 1. Unknown covers no reply yet or any other
        /// raw value.
        /// </summary>
        public enum StatusErrorCode : UInt32
        {
            Failed = 0,
            Passed = 1,
            Unknown = 0xFFFFFFFF
        }


        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // The raw status is read as a 32-bit value at offset 12, after the base parser has
            // run.
            Status = ReceivedDataBytes.ToUInt32(12);

            if (Status == 0)
            {
                ErrorCode = StatusErrorCode.Failed;
            }
            else if (Status == 1)
            {
                ErrorCode = StatusErrorCode.Passed;
            }
            else
            {
                ErrorCode = StatusErrorCode.Unknown;
            }

            // ErrorCode is already set when this throws, so a handler can still read Failed or
            // Unknown.
            if (Status != 1)
            {
                throw new TestCommandException(TestCommandResponseCode.UnitReturnedFailStatusInTestCommandResponse, this, string.Format("SetAntennaTunerProperties command failed.  Response status code is '{0}' which indicates command failed.", Status), TraceEventType.Error);
            }
        }

        

    }   
}
