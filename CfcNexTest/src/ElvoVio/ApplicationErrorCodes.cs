using CfcNexTest.Tests;

namespace ElvoVio
{
    /// <summary>
    /// The result codes the QMSL steps use as plain ints (status = General_Failure; status != NoError),
    /// with the two codes they also hand to the data utilities typed as CfcNexTestErrorCodes.
    /// </summary>
    public static class ApplicationErrorCodes
    {
        public const int NoError = (int)CfcNexTestErrorCodes.NoError;
        public const int General_Failure = (int)CfcNexTestErrorCodes.General_Failure;
        public const int QCATClient_ConnectionFailure = (int)CfcNexTestErrorCodes.QCATClient_ConnectionFailure;
        public const int QCATClient_NexTestSendCommandFailure = (int)CfcNexTestErrorCodes.QCATClient_NexTestSendCommandFailure;
        public const int FAIL_SECURITYPROVISIONING_KEYBOXFILENOTPRESENT = (int)CfcNexTestErrorCodes.FAIL_SECURITYPROVISIONING_KEYBOXFILENOTPRESENT;
        public const CfcNexTestErrorCodes UnitDataSetAFX_MD5FieldMissing = CfcNexTestErrorCodes.UnitDataSetAFX_MD5FieldMissing;
        public const CfcNexTestErrorCodes DownloadSetIsMissingCategoryColumn = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn;
    }
}
