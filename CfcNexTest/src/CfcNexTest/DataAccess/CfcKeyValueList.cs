using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// Describes an in-memory key-value collection.
    /// </summary>
    public class CfcKeyValueList
    {
        #region Constructors

        /// <summary>
        /// Creates a list with no VersionSet. ToItemListString then writes no version table.
        /// </summary>
        public CfcKeyValueList()
        {
            KeyValueList = new Dictionary<string, string>(100);
        }

        /// <summary>
        /// With addVersionSet set, starts an empty "Version_Set" table with three columns.
        /// </summary>
        public CfcKeyValueList(bool addVersionSet)
        {
            KeyValueList = new Dictionary<string, string>(100);
            if (addVersionSet)
                this.CreateDefaultVersionSet();
        }

        private void CreateDefaultVersionSet()
        {
            string[] colCC = new string[] { "COMPONENT", "CLEARCASE_LABEL", "VERSION" };
            VersionSet = new CfcDataSet("Version_Set", colCC);
        }

        #endregion

        #region Public Members
        /// <summary>
        /// Gets or sets the metadata key-value pairs.
        /// </summary>
        public Dictionary<string, string> KeyValueList { get; set; }

        /// <summary>
        /// Gets or sets the Version data set.
        /// </summary>
        public CfcDataSet VersionSet { get; set; }

        /// <summary>
        /// Create a new instance of this data set.
        /// </summary>
        /// <param name="onlyKeys">If true the new instnace returned has empty value for each key. If false new instance returned has same data as this instance.</param>
        /// <returns></returns>
        public CfcKeyValueList Clone(bool onlyKeys)
        {
            CfcKeyValueList kvl = new CfcKeyValueList();

            if (onlyKeys)
            {
                foreach(string key in KeyValueList.Keys)
                {
                    // Keys are kept with empty values; VersionSet below is still copied with all
                    // its rows.
                    kvl.KeyValueList.Add(key, "");                    
                }
            }
            else
            {
                // Shallow copy of the dictionary; string values make it fully independent.
                kvl.KeyValueList = new Dictionary<string, string>(this.KeyValueList);
            }

            if (VersionSet != null)
            {
                kvl.VersionSet = VersionSet.Clone(false);
            }

            return kvl;
        }

        /// <summary>
        /// Convert the key-value pairs in this instance into a data table.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DataTable ToDataTable(string name)
        {
            DataTable table = new DataTable();
            table.TableName = name;
            table.Columns.Add("Key");
            table.Columns.Add("Value");

            if (this.KeyValueList != null)
            {
                foreach (string key in KeyValueList.Keys)
                {
                    string value = KeyValueList[key];

                    if (value == null)
                        value = string.Empty;
                    // Any casing of the text "null" is written as an empty string, matching
                    // CfcDataSet.
                    if (!string.IsNullOrEmpty(value))
                        value = value.ToLower().Equals("null") ? string.Empty : value;

                    DataRow row = table.NewRow();

                    row.SetField("Key", key);
                    row.SetField("Value", value);
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        /// <summary>
        /// Create a new instance of this class from the supplied data table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static CfcKeyValueList FromDataTable(DataTable table)
        {
            CfcKeyValueList kvl = new CfcKeyValueList();

            if (table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    // A row with a DBNull or non-string key gives a null key, and Remove then
                    // throws ArgumentNullException.
                    string key = row["Key"] as string;
                    string value = row["Value"] as string;

                    if (value == null) value = string.Empty;
                    if (!string.IsNullOrEmpty(value))
                        value = value.ToLower().Equals("null") ? string.Empty : value;


                    // Remove before Add lets the last duplicate key win.
                    kvl.KeyValueList.Remove(key);
                    kvl.KeyValueList.Add(key, value);
                }
            }


            return kvl;
        }

        /// <summary>
        /// Serializes this instance into a string.
        /// </summary>
        /// <returns></returns>
        public string ToItemListString()
        {
            StringBuilder sb = new StringBuilder();
            // The first line names the separator character so the reader can find it, e.g.
            // "SEPARATOR\x0002".
            sb.AppendFormat("{0}{1}", "SEPARATOR", DEFAULT_SEPARATOR);
            sb.Append("\r\n");

            if (KeyValueList != null)
            {
                foreach (string key in KeyValueList.Keys)
                {
                    // A stored "SEPARATOR" key would write a second header line and make the
                    // reader take the wrong separator.
                    if (!key.Equals("SEPARATOR")) // can't have separator defined as something else.
                    {
                        string value = KeyValueList[key];

                        if (value == null)
                            value = string.Empty;
                        if (!string.IsNullOrEmpty(value))
                            value = value.ToLower().Equals("null") ? string.Empty : value;

                        // The trailing separator makes each pair split into exactly 3 parts on
                        // reading.
                        sb.AppendFormat("{0}{1}{2}{3}", key, DEFAULT_SEPARATOR, value, DEFAULT_SEPARATOR);
                        sb.Append("\r\n");
                    }
                }
            }

            if (VersionSet != null)
            {
                sb.Append(VersionSet.ToItemListString(DEFAULT_SEPARATOR));
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Deserializes a string into this object.
        /// </summary>
        /// <param name="itemliststring"></param>
        /// <returns></returns>
        public static CfcKeyValueList FromItemListString(string itemliststring)
        {
            CfcKeyValueList kvl = new CfcKeyValueList();

            if (string.IsNullOrEmpty(itemliststring))
                return kvl; // return empty dictionary


            int indexOfSep = itemliststring.IndexOf("SEPARATOR");

            if (indexOfSep == -1)
                return kvl; // no valid separator found in inputstring


            // Takes the single character right after "SEPARATOR", so only a one-character
            // separator can be read back.
            string separator = itemliststring.Substring(indexOfSep + "SEPARATOR".Length, 1);

            // Empty lines are dropped here, but CfcDataSet parses without dropping them, so both
            // counts stay in step only if the text has no blank lines.
            string[] rows = itemliststring.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            int skip = 0;

            foreach(string row in rows)
            {
                if (skip > 0) 
                { 
                    skip --; 
                }
                else
                {
                    // Only a line that splits into exactly 3 parts is read as a key-value pair;
                    // other lines are skipped unless the first part contains "_Set".
                    string[] keyValuePair = row.Split(new string[] { separator }, StringSplitOptions.None);

                    if (keyValuePair[0].Equals("SEPARATOR")) // skip separator row, we already know it
                    {
                    }
                    else
                    {
                        // Remove then Add lets a later duplicate key replace an earlier one.
                        if (keyValuePair.Length == 3)
                        {
                            kvl.KeyValueList.Remove(keyValuePair[0]);
                            kvl.KeyValueList.Add(keyValuePair[0], keyValuePair[1]);
                        }
                        else
                        {
                            if (keyValuePair[0].IndexOf("_Set") != -1)
                            {
                                // found CfcDataSet in line where row length is NOT 3
                                CfcDataSet dataSet = CfcDataSet.FromItemListString(keyValuePair[0], separator, itemliststring);
                                kvl.VersionSet = dataSet;
                                skip = dataSet.RowCount + 1;
                            }
                        }
                    }
                }
            }
            return kvl;
        }

        #endregion

        #region Static Implementation
        /// <summary>
        /// Default separator to be used to serialize this structure into a string.
        /// </summary>
        public static string DEFAULT_SEPARATOR = "\x0002";
        #endregion
    }
}
