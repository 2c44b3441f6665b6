/*
 * Sends the set-LNA-range request, whose whole payload is the chosen LNA range that Build writes
 * as one two-byte value.
 */
namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using testcommandsharp;

    /// <summary>
    /// Implementation of the Qualcomm SetLnaRange command.
    /// </summary>
    public class SetLnaRange : RfCommand
    {
        public SetLnaRange()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_LNA_RANGE;
        }

        public enum SetLnaParameters
        {
            LNA_R0 = 0,
            LNA_R1 = 1,
            LNA_R2 = 2,
            LNA_R3 = 3,
            LNA_R4 = 4,
            LNA_R5 = 5
        };


        [TestCommandInput]
        public SetLnaParameters LnaRange { get; set; }

        public override int Build()
        {
            // The cast to ushort gives the range two bytes rather than one. For example, LNA_R3
            // goes out as the number 3 in a 16-bit field.
            this.SendDataBytes.Add((ushort)LnaRange);

            return 0;
        }
    }
}
