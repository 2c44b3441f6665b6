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
    public class RfNvWriteV2 : RfCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RfNvWriteV2"/> class.
        /// </summary>
        public RfNvWriteV2()
        {
            ItemData = new List<byte>();
            RfSubCommand = FTM_Command_ID_Type._FTM_RFNV_WRITE_V2;
            RspPktNvSize = 14;
            // A fresh write starts with OPEN_FOR_WRITE; later chunks switch to append.
            AppendFlag = AppendFlagEnum.OPEN_FOR_WRITE;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the item data.
        /// </summary>
        /// <value>
        /// The item data.
        /// </value>
        public List<byte> ItemData { get; internal set; }

        /// <summary>
        /// Gets or sets the append flag.
        /// </summary>
        /// <value>
        /// The append flag.
        /// </value>
        public AppendFlagEnum AppendFlag { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public ErrorCodeEnum ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the maximum size of the transfer.
        /// </summary>
        /// <value>
        /// The maximum size of the transfer.
        /// </value>
        /// <remarks>
        /// This is the max transfer size that the UUT supports for this command.
        /// </remarks>
        public Int32 MaxTransferSize { get; set; }
        
        /// <summary>
        /// Gets or sets the size of the response packet nv.
        /// </summary>
        /// <value>
        /// The size of the response packet nv.
        /// </value>
        public UInt16 RspPktNvSize { get; set; }

        /// <summary>
        /// Gets or sets the nv item.
        /// </summary>
        /// <value>
        /// The nv item.
        /// </value>
        public UInt16 NvItem { get; set; }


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
            SendDataBytes.Add(((UInt16)0));
            SendDataBytes.Add(this.RspPktNvSize);
            SendDataBytes.Add(this.NvItem);
            SendDataBytes.Add((UInt16)this.ItemData.Count());
            // The append flag comes after the length as a single byte, and the data follows it.
            SendDataBytes.Add((Byte)AppendFlag);
            if (this.ItemData.Count > 0)
            {
                SendDataBytes.AddRange(this.ItemData);
            }
            else
            {
                throw new TestCommandException(TestCommandErrorCode.WriteNVHasNoDataToWrite, this, "The .ItemData parameter did not have any data to write, and will therefore error out.", TraceEventType.Error);
            }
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
            // Any code other than WRITE_SUCCESS throws, so every chunk of a split write must
            // succeed.
            if (this.ErrorCode != ErrorCodeEnum.RFNV_WRITE_SUCCESS)
            {
                throw new TestCommandException(TestCommandErrorCode.RfNvWriteFailed, this, "RF NV write command failed due to response error code of " + this.ErrorCode.ToString(), TraceEventType.Error);
            }
            // The item ID echoed back must equal the one requested.
            if (this.ReceivedDataBytes.ToUInt16(12) != this.NvItem)
            {
                throw new TestCommandException(TestCommandErrorCode.NVItemMismatchOnResponse, this, "NV Item in response does not match NV Item sent to phone", TraceEventType.Error);
            }
            else
            {
                this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
            }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="testcommandsharp.TestCommandException"></exception>
        public override int Execute()
        {
            // Data larger than MaxTransferSize is written in chunks, appending after the first one.
            // For this, we will store the data in the base command (as opposed to storing in the wrapper of this command as some
            // test commands do.  We will do this in this case because there isn't any uhhh...smarter way to do this.
            this.Log("Execute()", "Executing RfNvWriteV2: Write of NV Id " + this.NvItem, TraceEventType.Information);
            List<byte> writebytes = new List<byte>();
            bool done = true;
            int count = 0;
            int bytesleft = this.ItemData.Count();
            AppendFlagEnum tempFlag = this.AppendFlag;  // We need to store the append flag after each command, since the command will adjust it as necessary

            // MaxTransferSize must be positive; Execute resets it to 0 when it finishes, so it has
            // to be set again before every write.
            if (this.MaxTransferSize <= 0)
            {
                throw new TestCommandException(TestCommandErrorCode.RfNvWriteFailed, this, "RF NV V2 write MaxTransferSize was not set, value was: " + this.MaxTransferSize, TraceEventType.Error);
            }
            // Data no larger than one transfer goes out in a single pass without splitting. Larger
            // data is copied aside so ItemData can hold one chunk at a time.
            if (this.ItemData.Count() > this.MaxTransferSize)
            {
                writebytes.AddRange(this.ItemData.ToArray());
            }

            do
            {
                if (writebytes.Count() > 0)
                {
                    this.ItemData.Clear();
                    int size = 0;
                    // Chunks are taken from the front of the data in order. For example, 300 bytes
                    // with a maximum of 128 go out as 128, 128 and 44.
                    if (bytesleft > this.MaxTransferSize)
                    {
                        size = this.MaxTransferSize;
                        done = false;
                    }
                    else
                    {
                        size = bytesleft;
                        done = true;
                    }
                    // The start index is the total minus the bytes left, which is the first byte
                    // not yet sent.
                    this.ItemData.AddRange(writebytes.GetRange(writebytes.Count() - bytesleft, size));
                    bytesleft = bytesleft - size;
                    // Only the first chunk keeps the caller's flag; every later chunk appends so
                    // it does not overwrite what was already written.
                    if (count > 0)
                    {
                        this.AppendFlag = AppendFlagEnum.OPEN_FOR_APPEND;
                    }
                }
                base.Execute();
                if (writebytes.Count() > 0)
                {
                    if (done == false)
                    {
                        this.Log("Execute()", "Write of NV Id " + this.NvItem + " requires additional writes of " + bytesleft + " bytes.", TraceEventType.Information);
                    }
                    else
                    {
                        this.Log("Execute()", "Write of NV Id " + this.NvItem + " is complete, total data size " + writebytes.Count() + "bytes", TraceEventType.Information);
                    }
                }
                count++;
            }
            while (done == false);
            // The caller's flag is put back after the loop. A chunk that throws leaves the flag
            // and ItemData in their chunked state.
            this.AppendFlag = tempFlag;
            // Setting this to 0 forces the caller to set MaxTransferSize before the next Execute,
            // or the check above throws.
            this.MaxTransferSize = 0;
            return 0;
        }

        #endregion Methods
        
        public enum AppendFlagEnum : byte
        {
            OPEN_FOR_WRITE = 0x00,
            OPEN_FOR_APPEND = 0x01,
        }


        public enum ErrorCodeEnum : byte
        {
            RFNV_WRITE_SUCCESS = 0x02,
            RFNV_WRITE_FAILED = 0x03,
            RFNV_INVALID_SIZE = 0x05,
            RFNV_FILE_OPEN_FAIL = 0x07,
        }

    }
}
