/*
 * Exposes a fixed set of service interfaces that are loaded through the ILoader on first read and
 * then kept in a per-instance dictionary, so later reads return the same object. The new-prefixed
 * methods skip the cache and ask the loader on every call. The loader property must be set before
 * any property or method here is used, because each load delegate calls it only when it runs.
 * SetStatic creates a concrete instance through LoadMoto and gives that instance the loader.
 */
using System.Collections.Generic;

using IMoto;

internal abstract class MotoLink : IMoto.IMoto
{
    /// <summary>
    /// Only one thread at a time can check and fill the cache, so two threads reading the same
    /// property for the first time get one shared object.
    /// </summary>
    private object cacheLock = new object();
    /// <summary>
    /// Entries are never removed, so the first object loaded for a key is returned for the life of
    /// this instance. A null result from the loader is stored and returned in the same way.
    /// </summary>
    private Dictionary<string, object> cache = new Dictionary<string, object>();

    /// <summary>
    /// One field shared by every subclass, filled by SetStatic.
    /// </summary>
    protected static MotoLink moto;
    protected abstract MotoLink LoadMoto();


    public ILoader loader { get; set; }

    public IApp app { get { return CachedInterface<IApp>(); } }
    public IDeviceManager deviceManager { get { return CachedInterface<IDeviceManager>(); } }
    public ISecurity security { get { return CachedInterface<ISecurity>(); } }
    public IThread thread { get { return CachedInterface<IThread>(); } }
    public IUser user { get { return CachedInterface<IUser>(); } }
    public ILocale locale { get { return CachedInterface<ILocale>(); } }
    public IGraphics graphics { get { return CachedInterface<IGraphics>(); } }
    public IFile file { get { return CachedInterface<IFile>(); } }
    public IZip zip { get { return CachedInterface<IZip>(); } }
    public ISerialize serialize { get { return CachedInterface<ISerialize>(); } }
    public INet net { get { return CachedInterface<INet>(); } }
    public IConvert convert { get { return CachedInterface<IConvert>(); } }
    public ILog log { get { return CachedInterface<ILog>(); } }
    public IRsd rsd { get { return CachedInterface<IRsd>(); } }
    public IWeb web { get { return CachedInterface<IWeb>(); } }
    public IAdb adb { get { return CachedInterface<IAdb>(); } }
    public IMessages messages { get { return CachedInterface<IMessages>(); } }
    public IHealthCheck healthCheck { get { return CachedInterface<IHealthCheck>(); } }
    public IPowerMeterV3500 powerMeterV3500 { get { return CachedInterface<IPowerMeterV3500>(); } }
    public IPowerSupply_Agilent powerSupplyAgilent { get { return CachedInterface<IPowerSupply_Agilent>(); } }
    public IPowerSupply_Keithley powerSupplyKeithley { get { return CachedInterface<IPowerSupply_Keithley>(); } }
    public ITestSetAgilent8960 testSetAgilent8960 { get { return CachedInterface<ITestSetAgilent8960>(); } }
    public ITestSetCMW500 testSetCMW500 { get { return CachedInterface<ITestSetCMW500>(); } }
    public IDMM_34972A_34901A dmm_34972A_34901A { get { return CachedInterface<IDMM_34972A_34901A>(); } }
    /// <summary>
    /// The cache key is the type name together with appName, so each appName gets its own
    /// instance.
    /// </summary>
    public IAppOptions appOptions(string appName) { return CachedInterface<IAppOptions>(appName); }

    /// <summary>
    /// Each call returns whatever the loader gives now, with no caching.
    /// </summary>
    public ICache newcache() { return loader.LoadInterface<ICache>(); }
    public ICommServerClient newcommserver() { return loader.LoadInterface<ICommServerClient>(); }
    public ICitUser newcituser() { return loader.LoadInterface<ICitUser>(); }
    public ICsvFile newcsvfile() { return loader.LoadInterface<ICsvFile>(); }
    public ITimedCache newtimedcache() { return loader.LoadInterface<ITimedCache>(); }
    public IDownloadRequest newdownloadrequest() { return loader.LoadInterface<IDownloadRequest>(); }

    /// <summary>
    /// The loader is assigned to the new instance held in moto, not to the instance that SetStatic
    /// is called on.
    /// </summary>
    public void SetStatic(ILoader loader)
    {
        moto = LoadMoto();
        moto.loader = loader;
    }

    protected InterfaceType CachedInterface<InterfaceType>()
    {
        // The key is the simple type name, for example "IApp".
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name, LoadMethod<InterfaceType>());
    }

    protected InterfaceType CachedInterface<InterfaceType>(string assemblyName)
    {
        // For example, appOptions("X") uses the key "IAppOptions:X", and the same name is passed
        // on to the loader.
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name + ":" + assemblyName, LoadMethod<InterfaceType>(assemblyName));
    }

    protected delegate ObjectType LoadObject<ObjectType>();

    /// <summary>
    /// Wrapping the call in a delegate delays the load, so LoadCached runs it only when the key is
    /// not yet cached.
    /// </summary>
    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>()
    {
        return () =>
        {
            return loader.LoadInterface<InterfaceType>();
        };
    }

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>(string assemblyName)
    {
        return () =>
        {
            return loader.LoadInterface<InterfaceType>(assemblyName);
        };
    }

    protected InterfaceType LoadCached<InterfaceType>(string name, LoadObject<InterfaceType> load)
    {
        lock (cacheLock)
        {
            // The load runs inside the lock, so a slow loader holds up other cached reads. If it
            // throws, nothing is stored and the next read tries again.
            if (!cache.ContainsKey(name))
            {
                cache.Add(name, load());
            }

            return (InterfaceType)cache[name];
        }
    }
}
