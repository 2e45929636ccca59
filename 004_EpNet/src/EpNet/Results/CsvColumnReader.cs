/*
 * Reads a delimited results file into a case-insensitive map from each header after the first to
 * that column's values as doubles, dropping the final two lines and the first column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EpNet.Results
{
    public static class CsvColumnReader
    {
        public static Dictionary<string, List<double>> GetColumns(string file)
        {
            var lines = File.ReadLines(file).ToList();
            // The invariant culture's list separator is a comma; every kept line, header included,
            // is split on it.
            var full = lines.Take(lines.Count - 2).Select(a => a.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator[0] })).ToList();
            var headers = full.First().ToList();

            Dictionary<string, List<double>> result = new Dictionary<string, List<double>>(StringComparer.OrdinalIgnoreCase);

            for (int j = 1; j < headers.Count; j++)
            {
                result.Add(headers[j], new List<double>());
                foreach (var line in full.Skip(1))
                {
                    result[headers[j]].Add((double)Convert.ChangeType(line[j], typeof(double), CultureInfo.InvariantCulture));
                }
            }

            return result;
        }
    }
}
