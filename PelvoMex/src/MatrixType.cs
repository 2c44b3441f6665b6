namespace PelvoMex
{
    /// <summary>
    /// The kinds of matrices; a matrix names its kind in its "matrixType" entry by these names.
    /// </summary>
    public enum MatrixType
    {
        UPGRADE,
        TRIAGE,
        ALLMATRICES,
        LEGACY,
    }

    /// <summary>
    /// The state of an MM request process, as the MM request form shows it.
    /// </summary>
    public enum ProcessStatus
    {
        Retrying,
        Downloaded,
        Failed,
    }
}
