/*
 * Runs GPS test requests on the P2K opcode 0C17. Build turns the chosen Action and its input
 * fields into a hex payload whose first byte is the action code. Execute sends it through the base
 * class and, for a reset, keeps reading until a response whose data starts with "00" arrives or
 * the timeout passes. ParseResponseData decodes the reply into the output properties. All three
 * methods switch on GPSAction, so it must be set before Build and left unchanged until the
 * response is parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace testcommandsharp
{
    public class GPS : testcommandclass
    {
        // a member variable to hold the GPS Acdtion being sent from the testscript 
        // gets set and validated by the test executive
        [TestCommandInput]
        public Action GPSAction { get; set; }
        /// <summary>
        /// When true, Execute returns right after the base send and receive for a GPS_Reset,
        /// without waiting for the follow-up responses.
        /// </summary>
        public bool SkipUnsolictedResponse { get; set; }
        /// <summary>
        /// Inside Execute, the parameter of the same name hides this property, so the reset wait
        /// loop is bounded by the value passed to Execute.
        /// </summary>
        public int receiveTimeout { get; set; }
        // a member variable to hold the GPS Power control value being sent from the testscript.  
        // gets set and validated by the test executive. This value is typically are defined in an enum.
        [TestCommandInput(DefaultValue = 0)]
        public int GPSPowerControl { get; set; }
        /// <summary>
        /// TrackingMode, FrequencyOfTrackingUpdates and SatelliteToTrack are sent only by
        /// Start_CNO_Tracking_Request, each as its own byte in that order.
        /// </summary>
        public int TrackingMode
        { get; set; }
        public int FrequencyOfTrackingUpdates
        { get; set; }
        public int SatelliteToTrack
        { get; set; }
        /// <summary>
        /// Sent only by Store_TCXO, as four hex digits.
        /// </summary>
        public int TCXO_Data
        { get; set; }
        // a variable to hold the data received in the response message
        [TestCommandOutput]
        public int TcxoStatus { get; private set; }
        /// <summary>
        /// Signed: Convert.ToInt16 with base 16 reads "FFFF" as -1, not 65535.
        /// </summary>
        public int TcxoReceiveData { get; private set; }
        /// <summary>
        /// The CNO outputs below are set only when GPSAction is Retrieve_CNO_Tracking_Data, and
        /// otherwise keep their earlier values.
        /// </summary>
        public int RetrieveCNOResult { get; private set; }
        public int RetrieveCNOTrackingMode { get; private set; }
        public int TotalNumberOfDataPoints { get; private set; }
        public int NumberOfValidChannels { get; private set; }
        /// <summary>
        /// Each of the twelve channels takes three consecutive 4-digit fields (tracked, state, mean
        /// C/No), so channel n starts at hex offset 12 + 12 × (n − 1).
        /// </summary>
        public int ChannelOneTracked {  get; private set; }
        public int ChannelOneState { get; private set; }
        public int ChannelOneMeanCNo { get; private set; }
        public int ChannelTwoTracked { get; private set; }
        public int ChannelTwoState { get; private set; }
        public int ChannelTwoMeanCNo { get; private set; }
        public int ChannelThreeTracked { get; private set; }
        public int ChannelThreeState { get; private set; }
        public int ChannelThreeMeanCNo { get; private set; }
        public int ChannelFourTracked { get; private set; }
        public int ChannelFourState { get; private set; }
        public int ChannelFourMeanCNo { get; private set; }
        public int ChannelFiveTracked { get; private set; }
        public int ChannelFiveState { get; private set; }
        public int ChannelFiveMeanCNo { get; private set; }
        public int ChannelSixTracked { get; private set; }
        public int ChannelSixState { get; private set; }
        public int ChannelSixMeanCNo { get; private set; }
        public int ChannelSevenTracked { get; private set; }
        public int ChannelSevenState { get; private set; }
        public int ChannelSevenMeanCNo { get; private set; }
        public int ChannelEightTracked { get; private set; }
        public int ChannelEightState { get; private set; }
        public int ChannelEightMeanCNo { get; private set; }
        public int ChannelNineTracked { get; private set; }
        public int ChannelNineState { get; private set; }
        public int ChannelNineMeanCNo { get; private set; }
        public int ChannelTenTracked { get; private set; }
        public int ChannelTenState { get; private set; }
        public int ChannelTenMeanCNo { get; private set; }
        public int ChannelElevenTracked { get; private set; }
        public int ChannelElevenState { get; private set; }
        public int ChannelElevenMeanCNo { get; private set; }
        public int ChannelTwelveTracked { get; private set; }
        public int ChannelTwelveState { get; private set; }
        public int ChannelTwelveMeanCNo { get; private set; }
        /// <summary>
        /// CarrierToNoise and TCXOPhaseJitter are the raw reply value divided by 100, so a raw 4000
        /// becomes 40.0.
        /// </summary>
        public double CarrierToNoise { get; private set; }
        public double TCXOPhaseJitter { get; private set; }
        /// <summary>
        /// Converted from eight hex digits without scaling.
        /// </summary>
        public double SpurFreq { get; private set; }


        // a variable to validate the status of the GPS test request message response
        [TestCommandOutput]
        public TestCommandErrorCode Status { get; private set; }
        [TestCommandOutput]
        public uint EngineVersion { get; private set; }

        /// <summary>
        /// Constructor to set pre-determined values for the GPS test class
        /// </summary>
        public GPS()
        {

            // Every GPS action shares this opcode; the action byte at the start of the payload
            // tells them apart.
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C17";

            // By default a GPS_Reset waits for the responses that follow it.
            SkipUnsolictedResponse = false;
        }

        /// <summary>
        /// Returns 0 without building anything for an action value that has no case. "X2" pads to
        /// at least two digits, so a field value above 0xFF gives more digits and shifts every
        /// field after it.
        /// </summary>
        public override int Build()
        {
            switch (GPSAction)
            {
                case Action.GPS_Power_Control:
                    // With GPSPowerControl = 1 the payload is "00" + "01" = "0001".
                    return Build(((int)GPSAction).ToString("X2")
                         + GPSPowerControl.ToString("X2")
                         );
                case Action.Enter_GPS_Test_Mode:
                    // These actions send only their code byte, for example "05" for
                    // Enter_GPS_Test_Mode.
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.Exit_GPS_Test_Mode:
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.Start_CNO_Tracking_Request:
                    // With TrackingMode 1, FrequencyOfTrackingUpdates 10 and SatelliteToTrack 5
                    // the payload is "07" + "01" + "0A" + "05" = "07010A05".
                    return Build(((int)GPSAction).ToString("X2")
                         + TrackingMode.ToString("X2")
                         + FrequencyOfTrackingUpdates.ToString("X2")
                         + SatelliteToTrack.ToString("X2")
                         );
                case Action.Retrieve_CNO_Tracking_Data:
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.Stop_CNO_Tracking:
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.GPS_Reset:
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.Read_TCXO:
                    return Build(((int)GPSAction).ToString("X2"));
                case Action.Store_TCXO:
                    // TCXO_Data takes two bytes: 300 gives "0F" + "012C".
                    return Build(((int)GPSAction).ToString("X2") 
                        + TCXO_Data.ToString("X4"));
                
                case Action.Collect_GPS_Test_Results:
                    // A fixed zero byte follows the action code; no input field feeds it.
                    return Build(((int)GPSAction).ToString("X2") + "00");
                case Action.Retrieve_GPS_Versions:
                    return Build(((int)GPSAction).ToString("X2"));
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Returns 0 on every path that does not throw; results reach the caller through the output
        /// properties.
        /// </summary>
        public override int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            int status = 0;
            string resultString = string.Empty;
            ResponseP2K testResponse = new ResponseP2K();
            List<ResponseP2K> responses = new List<ResponseP2K>(50);
            Stopwatch sw = null;
            bool finishedResets = false;
            string bufferData = string.Empty;
            base.Execute(portNumber1, type, sendTimeout, receiveTimeout);
            // Stops before any reset wait when the base exchange left an error status.
            if (Status != TestCommandErrorCode.NoError)
            {
                throw new TestCommandException(Status, this, string.Empty, TraceEventType.Error);
            }
            // check for GPS Unsolicted response
            if (GPSAction == Action.GPS_Reset && SkipUnsolictedResponse == false)
            {
                Log("Start", "Reading batch file unsolicited responses...", TraceEventType.Information);
                // The sequence tag is reset to zero before the unsolicited responses are read.
                CurrentSequenceTag = 0;
                sw = new Stopwatch();
                sw.Start();
                // The elapsed time is checked only between reads, and each ReceiveData call may
                // itself wait up to receiveTimeout, so the loop can run for nearly twice the
                // limit.
                while (!finishedResets && sw.ElapsedMilliseconds < receiveTimeout)
                {
                    ReceiveData(portNumber, type, receiveTimeout);
                    bufferData += ReceiveString;
                    ParseResponse(ReceiveString, out responses);

                    // Only the last response of each received batch decides whether the wait is
                    // over.
                    testResponse = responses[responses.Count - 1];

                    // A data field starting with byte "00" ends the wait; shorter data is ignored
                    // and reading continues.
                    if ((testResponse.Data.Length >= 2) && (testResponse.Data.Substring(0, 2) == "00"))
                    {
                        finishedResets = true;
                    }

                }
                sw.Stop();
                Log(string.Empty, "Batch file total time to execute = " + sw.ElapsedMilliseconds.ToString() + " msec", TraceEventType.Information);
                Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            }

            return status;
        }
        /// <summary>
        /// The three blocks test different GPSAction values, so at most one runs. Offsets and
        /// lengths count hex digits in the response data, two per byte.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            if (GPSAction == Action.Read_TCXO)
            {
                // The status is one byte read as two hex digits.
                TcxoStatus = Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                // Four hex digits after the status byte give a signed 16-bit value.
                TcxoReceiveData = Convert.ToInt16(GetTestCommandDataStringHex(2, 4), 16);
            }
            if (GPSAction == Action.Retrieve_CNO_Tracking_Data)
            {
                // Result and mode bytes are each parsed as two hex digits, like the fields that
                // follow.
                RetrieveCNOResult = Convert.ToByte(GetTestCommandDataStringHex(0,2), 16);
                RetrieveCNOTrackingMode = Convert.ToByte(GetTestCommandDataStringHex(2,2), 16);
                // The total count and channel count are two-byte fields; all twelve channel slots
                // are parsed whatever NumberOfValidChannels says.
                TotalNumberOfDataPoints = Convert.ToInt16(GetTestCommandDataStringHex(4, 4), 16);
                NumberOfValidChannels = Convert.ToInt16(GetTestCommandDataStringHex(8, 4), 16);
                // Channel fields follow in strict order up to offset 152, so the reply must carry
                // at least 156 hex digits.
                ChannelOneTracked = Convert.ToInt16(GetTestCommandDataStringHex(12, 4), 16);
                ChannelOneState = Convert.ToInt16(GetTestCommandDataStringHex(16, 4), 16);
                ChannelOneMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(20, 4), 16);
                ChannelTwoTracked = Convert.ToInt16(GetTestCommandDataStringHex(24, 4), 16);
                ChannelTwoState = Convert.ToInt16(GetTestCommandDataStringHex(28, 4), 16);
                ChannelTwoMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(32, 4), 16);
                ChannelThreeTracked = Convert.ToInt16(GetTestCommandDataStringHex(36, 4), 16);
                ChannelThreeState = Convert.ToInt16(GetTestCommandDataStringHex(40, 4), 16);
                ChannelThreeMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(44, 4), 16);
                ChannelFourTracked = Convert.ToInt16(GetTestCommandDataStringHex(48, 4), 16);
                ChannelFourState = Convert.ToInt16(GetTestCommandDataStringHex(52, 4), 16);
                ChannelFourMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(56, 4), 16);
                ChannelFiveTracked = Convert.ToInt16(GetTestCommandDataStringHex(60, 4), 16);
                ChannelFiveState = Convert.ToInt16(GetTestCommandDataStringHex(64, 4), 16);
                ChannelFiveMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(68, 4), 16);
                ChannelSixTracked = Convert.ToInt16(GetTestCommandDataStringHex(72, 4), 16);
                ChannelSixState = Convert.ToInt16(GetTestCommandDataStringHex(76, 4), 16);
                ChannelSixMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(80, 4), 16);
                ChannelSevenTracked = Convert.ToInt16(GetTestCommandDataStringHex(84, 4), 16);
                ChannelSevenState = Convert.ToInt16(GetTestCommandDataStringHex(88, 4), 16);
                ChannelSevenMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(92, 4), 16);
                ChannelEightTracked = Convert.ToInt16(GetTestCommandDataStringHex(96, 4), 16);
                ChannelEightState = Convert.ToInt16(GetTestCommandDataStringHex(100, 4), 16);
                ChannelEightMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(104, 4), 16);
                ChannelNineTracked = Convert.ToInt16(GetTestCommandDataStringHex(108, 4), 16);
                ChannelNineState = Convert.ToInt16(GetTestCommandDataStringHex(112, 4), 16);
                ChannelNineMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(116, 4), 16);
                ChannelTenTracked = Convert.ToInt16(GetTestCommandDataStringHex(120, 4), 16);
                ChannelTenState = Convert.ToInt16(GetTestCommandDataStringHex(124, 4), 16);
                ChannelTenMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(128, 4), 16);
                ChannelElevenTracked = Convert.ToInt16(GetTestCommandDataStringHex(132, 4), 16);
                ChannelElevenState = Convert.ToInt16(GetTestCommandDataStringHex(136, 4), 16);
                ChannelElevenMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(140, 4), 16);
                ChannelTwelveTracked = Convert.ToInt16(GetTestCommandDataStringHex(144, 4), 16);
                ChannelTwelveState = Convert.ToInt16(GetTestCommandDataStringHex(148, 4), 16);
                ChannelTwelveMeanCNo = Convert.ToInt16(GetTestCommandDataStringHex(152, 4), 16);


            }




            if (GPSAction == Action.Collect_GPS_Test_Results)
            {
                // The first two bytes (offsets 0 to 3) are skipped; the spur frequency is the next
                // four bytes.
                string spurFrequency = GetTestCommandDataStringHex(4, 8);

                SpurFreq = Conversion.HexToUnsignedDecimal(spurFrequency);

                string carrierToNoise = GetTestCommandDataStringHex(12, 4);

                // The carrier-to-noise value is sent in hundredths: a raw value of 4000 gives
                // 40.0.
                CarrierToNoise = Conversion.HexToUnsignedDecimal(carrierToNoise) / 100.0;

                string tcxOPhaseJitter = GetTestCommandDataStringHex(16, 4);

                TCXOPhaseJitter = Conversion.HexToUnsignedDecimal(tcxOPhaseJitter) / 100.0;

            }
        }
        /// <summary>
        /// The numeric value of each member is the first payload byte Build sends, so changing one
        /// changes the request on the wire.
        /// </summary>
        public enum Action
        {
            GPS_Power_Control               = 0x00,
            Enter_GPS_Test_Mode             = 0x05,
            Exit_GPS_Test_Mode              = 0x06,
            Start_CNO_Tracking_Request      = 0x07,
            Retrieve_CNO_Tracking_Data      = 0x08,
            Stop_CNO_Tracking               = 0x09,
            GPS_Reset                       = 0x0A,
            Read_TCXO                       = 0x0E,
            Store_TCXO                      = 0x0F,
            Collect_GPS_Test_Results        = 0x13,
            Retrieve_GPS_Versions           = 0x14,
        }
    }
}
