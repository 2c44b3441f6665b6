namespace testapplication
{
    /// <summary>
    /// This enum is to be used by the test commands
    /// OnPassGoto, OnFailGoto 
    /// because they choose which one of several jump point numbers
    /// to use when deciding which line to jump to.
    /// 
    /// GlobalDataBank onPass PC Goto
    /// and
    /// GlobalDataBank onFail PC Goto
    /// use hard coded numbers to jump
    /// because they the only logical number
    /// to use were:
    /// 
    /// "On all failures, jump to the next line instead".
    /// "On all passes, jump to the next line instead"
    /// 
    /// As such, they have a different enum
    /// </summary>
    public enum TestRecipeJumpPointToUse
    {
        /// <summary>
        /// These values are explicit and large so that they stay distinct from ordinary jump
        /// targets. Any new member needs its own value that matches none of these three.
        /// </summary>
        OnPassGoto          = 777777770,
        OnFailGoto          = 777777771,
        /// <summary>
        /// Value 777777772 is not used by any member of this enum.
        /// </summary>
        SkipTestAndGotoNextTest = 777777773
        

    }
}
