/*
 * Sequencer command with sub-command 3 and a zero-length payload.
 */
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    public class FtmSeqExecuteQueue : FtmSequencer
    {

        public FtmSeqExecuteQueue()
        {
            RfSubCommand = 3;

            PayloadDataLength = 0;
        }

    }
}
