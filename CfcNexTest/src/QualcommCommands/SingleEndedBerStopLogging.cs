/*
 * Single-ended BER command with ID 2; it adds no payload or parsing of its own.
 */
using testcommandsharp;
using PnPDeviceManagement;

namespace QualcommCommands
{
    public  class SingleEndedBerStopLogging : SingleEndedBerCommand 
    {
        public SingleEndedBerStopLogging()
        {
            CommandId = 2;
        }//SingleEndedBerStopLogging
     


    }
}
