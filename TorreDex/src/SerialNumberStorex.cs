/*
 * Keeps one process-wide pool of serial numbers per model, read from encrypted .txt files in
 * per-model subfolders, plus a map from used numbers to a status string that is persisted as
 * used.json. The first constructor call fills the static lists, and later calls must pass the same
 * path or they throw. SerialNumbersAvailable and FindNextSerialNumber scan a model's list in load
 * order for the first number that is not in the used map. FindNextSerialNumber marks that number
 * "Pulled" and writes the map back. All access to the shared state goes through one static lock,
 * which SetUsedStatus takes again from inside FindNextSerialNumber; C# monitors allow this
 * re-entry.
 */
using System;
using System.Collections.Generic;
using Moto;

namespace TorreDex
{

    public class SerialNumberStorex
    {
        private static string TAG { get { return "TorreDex.SerialNumberStore"; } }

        /// <summary>
        /// Loading only runs while the static loadPath is still null. Model keys are lowercased
        /// folder names, so a folder "ABC" is stored as "abc", and every lookup lowercases its
        /// model argument to match. If two folders differ only by case, the later one replaces the
        /// earlier one's list.
        /// </summary>
        public SerialNumberStorex(string serialNumberPath)
        {
            if(loadPath == null)
            {
                lock (fileLock)
                {
                    Log.Assert(TAG, newSerialNumbers == null, "New serial numbers should not be loaded");
                    Log.Assert(TAG, usedSerialNumbers == null, "Used serial numbers should not be loaded");
                    loadPath = serialNumberPath;
                    usedPath = File.PathJoin(loadPath, "used.json");
                    if (File.Exists(usedPath))
                    {
                        usedSerialNumbers = Serialize.Load<SortedList<string, string>>(usedPath);
                    }
                    else
                    {
                        Log.Warning(TAG, "No used serial number log found");
                        usedSerialNumbers = new SortedList<string, string>();
                    }
                    newSerialNumbers = new SortedList<string, List<string>>();
                    var modelDirs = System.IO.Directory.GetDirectories(serialNumberPath);
                    Log.Debug(TAG, string.Format("Found {0} serial number models", modelDirs.Length));
                    foreach (var modelDir in modelDirs)
                    {
                        var dirInfo = new System.IO.DirectoryInfo(modelDir);
                        var modelName = dirInfo.Name;
                        var files = dirInfo.GetFiles("*.txt");
                        var serialNumbers = new List<string>();
                        Log.Debug(TAG, string.Format("Found {0} serial number crypto files for {1}", files.Length, modelName));
                        foreach (var fi in files)
                        {
                            var nums = LoadSerialNumbers(fi.FullName);
                            serialNumbers.AddRange(nums);
                        }
                        Log.Debug(TAG, string.Format("Found {0} serial numbers for {1}", serialNumbers.Count, modelName));
                        newSerialNumbers[modelName.ToLowerInvariant()] = serialNumbers;
                    }
                }
            }

            // This check also runs after a fresh load. It is plain string equality, so "dir" and
            // "dir/" count as different paths and throw.
            if (loadPath != serialNumberPath)
            {
                throw new NotSupportedException("Cannot change serial number path!");
            }
        }

        /// <summary>
        /// Returns false for an unknown model, an empty list, or a list whose every number is
        /// already in the used map. It reserves nothing.
        /// </summary>
        public bool SerialNumbersAvailable(string model)
        {
            lock (fileLock)
            {
                if (newSerialNumbers == null || !newSerialNumbers.ContainsKey(model.ToLowerInvariant()))
                {
                    Log.Debug(TAG, "No serial numbers found for " + model);
                    return false;
                }
                Log.Assert(TAG, usedSerialNumbers != null, "Used serial number list should be loaded");

                var serialNumbers = newSerialNumbers[model.ToLowerInvariant()];
                if (serialNumbers.Count < 1)
                {
                    Log.Debug(TAG, "Empty serial numbers found for " + model);
                    return false;
                }
                Log.Debug(TAG, string.Format("{0} serial numbers found for {1}", serialNumbers.Count, model));
                foreach (var serialNumber in serialNumbers)
                {
                    if (!usedSerialNumbers.ContainsKey(serialNumber))
                    {
                        Log.Debug(TAG, "Serial numbers are available for " + model);
                        return true;
                    }
                }
            }

            Log.Debug(TAG, "All serial numbers used for " + model);
            return false;
        }

        /// <summary>
        /// Overwrites any earlier status for the same number. It rewrites the whole used.json on
        /// every call, so the file matches the in-memory map after each change.
        /// </summary>
        public void SetUsedStatus(string serialNumber, string status)
        {
            lock (fileLock)
            {
                usedSerialNumbers[serialNumber] = status;
                Serialize.Dump(usedPath, usedSerialNumbers);
            }
        }

        /// <summary>
        /// Unlike SerialNumbersAvailable, an unknown model throws from the dictionary indexer
        /// instead of returning. Recording "Pulled" before returning persists the claim, so the
        /// same number is not handed out again.
        /// </summary>
        public string FindNextSerialNumber(string model)
        {
            lock (fileLock)
            {
                var serialNumbers = newSerialNumbers[model.ToLowerInvariant()];
                foreach (var serialNumber in serialNumbers)
                {
                    if (!usedSerialNumbers.ContainsKey(serialNumber))
                    {
                        SetUsedStatus(serialNumber, "Pulled");
                        return serialNumber;
                    }
                }
                // Reached only when every number for the model is already in the used map.
                throw new System.IO.FileNotFoundException("Could not find serial number for model " + model);
            }
        }

        /// <summary>
        /// These fields are static, so every instance shares the same lists and path. Only the
        /// first constructor call assigns them.
        /// </summary>
        private static string loadPath = null;
        private static string usedPath = string.Empty;
        private static SortedList<string, List<string>> newSerialNumbers = null;
        private static SortedList<string, string> usedSerialNumbers = null;
        private static object fileLock = new Object();


        /// <summary>
        /// Only lines that start with uppercase hex digits followed by "|" yield a number:
        /// "1A2B|rest" gives "1A2B", and other lines are skipped. Any exception is logged, and the
        /// numbers gathered so far are returned, so one bad file does not stop the other files from
        /// loading.
        /// </summary>
        private static List<string> LoadSerialNumbers(string filePath)
        {
            var result = new List<string>();
            try
            {
                var plainContents = DecryptFile(filePath);
                // Multiline mode makes ^ match at the start of every line, not only at the start
                // of the whole text.
                var matchPattern = @"^[0-9A-F]+\|";
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(plainContents, matchPattern, System.Text.RegularExpressions.RegexOptions.Multiline))
                {
                    result.Add(m.Value.TrimEnd('|'));
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Error reading serial number file {0}: {1}", filePath, ex.Message));
                Moto.Log.Verbose(TAG, ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Each input line is a hex string that is decrypted on its own with a fixed ASCII key. The
        /// plaintexts are joined with newlines, so the caller's line-anchored pattern sees one
        /// record per line.
        /// </summary>
        private static string DecryptFile(string filePath)
        {
            var key = System.Text.Encoding.ASCII.GetBytes("SERIAL_NUMBER_KEY_PLACEHOLDER");
            var stringBuilder = new System.Text.StringBuilder();
            using (var stream = File.ReadStream(filePath))
            {
                using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var data = Moto.Convert.HexToBytes(line);
                        var encryptedStream = Moto.Convert.BytesToStream(data);
                        using (var ms = new System.IO.MemoryStream())
                        {
                            Security.Decrypt(
                                key,
                                IMoto.CryptoType.PLAIN,
                                encryptedStream,
                                ms);
                            var decryptedBytes = Moto.Convert.StreamToBytes(ms);
                            var ascii = Moto.Convert.BytesToAscii(decryptedBytes);
                            stringBuilder.AppendLine(ascii);
                        }
                    }
                }
            }
            return stringBuilder.ToString();
        }
    }
}
