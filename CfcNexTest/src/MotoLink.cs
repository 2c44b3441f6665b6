/*
 * Provides a base that hands out service interfaces from an IMoto.ILoader, keeping one loaded
 * object per interface. A subclass supplies LoadMoto, and SetStatic uses it to create the object
 * stored in the static moto field and gives that object the loader. Each property builds a
 * deferred load delegate and passes it with a key to LoadCached. LoadCached runs the delegate only
 * the first time that key is asked for and returns the stored object afterwards. The new* methods
 * skip the cache and ask the loader each time. The cache belongs to each instance, so replacing
 * moto through SetStatic starts again with nothing cached.
 */
using System.Collections.Generic;


/// <summary>
/// The MotoLink class serves as a transport interface to access the Moto
/// Cfc features/interfaces implemented in the core CFC deployment.
/// </summary>
abstract class MotoLink : IMoto.IMoto
{
    /// <summary>
    /// The Us (a static copy of EllaNo).
    /// </summary>
    /// <remarks>
    /// This is a static object that implements all of the interfaces
    /// provided in EllaNo.
    /// </remarks>
    protected static MotoLink moto;

    /// <summary>
    /// Loads the static Moto copy.
    /// </summary>
    protected abstract MotoLink LoadMoto();

    /// <summary>
    /// Gets or sets the loader.
    /// </summary>
    public IMoto.ILoader loader { get; set; }


    /// <summary>
    /// Each property below keys its cache entry on the interface's short type name, e.g. "IApp".
    /// The first read loads the object and later reads return the same one.
    /// </summary>
    public IMoto.IApp app
    {
        get { return CachedInterface<IMoto.IApp>(); }
    }

    public IMoto.IDeviceManager deviceManager
    {
        get { return CachedInterface<IMoto.IDeviceManager>(); }
    }

    public IMoto.ISecurity security
    {
        get { return CachedInterface<IMoto.ISecurity>(); }
    }       

    public IMoto.IThread thread
    {
        get { return CachedInterface<IMoto.IThread>(); }
    }

    public IMoto.IUser user
    {
        get { return CachedInterface<IMoto.IUser>(); }
    }

    public IMoto.ILocale locale
    {
        get { return CachedInterface<IMoto.ILocale>(); }
    }

    public IMoto.IGraphics graphics
    {
        get { return CachedInterface<IMoto.IGraphics>(); }
    }

    public IMoto.IFile file
    {
        get { return CachedInterface<IMoto.IFile>(); }
    }

    public IMoto.IZip zip
    {
        get { return CachedInterface<IMoto.IZip>(); }
    }

    public IMoto.ISerialize serialize
    {
        get { return CachedInterface<IMoto.ISerialize>(); }
    }

    public IMoto.INet net
    {
        get { return CachedInterface<IMoto.INet>(); }
    }

    public IMoto.IConvert convert
    {
        get { return CachedInterface<IMoto.IConvert>(); }
    }

    public IMoto.ILog log
    {
        get { return CachedInterface<IMoto.ILog>(); }
    }

    public IMoto.IRsd rsd
    {
        get { return CachedInterface<IMoto.IRsd>(); }
    }
        
    public IMoto.IWeb web
    {
        get { return CachedInterface<IMoto.IWeb>(); }
    }

    public IMoto.IAdb adb
    {
        get { return CachedInterface<IMoto.IAdb>(); }
    }

    public IMoto.IMessages messages
    {
        get { return CachedInterface<IMoto.IMessages>(); }
    }

    public IMoto.IHealthCheck healthCheck
    {
        get { return CachedInterface<IMoto.IHealthCheck>(); }
    }

    public IMoto.IPowerMeterV3500 powerMeterV3500
    {
        get { return CachedInterface<IMoto.IPowerMeterV3500>(); }
    }

    public IMoto.IPowerSupply_Agilent powerSupplyAgilent
    {
        get { return CachedInterface<IMoto.IPowerSupply_Agilent>(); }
    }

    public IMoto.IPowerSupply_Keithley powerSupplyKeithley
    {
        get { return CachedInterface<IMoto.IPowerSupply_Keithley>(); }
    }

    public IMoto.ITestSetAgilent8960 testSetAgilent8960
    {
        get { return CachedInterface<IMoto.ITestSetAgilent8960>(); }
    }

    public IMoto.ITestSetCMW500 testSetCMW500
    {
        get { return CachedInterface<IMoto.ITestSetCMW500>(); }
    }

    public IMoto.IDMM_34972A_34901A dmm_34972A_34901A
    {
        get { return CachedInterface<IMoto.IDMM_34972A_34901A>(); }
    }

    /// <summary>
    /// The cache key is the type name together with appName, so each appName gets its own
    /// cached object.
    /// </summary>
    public IMoto.IAppOptions appOptions(string appName)
    {
        // With appName "Foo" the key is "IAppOptions:Foo", and "Foo" is passed to the loader as
        // its assemblyName argument.
        return CachedInterface<IMoto.IAppOptions>(appName);
    }

    public IMoto.ICache newcache()
    {
        return loader.LoadInterface<IMoto.ICache>();
    }


    public IMoto.ICommServerClient newcommserver()
    {
        return loader.LoadInterface<IMoto.ICommServerClient>();
    }


    public IMoto.ICitUser newcituser()
    {
        return loader.LoadInterface<IMoto.ICitUser>();
    }


    public IMoto.ICsvFile newcsvfile()
    {
        return loader.LoadInterface<IMoto.ICsvFile>();
    }

    public IMoto.ITimedCache newtimedcache()
    {
        return loader.LoadInterface<IMoto.ITimedCache>();
    }

    public IMoto.IDownloadRequest newdownloadrequest()
    {
        return loader.LoadInterface<IMoto.IDownloadRequest>();
    }


    public void SetStatic(IMoto.ILoader loader)
    {
        // The loader goes on the new object, not on the one SetStatic is called on. The instance
        // that makes this call keeps its own loader unchanged.
        moto = LoadMoto();
        moto.loader = loader;
    }


    private object cacheLock = new object();
    private Dictionary<string, object> cache = new Dictionary<string, object>();

    protected InterfaceType CachedInterface<InterfaceType>()
    {
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name, LoadMethod<InterfaceType>());
    }

    protected InterfaceType CachedInterface<InterfaceType>(string assemblyName)
    {
        return LoadCached<InterfaceType>(typeof(InterfaceType).Name + ":" + assemblyName, LoadMethod<InterfaceType>(assemblyName));
    }

    protected delegate ObjectType LoadObject<ObjectType>();

    /// <summary>
    /// Wrapping the loader call in a delegate keeps it from running until LoadCached finds the key
    /// missing.
    /// </summary>
    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>()
    {
        return delegate ()
        {
            return loader.LoadInterface<InterfaceType>();
        };
    }

    protected LoadObject<InterfaceType> LoadMethod<InterfaceType>(string assemblyName)
    {
        return delegate ()
        {
            return loader.LoadInterface<InterfaceType>(assemblyName);
        };
    }

    protected InterfaceType LoadCached<InterfaceType>(string name,
        LoadObject<InterfaceType> load)
    {
        // The check and the load both run under one lock, so two threads asking for the same key
        // at once load it only once. Meanwhile, a slow load holds up every other lookup on this
        // instance.
        lock (cacheLock)
        {
            if (!cache.ContainsKey(name))
            {
                // If load throws, nothing is stored and the next request tries again. A null
                // result is stored and returned from then on, since the key now exists.
                cache.Add(name, load());
            }

            // If the loader returned an object that doesn't implement InterfaceType, this cast
            // throws InvalidCastException.
            return (InterfaceType)cache[name];
        }
    }
}
