namespace QualcommCommands
{
    /// <summary>
    /// EGPRS BER TBF direction (downlink or uplink)
    /// </summary>
    public enum FTM_LOG_EGPRS_TBF_Enum
    {
        /// <summary>
        /// These have no explicit values, so DL is 0 and UL is 1. Inserting or reordering a member
        /// changes the codes.
        /// </summary>
        FTM_LOG_EGPRS_BER_TBF_DL,
        FTM_LOG_EGPRS_BER_TBF_UL,
    } 

    /// <summary>
    /// Events posted by FTM to FTM tasks indicating 
    /// the synchronous status of event made
    /// 
    /// enum FTM_EGPRS_BER_TBF_Event_Type_Enum
    /// </summary>
    public enum FTM_EGPRS_BER_TBF_Event_Type_Enum : byte
    {
      /// <summary>
      /// With a byte underlying type and implicit numbering, these are 0 to 3 in the order listed.
      /// The order must match the status codes the handset returns.
      /// </summary>
      FTM_EGPRS_BER_UL_TBF_ESTABLISHED_SYNC_STATUS,
      FTM_EGPRS_BER_UL_TBF_RELEASED_SYNC_STATUS,
      FTM_EGPRS_BER_DL_TBF_ESTABLISHED_SYNC_STATUS,
      FTM_EGPRS_BER_DL_TBF_RELEASED_SYNC_STATUS
    } 

    /// <summary>
    /// enum FTM_LOG_EGPRS_TBF_Event_Type_Enum
    /// </summary>
    public enum FTM_LOG_EGPRS_TBF_Event_Type_Enum : byte
    {
        /// When the TFB is establish, turn on TX(for UL) 
        FTM_LOG_EGPRS_TBF_EVENT_ESTABLISHED,
        /// When the TFB is release, turn off TX(for UL) 
        FTM_LOG_EGPRS_TBF_EVENT_RELEASED,
        /// When error happened, can use async signal instead 
        FTM_LOG_EGPRS_TBF_EVENT_ERROR
    }
}
