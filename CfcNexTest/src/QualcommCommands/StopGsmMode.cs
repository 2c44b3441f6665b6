using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Stops GSM mode. Its reply gets the relaxed ID and status handling in the base class.
    /// </summary>
    public class StopGsmMode : GsmNonSignalingCommand
    {
        public StopGsmMode()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_STOP_GSM_MODE_REQ;
            // Responses are cached for this command.
            CacheResponsesEnabled = true;
        }
    } // end of StopGsmMode class
} // end of namespace 
