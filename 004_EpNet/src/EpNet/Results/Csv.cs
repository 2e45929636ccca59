using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EpNet.Results {
	public static class Csv {
		/// <summary>
		/// Import CSV data into a dictionary. Key is first column. 
		/// Normally, the second column will be double, but you can specify a column to use.
		/// You will need to specify the type of column if different, for example:
		/// double d = Import.GetData&lt;int>(@"filename.txt",2);
		/// </summary>
		/// <typeparam name="T">Dictionary value type</typeparam>
		/// <param name="file">file name</param>
		/// <param name="col1">column for key (string)</param>
		/// <param name="col2">column for value (T)</param>
		/// <returns></returns>
		public static Dictionary<string, T> GetData<T>(string file, int col1 = 0, int col2 = 1) {
			// Only the first character of the list separator is used. Each line, including any
			// header, becomes an entry; a repeated key differing only in case throws, and a line
			// with fewer than col2 + 1 fields throws IndexOutOfRangeException.
			return File.ReadLines(file)
					.Select(a => a.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[col1], a => (T)Convert.ChangeType(a[col2], typeof(T), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Import CSV data into a dictionary. Key is first column. 
		/// Normally, the second column will be double, but you can specify a column to use.
		/// You will need to specify the type of column if different, for example:
		/// double d = Import.GetData&lt;int>(@"filename.txt",2);
		/// </summary>
		/// <typeparam name="T">Dictionary value type</typeparam>
		/// <param name="file">file name</param>
		/// <param name="culture">Format provider for double.Parse</param>
		/// <param name="col1">column for key (string)</param>
		/// <param name="col2">column for value (T)</param>
		/// <returns></returns>
		public static Dictionary<string, T> GetData<T>(string file, CultureInfo culture, int col1 = 0, int col2 = 1) {
			// Both splitting and conversion follow the given culture, so a culture whose list
			// separator is ";" reads "a;1,5" as key "a" and value 1.5.
			return File.ReadLines(file)
					.Select(a => a.Split(new[] { culture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[col1], a => (T)Convert.ChangeType(a[col2], typeof(T), culture), StringComparer.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Import CSV data into a dictionary. Key is first column.
		/// </summary>
		/// <param name="file">file name</param>
		/// <param name="col1">column for key (string)</param>
		/// <param name="col2">column for value (double)</param>
		/// <returns></returns>
		public static Dictionary<string, double> GetData(string file, int col1 = 0, int col2 = 1) {
			// Any line whose value column is not a number, such as a header, makes double.Parse
			// throw and aborts the whole import.
			return File.ReadLines(file)
					.Select(a => a.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[col1], a => double.Parse(a[col2], CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Import CSV data into a dictionary. Key is first column.
		/// </summary>
		/// <param name="file">file name</param>
		/// <param name="culture">Format provider for double.Parse</param>
		/// <param name="col1">column for key (string)</param>
		/// <param name="col2">column for value (double)</param>
		/// <returns></returns>
		public static Dictionary<string, double> GetData(string file, CultureInfo culture, int col1 = 0, int col2 = 1) {
			return File.ReadLines(file)
					.Select(a => a.Split(new[] { culture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[col1], a => double.Parse(a[col2], culture), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Import data into a dictionary by column name (first row is header containing dictionary key).
		/// </summary>
		public static Dictionary<string, List<T>> GetRows<T>(string file) {
			// Each line becomes one entry keyed by its first field, with the remaining fields
			// converted as values; lines may differ in length, and a blank line yields key "" with
			// an empty list.
			return File.ReadLines(file).Select(a => a.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[0], a => a.Skip(1).Select(b => (T)Convert.ChangeType(b, typeof(T), CultureInfo.InvariantCulture)).ToList(), StringComparer.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Import data into a dictionary by column name (first row is header containing dictionary key).
		/// </summary>
		public static Dictionary<string, List<T>> GetRows<T>(string file, CultureInfo culture) {
			return File.ReadLines(file).Select(a => a.Split(new[] { culture.TextInfo.ListSeparator[0] }))
					.ToDictionary(a => a[0], a => a.Skip(1).Select(b => (T)Convert.ChangeType(b, typeof(T), culture)).ToList(), StringComparer.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Import data into a dictionary by column name (first row is header containing dictionary key).
		/// </summary>
		public static Dictionary<string, List<double>> GetRows(string file) {
			return GetRows<double>(file);
		}

		/// <summary>
		/// Import data into a dictionary by column name (first row is header containing dictionary key).
		/// </summary>
		public static Dictionary<string, List<double>> GetRows(string file, CultureInfo culture) {
			return GetRows<double>(file, culture);
		}

		/// <summary>
		/// Import csv data into dictionary with first row as key.
		/// </summary>
		public static Dictionary<string, List<T>> GetColumns<T>(string file, CultureInfo culture) {
			// Both splitting and conversion follow the given culture, as Save writes columns.
			var data = File.ReadLines(file).Select(a => a.Split(new[] { culture.TextInfo.ListSeparator[0] }));
			// data is a lazy query, so First() and every Skip(1) below reread and resplit the
			// file; the file must not change during the call. An empty file makes First() throw.
			var names = data.First().ToList();

			Dictionary<string, List<T>> dict = new Dictionary<string, List<T>>(StringComparer.OrdinalIgnoreCase);
			// Column i is filled by a full pass over the data rows, so a file with c columns is
			// read c + 1 times. Duplicate header names throw on Add, and a row shorter than the
			// header throws when its missing column is reached.
			for (int i = 0; i < names.Count; i++) {
				dict.Add(names[i], new List<T>());
				foreach (string[] myrow in data.Skip(1)) {
					dict[names[i]].Add((T)Convert.ChangeType(myrow[i], typeof(T), culture));
				}
			}
			return dict;
		}

		/// <summary>
		/// Import csv data into dictionary with first row as key.
		/// </summary>
		public static Dictionary<string, List<T>> GetColumns<T>(string file) {
			// Same layout as the overload above, with conversion fixed to the invariant culture.
			var data = File.ReadLines(file).Select(a => a.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator[0] }));
			var names = data.First().ToList();

			Dictionary<string, List<T>> dict = new Dictionary<string, List<T>>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < names.Count; i++) {
				dict.Add(names[i], new List<T>());
				foreach (string[] myrow in data.Skip(1)) {
					dict[names[i]].Add((T)Convert.ChangeType(myrow[i], typeof(T), CultureInfo.InvariantCulture));
				}
			}
			return dict;
		}
		/// <summary>
		/// Import csv data into dictionary with first row as key.
		/// </summary>
		public static Dictionary<string, List<double>> GetColumns(string file, CultureInfo culture) {
			return GetColumns<double>(file, culture);
		}
		/// <summary>
		/// Import csv data into dictionary with first row as key.
		/// </summary>
		public static Dictionary<string, List<double>> GetColumns(string file) {
			return GetColumns<double>(file, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Save CSV data to a file
		/// </summary>
		public static void Save(string file, IEnumerable<string> data, bool append = false) {
			using (StreamWriter sw = new StreamWriter(file, append, Encoding.UTF8)) {
				foreach (string c in data) {
					sw.WriteLine(c);
				}
			}
		}
		/// <summary>
		/// Save CSV data to a file
		/// </summary>
		public static void Save(string file, IEnumerable<double> data, bool append = false) {
			using (StreamWriter sw = new StreamWriter(file, append, Encoding.UTF8)) {
				foreach (double c in data) {
					// Values are written in the current culture, while GetData without a culture
					// parses with the invariant one, so 1.5 saved as "1,5" under a comma-decimal
					// culture will not read back.
					sw.WriteLine(c.ToString(CultureInfo.CurrentCulture));
				}
			}
		}
		/// <summary>
		/// Save CSV data to a file.
		/// This will always overwrite the destination file.
		/// </summary>
		public static void Save(string file, IDictionary<string, double> data, bool append = false) {
			// append is ignored here; the file is always overwritten.
			using (StreamWriter sw = new StreamWriter(file, false, Encoding.UTF8)) {
				foreach (var c in data) {
					// The current culture's list separator is written in full, but the readers
					// split on a single character, so a round trip only works when the separators
					// match.
					sw.WriteLine(c.Key + CultureInfo.CurrentCulture.TextInfo.ListSeparator + c.Value.ToString(CultureInfo.CurrentCulture));
				}
			}
		}
		/// <summary>
		/// Save CSV data to a file.
		/// This will always overwrite the destination file.
		/// </summary>
		public static void Save(string file, IDictionary<string, string> data, bool append = false) {
			using (StreamWriter sw = new StreamWriter(file, false, Encoding.UTF8)) {
				foreach (var c in data) {
					sw.WriteLine(c.Key + CultureInfo.CurrentCulture.TextInfo.ListSeparator + c.Value);
				}
			}
		}
		/// <summary>
		/// Save one or more columns of data to a CSV file
		/// </summary>
		public static void Save(string file, params IEnumerable<string>[] data) {
			Save_i(file, data);
		}
		/// <summary>
		/// Save one or more columns of data to a CSV file
		/// </summary>
		public static void Save(string file, params IEnumerable<double>[] data) {
			Save_i(file, data);
		}
		/// <summary>
		/// Save one or more columns of data to a CSV file
		/// </summary>
		public static void Save(string file, IEnumerable<IEnumerable<string>> data) {
			Save_i(file, data.ToArray());
		}
		/// <summary>
		/// Save one or more columns of data to a CSV file
		/// </summary>
		public static void Save(string file, IEnumerable<IEnumerable<double>> data) {
			Save_i(file, data.ToArray());
		}
		/// <summary>
		/// Columns of unequal length are padded with empty cells up to the longest; with columns of
		/// 3, 1 and 2 items, rows 2 and 3 carry "" in the shorter columns. An empty column set
		/// makes Max throw.
		/// </summary>
		private static void Save_i<T>(string file, params IEnumerable<T>[] data) {
			List<List<string>> columnTexts = new List<List<string>>();
			// Each column is enumerated here and again by ToList, so sources that are lazy or
			// one-shot must yield the same items twice.
			int max = data.Max(n => n.Count());
			foreach (var column in data) {
				columnTexts.Add(new List<string>());
				var values = column.ToList(); int valueCount = values.Count;
				for (int i = 0; i < max; i++) {
					if (i >= valueCount) {
						columnTexts[columnTexts.Count - 1].Add("");
					} else {
						columnTexts[columnTexts.Count - 1].Add(Convert.ToString(values[i], CultureInfo.CurrentCulture));
					}
				}
			}
			using (StreamWriter sw = new StreamWriter(file, false, Encoding.UTF8)) {
				for (int i = 0; i < max; i++) {
					List<string> rowCells = new List<string>();
					foreach (List<string> columnText in columnTexts) { rowCells.Add(columnText[i]); }
					// Cells are joined with the culture's list separator, which its numbers do not
					// use; cell text is not quoted, so text containing it shifts later columns.
					sw.WriteLine(String.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, rowCells));
				}
			}
		}
	}
}
