/*
 * Decodes a phone status report into read-only properties. The constructor only fixes the command
 * code, and there is no Build override, so the request is left to the base class.
 * ParseResponseData reads each field from a fixed byte offset in the received data, starting at
 * offset 4. Two fields need a decision. A good-frames byte outside the defined range becomes
 * UNKNOWN. The entry-reason word at offset 32 goes into the analog or the CDMA property, depending
 * on the RF mode read earlier in the same parse.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class DMSSStatus : QualcommCommand
    {
        /// <summary>
        /// Enumeration StatusRfMode
        /// </summary>
        public enum StatusRfMode : ushort
        {
            ANALOG = 0,
            CDMA_CELLULAR = 1,
            CDMA_PCS = 2,
            SLEEP_MODE = 3,
            GPS = 4,
            _1XEVDO = 5,
        }
        /// <summary>
        /// Enumeration StatusCdmaRxState
        /// </summary>
        public enum StatusCdmaRxState : ushort
        {
            ENTERING_CDMA = 0,
            SYNC_CHANNEL = 1,
            PAGING_CHANNEL = 2,
            TRAFFIC_CHANNEL_INITIALIZATION = 3,
            TRAFFIC_CHANNEL = 4,
            EXIT = 5,
        }
        /// <summary>
        /// Enumeration StatusEntryReasonAnalog
        /// </summary>
        public enum StatusEntryReasonAnalog : ushort
        {
            NORMAL_ANALOG_OPERATION = 0,
            DIGITAL_TO_ANALOG_HANDOFF = 1,
            ORIGINATE_CALL_IN_ANALOG_MODE = 2,
            PAGE_RESPONSE = 3,
            VOICE_CHANNEL_ASSIGNMENT = 4,
            CONTINUE_PREVIOUS_OPERATION = 5,
            ENTER_OFFLINE_ANALOG_MODE = 6,
        }
        /// <summary>
        /// Enumeration: Entry Reason Cdma
        /// </summary>
        public enum StatusEntryReasonCdma : ushort
        {
            NORMAL_CDMA = 0,
            CONTINUE_PREVIOUS_OPERATION = 1,
            ENTER_CDMA_OFFLINE_MODE = 2,
            ORIGINATE_CALL_IN_CDMA_MODE = 3,
        }
        /// <summary>
        /// Enumeration: Cdma Good Frames
        /// </summary>
        public enum StatusCdmaGoodFrames : sbyte
        {
            FIVE_OR_MORE_BAD_FRAMES = 0,
            GOOD_FRAMES = 1,
            UNKNOWN = -1,
        }

        public uint Esn { get; private set; }

        public StatusRfMode rfMode { get; private set; }

        public uint AnalogMIN1 { get; private set; }

        public uint CdmaMIN1 { get; private set; }

        public ushort AnalogMIN2 { get; private set; }

        public ushort CdmaMIN2 { get; private set; }

        public StatusCdmaRxState CdmaRxState { get; private set; }

        public StatusCdmaGoodFrames CdmaGoodFrames { get; private set; }

        public ushort AnalogCorrectedFrames { get; private set; }

        public ushort AnalogBadFrames { get; private set; }

        public ushort AnalogWordSyncs { get; private set; }

        // Only used for Analog mode
        public StatusEntryReasonAnalog EntryReasonAnalog { get; private set; }

        // Only used for CDMA
        public StatusEntryReasonCdma EntryReasonCdma { get; private set; }

        /// <summary>
        /// Band Class 0, 300-319;350-399, same as IS-98D
        /// Band Class 1, 0-1023, same as IS-98D
        /// </summary>
        public ushort CurrentChan { get; private set; }

        // Used with the current Base Station Pilot PN Offset
        public byte CdmaCodeChan { get; private set; }

        // Current Cell Base PN Offset
        public ushort PilotBase { get; private set; }

        // Sid of Network
        public ushort Sid { get; private set; }

        // Nid of Network
        public ushort Nid { get; private set; }

        public ushort LocaID { get; private set; }

        public ushort Rssi { get; private set; }

        public byte Power { get; private set; }

	    /// <summary>
	    /// Constructor
	    /// </summary>
	    public DMSSStatus()
        {
            // Command code 12 selects this status request; every property keeps its default until
            // a response has been parsed.
            CommandCode = 12;
        }

        /// <summary>
        /// Parse response data from command and save it to public properties of the object instantiating this class.
        /// </summary>
        protected override void ParseResponseData()
        {
            // Offsets 0-3 are not read here; the layout ends with the one-byte Power at offset 47,
            // so the received data must hold at least 48 bytes.
            Esn = ReceivedDataBytes.ToUInt32(4);
            rfMode = (StatusRfMode)ReceivedDataBytes.ToUInt16(8);
            AnalogMIN1 = ReceivedDataBytes.ToUInt32(10);
            CdmaMIN1 = ReceivedDataBytes.ToUInt32(14);
            AnalogMIN2 = ReceivedDataBytes.ToUInt16(18);
            CdmaMIN2 = ReceivedDataBytes.ToUInt16(20);
            // CdmaRxState is read from offset 23, after CdmaMIN2 at 20-21; the byte at 22 is not
            // stored in any property.
            CdmaRxState = (StatusCdmaRxState)ReceivedDataBytes.ToUInt16(23);
            // This byte is checked first because the enum is signed and defines only 0 and 1
            // besides UNKNOWN; for example, a raw value of 5 becomes UNKNOWN (-1) rather than an
            // undefined enum value.
            byte cdmagoodframebyte = ReceivedDataBytes[25];
            if (cdmagoodframebyte > 1)
            {
                CdmaGoodFrames = StatusCdmaGoodFrames.UNKNOWN;
            }
            else
            {
                // Only 0 or 1 reach this line, so Convert.ToSByte cannot overflow.
                CdmaGoodFrames = (StatusCdmaGoodFrames)Convert.ToSByte(cdmagoodframebyte);
            }
            AnalogCorrectedFrames = ReceivedDataBytes.ToUInt16(26);
            AnalogBadFrames = ReceivedDataBytes.ToUInt16(28);
            AnalogWordSyncs = ReceivedDataBytes.ToUInt16(30);

            // new UInt16() is 0, which is ANALOG; every other mode, including values outside the
            // enum, takes the CDMA branch. Only one entry-reason property is written per parse, so
            // the other keeps whatever it held before (0 on a new object).
            if (new UInt16() == (UInt16)rfMode) // Capture Analog or CDMA specific Entry Reason
            {
                EntryReasonAnalog = (StatusEntryReasonAnalog)ReceivedDataBytes.ToUInt16(32);
            }
            else
            {
                EntryReasonCdma = (StatusEntryReasonCdma)ReceivedDataBytes.ToUInt16(32);
            }

            // The channel ranges per band class listed on the property are not checked here; the
            // raw value is stored as read.
            CurrentChan = ReceivedDataBytes.ToUInt16(34);
            CdmaCodeChan = ReceivedDataBytes[36];
            PilotBase = ReceivedDataBytes.ToUInt16(37);
            Sid = ReceivedDataBytes.ToUInt16(39);
            Nid = ReceivedDataBytes.ToUInt16(41);
            LocaID = ReceivedDataBytes.ToUInt16(43);
            Rssi = ReceivedDataBytes.ToUInt16(45);
            Power = ReceivedDataBytes[47];
        }
    }
}
