using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace QualcommCommands
{
    /// <summary>
    /// Sends the queued sequencer commands to the device, split into batches so that no batch of
    /// more than one command has summed command bytes over 2048.
    /// </summary>
    public class FtmSeqQueueCommands : FtmSequencer
    {
        [TestCommandInput]
        public ushort NumberOfQueuedItems { get; set; }


        // FTM Seq command queue start and stop indices used to build commands that do not exceed the 
        // maximum receive buffer size.
        private int CommandQueueStartIndex = -1;
        private int CommandQueueStopIndex = -1;


        public FtmSeqQueueCommands()
        {
            RfSubCommand = 0;

            PayloadDataLength = 4;
        }


        // Overloaded version because FtmSeqQueueCommands is super special since it includes queued commands w/i it's payload.

        protected override void AddHeader()
        {
            // Do NOTHING
        }

        public override int Build()
        {
            // Both indices are -1 until Execute sets them, so calling Build outside Execute gives
            // a count of 1 and indexes element -1.
            return Build(CommandQueueStartIndex, CommandQueueStopIndex);
        }

        private int Build(int commandQueueStartIndex, int commandQueueStopIndex)
        {
            if (FtmSequencerQueuedCommands == null)
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandErrorCode.FtmSequencerQueueIsEmpty, this, "There are no commands in the queue to execute.", TraceEventType.Error);

                throw testCommandException;
            }

            // The buffer is cleared first because Execute calls Build once per batch on the same
            // instance.
            SendDataBytes.Clear();

            // Inclusive range, for example indices 3 to 7 give 5 items.
            NumberOfQueuedItems = (ushort)(commandQueueStopIndex - commandQueueStartIndex + 1);

            // This sums only the raw bytes of each queued command and leaves out the per-item
            // length and index fields added below.
            PayloadDataLength = 0;
            for (int index = commandQueueStartIndex; index <= commandQueueStopIndex; index++)
            {
                PayloadDataLength += (ushort)(FtmSequencerQueuedCommands[index].SendDataBytes.Count);
            }

            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            SendDataBytes.Add((ushort)(RfModeId));
            SendDataBytes.Add(RfSubCommand);
            SendDataBytes.Add(PayloadDataLength);
            // The version field is always sent as zero.
            SendDataBytes.Add((ushort)(0));      // Version

            SendDataBytes.Add(NumberOfQueuedItems);

            for (int commandIndex = commandQueueStartIndex; commandIndex <= commandQueueStopIndex; commandIndex++)
            {
                // Each item is a ushort byte count, then a uint sequence ID set to the item's
                // queue index, then the item's own bytes.
                SendDataBytes.Add((ushort)FtmSequencerQueuedCommands[commandIndex].SendDataBytes.Count);
                // The queue index is used as the sequence ID, so IDs are unique across batches and
                // match the log entries.
                SendDataBytes.Add((uint)(commandIndex));
                SendDataBytes.AddRange(FtmSequencerQueuedCommands[commandIndex].SendDataBytes);

                string commandHex = Conversion.AsciiBytesToHexString(FtmSequencerQueuedCommands[commandIndex].SendDataBytes, FtmSequencerQueuedCommands[commandIndex].SendDataBytes.Count);
                Log("FtmSeq", String.Format("SeqID = {0}, Command = {1}", commandIndex, commandHex), TraceEventType.Information);
            }

            return (int)TestCommandErrorCode.NoError;
        }

        /// <summary>
        /// Returns the last index whose running byte total stays at or below 2048. If the first
        /// item alone is over 2048, it returns start, so that item is sent in a batch by itself. With
        /// sizes 1000, 900 and 300, the stop index is start plus 1, because the total of 2200
        /// exceeds the limit.
        /// </summary>
        private int DetermineCommandQueueStopIndex(int commandQueueStartIndex)
        {
            int commandQueueStopIndex = -1;
            int totalNumberOfBytes = 0;
            int maxCommandSize = 2048;

            for (int index = commandQueueStartIndex; index < FtmSequencerQueuedCommands.Count; index++)
            {
                commandQueueStopIndex = index;
                // The cast to ushort truncates counts above 65535.
                totalNumberOfBytes += (ushort)(FtmSequencerQueuedCommands[index].SendDataBytes.Count);

                if ((totalNumberOfBytes > maxCommandSize) && (index > commandQueueStartIndex))
                {
                    commandQueueStopIndex = index - 1;
                    break;
                }
            }

            return commandQueueStopIndex;
        }


        // Overloaded version of Execute used to break up the execution of large command queues into multiple executions, each having queued commands of
        // a limited maximum size.

        public override int Execute(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            int error = (int)TestCommandErrorCode.NoError;

            if (FtmSequencerQueuedCommands == null)
            {
                TestCommandException testCommandException = new TestCommandException
                    (TestCommandErrorCode.FtmSequencerQueueIsEmpty, this, "There are no commands in the queue to execute.", TraceEventType.Error);

                throw testCommandException;
            }

            // Starting at -1 makes the first batch begin at index 0.
            CommandQueueStopIndex = -1;
            do
            {
                CommandQueueStartIndex = CommandQueueStopIndex + 1;
                CommandQueueStopIndex = DetermineCommandQueueStopIndex(CommandQueueStartIndex);
                // A batch is sent even when the queue is empty, giving a count of 0.
                error = base.Execute(portNumber1, type, sendTimeout, receiveTimeout);

            } while ((CommandQueueStopIndex < FtmSequencerQueuedCommands.Count - 1) && (error == (int)TestCommandErrorCode.NoError));


            return error;
        }
    }
}
