/*
 * Sequencer command with sub-command 4 and a zero-length payload.
 */
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    public class FtmSeqClearQueue : FtmSequencer
    {

        public FtmSeqClearQueue()
        {
            RfSubCommand = 4;

            PayloadDataLength = 0;
        }

    }
}
