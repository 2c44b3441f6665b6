using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Globalization;

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// Describes an in-memory 2-dimensional dataset.
    /// </summary>
    public class CfcDataSet
    {
        #region Constructors
        /// <summary>
        /// Initializes a CfcDataSet object.
        /// </summary>
        /// <param name="setname">Name of the dataset. Plese do not identify any specific name usage.</param>
        /// <param name="cols">Array of column names.</param>
        public CfcDataSet(string setname, string[] cols)
        {

            // The name always ends in "_Set". FromItemListString and CfcKeyValueList look for that
            // suffix to find a table in serialized text, e.g. "Version" becomes "Version_Set".
            if (setname.EndsWith("_Set")) Name = setname;
            else Name = setname + "_Set";

            // Duplicate names are kept as given; a repeated column would later make NewRow throw
            // on the second Add.
            foreach(string c in cols) columnNames.Add(c);
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Name of the data set.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Number of columns in this data set
        /// </summary>
        public int ColumnCount
        {
            get { return columnNames.Count; }
        }

        /// <summary>
        /// Number of rows in this data set.
        /// </summary>
        public int RowCount
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// Get the list of columns in this data set.
        /// </summary>
        /// <returns></returns>
        public List<string> GetColumns()
        {
            // Returns the live list, not a copy; adding to it bypasses AddColumn and leaves
            // existing rows without the key.
            return columnNames;
        }

        /// <summary>
        /// Get the list of rows in this data set.
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetRows()
        {
            // Returns the live list; changes made through it change this set.
            return rows;
        }

        /// <summary>
        /// Create a new instance of this data set with the same name and column names.
        /// </summary>
        /// <param name="onlyColumns">If true the new instance is returned without any rows. If false the new instance is returned with same rows.</param>
        /// <returns></returns>
        public CfcDataSet Clone(bool onlyColumns)
        {
            // The column array is copied, so the clone's schema is independent of this one.
            CfcDataSet cset = new CfcDataSet(this.Name, this.GetColumns().ToArray());

            if (!onlyColumns)
            {
                foreach(Dictionary<string, string> row in rows)
                {
                    // Each row is copied into a new dictionary, so editing a cloned row leaves the
                    // source untouched. Values are strings, so this copy is complete.
                    cset.AddRow(new Dictionary<string, string>(row));
                }
            }

            return cset;
        }

        /// <summary>
        /// Adds a column to the data set. If the similar column already exists, no addition action is taken.
        /// </summary>
        /// <param name="colName"></param>
        public void AddColumn(string colName)
        {

            // Duplicate column names are ignored, which keeps each name a unique key in every row.
            if (columnNames.Contains(colName)) return;

            columnNames.Add(colName);
            foreach(Dictionary<string, string> row in rows)
            {
                // Existing rows get null for the new column; ToItemListString and ToDataTable
                // write null as an empty string.
                row.Add(colName, null);
            }
        }

        /// <summary>
        /// Deletes a column from the data set, if it preexists. Otherwise no action is taken.
        /// </summary>
        /// <param name="colName"></param>
        public void DeleteColumn(string colName)
        {

            if (!columnNames.Contains(colName)) return;

            columnNames.Remove(colName);
            foreach (Dictionary<string, string> row in rows)
            {
                row.Remove(colName);
            }
        }

        /// <summary>
        /// Adds a row into data set.
        /// </summary>
        /// <param name="row"></param>
        public void AddRow(Dictionary<string, string> row)
        {
            // The row is stored as given, not copied or checked against the columns. A row that
            // lacks a column makes ToItemListString and ToDataTable throw KeyNotFoundException.
            rows.Add(row);
        }

        /// <summary>
        /// Gets a new instance of a row that confirms to current schema.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> NewRow()
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            foreach(string col in columnNames)
            {
                // Every column is filled with an empty string, so the row fits the current
                // columns.
                row.Add(col, string.Empty);
            }
            return row;
        }

        /// <summary>
        /// Deletes a row from the dataset if preexists. Otherwise no action is taken.
        /// </summary>
        /// <param name="row"></param>
        public void DeleteRow(Dictionary<string, string> row)
        {
            // Matches by reference, so an equal but separate dictionary is not removed.
            rows.Remove(row);
        }

        /// <summary>
        /// Finds the rows in the data set that have a specified value in a specified column.
        /// </summary>
        /// <param name="colname">Name of the column.</param>
        /// <param name="colvalue">Value to be searched.</param>
        /// <returns></returns>
        public List<Dictionary<string,string>> FindRows(string colname, string colvalue)
        {
            return rows.FindAll(delegate(Dictionary<string, string> d)
                    {
                        // Exact, case-sensitive ordinal match; a null colvalue matches rows whose
                        // value is null. Rows without the column are skipped, not errors.
                        return (d.ContainsKey(colname) && string.Equals(d[colname], colvalue));
                    } );
        }

        /// <summary>
        /// Deletes the rows that have a specified value in a specified column.
        /// </summary>
        /// <param name="colname">Name of the column.</param>
        /// <param name="colvalue">Value to be searched.</param>
        /// <returns></returns>
        public int DeleteRows(string colname, string colvalue)
        {
            // Returns how many rows were removed, 0 if none matched.
            return rows.RemoveAll(delegate(Dictionary<string, string> d)
                    {
                        return (d.ContainsKey(colname) && string.Equals(d[colname], colvalue));
                    } );
        }
        #endregion

        #region Static Services
        /// <summary>
        /// Deserializes the string into a data set. 
        /// If the number of columns as read or in the schema are mismatched, a null is returned.
        /// </summary>
        /// <param name="name">Name of the subject data set in the input string.</param>
        /// <param name="separator">A separator string to be recognized.</param>
        /// <param name="itemliststring">The string to deserialize.</param>
        /// <returns></returns>
        public static CfcDataSet FromItemListString(string name, string separator, string itemliststring)
        {
            // Both checks are plain substring tests; the table header itself is located below.
            if (string.IsNullOrEmpty(itemliststring) || string.IsNullOrEmpty(separator)) return null;
            if (!itemliststring.Contains(separator) || !itemliststring.Contains(name)) return null;

            string setName = name;
            if (!setName.EndsWith("_Set")) setName += "_Set";

            // Parsing starts at the first line that begins with the set name and a separator, so
            // text before the table is ignored.
            int startLen = ("\r\n" + itemliststring).IndexOf("\r\n" + setName + separator, StringComparison.Ordinal);
            if (startLen < 0) return null;

            // Lines are split on "\r\n" only, the line ending the item list is written with.
            string[] dataSourceParse = itemliststring.Substring(startLen).Split(new string[] { "\r\n" }, StringSplitOptions.None);

            if (dataSourceParse.Length == 0) return null;

            string[] metaData = dataSourceParse[0].Split(new string[] { separator }, StringSplitOptions.None);

            // The header is "name, rows, cols" plus a trailing separator, e.g. "Version_Set|2|3|"
            // splits into 4 parts.
            if (metaData.Length != 4) return null;

            // A non-numeric count throws FormatException instead of returning null.
            int rowCount = int.Parse(metaData[1], CultureInfo.InvariantCulture);
            int colCount = int.Parse(metaData[2], CultureInfo.InvariantCulture);

            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>(50);
            string[] colNames = new string[colCount];

            int i = 0;
            // Line 1 holds the column names and lines 2 to rowCount+1 hold the data. With rowCount
            // 2 the loop reads i = 0, 1, 2. If the text ends early, the indexing throws
            // IndexOutOfRangeException.
            do
            {
                string[] row = dataSourceParse[i + 1].Split(new string[] { separator }, StringSplitOptions.None);

                // Every line ends with a separator, so it splits into colCount + 1 parts, the last
                // one empty.
                if (row.Length != (colCount + 1)) return null;

                if (i == 0)
                {
                    for (int j = 0; j < colCount; j++) colNames[j] = row[j];
                }
                else
                {
                    Dictionary<string, string> rowData = new Dictionary<string, string>(colCount);
                    for (int j = 0; j < colCount; j++)
                        rowData.Add(colNames[j], row[j]);

                    rows.Add(rowData);
                }
                i++;
            } while (i <= rowCount);

            CfcDataSet set = new CfcDataSet(setName, colNames);
            foreach (Dictionary<string, string> row in rows)
                set.AddRow(row);

            return set;
        }

        /// <summary>
        /// Turn the dataset into its string representation.
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        public string ToItemListString(string separator)
        {
            if (string.IsNullOrEmpty(separator)) return null;

            StringBuilder sb = new StringBuilder();

            int rowcount = this.rows.Count;
            int colcount = this.columnNames.Count;

            // The trailing separator gives FromItemListString its expected 4 header parts.
            sb.AppendFormat("{0}{1}{2}{3}{4}{5}", 
                this.Name, separator, rowcount, separator, colcount, separator);

            sb.Append("\r\n");

            foreach(string col in this.columnNames)
            {
                sb.AppendFormat(
                    "{0}{1}", col, separator);
            }
            sb.Append("\r\n");

            foreach(Dictionary<string, string> row in this.rows)
            {
                foreach (string col in this.columnNames)
                {
                    // Throws KeyNotFoundException if a row added through AddRow lacks this column.
                    string entry = row[col];

                    if (entry == null)
                        entry = string.Empty;
                    // Any casing of the text "null" is written as an empty string, so it cannot be
                    // told apart from a null or empty value once serialized.
                    if (!string.IsNullOrEmpty(entry))
                        entry = entry.ToLower().Equals("null") ? string.Empty : entry;

                    sb.AppendFormat(
                        "{0}{1}", entry, separator);
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Create a DataTable from the dataset.
        /// </summary>
        /// <returns></returns>
        public DataTable ToDataTable()
        {
            DataTable table = new DataTable();
            table.TableName = Name;

            foreach(string col in this.columnNames)
            {
                // Columns are added with the default string type, and entries are written as
                // strings.
                table.Columns.Add(col);
            }

            foreach(Dictionary<string, string> row in this.rows)
            {
                DataRow tableRow = table.NewRow();
                foreach(string col in columnNames)
                {
                    string entry = row[col];

                    if (entry == null)
                        entry = string.Empty;
                    if (!string.IsNullOrEmpty(entry))
                        entry = entry.ToLower().Equals("null") ? string.Empty : entry;

                    tableRow.SetField(col, entry);

                }
                table.Rows.Add(tableRow);
            }
            return table;

        }

        /// <summary>
        /// Non-string cells, including DBNull, become empty strings because of the "as string"
        /// cast; numbers are not converted to text.
        /// </summary>
        public static CfcDataSet FromDataTable(System.Data.DataTable table, string setname)
        {
            int colIndx = 0;
            string[] columns = new string[table.Columns.Count];
            foreach(DataColumn c in table.Columns)
                columns[colIndx++] = c.ColumnName;


            CfcDataSet newSet = new CfcDataSet(setname, columns);

            foreach(DataRow row in table.Rows)
            {
                Dictionary<string, string> rowData = new Dictionary<string, string>(columns.Length);
                foreach(string col in columns)
                {
                    string entry = row[col] as string;

                    if (entry == null)
                        entry = string.Empty;
                    if (!string.IsNullOrEmpty(entry))
                        entry = entry.ToLower().Equals("null") ? string.Empty : entry;

                    // Remove first so a repeated column name in the table overwrites the earlier
                    // value instead of throwing.
                    rowData.Remove(col);
                    rowData.Add(col, entry);
                }
                newSet.rows.Add(rowData);
            }

            return newSet;
        }
        #endregion

        #region Private Members
        List<string> columnNames = new List<string>(25);
        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>(50);
        #endregion

    }
}
