/*
 * Sends one GSM request whose only payload is a flag byte that turns predistortion off per frame.
 * The constructor sets the sub-command and an OFF default; Build checks the radio mode, then
 * appends the flag.
 */
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// class method  FTM_GSM_V4_DISABLE_PREDIST(98)
    /// This command disables predistortion on a per frame basis
    /// </summary>
    public class GsmSetDisablePredistortionFlag : RfCommand
    {
        public enum GsmDisablePredistortionFlag : byte
        {
            OFF,
            ON
        }
        public GsmDisablePredistortionFlag DisablePredistortionFlag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public GsmSetDisablePredistortionFlag()
        {
            // OFF is the first member, so unless a caller changes it Build sends the byte 0.
            DisablePredistortionFlag = GsmDisablePredistortionFlag.OFF;
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_V4_DISABLE_PREDIST;
        }

        /// <summary>
        /// Packet Format
        /// </summary>
        /// <returns>0</returns>
        public override int Build()
        {
            // RfModeId is not overridden in this class, so this check rests on the inherited mode;
            // anything other than FTM_MODE_ID_GSM stops Build before a byte is added.
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM)
            {
                throw new TestCommandException(TestCommandResponseCode.IncorrectRadioConfiguration, this);
            }
            SendDataBytes.Add((byte)DisablePredistortionFlag);
            return 0;
        }
    }
}
