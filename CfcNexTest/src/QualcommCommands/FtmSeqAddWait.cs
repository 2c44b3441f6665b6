using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Queues a delay of WaitTimeUsec microseconds in the device sequencer, encoded as a four-byte
    /// payload.
    /// </summary>
    public class FtmSeqAddWait : FtmSequencer
    {
        [TestCommandInput]
        public uint WaitTimeUsec { get; set; }


        public FtmSeqAddWait()
        {
            RfSubCommand = 1;

            PayloadDataLength = 4;

            // Response errors are not raised for this sub-command, so a queued wait never aborts
            // the sequence on its reply.
            IgnoreResponseErrors = true;

        }

        public override int Build()
        {
            // The base command header will already be added prior to this procedure call.
            SendDataBytes.Add(WaitTimeUsec);

            return (int)TestCommandErrorCode.NoError;
        }

    }
}
