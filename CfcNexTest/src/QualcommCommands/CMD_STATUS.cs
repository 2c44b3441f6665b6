/*
 * Names the status byte the phone returns for a command, with members numbered consecutively from
 * 0 so that each member's position in the list is its numeric code.
 */
using System.Collections.Generic;

namespace QualcommCommands
{
    /// <summary>
    /// List of possible responses from the phone.
    /// </summary>
    public enum CMD_STATUS : byte
    {
        /// <summary>
        /// The explicit 0 anchors the sequence, and each later member is one more than the one
        /// before, so inserting or reordering a member shifts every code below it.
        /// </summary>
        COMMAND_COMPLETED_SUCCESSFULLY = 0,
        GENERAL_ERROR_No_other_information_specified,
        ACCESS_DENIED_Security_Procedures_performed_thus_far_donot_satisfy_restrictions,
        NOT_FOUND_SIM_Elementary_File_or_Directory_File_was_not_found,
        INCOMPATIBLE_PIN_STATUS_Trying_to_perform_a_PIN_Action_for_a_PIN_that_is_not_in_the_correct,
        INCORRECT_CODE_The_Code_provided_is_incorrect_for_the_PIN_ID_used,
        CODE_BLOCKED_The_Number_of_retries_has_been_exceeded_and_the_PIN_is_now_blocked,
        INCREASE_IMPOSSIBLE_The_INCREASE_Command_has_failed_due_to_a_Bad_Value,
        INCORRECT_PARAMETERS_The_SIM_detected_an_incorrect_parameter_for_the_action_performed,
        NOT_SUPPORTED_Not_allowed_by_GSDI_due_to_Service_Table_Values,
        NOT_INIT_Cache_has_not_been_INIT,
        SUCCESS_BUT_ILLEGAL_SIM_The_SIM_has_been_marked_as_an_illegal_SIM_for_the_network,
        /// <summary>
        /// The reserved placeholders keep the numbering aligned: RESERVED12 is 12 and RESERVED13 is
        /// 13, so SIM_TECHNICAL_PROBLEMS lands on 14.
        /// </summary>
        RESERVED12,
        RESERVED13,
        SIM_TECHNICAL_PROBLEMS_The_SIM_malfunctioned,
        NO_EF_SELECTED_Attempted_to_read_a_file_without_fist_selecting_it,
        EF_INCONSISTENT_Trying_to_Read_a_Record_when_the_file_is_a_Binary_or_similar_type_error,
        RESERVED17,
        UNKNOWN_INST_CLASS_Trying_to_send_a_UICC_Command_to_a_GSM_RUIM_Card_or_vice_versa,
        RESERVED19,
        RESERVED20,
        INCORRECT_LENGTH_A_Bad_length_was_provided_in_the_command,
        DRIVERS_TIMED_OUT_The_Drivers_communicating_with_the_Card_Timed_Out,
        /// <summary>
        /// This is 23, the highest named value; casting a larger byte to this enum gives a value
        /// with no name.
        /// </summary>
        CODE_PERM_BLOCKED_The_Unblock_Code_has_been_blocked_Need_Administrative_assistance_to_unblock_it,
    }
}
