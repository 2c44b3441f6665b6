// Stand-in for the phone's own storage: its identity (IMEI/MEID/MSN, adb serial number), software,
// flex and FSG versions, system properties, UTAG values, SEEM elements and factory flags, files,
// battery and sensor readings, panic records and power state. Kept in one text file of
// "key=value" lines that the test-command server, the test app socket and the adb stand-in share;
// every command reads the file and writes back what it changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Phone
{
    public class PhoneState
    {
        private readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);
        private bool changed;

        public string this[string key]
        {
            get
            {
                string value;
                return this.values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    this.changed |= this.values.Remove(key);
                }
                else if (this[key] != value)
                {
                    this.values[key] = value;
                    this.changed = true;
                }
            }
        }

        public IEnumerable<string> Keys
        {
            get { return this.values.Keys; }
        }

        /// <summary>
        /// Runs one command against the state file: waits for the file's lock, loads it, runs the
        /// command and saves the file when the command changed something.
        /// </summary>
        public static T Update<T>(string file, Func<PhoneState, T> command)
        {
            using (FileStream lockFile = Lock(file + ".lock"))
            {
                PhoneState state = Load(file);
                T result = command(state);
                if (state.changed)
                {
                    state.Save(file);
                }
                return result;
            }
        }

        private static FileStream Lock(string lockFile)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    if (attempt > 500)
                    {
                        throw;
                    }
                    Thread.Sleep(10);
                }
            }
        }

        private static PhoneState Load(string file)
        {
            PhoneState state = new PhoneState();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && !line.StartsWith("#"))
                    {
                        state.values[line.Substring(0, equals).Trim()] = Unescape(line.Substring(equals + 1));
                    }
                }
            }
            return state;
        }

        private void Save(string file)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in this.values)
            {
                text.Append(pair.Key).Append('=').Append(pair.Value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r")).Append('\n');
            }
            string temporary = file + ".new";
            File.WriteAllText(temporary, text.ToString(), new UTF8Encoding(false));
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(temporary, file);
        }

        private static string Unescape(string value)
        {
            StringBuilder text = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    text.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Contents of a file on the phone ("file:&lt;path&gt;", base64), or null when it does not
        /// exist.
        /// </summary>
        public byte[] ReadFile(string path)
        {
            string content = this["file:" + path];
            return content == null ? null : Convert.FromBase64String(content);
        }

        public void WriteFile(string path, byte[] content)
        {
            this["file:" + path] = content == null ? null : Convert.ToBase64String(content);
        }

        /// <summary>
        /// The phone's one clock, which runs on from the time it was set to: kept as "time:offset", the seconds
        /// it is ahead of the host's (UTC).
        /// </summary>
        public DateTime Clock
        {
            get
            {
                long offset;
                long.TryParse(this["time:offset"], out offset);
                return DateTime.UtcNow.AddSeconds(offset);
            }
            set
            {
                this["time:offset"] = Math.Round((value - DateTime.UtcNow).TotalSeconds).ToString();
            }
        }

        /// <summary>
        /// Replaces each ${key} in the text with that key's value.
        /// </summary>
        public string Expand(string text)
        {
            if (text == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder();
            int position = 0;
            int start;
            while ((start = text.IndexOf("${", position, StringComparison.Ordinal)) != -1)
            {
                int end = text.IndexOf('}', start);
                if (end == -1)
                {
                    break;
                }
                result.Append(text, position, start - position).Append(this[text.Substring(start + 2, end - start - 2)] ?? string.Empty);
                position = end + 1;
            }
            return result.Append(text.Substring(position)).ToString();
        }
    }
}
