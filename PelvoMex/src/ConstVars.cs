namespace PelvoMex
{
    /// <summary>
    /// Constants shared by the matrix, file and log handling.
    /// </summary>
    public static class ConstVars
    {
        public const int ZERO = 0;
        public const string SEMICOLON = ";";
        public const char SEMICOLON_CHAR = ';';
        public const char COLON_CHAR = ':';
        public const char UNDERSCORE_CHAR = '_';

        /// <summary>
        /// GetFileNameAndVersionMap returns two parts: the base names, then the versions.
        /// </summary>
        public const int FIRST_AND_SECOND_PARTS = 2;
        public const int BASENAME_INDEX = 0;
        public const int VERSION_INDEX = 1;

        /// <summary>
        /// A matrix file starts with two MD5 hashes in hex text: the body's, then the fake MAC id's.
        /// </summary>
        public const int DOUBLE_MD5_HASH = 64;

        public const string MSU_EXT = ".msu";
        public const string JSON_MSU_EXT = ".json.msu";
    }
}
