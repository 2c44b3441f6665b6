/*
 * Handles translation and friendly-name lookups by passing each member's name and arguments to the
 * inherited Invoke on a static target named in the constructor, then casting the result. Xlations
 * can be read and replaced through its get_ and set_ accessors, but FriendlyNames is read-only
 * here. Xlate and FriendlyName each send one string and cast the reply to string.
 */
using IMoto;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class LocaleWrapper : Wrapper, ILocale {
        string TAG => GetType().FullName;

        public LocaleWrapper() {
            DefaultAssemblyName = "motoutil";
            WrappedTypeName = "Locale";
            IsStatic = true;
        }

        public void SetDefaultCulture() {
            Invoke("SetDefaultCulture");
        }

        public SortedList<string, string> Xlations {
            get { return (SortedList<string, string>)Invoke("get_Xlations"); }
            set { Invoke("set_Xlations", value); }
        }

        public string Xlate(string text) {
            return (string)Invoke("Xlate", text);
        }

        public SortedList<string, string> FriendlyNames => (SortedList<string, string>)Invoke("get_FriendlyNames");

        public string FriendlyName(string text) {
            return (string)Invoke("FriendlyName", text);
        }

        public void XlateUx(Control control) {
            Invoke("XlateUx", control);
        }
    }
}
