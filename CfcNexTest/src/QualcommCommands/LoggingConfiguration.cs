/*
 * Builds requests that read, write or size the phone's log masks, decodes their responses, and
 * edits the in-memory mask bit by bit. LoggingOperation drives both directions: Build uses it to
 * choose which fields to send, and ParseResponseData uses it to choose which fields to read. A
 * GetLogMask response fills NumberOfLogMaskItems and LogMask, the same state that the bit-editing
 * methods and a SetLogMask request use, so a received mask can be changed and sent back. Bit edits
 * turn a log code into an equipment ID and a bit position, and refuse codes whose equipment ID
 * differs from EquipmentId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class LoggingConfiguration : QualcommCommand
    {
        /// <summary>
        /// 16 is also the number of equipment IDs that the single leading hex digit of a log code
        /// can name (0-F); see ParseLogCodeInfo.
        /// </summary>
        protected int MaxEquipmentIds { get { return 16; } }

        public LoggingOperationType LoggingOperation { get; set; }

        public LogEquipmentId EquipmentId { get; set; }

        public uint Status { get; private set; }

        public UInt32[] NumberOfLogMaskItemsForAllEquipment { get; private set; }

        public Byte[] LogMask { get; set; }

        public UInt32 NumberOfLogMaskItems { get; set; }

        protected UInt32 NumberOfLogMaskBytes
        {
            get
            {
                var requiredBits = NumberOfLogMaskItems;
                // Rounds up to whole bytes at one bit per item: 1000 items need 125 bytes, 1001
                // need 126, and 0 items give 0, which SetMaskBit rejects.
                return (requiredBits + 7) / 8;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingConfiguration()
        {
            CommandCode = 115;
        }

        public override int Build()
        {
            // Three zero bytes come first, then the four-byte operation value.
            SendDataBytes.Add((UInt16) 0); // pad bytes 1-2
            SendDataBytes.Add((Byte) 0); // pad byte 3
            SendDataBytes.Add((UInt32)LoggingOperation);

            // GetLogMask adds only the equipment ID; SetLogMask adds the ID, the item count and
            // the mask bytes; any other operation sends nothing after the operation value.
            if (LoggingOperation == LoggingOperationType.GetLogMask)
            {
                SendDataBytes.Add((UInt32)(byte)EquipmentId);
            }
            else if (LoggingOperation == LoggingOperationType.SetLogMask)
            {
                SendDataBytes.Add((UInt32)(byte)EquipmentId);
                SendDataBytes.Add(NumberOfLogMaskItems);
                // The whole LogMask array is sent, whatever its length compared with
                // NumberOfLogMaskItems.
                SendDataBytes.AddRange(LogMask);
            }

            return (0);
        }

        protected override void ParseResponseData()
        {
            // Status 0 means success, 1 means an invalid equipment ID, and any other value is
            // treated as an unknown, critical error; both failures throw before any other field is
            // read.
            Status = ReceivedDataBytes.ToUInt32(8);

            if (Status == 1)
            {
                throw new TestCommandException(TestCommandErrorCode.LoggingConfigurationResponseStatusErrorOfInvalidEquipmentId, this, "Invalid equipment ID for logging configuration command", TraceEventType.Error);
            }
            else if (Status != 0)
            {
                throw new TestCommandException(TestCommandErrorCode.LoggingConfigurationUnknownResponseStatusError, this, "Unknown response status error for logging configuration command", TraceEventType.Critical);
            }

            if (LoggingOperation == LoggingOperationType.RetrieveIdRanges)
            {
                // Sixteen four-byte counts follow at offsets 12, 16, ... 72, and index i holds the
                // item count for equipment ID i.
                NumberOfLogMaskItemsForAllEquipment = new uint[MaxEquipmentIds];

                for (int index = 0; index < MaxEquipmentIds; ++index)
                {
                    NumberOfLogMaskItemsForAllEquipment[index] = ReceivedDataBytes.ToUInt32(12 + (index * 4));
                }
            }
            else if (LoggingOperation == LoggingOperationType.GetLogMask)
            {
                // Setting the item count here also changes NumberOfLogMaskBytes, so the mask is
                // read as ceil(count/8) bytes from offset 20; for example, 100 items read 13
                // bytes, offsets 20-32.
                NumberOfLogMaskItems = ReceivedDataBytes.ToUInt32(16);
                LogMask = ReceivedDataBytes.GetRange(20, (int)NumberOfLogMaskBytes).ToArray();
            }
        }

        public void EnableLogCodeMaskBit(int logCode)
        {
            SetLogCodeBitInLogMask(logCode, true);
        }

        public void DisableLogCodeMaskBit(int logCode)
        {
            SetLogCodeBitInLogMask(logCode, false);
        }

        public void DisableAllLogCodeMaskBits()
        {
            // LogMask must already exist; its length is kept and each byte is cleared, whatever
            // the item count says.
            for (int index = 0; index < LogMask.Length; ++index)
            {
                LogMask[index] = 0;
            }
        }

        protected void SetLogCodeBitInLogMask(int logCode, bool enable)
        {
            byte equipmentId = 0;
            int index = -1;
            int byteIndex = -1;
            int bitIndex = -1;

            ParseLogCodeInfo(logCode, out equipmentId, out index, out byteIndex, out bitIndex);
            // The mask holds bits for one equipment ID only, so the code's ID must match
            // EquipmentId; for example, code 0x1098 can change a mask only when EquipmentId is 1.
            if ((byte)EquipmentId != equipmentId)
            {
                throw new TestCommandException(TestCommandErrorCode.LoggingConfigurationSetLogCodeMaskBitErrorBecauseLogCodeEquipmentIdDoesNotMatchLoggingConfigEquipmentId, this, "Cannot set log mask bit because log code equipment ID does not match this logging configuration object's equipment ID.", TraceEventType.Error);
            }

            SetMaskBit(byteIndex, bitIndex, enable);
        }

        public void ParseLogCodeInfo(int logCode, out byte equipmentId, out int maskIndex, out int byteIndex, out int bitIndex) 
        {
            // The code is written as at least four uppercase hex digits; the first digit is the
            // equipment ID and the rest is the bit index in the mask. Example: 0x1098 gives
            // "1098", so equipment 1, index 0x098 = 152, byte 19, bit 0. Values above 0xFFFF give
            // more digits, which lengthens the index part while only the first digit names the
            // equipment.
            var logCodeString = logCode.ToString("X4");
            equipmentId = Convert.ToByte(logCodeString.Substring(0, 1), 16);
            maskIndex = Convert.ToInt32(logCodeString.Substring(1), 16);
            byteIndex = maskIndex / 8;
            bitIndex = maskIndex % 8;
        }

        protected void SetMaskBit(int byteIndex, int bitIndex, bool enable)
        {
            byte newByteValue = 0;
            byte originalByteValue = 0;

            // A mask size of zero means no item count is known yet, so there is nothing to
            // allocate or index.
            if (NumberOfLogMaskBytes == 0)
            {
                throw new TestCommandException(TestCommandErrorCode.LoggingConfigurationSetLogCodeMaskBitErrorBecauseMaskLengthIsLessThanMaskBitToSet, this, "Cannot set log mask bit because number of log mask items property has not been set yet.", TraceEventType.Error);
            }

            if (LogMask == null)
            {
                // A missing mask is created all zero at the size the item count implies, so the
                // first bit that is enabled leaves every other bit cleared.
                LogMask = new byte[NumberOfLogMaskBytes];
            }

            // The check uses the actual array length, which can differ from the item count if
            // LogMask was assigned directly.
            if (byteIndex >= LogMask.Length)
            {
                throw new TestCommandException(TestCommandErrorCode.LoggingConfigurationSetLogCodeMaskBitErrorBecauseMaskLengthIsLessThanMaskBitToSet, this, "Cannot set log mask bit because log code byte index exceeds length of the current log mask.", TraceEventType.Error);
            }

            originalByteValue = LogMask[byteIndex];
            
            if (enable)
            {
                // Bit 0 is the least significant bit of its byte; for example, enabling bit 1
                // turns 0x05 into 0x07.
                var andMask = (byte)(1 << bitIndex); 
                newByteValue = (byte)(originalByteValue | andMask); // sets the bit
            }
            else
            {
                // Every bit except the target stays set in this mask; for example, disabling bit 0
                // turns 0x05 into 0x04.
                var andMask = (byte)~(1 << bitIndex); 
                newByteValue = (byte)(originalByteValue & andMask); // clears the bit
            }

            LogMask[byteIndex] = newByteValue;
        }

        /// <summary>
        /// These values are sent as the four-byte operation word; DisableLoggingService and
        /// Reserved send no fields after it, and RetrieveIdRanges reads back one item count per
        /// equipment ID.
        /// </summary>
        public enum LoggingOperationType : uint
        {
            DisableLoggingService = 0x0000,
            RetrieveIdRanges = 0x0001,
            Reserved = 0x0002,
            SetLogMask = 0x0003,
            GetLogMask = 0x0004,
        }
    }
}
