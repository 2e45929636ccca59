/*
 * Turns one comma-separated line into a Transform that holds filter, scaling and output settings.
 * TryParse checks the field count, checks columns 0, 1 and 9 with ContainsIgnoreCase against fixed
 * lists, and fills unparsable numbers with defaults. HasRange then tells whether either bound was
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;

using EsoProcessor;

using EpNet;

namespace EsoProcessor
{
    public class Transform
    {
        public static bool TryParse(string line, out Transform result)
        {
            result = null;

            line = line.TrimEnd(',');

			// At least 12 comma-separated fields are required once trailing commas are trimmed.
			// Empty fields before the last count, so "a,,,,,,,,,,,b" passes this check.
			if(String.IsNullOrWhiteSpace(line) || line.Split(new char[]{','}).Length < 12)
			{
				return false;
			}

			// Each field is trimmed. Columns: 0 calculation type, 1 normalization, 2 contains, 3
			// not contains, 4 new report type, 5 new area name, 6 and 7 bounds, 8 multiplier, 9
			// frequency, 10 units, 11 onward report types.
			var columns = line.Split(new char[]{','}).Select(a => a.Trim()).ToArray();
			if(!ValidCalculationTypes.ContainsIgnoreCase(columns[0]) || !ValidNormalizations.ContainsIgnoreCase(columns[1]))
			{
				return false;
			}

			double multiplier;
			// An empty or non-numeric multiplier becomes 1, so "abc" and "" both yield 1.
			if(!Double.TryParse(columns[8], CultureInfo.InvariantCulture, out multiplier))
			{
				multiplier = 1;
			}

			double greaterThan;
			// Column 6 is the lower bound; MinValue marks it unset for HasRange.
			if(!Double.TryParse(columns[6], CultureInfo.InvariantCulture, out greaterThan))
			{
				greaterThan = Double.MinValue;
			}

			double lowerThan;
			if(!Double.TryParse(columns[7], CultureInfo.InvariantCulture, out lowerThan))
			{
				lowerThan = Double.MaxValue;
			}

			if(!ValidFrequencies.ContainsIgnoreCase(columns[9]))
				return false;

			// ReportTypes is a deferred query over the columns array that keeps only the non-blank
			// fields from index 11 on. An empty column 3 is replaced with a fixed marker string.
			result = new Transform
			{
				CalculationType = columns[0],
				NormalizeBy = columns[1],
				ReportTypes = columns.Skip(11).Where(a => !String.IsNullOrWhiteSpace(a)),
				Contains = columns[2],
				NotContains = !"".Equals(columns[3], StringComparison.OrdinalIgnoreCase) ? columns[3] : "ñ&ñ",
				NewAreaName = columns[5],
				NewReportType = columns[4],
				GreaterOrEqual = greaterThan,
				LowerOrEqual = lowerThan,
				Multiplier = multiplier,
				Frequency = columns[9],
				Units = columns[10]
			};

			return true;
		}

        /// <summary>
        /// The empty string in each list lets that column be left blank.
        /// </summary>
        private static readonly string[] ValidCalculationTypes = { "all", "by zone", "by block", "none", "filtered", string.Empty };

        private static readonly string[] ValidNormalizations = { "area", "volume", "weighted area", "weighted volume", "count", "none", string.Empty };

        private static readonly string[] ValidFrequencies = { "hourly", "daily", "monthly", "runperiod", string.Empty};

        public string CalculationType { get; set; }

        public IEnumerable<string> ReportTypes { get; set; }

        public string NormalizeBy { get; set; }

        public string Contains { get; set; }

        public string NotContains { get; set; }

        public double Multiplier { get; set; }

        public string NewAreaName { get; set; }

        public string NewReportType { get; set; }

		public double GreaterOrEqual { get; set; }

		public double LowerOrEqual { get; set; }

		// MinValue and MaxValue mark unset bounds, so a range is given when at least one bound was.
		public bool HasRange => GreaterOrEqual != double.MinValue || LowerOrEqual != double.MaxValue;

		public string Frequency { get; set; }

		public string Units { get; set; }
    }
}
