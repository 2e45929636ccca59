using System;
using System.IO;
using System.Linq;

namespace EpNet.Results {
	/// <summary>
	/// A simple, non-validating EIO reader. Only supports tables.
	/// </summary>
	public class EioReader {
		private readonly string _file;
		/// <summary>
		/// Create the reader from a filename.
		/// </summary>
		/// <param name="file">The path to test</param>
		public EioReader(string file) {
			// The file is checked only at construction; a later deletion surfaces as an exception
			// from File.ReadLines in GetTable.
			if (!File.Exists(file)) { throw new FileNotFoundException(); }
			_file = file;
		}

		/// <summary>
		/// Get a result table from the EIO file. A table is a string header row
		/// followed by zero or more comma-separated data rows. 
		/// Find the table by its header title (title and subtitle are matched case-insensitively).
		/// Optionally specifying the subtitle, stop title (the table parser
		/// will stop at the first line that starts with "! &lt;" followed by the stop string). If no stop 
		/// title is provided, parsing stops at the next line starting with "! &lt;" or the end of the file.
		/// </summary>
		/// <param name="title">The header row title (without leading "! &lt;")</param>
		/// <param name="subtitle">The subheader possibly containing units.
		/// If left null, the same value as title is used.</param>
		/// <param name="stopTitle">Provide a stop string, not including "! &lt;", and stop 
		/// parsing when we find one.</param>
		/// <returns>The table with the strings imported from the file, or null if no data rows were found.
		/// </returns>
		public ResultTable GetTable(string title, string subtitle = null, string stopTitle = "") {
			if (this._file == null) { throw new FileNotFoundException(); }

			var table = new ResultTable { }; // strings to return
			bool started = false;
			bool recording = false;
			if (subtitle == null) {
				subtitle = title;
			}

			foreach (var line in File.ReadLines(_file)) {
				// Every later header matching title replaces Header, so when no stop line ends the
				// scan, rows from several same-titled tables collect under the last header.
				if (line.Trim().StartsWith("! <" + title, StringComparison.OrdinalIgnoreCase)) {
					// get the header row
					table.Header = line.Split(',').Select(a => a.Trim()).Skip(1).ToList();
					started = true;
				}
				if (started) {
					// Before started is set no line is tested, so data rows that precede the
					// header are ignored. The header line itself is also tested, which matters
					// when subtitle begins with "! <".
					if (line.Trim().StartsWith(subtitle ?? "", StringComparison.OrdinalIgnoreCase)) {
						// get the data row
						table.Rows.Add(line.Split(',').Select(a => a.Trim()).Skip(1).ToList());
						recording = true;
					}
					// With the default empty stopTitle, any line starting with "! <" after the
					// first data row ends the scan, the next table's header included; nothing
					// stops before any row has been recorded.
					if (recording && line.Trim().StartsWith("! <" + stopTitle, StringComparison.OrdinalIgnoreCase)) {
						// Found the end
						return table;
					}
				}
			}
			// A header with no data rows is reported as null, not as an empty table.
			if (table.Rows.Count <= 0) { return null; } // table is empty - return null
			return table;
		}
	}
}
