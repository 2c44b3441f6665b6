/*
 * Implements IMoto.IMoto with service properties that are loaded on demand through an
 * IMoto.ILoader and kept for reuse. Each named property read calls CachedInterface, which looks
 * the interface up by name in a per-instance dictionary under a lock and asks the loader only on
 * the first read. The new* methods skip the cache and load a fresh object on every call. SetStatic
 * must run first: it creates the shared instance through LoadTorlalio and gives it the loader that
 * every load depends on.
 */
using System;
using System.Collections.Generic;

abstract class TorlalioLink : IMoto.IMoto
{
    /// <summary>
    /// Replaced on every SetStatic call; it holds the instance returned by LoadTorlalio, which need
    /// not be the one SetStatic was called on.
    /// </summary>
    protected static TorlalioLink torlalio;

    /// <summary>
    /// Read only when an interface is loaded, so it must be set before the first property read or
    /// new* call; while it is null, a load throws NullReferenceException.
    /// </summary>
    public IMoto.ILoader loader { get; set; }
    /// <summary>
    /// Like each property below, the first read loads the interface and caches it under its short
    /// type name, here "IApp"; later reads return that same object.
    /// </summary>
    public IMoto.IApp app { get { return CachedInterface<IMoto.IApp>(); } }
    public IMoto.IDeviceManager deviceManager { get { return CachedInterface<IMoto.IDeviceManager>(); } }
    public IMoto.ISecurity security { get { return CachedInterface<IMoto.ISecurity>(); } }
    public IMoto.IThread thread { get { return CachedInterface<IMoto.IThread>(); } }
    public IMoto.IUser user { get { return CachedInterface<IMoto.IUser>(); } }
    public IMoto.ILocale locale { get { return CachedInterface<IMoto.ILocale>(); } }
    public IMoto.IGraphics graphics { get { return CachedInterface<IMoto.IGraphics>(); } }
    public IMoto.IFile file { get { return CachedInterface<IMoto.IFile>(); } }
    public IMoto.IZip zip { get { return CachedInterface<IMoto.IZip>(); } }
    public IMoto.ISerialize serialize { get { return CachedInterface<IMoto.ISerialize>(); } }
    public IMoto.INet net { get { return CachedInterface<IMoto.INet>(); } }
    public IMoto.IConvert convert { get { return CachedInterface<IMoto.IConvert>(); } }
    public IMoto.ILog log { get { return CachedInterface<IMoto.ILog>(); } }
    public IMoto.IRsd rsd { get { return CachedInterface<IMoto.IRsd>(); } }
    public IMoto.IWeb web { get { return CachedInterface<IMoto.IWeb>(); } }
    public IMoto.IAdb adb { get { return CachedInterface<IMoto.IAdb>(); } }
    public IMoto.IMessages messages { get { return CachedInterface<IMoto.IMessages>(); } }
    public IMoto.IHealthCheck healthCheck { get { return CachedInterface<IMoto.IHealthCheck>(); } }
    public IMoto.IPowerMeterV3500 powerMeterV3500 { get { return CachedInterface<IMoto.IPowerMeterV3500>(); } }
    public IMoto.IPowerSupply_Agilent powerSupplyAgilent { get { return CachedInterface<IMoto.IPowerSupply_Agilent>(); } }
    public IMoto.IPowerSupply_Keithley powerSupplyKeithley { get { return CachedInterface<IMoto.IPowerSupply_Keithley>(); } }
    public IMoto.ITestSetAgilent8960 testSetAgilent8960 { get { return CachedInterface<IMoto.ITestSetAgilent8960>(); } }
    public IMoto.ITestSetCMW500 testSetCMW500 { get { return CachedInterface<IMoto.ITestSetCMW500>(); } }
    public IMoto.IDMM_34972A_34901A dmm_34972A_34901A { get { return CachedInterface<IMoto.IDMM_34972A_34901A>(); } }

    /// <summary>
    /// The cache key is the interface name together with appName, so each appName gets its own
    /// instance.
    /// </summary>
    public IMoto.IAppOptions appOptions(string appName) { return CachedInterface<IMoto.IAppOptions>(appName); }

    /// <summary>
    /// Not cached: each call asks the loader again and returns whatever it gives.
    /// </summary>
    public IMoto.ICache newcache() { return loader.LoadInterface<IMoto.ICache>(); }
    public IMoto.ICommServerClient newcommserver() { return loader.LoadInterface<IMoto.ICommServerClient>(); }
    public IMoto.ICitUser newcituser() { return loader.LoadInterface<IMoto.ICitUser>(); }
    public IMoto.ICsvFile newcsvfile() { return loader.LoadInterface<IMoto.ICsvFile>(); }
    public IMoto.ITimedCache newtimedcache() { return loader.LoadInterface<IMoto.ITimedCache>(); }
    public IMoto.IDownloadRequest newdownloadrequest() { return loader.LoadInterface<IMoto.IDownloadRequest>(); }

    /// <summary>
    /// Subclasses return the instance that SetStatic stores as the shared one.
    /// </summary>
    protected abstract TorlalioLink LoadTorlalio();
    /// <summary>
    /// LoadTorlalio runs first, and the loader is then set on the instance it returns, which becomes
    /// the shared static. Cached properties on that instance need the loader set before their first
    /// read.
    /// </summary>
    public void SetStatic(IMoto.ILoader loader)
    {
        torlalio = LoadTorlalio();
        torlalio.loader = loader;
    }

    // Cached interface code
    object cacheLock = new Object();
    /// <summary>
    /// Guarded by cacheLock. One cache per instance, keyed by the short type name, plus the assembly
    /// name where one is given.
    /// </summary>
    Dictionary<string, object> cache = new Dictionary<string, object>();

    protected InterfaceType CachedInterface<InterfaceType>()
    {
        // The key is the short type name, for example "ILog" for IMoto.ILog.
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name, LoadMethod<InterfaceType>());
    }

    protected InterfaceType CachedInterface<InterfaceType>(string assemblyName)
    {
        // Adds the assembly name to the key, for example "IAppOptions/Foo", so one interface type
        // is cached once per assembly name.
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name + "/" + assemblyName, LoadMethod<InterfaceType>(assemblyName));
    }

    protected delegate ObjectType LoadObject<ObjectType>();

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>()
    {
        // The lambda reads loader only when invoked, which happens on a cache miss, so building
        // the delegate on every property read does no loading.
        return new LoadObject<InterfaceType>(() => { return loader.LoadInterface<InterfaceType>(); });
    }

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>(string assemblyName)
    {
        return new LoadObject<InterfaceType>(() => { return loader.LoadInterface<InterfaceType>(assemblyName); });
    }

    protected InterfaceType LoadCached<InterfaceType>(string name, LoadObject<InterfaceType> load)
    {
        // The whole check-and-load runs under the lock, so two threads reading the same property
        // at first use share one object. If load throws, nothing is added and the next read tries
        // again; a null result is stored and returned from then on.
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
