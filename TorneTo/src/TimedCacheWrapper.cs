/*
 * Presents a timed string cache with dictionary-like members as ITimedCache, forwarding every
 * member to the inherited Invoke under its CLR name and casting the result. Unlike the equipment
 * wrappers, it sets IsStatic to false. Add has three overloads told apart by argument count, and
 * the two Remove overloads go through InvokeMethodWithParameterTypeCheck. TryGetValue reads its
 * out value back from the argument array after the call.
 */
namespace TorneTo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using IMoto;

    public class TimedCacheWrapper : Wrapper, ITimedCache
    {
        private string TAG => this.GetType().FullName;

        public TimedCacheWrapper()
        {
            this.DefaultAssemblyName = "motoutil";
            this.WrappedTypeName = "TimedCache";
            this.IsStatic = false;
        }

        public void Add(string key, string value, TimeSpan expiration)
        {
            this.Invoke("Add", key, value, expiration);
        }

        public void Add(string key, string value)
        {
            this.Invoke("Add", key, value);
        }

        public bool ContainsKey(string key)
        {
            return (bool)this.Invoke("ContainsKey", key);
        }

        public ICollection<string> Keys
        {
            get
            {
                return (ICollection<string>)this.Invoke("get_Keys");
            }
        }

        public bool Remove(string key)
        {
            // Both Remove overloads pass exactly one argument, so name and count alone cannot tell
            // them apart; each uses this type-checking call instead of Invoke.
            return (bool)this.InvokeMethodWithParameterTypeCheck("Remove", key, true);
        }

        public bool TryGetValue(string key, out string value)
        {
            // The second slot starts null and is read back after the call, so the out value
            // depends on Invoke writing by-ref results into this same array. If that slot stays
            // null, value is null.
            object[] args = new object[] { key, null };
            bool found = (bool)this.Invoke("TryGetValue", args);
            value = (string)args[1];
            return found;
        }

        public ICollection<string> Values
        {
            get
            {
                return (ICollection<string>)this.Invoke("get_Values");
            }
        }

        public string this[string key]
        {
            get 
            { 
                // get_Item and set_Item are the CLR names of the indexer accessors.
                return (string)this.Invoke("get_Item", key); 
            }
            set
            {
                this.Invoke("set_Item", key, value);
            }
        }

        public void Add(KeyValuePair<string, string> item)
        {
            this.Invoke("Add", item);
        }

        public void Clear()
        {
            this.Invoke("Clear");
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            return (bool)this.Invoke("Contains", item);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            this.Invoke("CopyTo", array, arrayIndex);
        }

        public int Count
        {
            get 
            {
                return (int)this.Invoke("get_Count");
            }
        }

        public bool IsReadOnly 
        { 
            get 
            { 
                return (bool)this.Invoke("get_IsReadOnly"); 
            }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            return (bool)this.InvokeMethodWithParameterTypeCheck("Remove", item, true);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return (IEnumerator<KeyValuePair<string, string>>)this.Invoke("GetEnumerator");
        }

        /// <summary>
        /// foreach over this class uses the public generic GetEnumerator; this explicit
        /// implementation serves non-generic IEnumerable callers and forwards the same name.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)this.Invoke("GetEnumerator");
        }
    }
}
