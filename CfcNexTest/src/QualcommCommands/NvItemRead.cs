/*
 * Reads one NV item from the phone. Build sends the item number, a 128-byte data area and a status
 * word. ParseResponseData reads the same layout back from the response, storing the item number,
 * its 128 data bytes and the status. For any nonzero status it throws a TestCommandException whose
 * error code depends on the status value. The properties are assigned before the status check, so
 * they hold the response's values even when an exception is thrown.
 */
using Pritatro.DraleBex.Conversions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using System;


namespace QualcommCommands
{
    public class NvItemRead : QualcommCommand
    {
        public UInt16 NvItem { get; set; }

        public List<byte> ItemData { get; private set; }

        public UInt16 Status { get; private set; }

        #region QualcommCommand methods

        /// <summary>
        /// Constructor
        /// </summary>
        public NvItemRead() // throw (TestCommandException)
        {
            CommandCode = 38;
            // Starts empty, so the first Build sends an all-zero data area.
            ItemData = new List<byte>();
            Status = 0;
        }

        /// <summary>
        /// Builds array of bytes to send to cell phone to make the cell phone perform this command
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            SendDataBytes.Add(NvItem);
            // After a parse, ItemData holds the previous response's 128 bytes, so rebuilding on
            // the same object sends those bytes instead of zeros.
            if (ItemData.Count > 0)
            {
                SendDataBytes.AddRange(ItemData);
            }
            // Pads the data area with zeros up to 128 bytes; for example, empty data adds 128
            // zeros. If ItemData already has 128 bytes or more, no padding is added and all of it
            // is sent.
            for (int i = ItemData.Count(); i < 128; ++i)
            {
                SendDataBytes.Add((byte)0);
            }
            // Status is sent as it stands: 0 on a new object, or the last parsed status.
            SendDataBytes.Add(Status);
            return (0);
        }

        /// <summary>
        /// Parse response data from command and save it to public properties of the object instantiating this class.
        /// </summary>
        protected override void ParseResponseData() // throw (TestCommandException)
        {
            // Offset 0 is not read. The item number is at 1-2, the data at 3-130 and the status at
            // 131-132, so the response must hold at least 133 bytes.
            NvItem = ReceivedDataBytes.ToUInt16(1);
            // Replaces ItemData with the 128 data bytes from the response.
            ItemData = ReceivedDataBytes.GetRange(3, 128);
            Status = ReceivedDataBytes.ToUInt16(131);

            // Check for an error return of the Status
            if (Status != 0)
            {
                // Statuses 0x01 to 0x0A each map to their own error code; any other nonzero value
                // gets the unknown-error code. Every branch throws, so nothing after the switch
                // runs on failure.
                switch (Status)
                {
                    case 0x01:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseInternalDMSSUseError01, this, "Cannot Read NV because of an internal DMSS use error.  Error Code 0x01", TraceEventType.Error);
                    case 0x02:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseUnrecognizableCommandError02, this, "Cannot Read NV because of an unrecognized command.  Error Code 0x02", TraceEventType.Error);
                    case 0x03:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseNvMemoryIsFullError03, this, "Cannot Read NV because NV memory is full (should not get this status in a read response). Error Code 0x03", TraceEventType.Error);
                    case 0x04:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseCommandFailedError04, this, "Cannot Read NV because command failed.  Error Code 0x04", TraceEventType.Error);
                    case 0x05:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseVariableWasNotActiveError05, this, "Cannot Read NV because variable was not active (never written).  Error Code 0x05", TraceEventType.Error);
                    case 0x06:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseBadParameterInCommandBlockError06, this, "Cannot Read NV because of Bad Parameter in command block (may indicate this item does not exist for this phone or for the specified index in this phone).  Error Code 0x06 ", TraceEventType.Error);
                    case 0x07:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseItemWasReadOnlyError07, this, "Cannot Read NV because Item was read-only (should not give this status in a read response.  Error Code 0x07", TraceEventType.Error);
                    case 0x08:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseItemNotDefinedForThisTargetError08, this, "Cannot Read NV because item is not defined for this target.  Error Code 0x08", TraceEventType.Error);
                    case 0x09:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseFreeMemoryExhaustedError09, this, "Cannot Read NV because free memory is exhausted.  Error 0x09", TraceEventType.Error);
                    case 0x0A:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseInternalUseError10, this, "Cannot Read NV, Internal Qualcomm Use Error 0x0A", TraceEventType.Error);
                    default:
                        throw new TestCommandException(TestCommandErrorCode.ReadWriteNVResponseUnknownError, this, "Cannot Read NV, Failure code returned is not a defined error", TraceEventType.Error);
                }
            }
        }
        #endregion
    }
}
