using System.Linq;

namespace testapplication
{
    /// <summary>
    /// This enum is to be used by the commands of type
    /// test command PC onPass Goto, PC onFail Goto,
    /// GlobalDataBank on Pass Pc Goto,
    /// GlobalDataBank onFail Goto.
    /// 
    /// We need to define an enum for this because
    /// use can choose to source data from the following
    /// sources to make a decision about which line to jump to:
    /// 
    /// 1.Factory Site (FacTsTcmdInfoStruct defined in TfFacTsType.h)
    /// 2. Test spec (TsTcmdInfoStruct defined in TfTsMain.h)
    /// 3. Global data bank of static variables that get values saved during
    ///    product run.
    /// </summary>
    public enum TestRecipeJumpPointDecisionType
    {
        /// <summary>
        /// FactorySite is 0, so a decision type that was never assigned falls back to FactorySite.
        /// The other members follow as 1, 2 and 3.
        /// </summary>
        FactorySite,
        TestSpecResult,
        GlobalDataBank,
        GlobalDataBankPreserved
    }
}
