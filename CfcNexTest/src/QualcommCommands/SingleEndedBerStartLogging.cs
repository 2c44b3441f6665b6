/*
 * Single-ended BER command with ID 1 whose only payload is one ReportCount byte.
 */
using testcommandsharp;
using PnPDeviceManagement;

namespace QualcommCommands
{
    public  class SingleEndedBerStartLogging : SingleEndedBerCommand 
    {
        public SingleEndedBerStartLogging()
        {
            CommandId = 1;
        }//SingleEndedBerStartLogging

        #region Inputs
        public byte ReportCount { get; set; }



        #endregion


        #region Build
        public override int Build()
        {
            // SingleEndedBerCommand supplies the header and the reply checks; this byte is all the
            // payload.
            SendDataBytes.Add(ReportCount);
            return (int)TestCommandErrorCode.NoError;
        }
        #endregion


    }
}
