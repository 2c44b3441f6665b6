/*
 * Builds and parses two diagnostic ADC requests: one starts reads on a list of channels and one
 * fetches their readings. Both write a header that differs only in its final UInt16 (0x0023 versus
 * 0x0024). Build then appends a UInt16 channel count, a zero reserved UInt16 and one ulong per
 * Channels entry, so Channels must be sized and filled before Build. The start-read reply is read
 * partly by byte offset and partly by slicing ReceiveString into 24-character entries, while the
 * readings reply is read by byte offset alone; both parsers throw TestCommandException on a
 * nonzero per-channel error field.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class ADC_DIAG_CMDAL_STARTREAD : QualcommCommand
    {
        /// <summary>
        /// Channel words that Build sends in order; until setChannelSize runs or an array is
        /// assigned this is null, and Build throws NullReferenceException.
        /// </summary>
        public ulong[] Channels { get; set; }
        public String ResponseData
        {
            get { return this.ReceiveString; }
        }
        public String ResponseDataTest { get; private set; }
        public String ResponseDataTestFull { get; private set; }
        /// <summary>
        /// Reads one channel specification from text: the getters parse fixed slices of
        /// unparseddata as base-10 numbers, and the setters discard whatever is assigned. For
        /// "0000000300000007", nDeviceIdx is 3 and nChannelIdx is 7; a slice with non-digits throws
        /// FormatException, and a string under 16 characters throws ArgumentOutOfRangeException.
        /// </summary>
        public struct AdcDiagDAL_ChannelSpecificationStruct
        {
            public String unparseddata;
            public UInt32 nDeviceIdx
            {
                get { return Convert.ToUInt32(unparseddata.Substring(0, 8)); }
                set { }
            }
            public UInt32 nChannelIdx
            {
                get { return Convert.ToUInt32(unparseddata.Substring(8 , 8)); }
                set { }
            }
        };
        /// <summary>
        /// Reads one 24-character start-read entry: result parses characters 16–19 in base 10, so
        /// "0000" means success; the parser sets only unparseddata.
        /// </summary>
        public struct AdcDiagDAL_ErrorResultStruct 
        {
            public String unparseddata;
            public ADC_DIAG_CMDAL_STARTREAD.AdcDiagDAL_ChannelSpecificationStruct channel;
            internal byte reservedByteOne;
            internal byte reservedByteTwo;
            public UInt16 result
            {
                get { return Convert.ToUInt16(unparseddata.Substring(16, 4)); }
                set { }
            }
        };
        public UInt32 StartReadTime { get; private set; }
        public UInt16 ResultCount { get; private set; }
        public String[] ErrorResult { get; private set; }
        public ADC_DIAG_CMDAL_STARTREAD()
        {
            this.CommandCode = (Byte)0x4b;
        }
        /// <summary>
        /// Replaces Channels with a zeroed array of the given length and drops earlier entries; a
        /// negative size throws OverflowException.
        /// </summary>
        public void setChannelSize(int ChannelSize)
        {
            this.Channels = new ulong[ChannelSize];
        }
        protected override void AddHeader()
        {
            this.SendDataBytes.Add((byte)0x4b);
            this.SendDataBytes.Add((byte)0x4b);
            this.SendDataBytes.Add((UInt16)0x0023);
        }
        public override int Build()
        {
            // The length is cut to 16 bits and the loop uses the cut value, so 65,537 entries are
            // announced and sent as 1 channel; an empty array sends a count of 0 and no channel
            // words.
            UInt16 ChannelCount = (UInt16)this.Channels.Length;
            this.SendDataBytes.Add(ChannelCount);//channel Count
            this.SendDataBytes.Add((UInt16)0x0000);//Reserved
            for (int i = 0; i < ChannelCount; i++)
            {
                this.SendDataBytes.Add(this.Channels[i]);
            }
            return 0;
        }
        protected override void ParseResponseData()
        {
            // These offsets are byte positions read in whatever order the conversion library is
            // set to at the time; the readings parser sets that order library-wide.
            this.StartReadTime = this.ReceivedDataBytes.ToUInt32(4);
            this.ResultCount = this.ReceivedDataBytes.ToUInt16(8);

            AdcDiagDAL_ErrorResultStruct[] errorResults = new AdcDiagDAL_ErrorResultStruct[this.ResultCount];
            // Entries come from ReceiveString, not the byte buffer: entry i starts at character 12
            // + 24*i, so with ResultCount 2 the slices are characters 12–35 and 36–59. A
            // ResultCount of 0 skips the loop.
            int pointer = 12;
            for (int i = 0; i < this.ResultCount; i++)
            {
                ResponseDataTestFull= ReceiveString;
                ResponseDataTest = ReceiveString.Substring(pointer, 12);
                errorResults[i].unparseddata = (ReceiveString.Substring(pointer,24));
                pointer = pointer + 24;
                if (errorResults[i].result != 0x00)
                {
                    throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.UnrecognizedStatusErrorCode, this,
                    "Cannot Read NV because of an internal DMSS use error.  Error Code 0x01",
                    System.Diagnostics.TraceEventType.Error);
                }
            }           
        }
    }


    public class ADC_DIAG_CMDAL_GETREADINGS : QualcommCommand
    {
        public UInt16 ChannelCount { get; private set; }
        public UInt64[] Channels { get; set; }
        public String ResponseData { get { return this.ReceiveString; } }
        public UInt16 ResultCount { get; private set; }
        public AdcDiagDAL_ReadResultStruct[] readResultStruct { get; set; }
        public String[] unparseddataForStruct { get; set; }

        public struct AdcDiagDAL_ChannelSpecificationStruct
        {
            public String unparseddata;
            public UInt32 nDeviceIdx
            {
                get { return Convert.ToUInt32(unparseddata.Substring(0, 8)); }
                private set { }
            }
            public UInt32 nChannelIdx
            {
                get { return Convert.ToUInt32(unparseddata.Substring(8 , 8)); }
                private set { }
            }
        };

        /// <summary>
        /// Reads one reading from text, each field parsed in base 10 from a fixed slice; each slice
        /// starts at twice the field's byte offset inside a record in ParseResponseData (nReadTime:
        /// byte 8, character 16; nCode: byte 28, character 56). No getter reads characters 28–31.
        /// </summary>
        public struct AdcDiagDAL_ReadResultStruct
        {
            public String unparseddata;
            public AdcDiagDAL_ChannelSpecificationStruct Channel;
            internal byte reservedByteOne;
            internal byte reservedByteTwo;
            internal byte reserved2ByteOne;
            internal byte reserved2ByteTwo;
            internal byte reserved2ByteThree;
            internal byte reserved2ByteFour;
            public UInt32 nReadTime
            {
                get { return Convert.ToUInt32(unparseddata.Substring(16, 8)); }
                set { }
            }
            public UInt16 eErrors
            {
                get { return Convert.ToUInt16(unparseddata.Substring(24, 4)); }
                set { }
            }
            public Int32 nPhysical
            {
                get { return Convert.ToInt32(unparseddata.Substring(32, 8)); }
                set { }
            }
            public UInt32 nPercent
            {
                get { return Convert.ToUInt32(unparseddata.Substring(40, 8)); }
                set { }
            }
            public UInt32 nMicrovolts
            {
                get { return Convert.ToUInt32(unparseddata.Substring(48, 8)); }
                set { }
            }
            public UInt32 nCode
            {
                get { return Convert.ToUInt32(unparseddata.Substring(56, 8)); }
                set { }
            }
        };

        public UInt32 nReadTime { get; private set; }
        public UInt16 eErrors { get; private set; }
        public Int32 nPhysical { get; private set; }
        public UInt32 nPercent { get; private set; }
        public UInt32 nMicrovolts { get; private set; }
        public UInt32 nCode { get; private set; }
        public String[] ReadResult { get; private set; }

        public void setChannelSizeGetReadings(int ChannelSize)
        {
            this.Channels = new ulong[ChannelSize];
        }

        public ADC_DIAG_CMDAL_GETREADINGS()
        {
            this.CommandCode = (Byte)0x4b;
        }
        protected override void AddHeader()
        {
            this.SendDataBytes.Add((byte)0x4b);
            this.SendDataBytes.Add((byte)0x4b);
            this.SendDataBytes.Add((UInt16)0x0024);
        }
        public override int Build()
        {
            UInt16 ChannelCount = (UInt16)this.Channels.Length;
            this.SendDataBytes.Add(ChannelCount);//channel Count
            this.SendDataBytes.Add((UInt16)0x0000);//Reserved
            for (int i = 0; i < ChannelCount; i++)
            {
                this.SendDataBytes.Add(this.Channels[i]);
            }
            return 0;
        }

        protected override void ParseResponseData()
        {
            // This is a static, library-wide setting, so later conversions anywhere in the
            // process, the start-read parser among them, read little-endian until it is changed
            // again.
            Pritatro.DraleBex.Conversions.Conversion.ByteArrayOrder = Pritatro.DraleBex.Conversions.ByteOrder.LittleEndian;
            this.ResultCount = this.ReceivedDataBytes.ToUInt16(4);

            int index = 8;

            // Only one reading is accepted: any other count, 0 included, throws before any field
            // is read, so the loop runs once.
            if (this.ResultCount != 1)
            {
                throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.UnrecognizedStatusErrorCode, this,
                    "Cannot Read NV because of an internal DMSS use error.  Error Code 0x01",
                    System.Diagnostics.TraceEventType.Error);
            }

            // Records start at byte 8 and lie 36 bytes apart; the first 8 bytes of a record are
            // skipped, so the one accepted record puts nReadTime at byte 16 and nCode at byte 36.
            for (int i = 0; i < this.ResultCount; i++)
            {   
                this.nReadTime = this.ReceivedDataBytes.ToUInt32(index + 8);
                this.eErrors = this.ReceivedDataBytes.ToUInt16(index + 12);
                this.nPhysical = this.ReceivedDataBytes.ToInt32(index + 16);
                this.nPercent = this.ReceivedDataBytes.ToUInt32(index + 20);
                this.nMicrovolts = this.ReceivedDataBytes.ToUInt32(index + 24);
                this.nCode = this.ReceivedDataBytes.ToUInt32(index + 28);
                index = index + 36;

                // The fields are stored before this check, so they still hold the failing
                // reading's values when the exception leaves.
                if (this.eErrors != 0x00)
                {
                    throw new testcommandsharp.TestCommandException(
                        testcommandsharp.TestCommandErrorCode.UnrecognizedStatusErrorCode, this,
                        "Error code not 0x00",
                        System.Diagnostics.TraceEventType.Error);
                }
            }

        }
    }
}
