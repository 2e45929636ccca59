/*
 * Finds a titled table in a delimited text report and returns its header and rows as a
 * ResultTable. GetTable reopens and scans the whole file on each call, tracking the current
 * 'Report:' section; the indexer searches with no report name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EpNet.Results
{
    public class TableReader
    {
        char _columnDelimiter;
        string _path;

        private string path { get { return _path; } set { _path = value; } }
        private char columnDelimiter { get { return _columnDelimiter; } set { _columnDelimiter = value; } }

        public TableReader(string path, char delimiter=',')
        {
            this.columnDelimiter = delimiter;
            this.path = path;
        }

        public ResultTable this[string title]
        {
            get
            {
                return GetTable(title);
            }
        }

        public ResultTable GetTable(string title, string report="")
        {
            ResultTable table = new ResultTable();

            string currentReport = "";

            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // read report name
                    if (line.StartsWith("Report:", StringComparison.OrdinalIgnoreCase))
                    {
                        // With no report requested currentReport stays empty, so a title line
                        // matches in any section; otherwise the text after 'Report: ' names the
                        // section.
                        currentReport = String.Equals(report, "", StringComparison.OrdinalIgnoreCase) ? "" : line.Substring(8);
                    }
                    // Scanning goes on after a match, so a later table with the same title
                    // replaces the header and adds its rows to the same table.
                    if (String.Equals(report, currentReport, StringComparison.OrdinalIgnoreCase) && String.Equals(line, title, StringComparison.OrdinalIgnoreCase))
                    {
                        // discard one line
                        sr.ReadLine();

                        // Header and rows begin with the delimiter, which Substring(1) drops so
                        // cells line up; a blank first name becomes 'id', others 'Col n'
                        // one-based, e.g. index 2 gives 'Col 3'.
                        table.Header = sr.ReadLine().Substring(1).Split(new[] { columnDelimiter }).Select(a => a.Trim()).ToList();
                        for (int i = 0; i < table.Header.Count; i++)
                        {
                            if (String.IsNullOrEmpty(table.Header[i]))
                            {
                                if (i == 0)
                                {
                                    table.Header[0] = "id";
                                }
                                else
                                {
                                    table.Header[i] = String.Format("Col {0}", i + 1);
                                }
                            }
                        }

                        // Rows last while the line starts with the delimiter; the first empty or
                        // other line ends the table.
                        while ((line = sr.ReadLine()) != null && line.Length > 0 && line[0] == columnDelimiter)
                        {
                            table.Rows.Add(line.Substring(1).Split(new[] { columnDelimiter }).Select(a => a.Trim()).ToList());
                        }
                    }
                }
            }
            // If no title matches, the newly constructed table comes back as it was created.
            return table;
        }
    }
}
