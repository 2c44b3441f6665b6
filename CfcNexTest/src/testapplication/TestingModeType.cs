namespace testapplication
{
    /// <summary>
    /// This enum is used by the Init function of objects affected
    /// by the OpMode tfOption.tf file.
    /// </summary>
    public enum TestingModeType
    {
        /// <summary>
        /// Production is 0 and therefore the default. Proto is 1.
        /// </summary>
        Production,
        Proto
    }
}
