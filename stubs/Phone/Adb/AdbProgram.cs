// Stand-in for the Android Debug Bridge (adb/adb.exe) talking to the phone stand-in: answers
// version, devices, kill-server, start-server, get-serialno, wait-for-device, root/remount, push,
// pull, logcat, reboot and "shell" (getprop, setprop, cat, ls, rm, mkdir, echo [-n] [> file],
// reboot, id, dumpsys, input, am) from the phone state file named by the environment variable
// PHONE_STATE (default: phone-state.txt beside this program). The steps that start adbTorlalio.exe
// start this program under that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Phone
{
    public static class AdbProgram
    {
        public static int Main(string[] args)
        {
            string stateFile = Environment.GetEnvironmentVariable("PHONE_STATE");
            if (string.IsNullOrEmpty(stateFile))
            {
                stateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "phone-state.txt");
            }
            List<string> words = args.ToList();
            string serial = null;
            if (words.Count >= 2 && words[0] == "-s")
            {
                serial = words[1];
                words.RemoveRange(0, 2);
            }
            if (words.Count == 0)
            {
                Console.Error.WriteLine("Android Debug Bridge version 1.0.41 (stand-in)");
                return 1;
            }
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            int exitCode = PhoneState.Update(stateFile, state => Run(state, serial, words, output, error));
            Console.Out.Write(output.ToString());
            Console.Error.Write(error.ToString());
            return exitCode;
        }

        private static int Run(PhoneState state, string serial, List<string> words, StringBuilder output, StringBuilder error)
        {
            string phoneSerial = state["serial"] ?? string.Empty;
            bool online = state["power"] != "off" && state["adb_enabled"] != "0";
            string command = words[0];
            if (command == "version")
            {
                output.AppendLine("Android Debug Bridge version 1.0.41 (stand-in)");
                return 0;
            }
            if (command == "devices")
            {
                output.AppendLine("List of devices attached");
                if (online)
                {
                    output.AppendLine(phoneSerial + "\tdevice");
                }
                output.AppendLine();
                return 0;
            }
            if (command == "kill-server")
            {
                return 0;
            }
            if (command == "start-server")
            {
                MakeKeyPair();
                return 0;
            }
            if (!online || (serial != null && serial != phoneSerial))
            {
                error.AppendLine(string.Format("error: device '{0}' not found", serial ?? phoneSerial));
                return 1;
            }
            switch (command)
            {
                case "get-serialno":
                    output.AppendLine(phoneSerial);
                    return 0;
                case "wait-for-device":
                    return 0;
                case "root":
                    output.AppendLine("restarting adbd as root");
                    return 0;
                case "remount":
                    output.AppendLine("remount succeeded");
                    return 0;
                case "reboot":
                    state["bootmode"] = words.Count > 1 ? words[1] : "normal";
                    state["power"] = "on";
                    return 0;
                case "push":
                    if (words.Count < 3 || !File.Exists(words[1]))
                    {
                        error.AppendLine(string.Format("adb: error: cannot stat '{0}': No such file or directory", words.Count > 1 ? words[1] : string.Empty));
                        return 1;
                    }
                    string target = words[2].EndsWith("/") ? words[2] + Path.GetFileName(words[1]) : words[2];
                    state.WriteFile(target, File.ReadAllBytes(words[1]));
                    output.AppendLine(string.Format("{0}: 1 file pushed.", words[1]));
                    return 0;
                case "pull":
                    byte[] content = words.Count > 1 ? state.ReadFile(words[1]) : null;
                    if (content == null)
                    {
                        error.AppendLine(string.Format("adb: error: failed to stat remote object '{0}': No such file or directory", words.Count > 1 ? words[1] : string.Empty));
                        return 1;
                    }
                    string local = words.Count > 2 ? words[2] : Path.GetFileName(words[1]);
                    if (Directory.Exists(local))
                    {
                        local = Path.Combine(local, Path.GetFileName(words[1]));
                    }
                    File.WriteAllBytes(local, content);
                    output.AppendLine(string.Format("{0}: 1 file pulled.", words[1]));
                    return 0;
                case "logcat":
                    if (words.Contains("-c"))
                    {
                        state["logcat"] = null;
                        return 0;
                    }
                    output.Append(state["logcat"] ?? string.Empty);
                    return 0;
                case "shell":
                    return Shell(state, string.Join(" ", words.Skip(1)), output);
                default:
                    error.AppendLine("Android Debug Bridge version 1.0.41 (stand-in)");
                    error.AppendLine("adb: unknown command " + command);
                    return 1;
            }
        }

        private static int Shell(PhoneState state, string line, StringBuilder output)
        {
            string redirect = null;
            int greater = line.IndexOf('>');
            if (greater != -1)
            {
                redirect = line.Substring(greater + 1).Trim();
                line = line.Substring(0, greater).Trim();
            }
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('"', '\'')).ToArray();
            if (words.Length == 0)
            {
                return 0;
            }
            StringBuilder result = new StringBuilder();
            int exitCode = 0;
            switch (words[0])
            {
                case "getprop":
                    if (words.Length > 1)
                    {
                        result.AppendLine(state["prop:" + words[1]] ?? string.Empty);
                    }
                    else
                    {
                        foreach (string key in state.Keys.Where(k => k.StartsWith("prop:", StringComparison.Ordinal)))
                        {
                            result.AppendLine(string.Format("[{0}]: [{1}]", key.Substring(5), state[key]));
                        }
                    }
                    break;
                case "setprop":
                    if (words.Length < 3)
                    {
                        result.AppendLine("usage: setprop NAME VALUE");
                        exitCode = 1;
                        break;
                    }
                    state["prop:" + words[1]] = string.Join(" ", words.Skip(2));
                    break;
                case "cat":
                    foreach (string path in words.Skip(1))
                    {
                        byte[] content = state.ReadFile(path);
                        if (content == null)
                        {
                            result.AppendLine(string.Format("cat: {0}: No such file or directory", path));
                            exitCode = 1;
                        }
                        else
                        {
                            result.Append(Encoding.UTF8.GetString(content));
                        }
                    }
                    break;
                case "ls":
                    string directory = (words.Length > 1 ? words[words.Length - 1] : "/").TrimEnd('/') + "/";
                    List<string> names = state.Keys.Where(k => k.StartsWith("file:" + directory, StringComparison.Ordinal))
                        .Select(k => k.Substring(5 + directory.Length).Split('/')[0]).Distinct().ToList();
                    if (names.Count == 0 && state.ReadFile(directory.TrimEnd('/')) != null)
                    {
                        names.Add(directory.TrimEnd('/'));
                    }
                    if (names.Count == 0)
                    {
                        result.AppendLine(string.Format("ls: {0}: No such file or directory", directory.TrimEnd('/')));
                        exitCode = 1;
                    }
                    names.ForEach(n => result.AppendLine(n));
                    break;
                case "rm":
                    foreach (string path in words.Skip(1).Where(w => !w.StartsWith("-")))
                    {
                        state.WriteFile(path, null);
                    }
                    break;
                case "mkdir":
                    foreach (string path in words.Skip(1).Where(w => !w.StartsWith("-")).Select(w => w.TrimEnd('/')))
                    {
                        string parent = path.Substring(0, Math.Max(path.LastIndexOf('/'), 0));
                        string problem = Exists(state, path) ? "File exists" : parent.Length > 0 && !Exists(state, parent) ? "No such file or directory" : null;
                        if (problem != null)
                        {
                            result.AppendLine(string.Format("mkdir: '{0}': {1}", path, problem));
                            exitCode = 1;
                        }
                        else
                        {
                            // A folder is the entry of its path with a closing slash.
                            state.WriteFile(path + "/", new byte[0]);
                        }
                    }
                    break;
                case "echo":
                    bool noLineBreak = words.Length > 1 && words[1] == "-n";
                    result.Append(string.Join(" ", words.Skip(noLineBreak ? 2 : 1)) + (noLineBreak ? string.Empty : Environment.NewLine));
                    break;
                case "reboot":
                    state["bootmode"] = words.Length > 1 ? words[1] : "normal";
                    break;
                case "id":
                    result.AppendLine("uid=0(root) gid=0(root)");
                    break;
                case "dumpsys":
                    // A service's report is the entry dumpsys:<service> (${key} names another entry).
                    string report = words.Length > 1 ? state.Expand(state["dumpsys:" + words[1]]) : null;
                    result.AppendLine(report ?? string.Format("Can't find service: {0}", words.Length > 1 ? words[1] : string.Empty));
                    break;
                case "input":
                case "am":
                    // Input events and activity manager commands are kept, one a line, in the entry of their name.
                    state[words[0]] = state[words[0]] + string.Join(" ", words.Skip(1)) + "\n";
                    break;
                default:
                    result.AppendLine(string.Format("/system/bin/sh: {0}: not found", words[0]));
                    exitCode = 127;
                    break;
            }
            if (redirect != null)
            {
                state.WriteFile(redirect, Encoding.UTF8.GetBytes(result.ToString()));
            }
            else
            {
                output.Append(result.ToString());
            }
            return exitCode;
        }

        /// <summary>
        /// Whether the phone has this file or folder (an entry below it).
        /// </summary>
        private static bool Exists(PhoneState state, string path)
        {
            return state.ReadFile(path) != null || state.Keys.Any(k => k.StartsWith("file:" + path + "/", StringComparison.Ordinal));
        }

        /// <summary>
        /// Makes the host's adb key pair in the user's .android folder when it has none: adbkey, a new
        /// RSA private key (PEM), and adbkey.pub, its public key in adb's layout (base64) and the user.
        /// </summary>
        private static void MakeKeyPair()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android");
            if (File.Exists(Path.Combine(folder, "adbkey")))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            RSAParameters key;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                key = rsa.ExportParameters(true);
            }
            byte[][] numbers = { new byte[1], key.Modulus, key.Exponent, key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ };
            byte[] der = Der(0x30, numbers.SelectMany(DerInteger).ToArray());
            File.WriteAllText(Path.Combine(folder, "adbkey"), "-----BEGIN RSA PRIVATE KEY-----\n" +
                Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks).Replace("\r", string.Empty) + "\n-----END RSA PRIVATE KEY-----\n");

            // adb's layout: modulus size in words, -1/n mod 2^32, the modulus and R^2 mod n (R = 2^2048)
            // little endian, the exponent.
            BigInteger modulus = new BigInteger(key.Modulus.Reverse().Concat(new byte[1]).ToArray());
            BigInteger word = BigInteger.One << 32;
            BigInteger inverse = BigInteger.ModPow(modulus % word, (word >> 1) - 1, word);
            List<byte> publicKey = new List<byte>(BitConverter.GetBytes(key.Modulus.Length / 4));
            publicKey.AddRange(BitConverter.GetBytes((uint)((word - inverse) % word)));
            publicKey.AddRange(key.Modulus.Reverse());
            publicKey.AddRange(BigInteger.ModPow(2, key.Modulus.Length * 16, modulus).ToByteArray().Concat(new byte[key.Modulus.Length]).Take(key.Modulus.Length));
            publicKey.AddRange(BitConverter.GetBytes((int)new BigInteger(key.Exponent.Reverse().Concat(new byte[1]).ToArray())));
            File.WriteAllText(Path.Combine(folder, "adbkey.pub"), string.Format("{0} {1}@{2}\n", Convert.ToBase64String(publicKey.ToArray()), Environment.UserName, Environment.MachineName));
        }

        /// <summary>
        /// A DER integer of a big-endian unsigned number.
        /// </summary>
        private static byte[] DerInteger(byte[] number)
        {
            byte[] digits = number.SkipWhile(b => b == 0).ToArray();
            return Der(0x02, digits.Length == 0 || digits[0] >= 0x80 ? new byte[1].Concat(digits).ToArray() : digits);
        }

        /// <summary>
        /// One DER element: its tag, its length and its content.
        /// </summary>
        private static byte[] Der(byte tag, byte[] content)
        {
            List<byte> element = new List<byte> { tag };
            if (content.Length >= 0x80)
            {
                byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                element.Add((byte)(0x80 | length.Length));
                element.AddRange(length);
            }
            else
            {
                element.Add((byte)content.Length);
            }
            element.AddRange(content);
            return element.ToArray();
        }
    }
}
