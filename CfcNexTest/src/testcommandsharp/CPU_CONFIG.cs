/*
 * Builds the P2K CPU configuration command with opcode 010B from a chosen action and its
 * parameters. Build writes the action as two hex digits followed by one or two parameter bytes
 * picked by that action, and no reply is parsed here.
 */
namespace testcommandsharp
{
    using Pritatro.DraleBex.Conversions;
    using System;

    public class CPU_CONFIG : testcommandclass
    {
        public CPU_CONFIG()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "010B";
        }

        /// <summary>
        /// Set_CPU_Freq sends the scaling-limit selector and then the frequency, so setting the
        /// maximum to 1728 MHz gives 000102. Both PVS reads send the speed-bin byte, whose only
        /// member is PVS = 0, giving 0200 and 0300. An action outside the enum returns 0 without
        /// calling the base Build.
        /// </summary>
        public override int Build()
        {
            switch (this.CPU_CONFIG_Action)
            {
                case (Action.Set_CPU_Freq):
                    return this.Build(((int)this.CPU_CONFIG_Action).ToString("X2") + ((int)this.CPU_CONFIG_Set_CPU_Scaling_Freq).ToString("X2") + ((int)this.CPUConfig_CPU_Freq).ToString("X2"));

                case (Action.Turn_On_or_Off_CPU1):
                    return this.Build(((int)this.CPU_CONFIG_Action).ToString("X2") + ((int)this.CPUConfig_On_or_Off).ToString("X2"));

                case (Action.Read_CPU_PVS):
                    return this.Build(((int)this.CPU_CONFIG_Action).ToString("X2") + ((int)this.CPUConfig_CPU_Speed_Bin_Info).ToString("X2"));

                case (Action.Read_CPU_PVS_MAX_FREQ):
                    return this.Build(((int)this.CPU_CONFIG_Action).ToString("X2") + ((int)this.CPUConfig_CPU_Speed_Bin_Info).ToString("X2"));

                default:
                    return 0;
            }
        }

        [TestCommandInput]
        public CPU_CONFIG.Action CPU_CONFIG_Action { get; set; }

        /// <summary>
        /// Only Set_CPU_Freq uses this property; each parameter property below is read by one or
        /// two actions and ignored by the rest.
        /// </summary>
        public CPU_CONFIG.CPU_CONFIG_CPU_Scaling_Freq CPU_CONFIG_Set_CPU_Scaling_Freq { get; set; }

        public CPU_CONFIG.CPU_CONFIG_CPU_Freq CPUConfig_CPU_Freq { get; set; }

        public CPU_CONFIG.CPU_CONFIG_On_or_Off CPUConfig_On_or_Off { get; set; }

        public CPU_CONFIG.CPU_CONFIG_CPU_Speed_Bin_Info CPUConfig_CPU_Speed_Bin_Info { get; set; }

        public enum Action : int
        {
            Set_CPU_Freq = 0, Turn_On_or_Off_CPU1 = 1, Read_CPU_PVS = 2, Read_CPU_PVS_MAX_FREQ = 3
        }

        public enum CPU_CONFIG_CPU_Scaling_Freq : int
        {            
            Set_CPU_scaling_Min_freq = 0, Set_CPU_scaling_Max_freq = 1
        }

        public enum CPU_CONFIG_CPU_Freq : int
        {
            Freq384MHz = 0, Freq1512MHz = 1, Freq1728MHz = 2
        }

        public enum CPU_CONFIG_On_or_Off : int
        {
            Turn_off_CPU1 = 0, Turn_on_CPU1 = 1
        }

        public enum CPU_CONFIG_CPU_Speed_Bin_Info : int
        {
            PVS = 0
        }
    }
}
