namespace testcommandsharp
{
    public enum DataFormatType
    {
        /// <summary>
        /// Binary is 0 and is the default format.
        /// </summary>
        Binary,
        ASCII,
        Hex,
        /// <summary>
        /// Bytes carried as Base64 text; Base64 is the same value under its plain name.
        /// </summary>
        ASCII_Hex,
        Base64 = ASCII_Hex
    }
}
