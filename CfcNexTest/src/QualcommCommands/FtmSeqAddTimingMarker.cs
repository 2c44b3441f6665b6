/*
 * Sequencer command with sub-command 10, an empty payload and response errors ignored.
 */
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    public class FtmSeqAddTimingMarker : FtmSequencer
    {

        public FtmSeqAddTimingMarker()
        {
            RfSubCommand = 10;

            PayloadDataLength = 0;

            IgnoreResponseErrors = true;
        }

    }
}
