/*
 * Sends one GSM request whose only payload is an idle frame flag byte. The constructor sets the
 * sub-command and an ON default; Build checks the radio mode, then appends the flag.
 */
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// class method  FTM_GSM_DISABLE_IDLE_FRAME(71)
    /// this commancd disabled L1 from transmitting idle frames
    /// </summary>
    public class GsmSetIdleFrameFlag : RfCommand
    {
        public enum GsmIdleFrameFlag : byte
        {
            OFF,
            ON
        }
        public GsmIdleFrameFlag IdleFrameFlag { get; set; }

        /// <summary>
        /// constrcutor
        /// </summary>
        public GsmSetIdleFrameFlag()
        {
            // ON is the second member, so unless a caller changes it Build sends the byte 1.
            IdleFrameFlag = GsmIdleFrameFlag.ON;
            RfSubCommand = FTM_Command_ID_Type._FTM_GSM_DISABLE_IDLE_FRAME;
        }

        /// <summary>
        /// packet build
        /// </summary>
        /// <returns>0</returns>
        public override int Build()
        {
            // With no RfModeId override in this class, the inherited mode must equal
            // FTM_MODE_ID_GSM or Build throws.
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM)
            {
                throw new TestCommandException(TestCommandResponseCode.IncorrectRadioConfiguration, this);
            }
            SendDataBytes.Add((byte)IdleFrameFlag);
            return 0;
        }	
    }

}
