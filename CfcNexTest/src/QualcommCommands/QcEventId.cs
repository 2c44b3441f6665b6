namespace QualcommCommands
{
    /// <summary>
    /// Diag event ids: the bit of each event in the phone's event mask (GetMaskRequest/SetMaskRequest)
    /// and the id it carries in an event report (0x60). The subsidy-lock steps enable only the GSDI
    /// personalization event they wait for.
    /// </summary>
    public enum QcEventId : uint
    {
        /// <summary>Reply to a carrier-code verify request of the GSDI personalization engine.</summary>
        GsdiPersoErrorCarrierCodeVrfyMsg = 0x1C0,
        /// <summary>Reply to a provisioning-control request of the GSDI personalization engine.</summary>
        GsdiPersoErrorProvCtrlMsg = 0x1C1
    }
}
