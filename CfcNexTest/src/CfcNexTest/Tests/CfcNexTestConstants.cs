namespace CfcNexTest.Tests
{
    /// <summary>
    /// The steps' shared constants: default MEIDs, status and result codes; the length constants
    /// are in CompanionTestsBlueTooth.cs.
    /// </summary>
    public static partial class CfcNexTestConstants
    {
        public const int UI_1_BYTE = 1;
        public const string MEID_DEFAULT = "000000000000000";
        public const string MEID_DEFAULT_ALT = "FFFFFFFFFFFFFF";
        /// <summary>
        /// A step's running status: NEX_TEST_STATUS_ERROR (the UnknownError code) until it gets
        /// far enough, EVERYTHING_OK_KEEP_GOING (0) once it does.
        /// </summary>
        public const int NEX_TEST_STATUS_ERROR = (int)CfcNexTestErrorCodes.UnknownError;
        public const int EVERYTHING_OK_KEEP_GOING = (int)CfcNexTestErrorCodes.NoError;

        /// <summary>
        /// Values written to ParametricDataStruct.ResultReading.
        /// </summary>
        public static class PDResultCodes
        {
            public const int TestResultSkipped = 3;
        }

        /// <summary>
        /// Execute results of the UTAG and DVX steps; const, as PreCondition enums take them.
        /// </summary>
        public static class ReturnCodes
        {
            public const int TestPass = (int)CfcNexTestErrorCodes.NoError;
            public const int TestSkipped = 3;
            public const int TestGeneralException = (int)CfcNexTestErrorCodes.GeneralException;
            public const int UTAGTagMissing = (int)CfcNexTestErrorCodes.UTAGTagMissing;
            public const int UTAGMissingTest = (int)CfcNexTestErrorCodes.UTAGMissingTest;
            public const int DVXTrackIdUTAGFileEmpty = (int)CfcNexTestErrorCodes.DVXTrackIdUTAGFileEmpty;
            public const int DVXTrackIdUTAGFileMissing = (int)CfcNexTestErrorCodes.DVXTrackIdUTAGFileMissing;
            public const int DVXTrackIdUTAGFileMissingTrackId = (int)CfcNexTestErrorCodes.DVXTrackIdUTAGFileMissingTrackId;
        }
    }
}
