namespace PelvoMex
{
    /// <summary>
    /// The SRP server set the back end talks to (Configurations.ServerType picks its endpoint URLs).
    /// </summary>
    public enum RsdServerType
    {
        Production,
        Development,
    }
}
