namespace testcommandsharp
{
    public enum DataFormatType
    {
        /// <summary>
        /// Binary is 0 and is the default format.
        /// </summary>
        Binary,
        ASCII,
        Hex
    }
}
