namespace testapplication
{
    /// <summary>
    /// Used for table data that becomes the column names in the tables.
    /// For the Test Command tables, the column names can be either the
    /// TCMD name or the opcode number.
    /// </summary>
    public enum TestCommandNameVariableType
    {
        /// <summary>
        /// TcmdName is 0 and so is the default. OpCode is 1.
        /// </summary>
        TcmdName,
        OpCode
    }
}
