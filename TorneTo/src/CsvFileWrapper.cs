/*
 * Exposes a CSV table of headers, rows and keyed records by passing each member's name and
 * arguments to the inherited Invoke and casting the object that comes back to the declared type.
 * The constructor sets the assembly name, the wrapped type name and IsStatic before any member is
 * used. Unlike the other wrappers here, it sets IsStatic to false. The properties and the indexer
 * use the accessor names C# gives them: get_Headers, set_Headers, get_Rows and get_Item.
 */
using IMoto;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class CsvFileWrapper : Wrapper, ICsvFile, IEnumerable<SortedList<string, string>> {
        string TAG => GetType().FullName;

        public CsvFileWrapper() {
            DefaultAssemblyName = "motoutil";
            WrappedTypeName = "CsvFile";
            IsStatic = false;
        }

        public List<string> Headers {
            get { return (List<string>)Invoke("get_Headers"); }
            set { Invoke("set_Headers", value); }
        }
        public List<List<string>> Rows => (List<List<string>>)Invoke("get_Rows");

        public SortedList<string, string> this[int index] => (SortedList<string, string>)Invoke("get_Item", index);

        public void LoadFile(string fileName) {
            Invoke("LoadFile", fileName);
        }

        public void Load(string csvText) {
            Invoke("Load", csvText);
        }

        public void SaveFile(string fileName) {
            Invoke("SaveFile", fileName);
        }

        public void SaveFile(string fileName, bool writeHeaders) {
            Invoke("SaveFile", fileName, writeHeaders);
        }

        public IEnumerator<SortedList<string, string>> GetEnumerator() {
            return (IEnumerator<SortedList<string, string>>)Invoke("GetEnumerator");
        }

        /// <summary>
        /// The non-generic GetEnumerator delegates to the generic one, so a foreach over either
        /// interface makes the same single GetEnumerator call to the target.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
