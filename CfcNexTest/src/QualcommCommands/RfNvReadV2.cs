namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using testcommandsharp;
    /// <summary>
    /// A test command class.
    /// </summary>
    public class RfNvReadV2 : RfCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RfNvReadV2"/> class.
        /// </summary>
        public RfNvReadV2()
        {
            ItemData = new List<byte>();
            RfSubCommand = FTM_Command_ID_Type._FTM_RFNV_READ_V2;
            RspPktNvSize = 144;
            Offset = 0;
        }

        #endregion
        #region Properties

        public ErrorCodeEnum ErrorCode { get; set; }
        
        public UInt16 DataSize { get; set; }

        public UInt32 BytesRemaining { get; set; }

        public List<byte> ItemData { get; internal set; }

        public UInt16 RspPktNvSize { get; set; }

        public UInt16 NvItem { get; set; }

        public UInt32 Offset { get; set; }

        /// <summary>
        /// The RF mode (0...n)
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RFNV;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Build the data bytes to add to the SendData.
        /// </summary>
        /// <exception cref="testcommandsharp.TestCommandException"></exception>
        public override int Build()
        {
            // Note that the way we are using this command, the initial read will always have an offset of 0 as we are supposed to only do this when we have failed the _FTM_RF_READ command due to 
            // buffer overflow.  The actual total size of the NV intem can only be determined by looping through the reads with an offset until we receive a response where the Data Size of the
            // response plus the Offset of the request is equal to the Bytes Remaining in the response.
            SendDataBytes.Add(((UInt16)0));
            // The request has a leading zero word, the response size, the item ID, and a 32-bit
            // offset into the item.
            SendDataBytes.Add(this.RspPktNvSize);
            SendDataBytes.Add(this.NvItem);
            SendDataBytes.Add(this.Offset);
            return 0;
        }


        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="testcommandsharp.TestCommandException"></exception>
        public override int Execute()
        {

            // Note that the loop is kinder complicated than just executing the command again.  We will need to keep track of the Byte data we read for the command,
            // the Offset in the response and the Size of the data we read offset until we receive a BytesRemaining of 0
            // For this, we will store the data in the base command (as opposed to storing in the wrapper of this command as some
            // test commands do.  We will do this in this case because there isn't any uhhh...smarter way to do this.
            this.Log("Execute()", "Executing RfNvReadV2: Read of NV Id " + this.NvItem, TraceEventType.Information);
            // Chunks are collected in readbytes; offset counts the bytes read so far and becomes
            // the next request offset.
            List<byte> readbytes = new List<byte>();
            ushort offset = 0;
            bool error = true;
            do
            {
                // Every pass sends the request again using the Offset set on the pass before.
                base.Execute();
                // A nonzero BytesRemaining means more data follows; the next offset is this
                // chunk's size plus the bytes read before it. For example, chunks of 128 bytes
                // give offsets 0, 128, 256.
                if (this.BytesRemaining > 0)
                {
                    this.Log("Execute()", "Read of NV Id " + this.NvItem + " requires additional read of " + this.BytesRemaining + " bytes.", TraceEventType.Information);
                    // Offset must be set before the next pass, because Build reads it to position
                    // the request.
                    this.Offset = (uint)this.DataSize + (uint)offset;
                    readbytes.AddRange(this.ItemData.ToArray());
                    offset += this.DataSize;
                    error = false;
                }
                else
                {
                    error = true;
                    // For a multi-chunk read the last chunk is added and ItemData and DataSize are
                    // replaced with the full data. A single read with nothing remaining is left
                    // exactly as parsed.
                    if (readbytes.Count() > 0)
                    {
                        readbytes.AddRange(this.ItemData.ToArray());
                        this.ItemData = readbytes;
                        offset += this.DataSize;
                        // The total is kept in a ushort, so a total above 65535 bytes wraps
                        // around.
                        this.DataSize = offset;
                        this.Offset = 0;            // Zero just so nobody makes the mistake of thinking this is a valid offset!
                        this.Log("Execute()", "Read of NV Id " + this.NvItem + " is complete, total data size " + this.DataSize + "bytes", TraceEventType.Information);
                    }                    
                }
            }
            while (error == false);
            return 0;
        }


        /// <summary>
        /// Invoke the command through the receive data that was passed in.
        /// </summary>
        /// <exception cref="testcommandsharp.TestCommandException"></exception>
        protected override void ParseResponseData()
        {
            this.RspPktNvSize = this.ReceivedDataBytes.ToUInt16(8);
            this.ErrorCode = (ErrorCodeEnum)this.ReceivedDataBytes.ToUInt16(10);
            // Success, inactive item and file not found count as non-fatal; any other code throws.
            if (this.ErrorCode != ErrorCodeEnum.RFNV_READ_SUCCESS && this.ErrorCode != ErrorCodeEnum.RFNV_INACTIVE_ITEM && this.ErrorCode != ErrorCodeEnum.RFNV_FILE_NOT_FOUND)
            {
                throw new TestCommandException(TestCommandErrorCode.RfNvReadFailedDueToResponseErrorCodeOfReadFailed, this, "RF NV read command failed with response error code RFNV_READ_FAILED.", TraceEventType.Information); ;
            }
            else if (this.ErrorCode == ErrorCodeEnum.RFNV_INACTIVE_ITEM || this.ErrorCode == ErrorCodeEnum.RFNV_FILE_NOT_FOUND)
            {
                this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
                this.ItemData.Clear();
                this.DataSize = 0;
            }
            else
            {
                this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
                this.DataSize = this.ReceivedDataBytes.ToUInt16(14);
                // Offset 16 holds the 32-bit count of remaining bytes, and the data starts at 20.
                this.BytesRemaining = this.ReceivedDataBytes.ToUInt32(16);
                this.ItemData = this.ReceivedDataBytes.GetRange(20, this.DataSize);
            }
        }


        #endregion Methods
        public enum ErrorCodeEnum : byte
        {
            RFNV_READ_SUCCESS = 0x00,
            RFNV_READ_FAILED = 0x01,
            RFNV_INACTIVE_ITEM = 0x04,
            RFNV_INVALID_SIZE = 0x05,
            RFNV_BAD_OFFSET = 0x06,
            RFNV_FILE_OPEN_FAIL = 0x07,
            RFNV_FILE_SEEK_FAIL = 0x08,
            RFNV_FILE_NOT_FOUND = 0x09,
        }
    }
}
