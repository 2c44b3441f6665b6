/*
 * Requests a change of the phone's operating mode. The constructor fixes the command code, and
 * Build appends Mode as one two-byte value, so a Mode that is never assigned sends
 * OfflineAnalogMode (0).
 */
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class ChangeMode : QualcommCommand
    {
        public OperatingMode Mode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeMode()
        {
            CommandCode = 41;
        }

        public override int Build()
        {
            SendDataBytes.Add((ushort) Mode);
            return 0;
        }

        public enum OperatingMode : ushort
        {
            OfflineAnalogMode = 0,
            OfflineDigitalMode = 1,
            Reset = 2,
            FactoryTestMode = 3,
            OnlineMode = 4,
            LowPowerMode = 5,
            PowerOffMode = 6,
        }
    }
}
