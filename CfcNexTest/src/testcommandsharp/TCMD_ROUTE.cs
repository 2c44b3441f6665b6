/*
 * Controls how test commands are routed to auxiliary engines. Build always starts the payload with
 * the action as one byte and then appends parts that depend on the action. Caller strings such as
 * TCMDOpcode, TCMDDataPayload and FTM_Command are joined unchanged, with no checking.
 * ParseResponseData fills outputs only for two actions: Send_TCMD_via_opcode splits the reply into
 * header and data, and Aux_Engine_Ready reads a status and, when an engine is not ready, the
 * engines that failed.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class TCMD_ROUTE : testcommandclass
    {
        
        #region Inputs

        [TestCommandInput]
        public Action TCMD_ROUTEAction { get; set; }
        
        /// <summary>
        /// The implicit values 0 to 5 become the leading payload byte.
        /// </summary>
        public enum Action
        {
            Send_TCMD_via_opcode = 0x00,
            Override_TCMD_Routing,
            Override_Aux_Engine_Use,
            Aux_Engine_Ready,
            Send_FTM_Command_to_Modem,
            Send_AP_FTM_Command_to_AP
        }

        [TestCommandInput]
        public int TCMD_Aux_Engine { get; set; }

        [TestCommandInput]
        public string TCMDOpcode { get; set; }

        [TestCommandInput]
        public string TCMDDataPayload { get; set; }

        [TestCommandInput]
        public EnableDisable OverRideEnableDisable { get; set; }

        public enum EnableDisable
        {
            Disable,
            Enable
        }

        [TestCommandInput]
        public string FTM_Command { get; set; }

        #endregion
		
        #region Outputs

        [TestCommandOutput]
        public string TCMD_response_header_returned_by_destination_Aux_Engine { get; private set; }

        [TestCommandOutput]
        public string TCMD_response_data_returned_by_the_destination_Aux_Engine { get; private set; }

        [TestCommandOutput]
        public Aux_Engine_Ready_Status Aux_Engine_Ready_Response_Status { get; private set; }

        public enum Aux_Engine_Ready_Status
        {
            All_aux_engines_are_ready = 0x00,
            Aux_engine_not_ready
        }

        [TestCommandOutput]
        public int Number_of_aux_engines_that_could_not_communicate_with { get; private set; }

        [TestCommandOutput]
        public string IDs_of_aux_engines_that_could_not_communicate_with { get; private set; }

        #endregion
		
        public TCMD_ROUTE()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0FF0";
        }
				
        public override int Build()
        {
            switch (TCMD_ROUTEAction)
            {
                case Action.Send_TCMD_via_opcode:
                    // For example, opcode "0013" with payload "05" gives "00" + "0013" + "05". A
                    // null string adds nothing, because C# concatenation treats null as empty.
                    return Build(((int)TCMD_ROUTEAction).ToString("X2") + TCMDOpcode + TCMDDataPayload);

                case Action.Override_TCMD_Routing:
                case Action.Override_Aux_Engine_Use:
                    // Both override actions share one layout. Enabling appends the engine number
                    // as four hex digits, so Override_Aux_Engine_Use enabling engine 3 gives
                    // "02010003". Disabling sends only the action and "00", so
                    // Override_TCMD_Routing gives "0100". Engine numbers above 0xFFFF produce more
                    // than four digits.
                    if (OverRideEnableDisable == EnableDisable.Enable)
                        return Build(((int)TCMD_ROUTEAction).ToString("X2") + ((int)OverRideEnableDisable).ToString("X2") + TCMD_Aux_Engine.ToString("X4"));
                    else
                        return Build(((int)TCMD_ROUTEAction).ToString("X2") + ((int)OverRideEnableDisable).ToString("X2"));

                case Action.Aux_Engine_Ready:
                    return Build(((int)TCMD_ROUTEAction).ToString("X2"));

                case Action.Send_FTM_Command_to_Modem:
                    // The two FTM actions differ only in the leading byte, "04" or "05".
                    return Build(((int)TCMD_ROUTEAction).ToString("X2") + FTM_Command);

                case Action.Send_AP_FTM_Command_to_AP:
                    return Build(((int)TCMD_ROUTEAction).ToString("X2") + FTM_Command);

                default:
                    break;
            }
            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            switch (TCMD_ROUTEAction)
            {
                case Action.Send_TCMD_via_opcode:
                    // The reply is split at 24: the part before it becomes the header, and the
                    // rest becomes the data.
                    TCMD_response_header_returned_by_destination_Aux_Engine = GetTestCommandDataStringHex(0, 24);
                    TCMD_response_data_returned_by_the_destination_Aux_Engine = GetTestCommandDataStringHex(24);
                    break;

                default:
                    break;
            }

            // This check runs after the switch and does not depend on it. For any action other
            // than these two, the outputs keep their earlier values.
            if (TCMD_ROUTEAction == Action.Aux_Engine_Ready)
            {
                Aux_Engine_Ready_Response_Status = (Aux_Engine_Ready_Status)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                // The count and the ID list are written only when an engine is not ready;
                // otherwise they keep their earlier values.
                if (Aux_Engine_Ready_Response_Status == Aux_Engine_Ready_Status.Aux_engine_not_ready)
                {
                    Number_of_aux_engines_that_could_not_communicate_with = GetTestCommandDataByte(1, 2);
                    IDs_of_aux_engines_that_could_not_communicate_with = GetTestCommandDataStringHex(6);
                }
            }
        }
    }             
}
