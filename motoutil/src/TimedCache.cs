using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Moto
{
	/// <summary>
	/// A string cache whose entries may expire: an entry added with an expiration is gone once that
	/// time has passed; others stay until removed.
	/// </summary>
	public class TimedCache : IDictionary<string, string>
	{
		private readonly Dictionary<string, KeyValuePair<string, DateTime>> entries = new Dictionary<string, KeyValuePair<string, DateTime>>();

		/// <summary>
		/// The live entries, the expired ones dropped.
		/// </summary>
		private Dictionary<string, KeyValuePair<string, DateTime>> Live
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				foreach (string key in entries.Where(e => e.Value.Value <= now).Select(e => e.Key).ToList())
				{
					entries.Remove(key);
				}
				return entries;
			}
		}

		public void Add(string key, string value, TimeSpan expiration)
		{
			AddUntil(key, value, DateTime.UtcNow + expiration);
		}

		public void Add(string key, string value)
		{
			AddUntil(key, value, DateTime.MaxValue);
		}

		private void AddUntil(string key, string value, DateTime until)
		{
			lock (entries)
			{
				if (Live.ContainsKey(key))
				{
					throw new ArgumentException("An entry with this key exists: " + key);
				}
				entries[key] = new KeyValuePair<string, DateTime>(value, until);
			}
		}

		public void Add(KeyValuePair<string, string> item)
		{
			Add(item.Key, item.Value);
		}

		public bool ContainsKey(string key)
		{
			lock (entries)
			{
				return Live.ContainsKey(key);
			}
		}

		public bool Remove(string key)
		{
			lock (entries)
			{
				return Live.Remove(key);
			}
		}

		public bool Remove(KeyValuePair<string, string> item)
		{
			lock (entries)
			{
				return Contains(item) && entries.Remove(item.Key);
			}
		}

		public bool TryGetValue(string key, out string value)
		{
			lock (entries)
			{
				KeyValuePair<string, DateTime> entry;
				bool found = Live.TryGetValue(key, out entry);
				value = found ? entry.Key : null;
				return found;
			}
		}

		/// <summary>
		/// Setting an entry keeps no expiration.
		/// </summary>
		public string this[string key]
		{
			get
			{
				string value;
				if (!TryGetValue(key, out value))
				{
					throw new KeyNotFoundException("Not in the cache: " + key);
				}
				return value;
			}
			set
			{
				lock (entries)
				{
					entries[key] = new KeyValuePair<string, DateTime>(value, DateTime.MaxValue);
				}
			}
		}

		public ICollection<string> Keys
		{
			get { lock (entries) { return Live.Keys.ToList(); } }
		}

		public ICollection<string> Values
		{
			get { lock (entries) { return Live.Values.Select(e => e.Key).ToList(); } }
		}

		public void Clear()
		{
			lock (entries)
			{
				entries.Clear();
			}
		}

		public bool Contains(KeyValuePair<string, string> item)
		{
			string value;
			return TryGetValue(item.Key, out value) && value == item.Value;
		}

		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			Pairs().CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { lock (entries) { return Live.Count; } }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return Pairs().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private List<KeyValuePair<string, string>> Pairs()
		{
			lock (entries)
			{
				return Live.Select(e => new KeyValuePair<string, string>(e.Key, e.Value.Key)).ToList();
			}
		}
	}
}
