/*
 * Builds and parses display test commands on the P2K opcode 0037. Build switches on
 * TST_DISP_Command to put together a hex payload from the command byte and the fields that command
 * needs. ParseResponseData fills the only output, the register data, and only for the
 * Display_Utility command. Commands with no Build case produce nothing.
 */
using System;

namespace testcommandsharp
{
    public class TST_DISP : testcommandclass
    {
        [TestCommandOutput]
        public string GET_TST_DISP_0x19_DataReadFromRegister { get; private set; }
        [TestCommandInput]
        public string TST_DISP_0x19_RegisterAddressInHex { get; set; }
        public int TST_DISP_0x19_NumberOfBytesToGetOrSet { get; set; }
        /// <summary>
        /// Sent only for a Set_register_value action, appended raw after the byte count.
        /// </summary>
        public string TST_DISP_0x19_DataToWriteToRegister { get; set; }


        public Command TST_DISP_Command { get; set; }
        public TST_DISP_Enable_Disable_TE TST_DISP_Enable_Disable_TE_Action { get; set; }
        public TST_DISP_Connection_Type_TE TST_DISP_Verify_Physical_Connections_Type { get; set; }
        public TST_DISP_0x19_Action TST_DISP_0x19_Action_Value { get; set; }
        public TST_DISP_0x19_Mode TST_DISP_0x19_Mode_Value { get; set; }


        /// <summary>
        /// Constructor to set pre-determined values for the TST_DISP test class
        /// </summary>
        public TST_DISP()
        {

            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0037";

        }
        /// <summary>
        /// Hard Code add the vlaues in the build method directly
        /// </summary>
        public override int Build()
        {

            switch (TST_DISP_Command)
            {
                case Command.Enable_Disable_TE:
                    return Build(((int)TST_DISP_Command).ToString("X2")
                         + ((int)TST_DISP_Enable_Disable_TE_Action).ToString("X2")
                         );
                case Command.Read_TE_Frame_Count:
                    return Build(((int)TST_DISP_Command).ToString("X2")
                         );
                case Command.Verify_Physical_Connections:
                    return Build(((int)TST_DISP_Command).ToString("X2")
                         + ((int)TST_DISP_Verify_Physical_Connections_Type).ToString("X2")
                         );
                case Command.Display_Utility:
                    // Data to write is appended only for a Set action; for a Get the message
                    // ends at the byte count.
                    if (TST_DISP_0x19_Action_Value == TST_DISP_0x19_Action.Set_register_value)
                        return Build(((int)TST_DISP_Command).ToString("X2")
                             + ((int)TST_DISP_0x19_Action_Value).ToString("X2")
                             + ((int)TST_DISP_0x19_Mode_Value).ToString("X2")
                             + TST_DISP_0x19_RegisterAddressInHex
                             + TST_DISP_0x19_NumberOfBytesToGetOrSet.ToString("X2")
                             + TST_DISP_0x19_DataToWriteToRegister
                             );
                    else return Build(((int)TST_DISP_Command).ToString("X2")
                             + ((int)TST_DISP_0x19_Action_Value).ToString("X2")
                             + ((int)TST_DISP_0x19_Mode_Value).ToString("X2")
                             + TST_DISP_0x19_RegisterAddressInHex
                             + TST_DISP_0x19_NumberOfBytesToGetOrSet.ToString("X2")
                             );

                default:
                    return 0;
            }
        }
        protected override void ParseResponseData(string responseData)
        {
            // Every command except Display_Utility leaves "-1" here, so a stale value from an
            // earlier run never remains.
            GET_TST_DISP_0x19_DataReadFromRegister = "-1";
            switch (TST_DISP_Command)
            {
                case Command.Display_Utility:
                    // The data read from the register starts at hex offset 2; the first byte is
                    // not part of it.
                    GET_TST_DISP_0x19_DataReadFromRegister = GetTestCommandDataStringHex(2);
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Each value is the first payload byte.
        /// </summary>
        public enum Command { Enable_Disable_TE = 0x14, Read_TE_Frame_Count = 0x15, Verify_Physical_Connections = 0x16, Configure_Display_Utility = 0x17, Get_Display_ModuleId = 0x18, Display_Utility = 0x19 }
        public enum TST_DISP_Enable_Disable_TE { DisableTE, EnableTE }
        /// <summary>
        /// Its only member is sent as "00".
        /// </summary>
        public enum TST_DISP_Connection_Type_TE { TE_Signal_Line_To_Sensor_Hub }
        public enum TST_DISP_0x19_Action { Get_register_value, Set_register_value }
        public enum TST_DISP_0x19_Mode { Low_Power_Mode, High_Speed_Mode };
    }
}
