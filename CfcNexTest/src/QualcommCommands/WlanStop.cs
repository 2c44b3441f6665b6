using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a WLAN "stop" command packet.
    /// </summary>
    public class WlanStop : WLAN
    {
        /// <summary>
        /// Initializes a new instance of the WlanStop class with default values set.
        /// </summary>
        public WlanStop()
        {
            // Same fixed length as start; only the command type differs.
            CommandLength = 14;
            CommandType = FTMCmdType.WlanFtmStop;
        }
    }
}
