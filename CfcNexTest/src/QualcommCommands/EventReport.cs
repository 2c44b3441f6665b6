using System.Collections.Generic;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    ///  The Event Report command is used to declare that an Event
    ///  identifier has been issued by the Firmware.
    ///  Event Reporting can be turned ON or OFF.
    ///  This command supports a filtering mechanism that can enable
    ///  denote reporting OFF other than the ones set by the event mask
    /// </summary>
    public class EventReport : QualcommCommand
    {
        /// <summary>
        /// This field represents the length in byte units from CMD CODE field complete
        /// event packet
        /// </summary>
        public ushort Length { get; set; }
        /// <summary>
        /// This represents the events.
        /// The Format of event contains the EVENT ID and Timestamp and Optional payload
        /// Variable length 
        /// </summary>
        public List<byte> Events { get; set; }
        /// <summary>
        /// This represents the Timestamp of the event Id
        /// as defined by Interface Spec the timestamp can be of 1(truncated) or 8 bytes
        /// </summary>
        public List<byte> Time { get; set; }
        /// <summary>
        /// This is optional. If the EVENT ID indicates that payload is supported
        /// then the Payload contains the length of the payload
        /// </summary>
        public byte PayloadLen { get; set; }
        /// <summary>
        /// PayLoad Data is the associated event data with specific Event ID.
        /// The quantity of data depends the on event and its length specified
        /// in PAYLOAD_LEN field
        /// </summary>
        public List<byte> PayloadData { get; set; }

        public class EventID
        {
            public ushort EventId;
            public byte Reserved;
            public PAYLOAD_LENGTH_FLAG EventReportPayLoadLengthFlag;
            public TIME_LENGTH EventReportTimeLength;
        }

        public EventID EventIDFormat { get; set; }


        /// <summary>
        /// 0x60 is the command code that tags this request and its reply as an Event Report.
        /// </summary>
        public EventReport()
        {
            // The command code for Event Report.  
            CommandCode = 0x60;
        }

        /// <summary>
        /// Reply layout used here: command code at index 0, a 16-bit length at index 1, then Length
        /// bytes of event data from index 3. Every later offset is relative to the start of Events,
        /// not the raw reply.
        /// </summary>
        protected override void ParseResponseData()
        {
            var eventTimeLength = 0;
            Length = ReceivedDataBytes.ToUInt16(1);
            // A length below 2 is rejected because the two event ID bytes are the minimum that
            // must be present before any field can be decoded.
            if ((ReceivedDataBytes.Count < this.Length) || (this.Length < 2))
            {
                Log("EventReport", "TestCommandErrorCode.EventResponseIsLessThenSpecfiedLength", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventResponseIsLessThenSpecfiedLength, this, "EventReport is less then specfied length", TraceEventType.Error);
            }
            // Events is a copy of the event span, so the offsets below (0 to 1 for the ID, 2
            // onward for the time) do not depend on the reply header.
            Events = ReceivedDataBytes.GetRange(3, Length);
            var eventId = Events.GetRange(0, 2);
            EventIDFormat = new EventID();
            // The event ID is 12 bits: all of the second byte, shifted up by 4, joined with the
            // high nibble of the first byte. Example: bytes 0x5A, 0x01 give (0x01 << 4) | 0x5 =
            // 0x15.
            EventIDFormat.EventId = System.Convert.ToUInt16(eventId[1] << 4 | ((eventId[0] & 0xF0) >> 4));
            // Bit 3 of the first byte is kept masked in place, so Reserved is either 0 or 8, not 0
            // or 1.
            EventIDFormat.Reserved = System.Convert.ToByte(eventId[0] & 0x08);
            // Bits 1 and 2 of the first byte are validated against PAYLOAD_LENGTH_FLAG before the
            // flag is stored. Two bits give the values 0 to 3, and all four are defined members.
            if (!System.Enum.IsDefined(typeof(PAYLOAD_LENGTH_FLAG), ((eventId[0] & 0x06) >> 1)))
            {
                Log("EventReport", "TestCommandErrorCode.EventIDPayloadDataIsUndefined", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventIDPayloadDataIsUndefined, this, "Undefined Payload", TraceEventType.Error);
            }
            EventIDFormat.EventReportPayLoadLengthFlag = (PAYLOAD_LENGTH_FLAG)System.Enum.Parse(typeof(PAYLOAD_LENGTH_FLAG), System.Convert.ToByte((eventId[0] & 0x06) >> 1).ToString());
            // Bit 0 of the first byte selects the timestamp size. Both of its values map to
            // TIME_LENGTH members.
            if (!System.Enum.IsDefined(typeof(TIME_LENGTH), (eventId[0] & 0x01)))
            {
                Log("EventReport", "TestCommandErrorCode.EventIDTimeDataIsUndefined", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventIDTimeDataIsUndefined, this, "Undefined Time Length", TraceEventType.Error);
            }
            EventIDFormat.EventReportTimeLength = (TIME_LENGTH)System.Enum.Parse(typeof(TIME_LENGTH), System.Convert.ToByte(eventId[0] & 0x01).ToString());

            // The timestamp size follows from the flag: 8 bytes for a full stamp and 2 bytes for a
            // truncated one. The final else is reached only if TIME_LENGTH gains members.
            if (EventIDFormat.EventReportTimeLength == TIME_LENGTH.FULL_TIME_STAMP_8_BYTES)
            {
                eventTimeLength = 8;
            }
            else if (EventIDFormat.EventReportTimeLength == TIME_LENGTH.TRUNCATED_TIMESTAMP)
            {
                eventTimeLength = 2;
            }
            else
            {                
                Log("EventReport", "TestCommandErrorCode.EventIDTimeDataIsUndefined", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventIDTimeDataIsUndefined, this, "Undefined Time Length", TraceEventType.Error);
            }
            // The ID and timestamp must both fit inside Events before the timestamp is sliced;
            // otherwise GetRange would throw a less descriptive error.
            if (Events.Count < 2 + eventTimeLength)
            {
                Log("EventReport", "TestCommandErrorCode.EventIDTimeIndexOutOfRange", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventIDTimeIndexOutOfRange, this, "EventIDTimeIndexIsOutOfRange", TraceEventType.Error);
            
            }
            // The timestamp starts right after the two ID bytes, for example at offsets 2 to 9
            // when the full 8-byte stamp is used.
            Time = Events.GetRange(2, eventTimeLength);
            // With no payload, PayloadData is set to null rather than to an empty list, so callers
            // must check for null.
            if (EventIDFormat.EventReportPayLoadLengthFlag == PAYLOAD_LENGTH_FLAG.N0_PAYLOAD_DATA)
            {
                PayloadData = null;
                return;
            }
            else if (EventIDFormat.EventReportPayLoadLengthFlag == PAYLOAD_LENGTH_FLAG.ONE_BYTE_OF_PAYLOAD_DATA_NO_LENGTH)
            {
                // Each fixed-size payload sits right after the timestamp and needs its own bounds
                // check before it is sliced.
                if (Events.Count < 2 + eventTimeLength + 1)
                {
                    Log("EventReport", "TestCommandErrorCode.EventIDTimeIndexOutOfRange", TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.EventIDTimeIndexOutOfRange, this, "EventIDTimeIndexIsOutOfRange", TraceEventType.Error);
                }
                PayloadData = Events.GetRange((2 + eventTimeLength), 1);
                return;
            }
            else if (EventIDFormat.EventReportPayLoadLengthFlag == PAYLOAD_LENGTH_FLAG.TWO_BYTE_OF_PAYLOAD_DATA_NO_LENGTH)
            {
                if (Events.Count < 2 + eventTimeLength + 2)
                {
                    Log("EventReport", "TestCommandErrorCode.EventIDTimeIndexOutOfRange", TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.EventIDTimeIndexOutOfRange, this, "EventIDTimeIndexIsOutOfRange", TraceEventType.Error);
                }
                PayloadData = Events.GetRange((2 + eventTimeLength), 2);
                return;
            }
            else if (EventIDFormat.EventReportPayLoadLengthFlag == PAYLOAD_LENGTH_FLAG.PAYLOAD_LENGTH_FIELD_REQUIRED)
            {
                if (Events.Count < 2 + eventTimeLength + 1)
                {
                    Log("EventReport", "TestCommandErrorCode.EventIDTimePayLoadOutOfRange" + string.Format("The Event Count = {0} The required count = {1} ", Events.Count, (2 + eventTimeLength + 1)), TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.EventIDTimePayLoadOutOfRange, this, "EventIDTimePayLoadOutOfRange", TraceEventType.Error);
                }
                // PayloadLen is a single byte, so a length-prefixed payload holds at most 255
                // bytes.
                PayloadLen = Events.ElementAt(2 + eventTimeLength);
                if (Events.Count < 2 + eventTimeLength + 1 + PayloadLen)
                {
                    Log("EventReport", "TestCommandErrorCode.EventIDTimePayLoadOutOfRange" + string.Format("The Event Count = {0} The required count = {1}", Events.Count, (2 + eventTimeLength + 1 + PayloadLen)), TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.EventIDTimePayLoadOutOfRange, this, "EventIDTimePayLoadOutOfRange", TraceEventType.Error);
                }
                // The payload starts one byte past the timestamp end, where the length byte is
                // counted.
                PayloadData = Events.GetRange(2 + eventTimeLength + 1, PayloadLen);
                
            }
            else
            {
                Log("EventReport", "TestCommandErrorCode.EventIDPayLoadDataIsUndefined", TraceEventType.Information);
                throw new TestCommandException(TestCommandErrorCode.EventIDPayLoadDataIsUndefined, this, "Undefined Time Length", TraceEventType.Error);
            }
        }
        /// <summary>
        /// Values are the 2-bit payload flag taken from the event ID, so they must stay in the
        /// range 0 to 3.
        /// </summary>
        public enum PAYLOAD_LENGTH_FLAG
        {
            N0_PAYLOAD_DATA = 0x0,
            ONE_BYTE_OF_PAYLOAD_DATA_NO_LENGTH = 0x01,
            TWO_BYTE_OF_PAYLOAD_DATA_NO_LENGTH = 0x02,
            PAYLOAD_LENGTH_FIELD_REQUIRED = 0x3
        }
        /// <summary>
        /// Values are the 1-bit time-length flag from the event ID: 0 means an 8-byte stamp and 1
        /// means a 2-byte stamp.
        /// </summary>
        public enum TIME_LENGTH
        {
            FULL_TIME_STAMP_8_BYTES = 0x0,
            TRUNCATED_TIMESTAMP = 0x1
        }
    }
}
