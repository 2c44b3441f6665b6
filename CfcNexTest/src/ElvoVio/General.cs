namespace ElvoVio
{
    /// <summary>
    /// Return value of the diag calls that succeed.
    /// </summary>
    public static class General
    {
        public const int ERROR_SUCCESS = 0;
    }

    /// <summary>
    /// Diag subsystem ids of subsystem dispatch requests.
    /// </summary>
    public enum SubSystemIdEnum : byte
    {
        EcalDiag = 0x60
    }
}
