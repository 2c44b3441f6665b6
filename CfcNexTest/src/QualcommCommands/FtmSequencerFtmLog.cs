/*
 * Parses the sequencer FTM log, which reports how one sequenced command ran and carries that
 * command's raw response bytes. Callers set ExpectedIdNumber first. IsResponseValid uses it to
 * accept only the log whose command ID matches, and ParseResponseData rejects a mismatch after
 * decoding. The public ParseResponseData(List<byte>) lets a caller feed bytes in directly. It
 * stores them, runs the header check and then the field decode, in that order, because the decode
 * reads ReceivedDataBytes.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    public class FtmSequencerFtmLog : FtmLog
    {
        /// <summary>
        /// Must be set before validation or parsing. Both compare it with the command ID read at
        /// byte 24.
        /// </summary>
        public uint ExpectedIdNumber { get; set; }
        public UInt16 SequenceStatus { get; private set; }
        public UInt32 CommandStatus { get; private set; }
        public UInt32 IdNumber { get; private set; }
        public UInt32 ExpectedStartTime { get; private set; }
        public UInt32 ActualStartTime { get; private set; }
        public UInt32 TimeOverrun { get; private set; }
        public UInt32 ExecutionDuration { get; private set; }
        public UInt16 ResponseSize { get; private set; }
        /// <summary>
        /// Holds every byte after the 46-byte fixed block. For example, a 50-byte log leaves 4
        /// bytes here, and a 46-byte log leaves an empty list.
        /// </summary>
        public List<byte> CommandResponse { get; private set; }

        public FtmSequencerFtmLog()
        {
            this.FtmLogId = log_FTM2_id_enum.LOG_FTM2_SEQ_LOG_ID;
            this.CacheResponsesEnabled = true;
        }

        public void ParseResponseData(List<byte> receivedDataBytes)
        {
            // ReceivedDataBytes must be assigned first, because both following calls read it
            // rather than the argument.
            this.ReceivedDataBytes = receivedDataBytes;
            this.ParseResponseHeaderAndValidate();
            this.ParseResponseData();
        }

        protected override void ParseResponseData()
        {
            int offset = 0;

            // The base parse runs before any field here is read, so base-class state is set even
            // when this method later throws.
            base.ParseResponseData();

            // 46 is the smallest length that covers the last fixed field, the two-byte
            // ResponseSize at bytes 44–45.
            if (ReceivedDataBytes.Count >= 46)
            {
                // The fixed fields run from byte 18 to byte 45.
                offset = 18;
                SequenceStatus = ReceivedDataBytes.ToUInt16(offset);
                offset += 2;
                CommandStatus = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                IdNumber = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                ExpectedStartTime = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                ActualStartTime = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                TimeOverrun = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                ExecutionDuration = ReceivedDataBytes.ToUInt32(offset);
                offset += 4;
                ResponseSize = ReceivedDataBytes.ToUInt16(offset);
                offset += 2;
                // The list is rebuilt on every parse, so bytes from an earlier log never carry
                // over.
                CommandResponse = new List<byte>();
                CommandResponse.AddRange(ReceivedDataBytes.ToArray());
                // Drops the 46-byte header, leaving only the embedded command response.
                CommandResponse.RemoveRange(0, offset);

                // The check comes after all fields are assigned. When it throws, the properties
                // still hold the values from the mismatched log.
                if (IdNumber != this.ExpectedIdNumber)
                {
                    throw new TestCommandException(TestCommandErrorCode.FtmSequencerFtmLogCommandIdMismatch, this, string.Format("FTM sequencer FTM log command ID mismatch: Command ID of {0} does not match expected command ID of {1}.", IdNumber, ExpectedIdNumber), System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseLthInvalid, this, "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }

        protected override bool IsResponseValid(System.Collections.Generic.List<byte> receivedDataBytes, bool validateHeader)
        {
            bool isResponseValid = false;

            // The length and command-code checks run before any read at offsets 16 or 24, so a
            // short or foreign packet returns false instead of throwing.
            if ((receivedDataBytes != null) && (receivedDataBytes.Count >= 46) && (receivedDataBytes[0] == CommandCode))
            {
                // Byte 16 holds the log ID. Only a sequencer log moves on to the command-ID check.
                this.ResponseFtmLogId = (log_FTM2_id_enum)receivedDataBytes.ToUInt16(16);

                if (this.ResponseFtmLogId == log_FTM2_id_enum.LOG_FTM2_SEQ_LOG_ID)
                {
                    // The same offset the parser uses for IdNumber: 18 + 2 for SequenceStatus + 4
                    // for CommandStatus.
                    this.IdNumber = receivedDataBytes.ToUInt32(24);

                    if (this.ExpectedIdNumber == this.IdNumber)
                    {
                        isResponseValid = true;
                    }
                }
            }

            return isResponseValid;
        }
    }
}
