/*
 * Handles web requests, a time offset, a browser launch, size checks and hit reporting by passing
 * each call's member name and arguments to the inherited Invoke on a static target named in the
 * constructor.
 */
using System;
using IMoto;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class NetWrapper : Wrapper, INet {
        string TAG => GetType().FullName;

        public NetWrapper() {
            DefaultAssemblyName = "motoutil";
            WrappedTypeName = "Net";
            IsStatic = true;
        }

        public string WebRequest(string url) {
            return (string)Invoke("WebRequest", url);
        }

        public TimeSpan NistTimeOffset() {
            return (TimeSpan)Invoke("NistTimeOffset");
        }

        public void Browser(string url) {
            Invoke("Browser", url);
        }

        /// <summary>
        /// The (long) cast unboxes the reply, so the target must return exactly a boxed long. A
        /// boxed int throws InvalidCastException and a null reply throws NullReferenceException,
        /// instead of converting.
        /// </summary>
        public long CheckSize(string url) {
            return (long)Invoke("CheckSize", url);
        }

        public long CheckSize(string url, SortedList<string, string> headers) {
            return (long)Invoke("CheckSize", url, headers);
        }

        public void WebHit(string screen) {
            Invoke("WebHit", screen);
        }
    }
}
