/*
 * Holds what is known about one matrix folder: its path, a flag and two lookup tables keyed by
 * string with StringValue values. The constructor sets every member, and private setters keep them
 * fixed afterwards.
 */
#region

using System.Collections.Generic;

#endregion

namespace PelvoMex {
    /// <summary>
    ///     Stores information about supported models inside a matrix folder
    /// </summary>
    public class MatrixInfo {
        public MatrixInfo(bool isNamePopulatedUsingCache, string matrixDirectoryPath, Dictionary<string, StringValue> fingerPrintLookup,
            Dictionary<string, StringValue> firmwareLookup) {
            // FullyParsed takes the value passed as isNamePopulatedUsingCache.
            this.FullyParsed = isNamePopulatedUsingCache;
            this.DirectoryPath = matrixDirectoryPath;
            // Both dictionaries are stored by reference, so later changes the caller makes to them
            // show through these properties.
            this.FingerprintLookupTable = fingerPrintLookup;
            this.FirmwareLookupTable = firmwareLookup;
        }

        public bool FullyParsed { get; private set; }
        public string DirectoryPath { get; private set; }

        public Dictionary<string, StringValue> FingerprintLookupTable { get; private set; }

        public Dictionary<string, StringValue> FirmwareLookupTable { get; private set; }
    }
}
