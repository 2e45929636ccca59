/*
 * Holds a result grid as a header row of column names plus rows of string cells, and reads it back
 * as text, numbers or key-value dictionaries. Columns can be given by index or by name, with names
 * matched against Header ignoring case. Rows can be given by index or by their first cell. Numeric
 * reads parse with the invariant culture; some turn unreadable text into 0 and others throw. Two
 * tables compare cell by cell ignoring case, either to a bool through Equals and the operators or
 * to a report with one line per difference through Compare.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EpNet.Results
{
    public class ResultTable
    {
        /// <summary>
        /// Column names; only the name-taking lookups and Compare's report read it, and equality
        /// ignores it.
        /// </summary>
        List<string> _header = new List<string>();
        public List<string> Header { get { return _header; } set { _header = value; } }

        /// <summary>
        /// Each inner list is one row; nothing forces rows to the same length, so an index past the
        /// end of a short row throws.
        /// </summary>
        List<List<string>> _rows = new List<List<string>>();
        public List<List<string>> Rows { get { return _rows; } set { _rows = value; } }

        /// <summary>
        /// Lazily yields the column's cells, skipping empty ones, so positions no longer line up
        /// with Rows.
        /// </summary>
        public IEnumerable<string> GetTextColumn(int column)
        {
            return Rows.Where(a => !string.Equals(a[column], "", StringComparison.OrdinalIgnoreCase)).Select(a => a[column]);
        }
        public IEnumerable<string> GetTextColumn(string column)
        {
            // FindIndex returns -1 when no header matches; because the query is deferred, the
            // resulting ArgumentOutOfRangeException only appears once the result is enumerated.
            int c = Header.FindIndex(a => string.Equals(a, column, StringComparison.OrdinalIgnoreCase));
            return Rows.Where(a => !string.Equals(a[c], "", StringComparison.OrdinalIgnoreCase)).Select(a => a[c]);
        }
        /// <summary>
        /// Keeps every row so positions line up with Rows; with NumberStyles.Any, "1e3" gives 1000,
        /// and TryParse leaves val at 0 for text it can't read, so "n/a" gives 0.
        /// </summary>
        public IEnumerable<double> GetColumn(int column)
        {
            return Rows.Select(a => { double val; double.TryParse(a[column], NumberStyles.Any, CultureInfo.InvariantCulture, out val); return val; });
        }
        public IEnumerable<double> GetColumn(string column)
        {
            int c = Header.FindIndex(a => string.Equals(a, column, StringComparison.OrdinalIgnoreCase));
            return Rows.Select(a => { double val; double.TryParse(a[c], NumberStyles.Any, CultureInfo.InvariantCulture, out val); return val; });
        }
        /// <summary>
        /// The indexers return the numeric column form, so table["x"] yields the same as
        /// GetColumn("x").
        /// </summary>
        public IEnumerable<double> this[int column]
        {
            get
            {
                return GetColumn(column);
            }
        }
        public IEnumerable<double> this[string column]
        {
            get
            {
                return GetColumn(column);
            }
        }
        /// <summary>
        /// Maps each component cell to its value cell, converted by Convert.ChangeType with the
        /// invariant culture; rows with an empty value cell are dropped before conversion. Keys
        /// ignore case, so "A" and "a" in the component column count as duplicates and ToDictionary
        /// throws ArgumentException; text that ChangeType can't read throws FormatException.
        /// </summary>
        public Dictionary<string, T> GetData<T>(int componentColumn, int valueColumn)
        {
            return Rows.Where(a => !string.Equals(a[valueColumn], "", StringComparison.OrdinalIgnoreCase)).ToDictionary(a => a[componentColumn], a => (T)Convert.ChangeType(a[valueColumn], typeof(T), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, T> GetData<T>(string componentColumn, int valueColumn)
        {
            int componentIndex = Header.FindIndex(b => string.Equals(b, componentColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.Where(b => !string.Equals(b[valueColumn], "", StringComparison.OrdinalIgnoreCase)).ToDictionary(b => b[componentIndex], b => (T)Convert.ChangeType(b[valueColumn], typeof(T), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, T> GetData<T>(int componentColumn, string valueColumn)
        {
            int valueIndex = Header.FindIndex(b => string.Equals(b, valueColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.Where(b => !string.Equals(b[valueIndex], "", StringComparison.OrdinalIgnoreCase)).ToDictionary(b => b[componentColumn], b => (T)Convert.ChangeType(b[valueIndex], typeof(T), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, T> GetData<T>(string componentColumn, string valueColumn)
        {
            int componentIndex = Header.FindIndex(b => string.Equals(b, componentColumn, StringComparison.OrdinalIgnoreCase));
            int valueIndex = Header.FindIndex(c => string.Equals(c, valueColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.Where(c => !string.Equals(c[valueIndex], "", StringComparison.OrdinalIgnoreCase)).ToDictionary(c => c[componentIndex], c => (T)Convert.ChangeType(c[valueIndex], typeof(T), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// These double overloads keep every row and turn unreadable values into 0, as GetColumn
        /// does; duplicate keys, ignoring case, still throw.
        /// </summary>
        public Dictionary<string, double> GetData(int componentColumn, int valueColumn)
        {
            return Rows.ToDictionary(a => a[componentColumn], a => { double val; double.TryParse(a[valueColumn], NumberStyles.Any, CultureInfo.InvariantCulture, out val); return val; }, StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, double> GetData(string componentColumn, string valueColumn)
        {
            int componentIndex = Header.FindIndex(b => string.Equals(b, componentColumn, StringComparison.OrdinalIgnoreCase));
            int valueIndex = Header.FindIndex(c => string.Equals(c, valueColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.ToDictionary(c => c[componentIndex], c => { double val; double.TryParse(c[valueIndex], NumberStyles.Any, CultureInfo.InvariantCulture, out val); return val; }, StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, double> GetData(int componentColumn, string valueColumn)
        {
            int valueIndex = Header.FindIndex(b => string.Equals(b, valueColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.ToDictionary(b => b[componentColumn], b => { double val; double.TryParse(b[valueIndex], NumberStyles.Any, CultureInfo.InvariantCulture, out val); return val; }, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// This overload parses with double.Parse, so an empty or non-numeric value cell throws
        /// FormatException rather than yielding 0.
        /// </summary>
        public Dictionary<string, double> GetData(string componentColumn, int valueColumn)
        {
            int componentIndex = Header.FindIndex(b => string.Equals(b, componentColumn, StringComparison.OrdinalIgnoreCase));
            return Rows.ToDictionary(b => b[componentIndex], b => double.Parse(b[valueColumn], CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// rowNumber indexes Rows directly, so 0 is the first data row; Header is not counted as a
        /// row.
        /// </summary>
        public string GetText(int rowNumber, string columnHeader)
        {
            int c = Header.FindIndex(a => string.Equals(a, columnHeader, StringComparison.OrdinalIgnoreCase));
            return Rows[rowNumber][c];
        }
        public string GetText(int rowNumber, int columnNumber)
        {
            return Rows[rowNumber][columnNumber];
        }
        /// <summary>
        /// The row is the first whose cell 0 matches rowHeader ignoring case; First throws
        /// InvalidOperationException when none matches, and later rows with the same key are never
        /// reached.
        /// </summary>
        public string GetText(string rowHeader, string columnHeader)
        {
            List<string> row = Rows.First(a => string.Equals(a[0], rowHeader, StringComparison.OrdinalIgnoreCase));
            int c = Header.FindIndex(a => string.Equals(a, columnHeader, StringComparison.OrdinalIgnoreCase));
            return row[c];
        }
        public string GetText(string rowHeader, int columnNumber)
        {
            List<string> row = Rows.First(a => string.Equals(a[0], rowHeader, StringComparison.OrdinalIgnoreCase));
            return row[columnNumber];
        }
        /// <summary>
        /// The Get overloads parse GetText's result with double.Parse and the invariant culture, so
        /// "2.5" gives 2.5 and "" throws FormatException.
        /// </summary>
        public double Get(int rowNumber, string columnHeader)
        {
            return double.Parse(GetText(rowNumber, columnHeader), CultureInfo.InvariantCulture);
        }
        public double Get(int rowNumber, int columnNumber)
        {
            return double.Parse(GetText(rowNumber, columnNumber), CultureInfo.InvariantCulture);
        }
        public double Get(string rowHeader, string columnHeader)
        {
            return double.Parse(GetText(rowHeader, columnHeader), CultureInfo.InvariantCulture);
        }
        public double Get(string rowHeader, int columnNumber)
        {
            return double.Parse(GetText(rowHeader, columnNumber), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stops at the first row-count or column-count mismatch and returns only that message,
        /// dropping any differences already written for earlier rows. Otherwise it returns one line
        /// per differing cell, and an empty string means every cell matched.
        /// </summary>
        public string Compare(ResultTable table)
        {
            StringWriter strWriter = new StringWriter();
            List<List<string>> otherRows = table.Rows;
            if (Rows.Count != otherRows.Count)
            {
                return "Different Number of Rows";
            }
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i].Count != otherRows[i].Count)
                {
                    return "Different Number of Columns";
                }
                for (int j = 0; j < Rows[i].Count; j++)
                {
                    if (!string.Equals(Rows[i][j], otherRows[i][j],StringComparison.OrdinalIgnoreCase))
                    {
                        // For cell (2,3) with row key "Zone1" and header "Temp", this writes "Row
                        // 2(Zone1), Column 3(Temp): 21 |  22". The label is read from this table's
                        // Header, so Header needs at least as many entries as the row.
                        strWriter.WriteLine(string.Format("Row {0}({1}), Column {2}({3}): {4} |  {5}", i, Rows[i][0], j, Header[j], Rows[i][j], otherRows[i][j]));

                    }
                }
            }
            return strWriter.ToString();
        }
        /// <summary>
        /// Defined through == so the two operators always give opposite results.
        /// </summary>
        public static bool operator !=(ResultTable a, ResultTable b)
        {
            return !(a == b);
        }
        public static bool operator ==(ResultTable a, ResultTable b)
        {
            // ReferenceEquals is used for the null test because == here would call this same
            // operator again.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }
        /// <summary>
        /// Checks row counts, then each row's cell count, then each cell ignoring case; Header is
        /// not compared.
        /// </summary>
        public bool Equals(ResultTable table)
        {
            if (ReferenceEquals(table, null))
            {
                return false;
            }
            List<List<string>> otherRows = table.Rows;
            if (Rows.Count != otherRows.Count)
            {
                return false;
            }
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i].Count != otherRows[i].Count)
                {
                    return false;
                }
                for (int j = 0; j < Rows[i].Count; j++)
                {
                    if (!string.Equals(Rows[i][j], otherRows[i][j], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        [EqualityMember]
        public override bool Equals(object obj)
        {
            // The as cast gives null for anything that isn't a ResultTable, so such objects
            // compare unequal; the remaining checks match Equals(ResultTable).
            ResultTable table = obj as ResultTable;
            if (ReferenceEquals(table, null))
            {
                return false;
            }
            var otherRows = table.Rows;
            if (Rows.Count != otherRows.Count)
            {
                return false;
            }
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i].Count != otherRows[i].Count)
                {
                    return false;
                }
                for (int j = 0; j < Rows[i].Count; j++)
                {
                    if (!string.Equals(Rows[i][j], otherRows[i][j], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        [EqualityMember]
        public override int GetHashCode()
        {
            // Built from the cells ignoring case, as Equals compares them; Header is left out.
            int hashCode = 1436330040;
            foreach (List<string> row in Rows)
            {
                foreach (string cell in row)
                {
                    // Multiplying before adding mixes cell order into the hash, so swapped cells
                    // usually hash differently. Overflow wraps in the default unchecked context,
                    // and null cells hash like "".
                    hashCode = hashCode * -1521134295 + StringComparer.OrdinalIgnoreCase.GetHashCode(cell ?? "");
                }
            }
            return hashCode;
        }
    }
}
