/*
 * Provides a static front door to the program's shared services: each property forwards to a
 * member of the `moto` instance held by the `MotoLink` base class. Callers write `Moto.Log`,
 * `Moto.Convert` and so on, with no instance of their own to pass around. Plugin loading and
 * download requests are forwarded the same way.
 */
using System;
using System.Collections.Generic;

namespace PelvoMex
{
	class Moto : MotoLink
	{
		private string TAG { get { return GetType().FullName; } }

		/// <summary>
		/// Supplies the `MotoLink` base with a `Moto` instance through this override.
		/// </summary>
		protected override MotoLink LoadMoto() { return new Moto(); }

        public static IMoto.IApp App { get { return moto.app; } }
		public static IMoto.ILog Log { get { return moto.log; } }
		public static IMoto.IUser User { get { return moto.user; } }
		public static IMoto.IConvert Convert { get { return moto.convert; } }
		public static IMoto.IThread Thread { get { return moto.thread; } }
		public static IMoto.IRsd Rsd { get { return moto.rsd; } }
        public static IMoto.IHealthCheck HealthCheck { get { return moto.healthCheck; } }
        public static IMoto.IDeviceManager DeviceManager { get { return moto.deviceManager; } }
        public static IMoto.IFile File { get { return moto.file; } }
        public static IMoto.IZip Zip { get { return moto.zip; } }
        public static IMoto.ISecurity Security { get { return moto.security; } }
        public static IMoto.ILocale Locale { get { return moto.locale; } }
        /// <summary>
        /// This is not a cached field: each read calls `moto.appOptions` again with the fixed key
        /// "motoservice".
        /// </summary>
        public static IMoto.IAppOptions AppOptions { get { return moto.appOptions("motoservice"); } }
        public static IMoto.INet Net { get { return moto.net; } }
        public static IMoto.ISerialize Serialize { get { return moto.serialize; } }

        // Recipe Plugin
        public static List<IMoto.IRecipeCreator> LoadRecipeCreators(List<string> assemblyNames)
        {
            // Returns whatever the shared loader finds implementing `IRecipeCreator` in the named
            // assemblies.
            return moto.loader.LoadInterfaces<IMoto.IRecipeCreator>(assemblyNames);
        }

        public static IMoto.IDownloadRequest NewDownloadRequest()
        {
            return moto.newdownloadrequest();
        }
    }
}
