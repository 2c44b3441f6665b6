/*
 * Single-ended BER command with command ID 5; it adds no payload or parsing of its own.
 */
using testcommandsharp;
using PnPDeviceManagement;


namespace QualcommCommands
{
    public class SingleEndedBerClearSyncStatus : SingleEndedBerCommand
    {
        public SingleEndedBerClearSyncStatus()
        {
            CommandId = 5;
        }
    }
}
