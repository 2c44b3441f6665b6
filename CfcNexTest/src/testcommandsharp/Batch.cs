/*
 * Builds, sends and decodes a P2K test command with opcode 0C2F that starts, stops or queries
 * batch files, and for a started batch also collects the unsolicited responses the batch produces.
 * Build encodes the chosen action and its arguments as a hex string, and ParseResponseData fills
 * the output properties from the reply to that same action. The overridden Execute first runs the
 * base execution and throws on any Status other than NoError. For StartBatchFile it then keeps
 * receiving until a response whose data begins with 8000 arrives or receiveTimeout elapses. It
 * joins all response data into Response.Data and calls ParseUnsolicitedResponseData, which the
 * subclasses override to pull single bits or values out of that data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace testcommandsharp
{
    public class Batch : testcommandclass 
    {
        /// <summary>
        /// When true, Execute returns right after the immediate reply to StartBatchFile instead of
        /// waiting for the batch's unsolicited responses.
        /// </summary>
        public bool SkipUnsolictedResponse { get; set; } = false;

        [TestCommandInput()]
        public BatchAction Action { get; set; }
        [TestCommandInput()]
        public BatchLogAction LogAction { get; set; }
        /// <summary>
        /// Sent as four hex digits, and only with StartBatchFile.
        /// </summary>
        [TestCommandInput()]
        public UInt16 RepeatCount { get; set; }
        [TestCommandInput()]
        public string FileName { get; set; } = string.Empty;
        [TestCommandInput()]
        private string FileNameInUnicodeHex { get; set; } = string.Empty;
        [TestCommandInput()]
        protected string VariableData { get; set; } = string.Empty;

        [TestCommandOutput()]
        public TestCommandErrorCode Status { get; private set; }

        [TestCommandOutput()]
        public BatchState State { get; private set; }

        [TestCommandOutput()]
        public UInt32 EngineVersion { get; private set; }
        [TestCommandOutput()]
        public UInt16 BatchFileSpecVersion { get; private set; }
        [TestCommandOutput()]
        public UInt32 BatchFileUserVersion { get; private set; }
        [TestCommandOutput()]
        public UInt32 CRC { get; private set; }
        [TestCommandOutput()]
        public UInt16 BatchFileDescriptorDataFormat { get; private set; }
        [TestCommandOutput()]
        public string BatchFileDescriptorPayloadData { get; private set; }

        public enum BatchAction : UInt16
        {
            StartBatchFile = 0,
            StopCurrentBatchFile = 1,
            GetCurrentBatchState = 2,
            GetBatchVersionInformation = 3,
            GetBatchFileDescriptor = 4
        }
        /// <summary>
        /// The non-zero values are single bits, so flags can be combined; for example LogResponses
        /// | LogErrors is sent as 0003.
        /// </summary>
        public enum BatchLogAction : UInt16
        {
            NoLogging = 0,
            LogResponses = 1,
            LogErrors = 2,
            LogCommands = 4
        }
        public enum BatchState : UInt16
        {
            ReadyMode = 0,
            BatchActive = 1,
            BatchHalted = 2,
            InvalidState = UInt16.MaxValue //0xffff
        }

        public Batch()
            : base()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0C2F";
            FileName = string.Empty;
            FileNameInUnicodeHex = string.Empty;
            SkipUnsolictedResponse = false;
            VariableData = string.Empty;
        }

        /// <summary>
        /// Returns the length reported by the inner Build for the composed hex string, or 0 when
        /// Action matches none of the branches.
        /// </summary>
        public override int Build()
        {
            int length = 0;
            // Example: StartBatchFile with LogAction LogCommands and RepeatCount 10 gives "0000" +
            // "0004" + "000A", then the big-endian Unicode hex of the name, the "0000" terminator
            // and VariableData.
            if (Action == BatchAction.StartBatchFile)
            {
                FileNameInUnicodeHex = Conversion.AsciiStringToUnicodeHexString(FileName, ByteOrder.BigEndian);
                string data = ((UInt16)Action).ToString("X4") + ((UInt16)LogAction).ToString("X4") + RepeatCount.ToString("X4") + FileNameInUnicodeHex + "0000" + VariableData;
                length = this.Build(data);
            }
            else if (Action == BatchAction.StopCurrentBatchFile || Action == BatchAction.GetCurrentBatchState)
            {
                // Stop and state requests carry only the four-digit action code.
                string data = ((UInt16)Action).ToString("X4");
                length = this.Build(data);
            }
            else if (Action == BatchAction.GetBatchVersionInformation)
            {
                FileNameInUnicodeHex = Conversion.AsciiStringToUnicodeHexString(FileName, ByteOrder.BigEndian);
                // With no file name only the action code is sent, and ParseResponseData then reads
                // EngineVersion alone; otherwise the name and its "0000" terminator follow.
                if (string.IsNullOrEmpty(FileName))
                {
                    string data = ((UInt16)Action).ToString("X4");
                    length = this.Build(data);
                }
                else
                {
                    string data = ((UInt16)Action).ToString("X4") + FileNameInUnicodeHex + "0000";
                    length = this.Build(data);
                }
            }
            else if (Action == BatchAction.GetBatchFileDescriptor)
            {
                FileNameInUnicodeHex = Conversion.AsciiStringToUnicodeHexString(FileName, ByteOrder.BigEndian);
                string data = ((UInt16)Action).ToString("X4") + FileNameInUnicodeHex + "0000";
                length = this.Build(data);
            }
            return length;
        }

        /// <summary>
        /// Decoding depends on Action and FileName, so both must keep the values they had when the
        /// request was built.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            if (Action != BatchAction.GetCurrentBatchState)
            {
                // The first four hex digits minus a fixed offset give the error code, and a result
                // equal to BatchErrorCodeOffset is treated as success.
                Status = (TestCommandErrorCode)(Convert.ToUInt16(this.GetTestCommandDataStringHex(0, 4), 16) - 9042000);

                if (Status == TestCommandErrorCode.BatchErrorCodeOffset )
                {
                    Status = TestCommandErrorCode.NoError;
                }
            }

            if (Action == BatchAction.GetCurrentBatchState)
            {
                // A state reply holds the state itself in the first field, with no status code
                // before it.
                State = (BatchState)Convert.ToUInt16(this.GetTestCommandDataStringHex(0, 4), 16);
            }
            else if (Action == BatchAction.GetBatchVersionInformation)
            {
                EngineVersion = Convert.ToUInt32(this.GetTestCommandDataStringHex(4, 8), 16);
                // The spec version, user version and CRC fields are read only when a file was
                // named, matching the two request forms Build sends.
                if (string.IsNullOrEmpty(this.FileName) == false)
                {
                    BatchFileSpecVersion = Convert.ToUInt16(this.GetTestCommandDataStringHex(12, 4), 16);
                    BatchFileUserVersion = Convert.ToUInt32(this.GetTestCommandDataStringHex(16, 10), 16);
                    CRC = Convert.ToUInt32(this.GetTestCommandDataStringHex(26, 6), 16);
                }
            }
            else if (Action == BatchAction.GetBatchFileDescriptor)
            {
                BatchFileDescriptorDataFormat = Convert.ToUInt16(this.GetTestCommandDataStringHex(4, 4), 16);
                // Everything after the format field is kept as raw hex text.
                BatchFileDescriptorPayloadData = this.GetTestCommandDataStringHex(8);
            }
        }

        //This function needs to be overriden to read the responses for batch commands if the
        //batch file generates data upon its execution.
        public override int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // Always returns 0; failures surface as TestCommandException, first for a non-success
            // Status and then for a batch that does not finish within receiveTimeout.
            int resultValue = 0;
            string functionName = string.Empty;

            ResponseP2K respP2K = new ResponseP2K();
            List<ResponseP2K> listResponse = new List<ResponseP2K>(50);
            Stopwatch stopWatchBatchReadUnsolictedResponse = null;
            bool batchCompleted=false;
            string unsolictedReceiveString = string.Empty;

            base.Execute(portNumber1, type, sendTimeout, receiveTimeout);

            TestCommandErrorCode testCmdError = Status;
            if (testCmdError != TestCommandErrorCode.NoError)
            {
                throw new TestCommandException(testCmdError, this, "", TraceEventType.Error);
            }

            // Action value 0 is StartBatchFile, the only action whose batch sends unsolicited
            // responses to collect here.
            if (((UInt16)Action == 0) &&  !SkipUnsolictedResponse)
            {
                //Read all batch responses till the completion of the batch file started
                Log("Start", "Reading batch file unsolicited responses...", TraceEventType.Information);

                this.CurrentSequenceTag = 0; //To allow the parser to work.  Else it skips the data. Sequence tag is always 0 for unsolicited responses from the batch command.
                stopWatchBatchReadUnsolictedResponse = new Stopwatch();
                stopWatchBatchReadUnsolictedResponse.Start();
                //The batch unsolicited responses could be sent in chunks where each chunk is 8 bytes and the contents of the last chunk
                //can be a non 8 byte multiple.  Hence, it could take multiple reads to the port to get
                //all chunks and then check the complete/update flag to see if this is the last chunk.  
                //To get around this issue, receive all data until the batch unsolicited responses are over.
                while (batchCompleted == false && (stopWatchBatchReadUnsolictedResponse.ElapsedMilliseconds < receiveTimeout))
                {
                    ReceiveData(portNumber, type, receiveTimeout);
                    unsolictedReceiveString = unsolictedReceiveString + ReceiveString;
                    // Each read is parsed on its own only so that its last response can be checked
                    // for the completion flag; this list is replaced below.
                    ParseResponse(ReceiveString, out listResponse);
                    // The last response of the current read decides completion, so a flag inside
                    // an earlier response of the same read is not seen.
                    respP2K = listResponse[listResponse.Count - 1];
                    if (respP2K.Data.Length >= 4 && respP2K.Data.Substring(0, 4) == "8000") //Check for batch file complete flag in the response.
                    {
                        batchCompleted = true;
                    }
                }//while
                if (batchCompleted == false)
                {
                    // The message reports both the time spent waiting and the configured
                    // receiveTimeout.
                    throw new TestCommandException(TestCommandErrorCode.BatchUnsolicitedResponseReadTimeout, this, string.Format("Timed out reading unsolicited responses of batch command; the timeout was reached before reading batch file complete flag of 0x8000.  Batch time to execute was {0}msec and receive timeout is set to {1}msec.", stopWatchBatchReadUnsolictedResponse.ElapsedMilliseconds, receiveTimeout), TraceEventType.Error);
                }
                // Parsing the concatenation of every read rebuilds the full response list,
                // including responses whose chunks were split between reads.
                ParseResponse(unsolictedReceiveString, out listResponse);
                stopWatchBatchReadUnsolictedResponse.Stop();
                Log("", "Batch file total time to execute = " + stopWatchBatchReadUnsolictedResponse.ElapsedMilliseconds.ToString() + " msec", TraceEventType.Information);

                //Record the responses in common response object type to enable the parser of deriving class using functions in the base class 
                this.Response.Data = string.Empty;
                // Each response is validated and its data appended in arrival order, so the
                // derived parsers index into one continuous data string that ends with the
                // completion response.
                foreach (ResponseP2K resp in listResponse)
                {
                    ValidateResponse(resp, true);
                    this.Response.Data = this.Response.Data + resp.Data;
                }
                // Called only after every response has been joined into Response.Data.
                ParseUnsolicitedResponseData();
                Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            }
            return resultValue;
        }

        /// <summary>
        /// The base version does nothing, so a plain Batch only checks that the batch reached its
        /// completion flag.
        /// </summary>
        protected virtual void ParseUnsolicitedResponseData()
        {
            //Code to parse unsolicited responses recieved from the batch command.
            //This is done in the derived class.
        }
    }

    /// <summary>
    /// Reduces the collected data to two one-bit values, taken from bytes 4 and 9 of the joined
    /// response data.
    /// </summary>
    public class BatchSPDIFAudioLine : Batch
    {
        [TestCommandOutput()]
        public UInt16 MsbOfSpdifFirstResponse { get; private set; }
        /// <summary>
        /// Unlike MsbOfSpdifFirstResponse, this value carries no TestCommandOutput attribute.
        /// </summary>
        public UInt16 MsbOfSpdifSecondResponse { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            //Check only Bit position 7 of the first and second responses. 
            //Rest of the Bit position varies depending on the DUT or battery connection.
            MsbOfSpdifFirstResponse = (UInt16)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(GetTestCommandDataByte(4, 1), 7, 1);
            // The second value comes from byte 9, five bytes after the byte used for the first.
            MsbOfSpdifSecondResponse = (UInt16)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(GetTestCommandDataByte(9, 1), 7, 1);
        }    
    }

    /// <summary>
    /// Same pattern as BatchSPDIFAudioLine, but keeps only bit 4 of byte 4.
    /// </summary>
    public class BatchGSMBurstLine : Batch
    {
        [TestCommandOutput()]
        public UInt16 Bit4OfFirstResponse { get; private set; }
     
        protected override void ParseUnsolicitedResponseData()
        {
            //Check only Bit position 4 of the first response. 
            //Rest of the Bit position varies depending on the DUT or battery connection.
            Bit4OfFirstResponse = (UInt16)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(GetTestCommandDataByte(4, 1), 4, 1);
        }

    }
    /// <summary>
    /// Keeps only bit 7 of byte 4 of the joined response data.
    /// </summary>
    public class Batch8960GSMBurstLine : Batch
    {
        [TestCommandOutput()]
        public UInt16 MsbOfFirstResponse { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            //Check only Bit position 7 of the first response. 
            MsbOfFirstResponse = (UInt16)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(GetTestCommandDataByte(4, 1), 7, 1);
        }

    }
    /// <summary>
    /// Keeps bit 7 like Batch8960GSMBurstLine, but reads byte 2 instead of byte 4.
    /// </summary>
    public class BatchCameraStrobe : Batch
    {
        [TestCommandOutput()]
        public UInt16 MsbOfFirstResponse { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            //Check only Bit position 7 of the first response. 
            MsbOfFirstResponse = (UInt16)Pritatro.DraleBex.Conversions.Conversion.GetBitRangeValue(GetTestCommandDataByte(2, 1), 7, 1);
        }
    }

    public class BatchCameraLed : Batch
    {
        [TestCommandOutput()]
        public string CameraLEDResponse { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            CameraLEDResponse = string.Empty;
            // The whole joined response data, including the completion response, becomes the
            // output as hex text.
            CameraLEDResponse = GetTestCommandDataStringHex();
        }
    }

    /// <summary>
    /// Reads six two-byte values from the joined response data, three per mode.
    /// </summary>
    public class BatchGyroscope : Batch
    {
        [TestCommandOutput()]
        public Int16 GyroXAxisNonTestMode { get; private set; }
        /// <summary>
        /// Only GyroXAxisNonTestMode carries the TestCommandOutput attribute; the other five axes
        /// are plain properties.
        /// </summary>
        public Int16 GyroYAxisNonTestMode { get; private set; }
        public Int16 GyroZAxisNonTestMode { get; private set; }

        public Int16 GyroXAxisTestMode { get; private set; }
        public Int16 GyroYAxisTestMode { get; private set; }
        public Int16 GyroZAxisTestMode { get; private set; }


        protected override void ParseUnsolicitedResponseData()
        {
            // Non-test-mode axes are read at byte offsets 4, 6 and 8 and test-mode axes at 14, 16
            // and 18, leaving bytes 10 to 13 unread.
            GyroXAxisNonTestMode = (Int16)GetTestCommandDataByte(4, 2);
            GyroYAxisNonTestMode = (Int16)GetTestCommandDataByte(6, 2);
            GyroZAxisNonTestMode = (Int16)GetTestCommandDataByte(8, 2);
            GyroXAxisTestMode = (Int16)GetTestCommandDataByte(14, 2);
            GyroYAxisTestMode = (Int16)GetTestCommandDataByte(16, 2);
            GyroZAxisTestMode = (Int16)GetTestCommandDataByte(18, 2);
        }
    }
}
