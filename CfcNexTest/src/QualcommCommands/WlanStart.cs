using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WLAN "start" command packet.
    /// </summary>
    public class WlanStart : WLAN
    {
        /// <summary>
        /// Initializes a new instance of the WlanStart class with default values set.
        /// </summary>
        public WlanStart()
        {
            // Sets the header length field to 14; start carries no PTT fields.
            CommandLength = 14;
            CommandType = FTMCmdType.WlanFtmStart;
        }
    }
}
