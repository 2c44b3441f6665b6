namespace CyvaTec
{
    using IMoto;

    /// <summary>
    /// This part's link to the host, as PelvoMex.Moto is 005's: the host finds it by name with a
    /// MotoWrapper whose WrappedTypeName is "Torlalio" and calls SetStatic with its loader; the
    /// static members then serve the loader's services to 001's classes.
    /// </summary>
    class Torlalio : TorlalioLink
    {
        protected override TorlalioLink LoadTorlalio() { return new Torlalio(); }

        public static ILog Log { get { return torlalio.log; } }
        public static IConvert Convert { get { return torlalio.convert; } }
        public static IRsd Rsd { get { return torlalio.rsd; } }
        public static IHealthCheck HealthCheck { get { return torlalio.healthCheck; } }

        public static ITimedCache NewTimedCache()
        {
            return torlalio.newtimedcache();
        }
    }
}
