/*
 * Exposes a process-wide set of service interfaces through static members of Moto, backed by one
 * shared MotoLink object. A caller first runs SetStatic on a Moto instance with a loader. That
 * replaces the static MotoLink.moto with a fresh MotoPrivate holding the loader. Each static
 * accessor on Moto then goes through the matching MotoPrivate static member to that shared object,
 * which loads and caches the interface on first use. Reading an accessor before SetStatic has run
 * dereferences a null shared object and throws NullReferenceException.
 */
namespace EllaNo
{
    public class Moto : IMoto.IMoto
    {
        #region IMoto.IMoto implementation
        public void SetStatic(IMoto.ILoader loader)
        {
            // The object in this field only carries the call. SetStatic builds a separate
            // MotoPrivate and stores it in the static field, so the accessors below never read
            // this field.
            moto.SetStatic(loader);
        }

        public static IMoto.ILog Log
        {
            get { return Moto.MotoPrivate.Log; }
        }

        public static IMoto.IConvert Convert
        {
            get { return Moto.MotoPrivate.Convert; }
        }

        public static IMoto.IWeb Web
        {
            get { return Moto.MotoPrivate.Web; }
        }

        public static IMoto.IUser User
        {
            get { return Moto.MotoPrivate.User; }
        }

        public static IMoto.IFile File
        {
            get { return Moto.MotoPrivate.File; }
        }

        public static IMoto.IZip Zip
        {
            get { return Moto.MotoPrivate.Zip; }
        }

        public static IMoto.IRsd Rsd
        {
            get { return Moto.MotoPrivate.Rsd; }
        }

        /// <summary>
        /// Unlike the properties, each call asks the loader for a new client and nothing is cached.
        /// </summary>
        public static IMoto.ICommServerClient NewCommServer()
        {
            return Moto.MotoPrivate.NewCommServer();
        }

        public static object UnWrap(object wrapper)
        {
            return Moto.MotoPrivate.UnWrap(wrapper);
        }

        #endregion

        class MotoPrivate : MotoLink
        {
            private string TAG { get { return GetType().FullName; } }
            #region SetStatic override
            protected override MotoLink LoadMoto()
            {
                return new MotoPrivate();
            }
            #endregion

            #region static implementation
            public static IMoto.ILog Log
            {
                get { return moto.log; }
            }

            public static IMoto.IConvert Convert
            {
                get { return moto.convert; }
            }

            public static IMoto.IWeb Web
            {
                get { return moto.web; }
            }

            public static IMoto.IUser User
            {
                get { return moto.user; }
            }

            public static IMoto.IFile File
            {
                get { return moto.file; }
            }

            public static IMoto.IZip Zip
            {
                get { return moto.zip; }
            }

            public static IMoto.IRsd Rsd
            {
                get { return moto.rsd; }
            }

            public static IMoto.ICommServerClient NewCommServer()
            {
                return moto.newcommserver();
            }

            public static object UnWrap(object wrapper)
            {
                return moto.loader.UnWrap(wrapper);
            }
            #endregion
        }
        MotoPrivate moto = new MotoPrivate();
    }
}
