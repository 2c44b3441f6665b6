using System;
using System.Collections.Generic;

/// <summary>
/// Base for the host link. Each property resolves through a per-instance cache, so repeated reads
/// return the same object. The new* methods skip the cache and load a fresh instance on every call.
/// </summary>
abstract class TorlalioLink : ITorlalio.ITorlalio
{
    protected static TorlalioLink torlalio;

    public ITorlalio.ILoader loader { get; set; }
    public ITorlalio.IApp app { get { return CachedInterface<ITorlalio.IApp>(); } }
    public ITorlalio.IDeviceManager deviceManager { get { return CachedInterface<ITorlalio.IDeviceManager>(); } }
    public ITorlalio.ISecurity security { get { return CachedInterface<ITorlalio.ISecurity>(); } }
    public ITorlalio.IThread thread { get { return CachedInterface<ITorlalio.IThread>(); } }
    public ITorlalio.IUser user { get { return CachedInterface<ITorlalio.IUser>(); } }
    public ITorlalio.ILocale locale { get { return CachedInterface<ITorlalio.ILocale>(); } }
    public ITorlalio.IGraphics graphics { get { return CachedInterface<ITorlalio.IGraphics>(); } }
    public ITorlalio.IFile file { get { return CachedInterface<ITorlalio.IFile>(); } }
    public ITorlalio.IZip zip { get { return CachedInterface<ITorlalio.IZip>(); } }
    public ITorlalio.ISerialize serialize { get { return CachedInterface<ITorlalio.ISerialize>(); } }
    public ITorlalio.INet net { get { return CachedInterface<ITorlalio.INet>(); } }
    public ITorlalio.IConvert convert { get { return CachedInterface<ITorlalio.IConvert>(); } }
    public ITorlalio.ILog log { get { return CachedInterface<ITorlalio.ILog>(); } }
    public ITorlalio.IRsd rsd { get { return CachedInterface<ITorlalio.IRsd>(); } }
    public ITorlalio.IWeb web { get { return CachedInterface<ITorlalio.IWeb>(); } }
    public ITorlalio.IAdb adb { get { return CachedInterface<ITorlalio.IAdb>(); } }
    public ITorlalio.IMessages messages { get { return CachedInterface<ITorlalio.IMessages>(); } }
    public ITorlalio.IHealthCheck healthCheck { get { return CachedInterface<ITorlalio.IHealthCheck>(); } }
    public ITorlalio.IPowerMeterV3500 powerMeterV3500 { get { return CachedInterface<ITorlalio.IPowerMeterV3500>(); } }
    public ITorlalio.IPowerSupply_Agilent powerSupplyAgilent { get { return CachedInterface<ITorlalio.IPowerSupply_Agilent>(); } }
    public ITorlalio.IPowerSupply_Keithley powerSupplyKeithley { get { return CachedInterface<ITorlalio.IPowerSupply_Keithley>(); } }
    public ITorlalio.ITestSetAgilent8960 testSetAgilent8960 { get { return CachedInterface<ITorlalio.ITestSetAgilent8960>(); } }
    public ITorlalio.ITestSetCMW500 testSetCMW500 { get { return CachedInterface<ITorlalio.ITestSetCMW500>(); } }
    public ITorlalio.IDMM_34972A_34901A dmm_34972A_34901A { get { return CachedInterface<ITorlalio.IDMM_34972A_34901A>(); } }

    /// <summary>
    /// The cache key is the interface name only, not appName. After the first call, any appName
    /// returns the instance loaded for that first name.
    /// </summary>
    public ITorlalio.IAppOptions appOptions(string appName) { return CachedInterface<ITorlalio.IAppOptions>(appName); }

    /// <summary>
    /// Not cached: every call asks the loader for a new instance, so callers own what they get
    /// back.
    /// </summary>
    public ITorlalio.ICache newcache() { return loader.LoadInterface<ITorlalio.ICache>(); }
    public ITorlalio.ICommServerClient newcommserver() { return loader.LoadInterface<ITorlalio.ICommServerClient>(); }
    public ITorlalio.ICitUser newcituser() { return loader.LoadInterface<ITorlalio.ICitUser>(); }
    public ITorlalio.ICsvFile newcsvfile() { return loader.LoadInterface<ITorlalio.ICsvFile>(); }
    public ITorlalio.ITimedCache newtimedcache() { return loader.LoadInterface<ITorlalio.ITimedCache>(); }
    public ITorlalio.IDownloadRequest newdownloadrequest() { return loader.LoadInterface<ITorlalio.IDownloadRequest>(); }

    protected abstract TorlalioLink LoadTorlalio();
    /// <summary>
    /// LoadTorlalio runs first, and the loader is then set on the instance it returns, which becomes
    /// the shared static. Cached properties on that instance need the loader set before their first
    /// read.
    /// </summary>
    public void SetStatic(ITorlalio.ILoader loader)
    {
        torlalio = LoadTorlalio();
        torlalio.loader = loader;
    }

    // Cached interface code
    object cacheLock = new Object();
    /// <summary>
    /// Guarded by cacheLock. One cache per instance, keyed by the short type name.
    /// </summary>
    Dictionary<string, object> cache = new Dictionary<string, object>();

    protected InterfaceType CachedInterface<InterfaceType>()
    {
        // The key is the short type name without its namespace. Two interfaces with the same name
        // in different namespaces share one entry, and the cast on read fails for the second.
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name, LoadMethod<InterfaceType>());
    }

    protected InterfaceType CachedInterface<InterfaceType>(string assemblyName)
    {
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name, LoadMethod<InterfaceType>(assemblyName));
    }

    protected delegate ObjectType LoadObject<ObjectType>();

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>()
    {
        return new LoadObject<InterfaceType>(() => { return loader.LoadInterface<InterfaceType>(); });
    }

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>(string assemblyName)
    {
        return new LoadObject<InterfaceType>(() => { return loader.LoadInterface<InterfaceType>(assemblyName); });
    }

    protected InterfaceType LoadCached<InterfaceType>(string name, LoadObject<InterfaceType> load)
    {
        // load() runs inside the lock, so a slow load blocks every other cached property on this
        // instance. If load throws, nothing is stored and the next read tries again. A null result
        // is stored and returned from then on.
        lock (cacheLock)
        {
            if (!cache.ContainsKey(name))
            {
                cache.Add(name, load());
            }
            return (InterfaceType)cache[name];
        }
    }
}
