/*
 * Loads matrix definition files from configured directories and keeps them in a single shared
 * instance. Each file holds a 32-character MD5 hex of the plain payload, then a 32-character MD5
 * hex of Configurations.FakeMacId, then the payload with every byte bitwise-inverted.
 * EncryptMatrix writes this layout, and DecryptMatrix reverses it, returning an empty string when
 * either header check fails. ParseMatrixes clears all state under a lock and rebuilds the Matrix
 * lists from the three directories; ParseAllMatrixes refreshes only the ALLMATRICES set. The
 * static helpers work on files directly: they build name and version lists, move unsupported files
 * to a backup directory, and delete files of the wrong type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;


namespace PelvoMex
{
    public class MatrixHandler
    {
        /// <summary>
        /// Backing field for Instance, created on first access and never replaced.
        /// </summary>
        private static MatrixHandler sThis;
        /// <summary>
        /// Length of an MD5 digest written as hex text (16 bytes give 32 characters). It is the
        /// size of each of the two file headers.
        /// </summary>
        private const Int32 MD5_HEX_LEN = 32;
        /// <summary>
        /// Valid matrices from the UPGRADE and TRIAGE directories. ALLMATRICES files go to
        /// mAllMatrixes instead.
        /// </summary>
        private List<Matrix> mMatrixes = new List<Matrix>();
        private List<Matrix> mAllMatrixes = new List<Matrix>();

        /// <summary>
        /// The constructor creates these dictionaries once, and this class only clears them and
        /// never replaces them, so any reference to one stays the same object across re-parses.
        /// </summary>
        public Dictionary<string, DownloadInfo> FileNameToDownloadInfoLookup { get; private set; }
        public Dictionary<string, StringValue> UpgradeFirmwareToStringValueLookup { get; private set; }
        public Dictionary<string, StringValue> TriageFirmwareToStringValueLookup { get; private set; }
        public Dictionary<string, StringValue> AllFirmwareToStringValueLookup { get; private set; }
        public Dictionary<string, StringValue> UpgradeFingerPrintToStringValueLookup { get; private set; }
        public Dictionary<string, StringValue> TriageFingerPrintToStringValueLookup { get; private set; }
        public Dictionary<string, StringValue> AllFingerPrintToStringValueLookup { get; private set; }
        public Dictionary<MatrixType, MatrixInfo> MatrixTypeToMatrixInfoLookup { get; private set; }
        public Dictionary<string, Dictionary<string, Recipe>> UseCaseToCarrierPhoneModelToRecipeLookup { get; private set; }
        public Dictionary<string, string> CarrierPhoneModelToMarketNameLookup { get; private set; }
        public Dictionary<string, RecipeGroup> CarrierPhoneNameToRecipeGroupLookup { get; private set; }
        public Boolean Parsed { get; private set; }
        public SortedList<string, List<Matrix>> CarrierToMatrixesLookup { get; private set; }
        public AccountHandler Account { get; private set; }

        /// <summary>
        /// Lazily creates the single instance on the first get, and every later get returns that
        /// same object.
        /// </summary>
        public static MatrixHandler Instance
        {
            get
            {
                if (sThis == null) sThis = new MatrixHandler();
                return sThis;
            }
        }

        private MatrixHandler()
        {
            this.FileNameToDownloadInfoLookup = new Dictionary<string, DownloadInfo>();
            this.UpgradeFirmwareToStringValueLookup = new Dictionary<string, StringValue>();
            this.TriageFirmwareToStringValueLookup = new Dictionary<string, StringValue>();
            this.AllFirmwareToStringValueLookup = new Dictionary<string, StringValue>();
            this.UpgradeFingerPrintToStringValueLookup = new Dictionary<string, StringValue>();
            this.TriageFingerPrintToStringValueLookup = new Dictionary<string, StringValue>();
            this.AllFingerPrintToStringValueLookup = new Dictionary<string, StringValue>();
            this.CarrierToMatrixesLookup = new SortedList<string, List<Matrix>>();
            this.UseCaseToCarrierPhoneModelToRecipeLookup = new Dictionary<string, Dictionary<string, Recipe>>();
            this.CarrierPhoneModelToMarketNameLookup = new Dictionary<string, string>();
            this.CarrierPhoneNameToRecipeGroupLookup = new Dictionary<string, RecipeGroup>();
            this.Parsed = false;

            // Each MatrixInfo receives the same dictionary instances the properties expose,
            // together with a directory path. Only ALLMATRICES sets isNamePopulatedUsingCache to
            // false.
            this.MatrixTypeToMatrixInfoLookup = new Dictionary<MatrixType, MatrixInfo>()
            {
                {MatrixType.UPGRADE,  new MatrixInfo(isNamePopulatedUsingCache: true,
                                                     matrixDirectoryPath: Configurations.UpgradeMatrixPath,
                                                     fingerPrintLookup: UpgradeFingerPrintToStringValueLookup,
                                                     firmwareLookup: UpgradeFirmwareToStringValueLookup)},
                {MatrixType.TRIAGE, new MatrixInfo(isNamePopulatedUsingCache: true,
                                                   matrixDirectoryPath: Configurations.TriageMatrixPath,
                                                   fingerPrintLookup: TriageFingerPrintToStringValueLookup,
                                                   firmwareLookup: TriageFirmwareToStringValueLookup)},
                {MatrixType.ALLMATRICES, new MatrixInfo(isNamePopulatedUsingCache: false,
                                                        matrixDirectoryPath: Configurations.AllMatrixPath,
                                                        fingerPrintLookup: AllFingerPrintToStringValueLookup,
                                                        firmwareLookup: AllFirmwareToStringValueLookup)}
            };
        }

        /// <summary>
        /// The full type name serves as the tag on every log line from this class.
        /// </summary>
        private static string TAG { get { return typeof(MatrixHandler).FullName; } }

        /// <summary>
        /// Rebuilds all state for the given account. Each file is decrypted, deserialized into a
        /// MatrixDef and wrapped in a Matrix of the directory's type, and only matrices reporting
        /// Valid are kept.
        /// </summary>
        public void ParseMatrixes(AccountHandler account)
        {
            // ParseAllMatrixes locks the same object, so the two parses never interleave their
            // clearing and filling.
            lock (this)
            {
                this.mMatrixes.Clear();
                this.mAllMatrixes.Clear();
                this.FileNameToDownloadInfoLookup.Clear();
                this.UpgradeFirmwareToStringValueLookup.Clear();
                this.TriageFirmwareToStringValueLookup.Clear();
                this.AllFirmwareToStringValueLookup.Clear();
                this.UpgradeFingerPrintToStringValueLookup.Clear();
                this.TriageFingerPrintToStringValueLookup.Clear();
                this.AllFingerPrintToStringValueLookup.Clear();
                this.CarrierToMatrixesLookup.Clear();
                this.UseCaseToCarrierPhoneModelToRecipeLookup.Clear();
                this.CarrierPhoneModelToMarketNameLookup.Clear();
                this.CarrierPhoneNameToRecipeGroupLookup.Clear();
                // Parsed stays false until every directory has been walked, so a reader can tell
                // that a rebuild is in progress or did not finish.
                this.Account = account;
                this.Parsed = false;

                string[] files;
                string text;
                
                foreach (MatrixType matrixType in this.MatrixTypeToMatrixInfoLookup.Keys)
                {
                    // Only files ending in ConstVars.JSON_MSU_EXT are read. A missing directory
                    // throws here, outside the per-file try, so the exception leaves the method
                    // and Parsed stays false.
                    files = Directory.GetFiles(this.MatrixTypeToMatrixInfoLookup[matrixType].DirectoryPath, "*" + ConstVars.JSON_MSU_EXT);

                    foreach (string f in files)
                    {
                        try
                        {
                            text = DecryptMatrix(f);
                            // A file that fails its header check decrypts to an empty string, and
                            // that empty text is handed to LoadString as is.
                            Matrix matrix = new Matrix(Moto.Serialize.LoadString<MatrixDef>(text), matrixType);
                            if (matrix.Valid)
                            {
                                if(matrixType == MatrixType.ALLMATRICES)
                                {
                                    this.mAllMatrixes.Add(matrix);
                                }
                                else
                                {
                                    this.mMatrixes.Add(matrix);
                                }                                
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad file is logged and skipped, and parsing continues with the
                            // next file.
                            Moto.Log.Error(TAG, "Exception while parsing matrix: " + f + " Error " +ex.Message);
                        }
                    }
                }

                // Set only after all three directories were walked without an escaping exception.
                this.Parsed = true;
            }
        }

        /// <summary>
        /// Looks up a StringValue in the firmware table of the given matrix type, keyed by flex
        /// followed by firmware.
        /// </summary>
        public StringValue GetStringValue(string firmware, string flex, MatrixType matrixType)
        {
            StringValue stringValue = null;
            // Concatenation turns a null part into empty text. For example, flex "ab" and firmware
            // "12" give "ab12", which is searched as "AB12".
            string key = flex + firmware;


            // The key is empty only when both parts are null or empty, and then null is returned
            // without a lookup.
            if (key != null && key.Length > 0)
            {
                key = key.ToUpper();
                Moto.Log.Debug(TAG, string.Format("Search for StringValue with firmware {0} flex {1} in {2} matrices", firmware, flex, matrixType));
                // If no entry matches, TryGetValue leaves stringValue null. A MatrixType that is
                // not one of the three constructor keys makes the indexer throw
                // KeyNotFoundException.
                this.MatrixTypeToMatrixInfoLookup[matrixType].FirmwareLookupTable.TryGetValue(key, out stringValue);              
            }

            return stringValue;
        }

        /// <summary>
        /// Looks up a StringValue in the fingerprint table of the given type. The key is uppercased
        /// before the search, and the log line shows it as passed in.
        /// </summary>
        public StringValue GetStringValue(string key, MatrixType matrixType)
        {
            StringValue stringValue = null;
            if (key != null && key.Length > 0)
            {
                string searchKey = key.ToUpper();
                Moto.Log.Debug(TAG, string.Format("Search for StringValue with searchKey {0} in {1} matrices", key, matrixType));
                this.MatrixTypeToMatrixInfoLookup[matrixType].FingerprintLookupTable.TryGetValue(searchKey, out stringValue);
            }

            return stringValue;
        }
        
        /// <summary>
        /// Returns two semicolon-joined strings: the names (carrier plus model) and the matching
        /// versions, in file order. Files whose matrixType differs from the requested type are
        /// deleted.
        /// </summary>
        public static string[] GetFileNameAndVersionMap(string matrixDir, MatrixType matrixType)
        {
            // The two-element initializer fixes FIRST_AND_SECOND_PARTS at 2. Both slots start
            // empty, so a directory with no matching files returns two empty strings.
            string[] results = new string[ConstVars.FIRST_AND_SECOND_PARTS] {string.Empty, string.Empty};
            String[] files = Directory.GetFiles(matrixDir, "*" + ConstVars.JSON_MSU_EXT);
            string decryptedJsonFile;
            string fileWithJsonExtension;
            string carrier;
            string model;
            Int32 jsonExtLen = ConstVars.JSON_MSU_EXT.Length;
            MatrixDef matrixDef;

            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    fileWithJsonExtension = Path.GetFileName(files[i]);
                    // Strips the extension, so "ABCX1" followed by the extension gives "ABCX1".
                    string fileName = fileWithJsonExtension.Substring(ConstVars.ZERO, fileWithJsonExtension.Length - jsonExtLen);

                    decryptedJsonFile = MatrixHandler.DecryptMatrix(files[i]);

                    matrixDef = Moto.Serialize.LoadString<MatrixDef>(decryptedJsonFile);

                    // The stored type must equal the enum name exactly. Otherwise the file is
                    // removed and nothing is appended for it.
                    if (matrixDef.matrixType != matrixType.ToString())
                    {
                        Moto.Log.Debug(TAG, string.Format("Deleting rogue matrix, {0}", files[i]));
                        // Clearing ReadOnly first lets File.Delete remove files that EncryptMatrix
                        // marked read-only.
                        File.SetAttributes(files[i], FileAttributes.Normal);
                        File.Delete(files[i]);
                        continue;
                    }

                    // The upgrade directory takes the name from internalName, and every other
                    // directory uses carrier.
                    carrier = (matrixDir == Configurations.UpgradeMatrixPath) ? matrixDef.internalName : matrixDef.carrier;

                    // The model is whatever follows the first carrier.Length characters of the
                    // file name. With carrier "ABC" and file name "ABCX1" the model is "X1", and
                    // if the name is not longer than the carrier, the model is empty.
                    if (fileName.Length > carrier.Length)
                    {
                        model = fileName.Substring(carrier.Length);
                    }
                    else
                    {
                        model = string.Empty;
                    }
                        
                    // The separator depends on the file index, not on whether an entry was already
                    // appended, so when file 0 is skipped or deleted, both strings begin with a
                    // semicolon. Names and versions are appended together, so positions in the two
                    // lists stay aligned.
                    results[ConstVars.BASENAME_INDEX] += (i > ConstVars.ZERO ? ConstVars.SEMICOLON : string.Empty) + carrier + model;
                    results[ConstVars.VERSION_INDEX] += (i > ConstVars.ZERO ? ConstVars.SEMICOLON : string.Empty) + matrixDef.version;
                }
                catch (Exception ex)
                {
                    Moto.Log.Error(TAG, string.Format("Exception in GetFileNameAndVersionMap() while parsing matrix {0}. Error {1}", files[i], ex.Message));
                }
            }

            return results;
        }
        
        /// <summary>
        /// Reads the two headers, and the payload only when the second header matches the MD5 of
        /// Configurations.FakeMacId. The result is the UTF-8 text, or an empty string if either
        /// check fails.
        /// </summary>
        public static string DecryptMatrix(string matrixName)
        {
            string decryptedJsonText = string.Empty;
            byte[] checkSumOfEncryptedJson = new byte[MD5_HEX_LEN];
            byte[] fakeMacId = new byte[MD5_HEX_LEN];

            FileStream fs = File.Open(matrixName, FileMode.Open, FileAccess.Read);

            // The payload size is the file length less ConstVars.DOUBLE_MD5_HASH, and the two
            // headers read next take MD5_HEX_LEN bytes each. A file shorter than that constant
            // gives a negative size, and the array allocation throws.
            int encryptedJSONTextLength = (int)fs.Length - (int)ConstVars.DOUBLE_MD5_HASH;
            byte[] encryptedJSONText = new byte[encryptedJSONTextLength];

            fs.Read(checkSumOfEncryptedJson, ConstVars.ZERO, MD5_HEX_LEN);
            fs.Read(fakeMacId, ConstVars.ZERO, MD5_HEX_LEN);

            string checkSumOfEncryptedJsonStr = Encoding.UTF8.GetString(checkSumOfEncryptedJson, ConstVars.ZERO, checkSumOfEncryptedJson.Length);
            string fakeMacIdStr = Encoding.UTF8.GetString(fakeMacId, ConstVars.ZERO, fakeMacId.Length);

            // Hex strings are compared ignoring case, so upper- and lower-case digests both match.
            if (fakeMacIdStr.Equals(Utilities.GetMD5Hash(Configurations.FakeMacId), StringComparison.OrdinalIgnoreCase))
            {
                fs.Read(encryptedJSONText, ConstVars.ZERO, encryptedJSONTextLength);

                // Inverting each byte again restores it: 0x41 becomes 0xBE when encrypted and 0x41
                // here.
                for (int i = 0; i < encryptedJSONTextLength; i++)
                {
                    encryptedJSONText[i] = (byte)(~encryptedJSONText[i]);
                }

                // The checksum is taken over the restored bytes, matching EncryptMatrix, which
                // hashes the source before inverting it.
                string encryptedJSONTextStr = Moto.Security.GetMD5Hash(encryptedJSONText);
                if (checkSumOfEncryptedJsonStr.Equals(encryptedJSONTextStr, StringComparison.OrdinalIgnoreCase))
                {
                    decryptedJsonText = Encoding.UTF8.GetString(encryptedJSONText, ConstVars.ZERO, encryptedJSONText.Length);
                }
            }

            fs.Close();

            return decryptedJsonText;
        }

        /// <summary>
        /// Moves every file in matrixDir whose name is not in the semicolon-separated
        /// supportedCarriers list into the backup directory for that matrix type.
        /// </summary>
        public static void RemoveObsoleteMatrix(string supportedCarriers, string matrixDir)
        {
            // Files are matched by ConstVars.MSU_EXT, while the supported names are built with
            // JSON_MSU_EXT, so only files whose names match one of those built names are kept.
            String[] currentBlocklistFiles = Directory.GetFiles(matrixDir, "*" + ConstVars.MSU_EXT);
            // An empty directory returns before supportedCarriers is split.
            if (currentBlocklistFiles.Length == ConstVars.ZERO) return;
            string[] supportedCarriersArr = supportedCarriers.Split(ConstVars.SEMICOLON_CHAR);
            List<string> supportedCarriersList = new List<string>();
            string backupPath;
            string matrixName;       

            for (int i = 0; i < supportedCarriersArr.Length; i++)
            {
                if (supportedCarriersArr[i].Length > ConstVars.ZERO)
                {
                    // Each non-empty entry becomes a file name: "ABC:X1" gives "ABC_X1" followed
                    // by JSON_MSU_EXT. Empty entries, such as those from a trailing semicolon, are
                    // skipped.
                    matrixName = supportedCarriersArr[i].Replace(ConstVars.COLON_CHAR, ConstVars.UNDERSCORE_CHAR) + ConstVars.JSON_MSU_EXT;
                    supportedCarriersList.Add(matrixName);
                }
            }

            // Only the upgrade path maps to the upgrade backup. Any other directory, the
            // ALLMATRICES one included, uses the triage backup path.
            backupPath = (matrixDir == Configurations.UpgradeMatrixPath) ? Configurations.UpgradeMatrixBackupPath : Configurations.TriageMatrixBackupPath;

            for (int i = 0; i < currentBlocklistFiles.Length; i++)
            {
                matrixName = Path.GetFileName(currentBlocklistFiles[i]);
                // List.Contains compares names exactly, so a difference only in letter case counts
                // as unsupported and the file is moved.
                if (!supportedCarriersList.Contains(matrixName))
                {
                    File.SetAttributes(currentBlocklistFiles[i], System.IO.FileAttributes.Normal);
                    Utilities.MoveFile(currentBlocklistFiles[i], Path.Combine(backupPath, matrixName));
                }
            }
        }

        /// <summary>
        /// Writes source in the format DecryptMatrix reads. The caller's array is inverted in place
        /// and still holds the inverted bytes after the call.
        /// </summary>
        public static void EncryptMatrix(byte[] source, string outFilename)
        {
            // An existing read-only file is made writable before deletion, because File.Delete
            // refuses read-only files.
            if (File.Exists(outFilename))
            {
                File.SetAttributes(outFilename, FileAttributes.Normal);
                File.Delete(outFilename);
                Moto.Log.Info(TAG, string.Format("Deleted file {0}", outFilename));
            }
            
            using (FileStream fs = File.Open(outFilename, FileMode.Create, FileAccess.Write))
            {
                // The first header hashes the plain bytes before the loop below changes them,
                // which is the order DecryptMatrix checks against.
                string encryptedTextStr = Moto.Security.GetMD5Hash(source);
                // Only the first MD5_HEX_LEN bytes of the encoded hash string are written,
                // matching the fixed-size read in DecryptMatrix.
                fs.Write(Encoding.UTF8.GetBytes(encryptedTextStr), ConstVars.ZERO, MD5_HEX_LEN);
            
                encryptedTextStr = Utilities.GetMD5Hash(Configurations.FakeMacId);
                fs.Write(Encoding.UTF8.GetBytes(encryptedTextStr), ConstVars.ZERO, MD5_HEX_LEN);

                // Inverts every byte of the caller's array, without making a copy.
                for (int i = ConstVars.ZERO; i < source.Length; i++)
                {
                    source[i] = (byte)(~source[i]);
                }

                fs.Write(source, ConstVars.ZERO, source.Length);
            }

            // Marking the file read-only is why the delete and move paths clear attributes first.
            File.SetAttributes(outFilename, FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Refreshes only the ALLMATRICES list and its two lookup tables under the shared lock.
        /// Unlike ParseMatrixes, it adds every Matrix that constructs, with no Valid check, and
        /// leaves Parsed and Account as they are.
        /// </summary>
        public void ParseAllMatrixes()
        {
            lock (this)
            {
                this.mAllMatrixes.Clear();
                this.AllFirmwareToStringValueLookup.Clear();
                this.AllFingerPrintToStringValueLookup.Clear();
                
                string[] files = Directory.GetFiles(Configurations.AllMatrixPath, "*" + ConstVars.JSON_MSU_EXT);
                
                string text;

                foreach (string file in files)
                {
                    try
                    {
                        text = DecryptMatrix(file);
                        Matrix matrix = new Matrix(Moto.Serialize.LoadString<MatrixDef>(text), MatrixType.ALLMATRICES);
                        this.mAllMatrixes.Add(matrix);
                    }
                    catch (Exception ex)
                    {
                        Moto.Log.Error(TAG, "Exception while parsing matrix: " + file + ". Error: " + ex.Message);
                    }
                }
            }
        }
    }
}
