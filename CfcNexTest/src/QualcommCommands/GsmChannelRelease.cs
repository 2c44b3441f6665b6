using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Releases the assigned channel with no payload.
    /// </summary>
    public class GsmChannelRelease : GsmNonSignalingCommand
    {
        public GsmChannelRelease()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_CHANNEL_RELEASE_REQ;
        }

    } // end of GsmChannelRelease class

} // end of namespace QualcommCommands
