namespace QualcommCommands
{
    /// <summary>
    /// MMGSDI command status, stored as ulong. Apart from SUCCESS = 0, every value is implicit, so
    /// members must never be inserted or reordered; add new ones only at the end, before the
    /// closing comment.
    /// </summary>
    public enum uimdiag_api_command_status : ulong// this is response to log GUID
    {
        /// <summary>
        /// Only this value is pinned. Each later member is one more than the one before it.
        /// </summary>
        MMGSDI_SUCCESS = 0,

        /**< The request is successful. */
        MMGSDI_INCORRECT_PARAMS,

        /**< Request has invalid parameters
           (nonexistent file, non-matching operation, etc.). */
        MMGSDI_CMD_QUEUE_FULL,

        /**< Command buffer cannot accept any new command. */
        MMGSDI_ERROR,

        /**< Command cannot be processed due to a general error. */
        MMGSDI_ACCESS_DENIED,

        /**< Specified file or record cannot be accessed. */
        MMGSDI_NOT_FOUND,

        /**< No specified services, files (real, bogus file, etc.),
             records, or applications. */
        MMGSDI_INCOMPAT_PIN_STATUS,

        /**< No PIN replacement is allowed if: provided PIN is incorrect;
             provided PIN is the same. */
        MMGSDI_INCORRECT_CODE,

        /**< Supplied PIN code, network personalization (NP)
             code, network subset personalization (NSP)
             code, service provider personalization (SPP)
             code, or corporate personalization (CP) code
             by the user is incorrect. */
        MMGSDI_CODE_BLOCKED,

        /**< User code is blocked (the card returns that the user
             is blocked). */
        MMGSDI_INCREASE_IMPOSSIBLE,

        /**< Increase command is impossible. */
        MMGSDI_NOT_SUPPORTED,

        /**< Command (such as service request) is not
             supported by the card (when a PIN-related service is requested). */
        MMGSDI_NOT_INIT,

        /**< MMGSDI is not yet initialized. */
        MMGSDI_SUCCESS_BUT_ILLEGAL_SIM,

        /**< The request is
             successful, but the SIM has been declared illegal by the network. */
        MMGSDI_AUTH_ERROR_INCORRECT_MAC,

        /// <summary>
        /// Implicit value, like every member below; the position is the wire value.
        /// </summary>
        MMGSDI_AUTH_ERROR_GSM_CNTXT_NOT_SUP,

        /// <summary>
        /// Follows the AUTH error codes in sequence.
        /// </summary>
        MMGSDI_SIM_TECHNICAL_PROBLEMS,

        /**< A technical problem existed in the SIM,
             which returned this error, and the problem is specific to
             the SIM product (such as the requested file was not
             allocated: the file should be but is not present, or the
             SIM was not able to execute the handset's AUTH part of
             the A3 algorithm). */
        MMGSDI_NO_EF_SELECTED,

        /**< Attempted operation on a file or record was made without
             selecting the file or record first. */
        MMGSDI_EF_INCONSISTENT,

        /**< File size is not consistent with the file structure in the
             command header or file size greater thans configuration size. */
        MMGSDI_ERROR_NO_EVENT_NEEDED,

        /**< Status word for this event should not be caught by client. */
        MMGSDI_PIN_NOT_INITIALIZED,

        /**< PIN was not initialized. */
        MMGSDI_UNKNOWN_INST_CLASS,

        /**< Unknown instruction class. */
        MMGSDI_WARNING_NO_INFO_GIVEN,

        /**< Warning status word returned by the card (no other information). */
        MMGSDI_WARNING_POSSIBLE_CORRUPTION,

        /**< Command successfully completed, but the returned data may be
             corrupted. */
        MMGSDI_INCORRECT_LENGTH,

        /**< Length of the response from the SIM is not equal to the length in
             the command header. */
        MMGSDI_UIM_CMD_TIMEOUT,

        /**< Command from UIM has timed out. */
        MMGSDI_CODE_PERM_BLOCKED,

        /**< Card returns the permanently blocked message. */
        MMGSDI_REFRESH_SUCCESS,

        /**< REFRESH command was successful. */
        MMGSDI_REFRESH_IN_PROGRESS,

        /**< Refresh is in progress. New refresh cannot be accepted. */
        MMGSDI_CAN_NOT_REFRESH,

        /**< Resfresh is not possible when card is busy processing a command. */
        MMGSDI_REFRESH_LATER,

        /**< Refresh request is possible but need to request later. */
        MMGSDI_PATHS_DECODE_ERROR,

        /**< GSDI_REFRESH error. */
        MMGSDI_SUCCESS_AFTER_CARD_INTERNAL_UPDATE,

        /**< Command successfully completed; however, the UIM internally
             updates improperly cached variables (for example, updates such
             as change in size upon getfile commands). */
        MMGSDI_SIM_BUSY,

        /**< Card is busy. */
        MMGSDI_INVALIDATION_CONTRADICTION_STATUS,

        /**< Invalidation is already done;
             re-invalidation is unnecessary. */
        MMGSDI_INCREASE_MAX_REACHED,

        /**< Increase command exceeded the maximum value. */
        MMGSDI_AUTH_FAIL,

        /**< An authentication error occurred. */
        MMGSDI_AUTS_FAIL,

        /**< An authentication error and AUTS occured. */

        MMGSDI_MEMORY_ERROR_HEAP_EXHAUSTED,

        /**< WMS out of memory error. */
        MMGSDI_UIM_INTERNALLY_RESET,

        /// <summary>
        /// Like its neighbours, this member has no doc comment; its meaning comes only from its
        /// name and its position.
        /// </summary>
        MMGSDI_AUTH_ERROR_KEY_FRESHNESS_FAIL,

        MMGSDI_AUTH_ERROR_NO_MEM_SPACE,

        /// <summary>
        /// Implicit value that continues the sequence after UIM_INTERNALLY_RESET.
        /// </summary>
        MMGSDI_REF_DATA_NOT_FOUND,

        /*----------------------------------------------------------------------------
          This error is to inform the client that it is trying to initialize with
          AID where the PIN is locked using default AID.
        ----------------------------------------------------------------------------*/
        MMGSDI_LOCKED_INIT_PARAM,

        /// <summary>
        /// Application not initialised; listed separately from MMGSDI_NOT_INIT.
        /// </summary>
        MMGSDI_APP_NOT_INIT,

        /// <summary>
        /// The following NOT_INIT entries are different statuses, each with its own value.
        /// </summary>
        MMGSDI_PUBLIC_KEY_CERT_NOT_INIT,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_UCAST_AUTH_KEY_NOT_INIT,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_UCAST_DATA_BLOCK_NOT_INIT,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_VERIFY_UCAST_FAILED,

        /// <summary>
        /// One of several REFRESH outcomes that are not contiguous with the earlier REFRESH codes.
        /// </summary>
        MMGSDI_REFRESH_SUCCESS_NO_AID_ACTIVE,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_REFRESH_ADDITIONAL_FILES_READ,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_AUTH_ERROR_CAVE_NOT_RUN,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_REFRESH_FAIL_INVALID_AID,

        /// <summary>
        /// Keep this position when adding members.
        /// </summary>
        MMGSDI_RPC_ERROR,

        /// <summary>
        /// Last defined status; new values go after it.
        /// </summary>
        MMGSDI_WRONG_CLASS,

        /*----------------------------------------------------------------------------
          Do not use this enum simply for the purpose of making a logic easier to write.
          Modify the code, or update MMGSDI_ERROR.
        ----------------------------------------------------------------------------*/
    }

    /// <summary>
    /// UIM diag status. 0 is the error value, so a zeroed or default field reads as an error.
    /// </summary>
    public enum uimdiag_command_status : ulong
    {
        UIMDIAG_ERROR = 0,
        UIMDIAG_SUCCESS_QUEUED_PROCESSED,
    }
}
