namespace EpNet.Results
{
    using Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides extended EnergyPlus Results handling capabilities for enumeration types.
    /// </summary>
    /// <example>The following code loads up all of the results and finds the ResultSet that matches Facility Electricity Total for Hourly, Daily and Monthly, converts all results to SI.<br />
    /// <code source="..\EpNet.Examples\Results.cs" lang="cs" region="Example" title="C# Example" />
    /// </example>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Performing a common operation used to provide consistent interface for both Summing and Averaging results.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> to be summed or averaged.
        /// </param>
        /// <param name="average">When false it will sum the results, otherwise it will average them.
        /// </param>
        /// <returns>ResultSet containing the summed or averaged Results
        /// </returns>
        private static ResultSet Sum_Average(this IEnumerable<ResultSet> results, bool average = false)
        {
            ResultSet result = null;
            // The count is taken before the loop because the average divides by the number of
            // inputs. For example, three sets averaged give their sum divided by 3. Count and the
            // loop each enumerate the sequence, so a lazy source is walked more than once.
            var count = results.Count();
            // Empty input gives a fresh empty ResultSet, never null. This means both Sum and
            // Average of an empty sequence return it.
            if (!results.Any())
            {
                return new ResultSet();
            }

            foreach (var r in results)
            {
                if (result == null)
                {
                    // The first set is cloned so that the += below accumulates into a copy and not
                    // into the caller's first element.
                    result = r.Clone();
                }
                else
                {
                    result += r;
                }
            }

            // The division happens once, after all sets are added. With average false, the summed
            // clone is returned unchanged.
            return (result != null && average) ? result / count : result;
        }

        /// <summary>
        /// Sums the results into a single ResultSet.
        /// </summary>
        /// <param name="results"></param>
        /// <returns>ResultSet that reflects the sum of the Results.</returns>
        public static ResultSet Sum(this IEnumerable<ResultSet> results)
        {
            return results.Sum_Average(false);
        }

        /// <summary>
        /// Sums the results into a single ResultSet and returns the total value.
        /// </summary>
        /// <param name="results"></param>
        /// <returns>Total value of the sum of the results.</returns>
        public static double Total(this IEnumerable<ResultSet> results)
        {
            return results.Sum().Total();
        }

        /// <summary>
        /// Averages the results into a single ResultSet.
        /// </summary>
        /// <param name="results"></param>
        /// <returns>ResultSet that reflects the average of the Results.</returns>
        public static ResultSet Average(this IEnumerable<ResultSet> results)
        {
            return results.Sum_Average(true);
        }

        /// <summary>
        /// Provides mixed Sum or Average of each frequency type within the list of Results.
        /// </summary>
        /// <param name="mixedResults">IEnumerable List<of T> to sum or average>.
        /// </param>
        /// <param name="average">When false it summarizes the results otherwise it averages it.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing aggregation result based on average</returns>
        private static IEnumerable<ResultSet> Sum_Average_All(this IEnumerable<ResultSet> mixedResults, bool average = false)
        {
            // Distinct here is lazy and is re-evaluated by Count and by the foreach below. Each
            // distinct frequency becomes one output set.
            var frequencies = mixedResults.Select(x => x.Frequency).Distinct();

            // With a single frequency, the work is handed to Sum_Average, which also covers the
            // one-set case. Empty input has zero frequencies, so it skips this branch and returns
            // an empty list.
            if (frequencies.Count() == 1)
            {
                return new List<ResultSet> { Sum_Average(mixedResults, average) };
            }

            var r = new List<ResultSet>();
            foreach (var freq in frequencies)
            {
                var subset = mixedResults.Where(x => x.Frequency == freq);
                ResultSet ret = null;
                // Every subset holds at least one element, because its frequency came from the
                // same input. So ret is never null and count is never 0 at the division.
                var count = subset.Count();
                foreach (var x in subset)
                {
                    if (ret == null)
                    {
                        // The clone keeps the caller's first set of each frequency from being
                        // changed by +=.
                        ret = x.Clone();
                    }
                    else
                    {
                        ret += x;
                    }
                }
                // Each output set covers one frequency, in the order that Distinct first met them.
                r.Add(average ? ret / count : ret);
            }
            return r;
        }

        /// <summary>
        /// Provides mixed summarization of enumerated list of results based on results' frequency.
        /// </summary>
        /// <param name="mixedResults">IEnumerable List<of T> to be summed>.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing summation result,>
        public static IEnumerable<ResultSet> SumAll(this IEnumerable<ResultSet> mixedResults)
        {
            return mixedResults.Sum_Average_All(false);
        }

        /// <summary>
        /// Provides mixed summarization of enumerated list of results based on results' frequency.
        /// </summary>
        /// <param name="mixedResults">IEnumerable List<of T> to be averaged>.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the average result,>
        public static IEnumerable<ResultSet> AverageAll(this IEnumerable<ResultSet> mixedResults)
        {
            return mixedResults.Sum_Average_All(true);
        }

        /// <summary>
        /// Converts an IEnumerable list of ResultSets into the new frequency.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="finalFrequency"></param>
        /// <param name="average"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToFrequency(this IEnumerable<ResultSet> results, Frequencies finalFrequency, bool average = false)
        {
            List<ResultSet> ret = new List<ResultSet>();
            foreach (var result in results)
            {
                // The third argument is passed as false on every call. Results are converted one
                // by one and collected eagerly into a new list.
                ret.Add(result.ToFrequency(finalFrequency, average, false));
            }
            return ret;
        }

        /// <summary>
        /// Retrieves the default, single matching result for the input parameters. Returns the largest key overall result, if component is not specified.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing results to be searched.
        /// </param>
        /// <param name="component">string containing the name of the component desired. Empty string if meant to retrieve the largest overall sum. Matches ordinally based on indexOf(). Should be the most diagnostic string.
        /// </param>
        /// <param name="resultType">string containing the name of the resultType within the component. Can be Empty string when component is empty. Matches ordinally based on IndexOf(). Should be the most diagnostic string.
        /// </param>
        /// <param name="frequency">ReportFrequency containing the type of frequency desired.
        /// </param>
        /// <returns>null when is no valid result. ResultSet containing the results of the match, either a specific component and resultType or the largest overall sum.</returns>
        public static ResultSet Get(this IEnumerable<ResultSet> results, string component, string resultType, Frequencies frequency)
        {
            // This returns the first set whose Match accepts all three arguments, or null if none
            // does. When several sets match, input order decides.
            return results.FirstOrDefault(e => e.Match(component, resultType, frequency));
        }

        /// <summary>
        /// Converts the results from Joules to KWh.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ToKWh(this double value)
        {
            // One kWh is 3,600,000 J (1000 W × 3600 s). For example, 7,200,000 J gives 2 kWh.
            return (value / 3600000d);
        }

        /// <summary>
        /// Converts the results from Joules to KWh.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToKWh(this IEnumerable<ResultSet> results)
        {
            // The Select is lazy. Each conversion runs every time the result is enumerated, not
            // when this method is called.
            return results.Select(e => e.ToKWh());
        }

        /// <summary>
        /// Converts the results from Joules to KWh in place.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToKWhInPlace(this IEnumerable<ResultSet> results)
        {
            // This is lazy as well, so the in-place conversion happens only when, and each time,
            // the returned sequence is enumerated. If it is never enumerated, nothing is
            // converted.
            return results.Select(e => e.ToKWhInPlace());
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are hourly frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the hourly results.</returns>
        public static IEnumerable<ResultSet> GetHourly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            // The filter sees only the Component string. A null filter keeps every hourly set.
            return results.Where(e => e.Frequency == Frequencies.Hourly && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first hourly frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first result from any valid result set. null and thus return the first result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of hourly results.</returns>
        public static ResultSet GetFirstHourly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetHourly(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are daily frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the daily results.</returns>
        public static IEnumerable<ResultSet> GetDaily(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            // Only the frequency is tested here. Component matching is left entirely to the
            // filter.
            return results.Where(e => e.Frequency == Frequencies.Daily && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first daily frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first result from any valid result set. null and thus return the first result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of daily results.</returns>
        public static ResultSet GetFirstDaily(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetDaily(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are monthly frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the monthly results.</returns>
        public static IEnumerable<ResultSet> GetMonthly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.Where(e => e.Frequency == Frequencies.Monthly && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first monthly frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first result from any valid result set. null and thus return the first result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of monthly results.</returns>
        public static ResultSet GetFirstMonthly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetMonthly(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are runperiod frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the runperiod results.</returns>
        public static IEnumerable<ResultSet> GetRunPeriod(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            // GetAnnual and GetFirstAnnual route through this method, so RunPeriod is the one
            // frequency used for annual results.
            return results.Where(e => e.Frequency == Frequencies.RunPeriod && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are runperiod frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the runperiod results.</returns>
        public static IEnumerable<ResultSet> GetAnnual(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetRunPeriod(filter);
        }

        /// <summary>
        /// Retrieves the first runperiod frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing results to be searched.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of runperiod results.</returns>
        public static ResultSet GetFirstAnnual(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetRunPeriod(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the first runperiod frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing results to be searched.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of runperiod results.</returns>
        public static ResultSet GetFirstRunPeriod(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetRunPeriod(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves an enumerated list of results that are timestep frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the timestep results.</returns>
        public static IEnumerable<ResultSet> GetTimestep(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.Where(e => e.Frequency == Frequencies.Timestep && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first timestep frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all valid timestep frequency results. null and thus return all valid timestep frequency results.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of timestep results.</returns>
        public static ResultSet GetFirstTimestep(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.GetTimestep(filter).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves an enumerated list of results of any frequency.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be filtered.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return all results. @'null' and thus return all results.
        /// </param>
        /// <returns>IEnumerable<ResultSet> containing the filtered results.</returns>
        public static IEnumerable<ResultSet> GetAll(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            // Without a filter, the same sequence is handed back as is, not copied.
            if (filter != null)
                return results.Where(e => filter(e.Component));
            return results;
        }

        /// <summary>
        /// Retrieves the first hourly frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing results to be searched.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of hourly results.</returns>
        public static ResultSet FirstHourly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            // This gives the same result as GetFirstHourly in one pass. It returns null when
            // nothing matches.
            return results.FirstOrDefault(e => e.Frequency == Frequencies.Hourly && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first daily frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing results to be searched.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of daily results.</returns>
        public static ResultSet FirstDaily(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.FirstOrDefault(e => e.Frequency == Frequencies.Daily && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first monthly frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first monthly frequency result from any valid result set. null and thus returns the first monthly frequency result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of monthly results.</returns>
        public static ResultSet FirstMonthly(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.FirstOrDefault(e => e.Frequency == Frequencies.Monthly && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first runperiod frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first runperiod frequency result from any valid result set. null and thus return the first runperiod frequency result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of runperiod results.</returns>
        public static ResultSet FirstRunPeriod(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.FirstOrDefault(e => e.Frequency == Frequencies.RunPeriod && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Retrieves the first runperiod frequency result.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> containing the results to be searched.
        /// </param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first runperiod frequency result from any valid result set. null and thus return the first runperiod frequency result from any valid result set.
        /// </param>
        /// <returns>ResultSet containing the first result in the list of runperiod results.</returns>
        public static ResultSet FirstAnnual(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.FirstRunPeriod(filter);
        }

        /// <summary>
        /// Retrieves the first timestep frequency result.
        /// </summary>
        /// <param name="results">@IEnumerable<of T> containing the results to be searched.</param>
        /// <param name="filter">Func<string, bool> containing the the component filter. Must return true for any result to be included. Can be null and thus return the first timestep frequency result from any valid result set. null and thus return the first timestep frequency result from any valid result set.</param>
        /// <returns>ResultSet containing the first result in the list of timestep results.</returns>
        public static ResultSet FirstTimestep(this IEnumerable<ResultSet> results, Func<string, bool> filter = null)
        {
            return results.FirstOrDefault(e => e.Frequency == Frequencies.Timestep && (filter == null || filter(e.Component)));
        }

        /// <summary>
        /// Will set the report type of the entire ResultSet and will only affect row[0]. It is useful for redefining totals into desired reports.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="reportType"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> SetReportType(this IEnumerable<ResultSet> results, string reportType)
        {
            // Each set is changed as it is enumerated and the same instance is yielded. Nothing
            // changes until the sequence is enumerated, and enumerating it again applies the
            // change again.
            return results.Select(a => { a.SetReportType(reportType); return a; });
        }

        /// <summary>
        /// Will set the Units type of the entire ResultSet and will only affect row[0]. It is purely cosmetic, useful for redefining summarized totals.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> SetUnits(this IEnumerable<ResultSet> results, string units)
        {
            // This is the same lazy change in place as SetReportType. The units are set when the
            // sequence is enumerated, not when this is called.
            return results.Select(a => { a.SetUnits(units); return a; });
        }

        /// <summary>
        /// Converts the enumerated list of results into an enumerated list of hourly frequency results.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToHourly(this IEnumerable<ResultSet> results)
        {
            // The conversion is deferred until the sequence is enumerated, and repeated on each
            // enumeration.
            return results.Select(a => a.ToFrequencyAuto(Frequencies.Hourly));
        }

        /// <summary>
        /// Converts the enumerated list of results into an enumerated list of daily frequency results.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToDaily(this IEnumerable<ResultSet> results)
        {
            return results.Select(a => a.ToFrequencyAuto(Frequencies.Daily));
        }

        /// <summary>
        /// Converts the enumerated list of results into an enumerated list of monthly frequency results.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToMonthly(this IEnumerable<ResultSet> results)
        {
            return results.Select(a => a.ToFrequencyAuto(Frequencies.Monthly));
        }

        /// <summary>
        /// Converts the enumerated list of results into an enumerated list of runperiod frequency results.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToRunPeriod(this IEnumerable<ResultSet> results)
        {
            return results.Select(a => a.ToFrequencyAuto(Frequencies.RunPeriod));
        }

        /// <summary>
        /// Converts the enumerated list of results into an enumerated list of runperiod frequency results.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IEnumerable<ResultSet> ToAnnual(this IEnumerable<ResultSet> results)
        {
            return results.ToRunPeriod();
        }

        /// <summary>
        /// Gets the zone area for the respective result from the idf.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static double GetZoneArea(this ResultSet result, IdfReader idf)
        {
            // With no model input the area is 0, not an exception. That lets callers sum over
            // results safely.
            if (idf == null)
            {
                return 0;
            }
            var zone = result.GetZone(idf);
            // A result whose component names no zone adds 0 to any total.
            if (zone == null)
            {
                return 0;
            }
            // The true argument is passed to GetArea here. GetVolume below gets the same argument.
            return zone.GetArea(true);
        }

        /// <summary>
        /// Gets the zone area for the respective results from the idf.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static double GetZoneArea(this IEnumerable<ResultSet> results, IdfReader idf)
        {
            if (idf == null)
            {
                return 0;
            }
            double area = 0;
            // Results are summed one per set. Two results for the same zone, for example hourly
            // and monthly, count that zone's area twice.
            foreach (var r in results)
            {
                area += r.GetZoneArea(idf);
            }
            return area;
        }

        /// <summary>
        /// Gets the zone volume for the respective result from the idf.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static double GetZoneVolume(this ResultSet result, IdfReader idf)
        {
            if (idf == null)
            {
                return 0;
            }
            var zone = result.GetZone(idf);
            if (zone == null)
            {
                return 0;
            }
            return zone.GetVolume(true);
        }

        /// <summary>
        /// Gets the zone volume for the respective results from the idf.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static double GetZoneVolume(this IEnumerable<ResultSet> results, IdfReader idf)
        {
            if (idf == null)
            {
                return 0;
            }
            double volume = 0;
            // This is summed the same way as the area, so a zone counts once per result that maps
            // to it.
            foreach (var r in results)
            {
                volume += r.GetZoneVolume(idf);
            }
            return volume;
        }

        public static IEnumerable<IdfObject> GetZones(this IEnumerable<ResultSet> results, IdfReader idf)
        {
            // This yields one entry per result, in input order, including null for results that
            // match no zone. It is lazy, so the zone lookup reruns on each enumeration.
            return results.Select(e => e.GetZone(idf));
        }

        public static IdfObject GetZone(this ResultSet result, IdfReader idf)
        {
            IdfObject bestZone = null;
            int bestLength = 0;
            // This assumes the indexer returns an enumerable for "Zone". A null idf is not guarded
            // here; callers check for it first.
            foreach (var zone in idf["Zone"])
            {
                var name = zone.Name;
                // This is a case-insensitive substring test. A zone named "Core" matches any
                // component that contains "Core", including one that belongs to a longer zone
                // name.
                if (result.Component.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The name already occurs in the component, so equal length means the whole
                    // component is that zone name, ignoring case. That exact match wins at once
                    // over any partial match.
                    if (result.Component.Length == name.Length)
                    {
                        return zone;
                    }
                    else if (bestZone == null || name.Length > bestLength)
                    {
                        bestZone = zone;
                        bestLength = name.Length;
                    }
                }
            }
            // This returns null when no zone name occurs in the component. The area and volume
            // helpers treat null as 0.
            return bestZone;
        }

        /// <summary>
        /// Groups a list of results by the group of components, unbeknownst to any zone muliplier.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static Dictionary<string, IEnumerable<ResultSet>> GroupByBlock(this IEnumerable<ResultSet> results, IEnumerable<IdfObject> idf)
        {
            // The block name is the part of a zone name before the first ':'. For example,
            // "Block1:Zone2" and "Block1:Zone3" both map to "Block1". Distinct removes the repeats
            // before grouping.
            return results.GroupByComponent(idf.Where(i => string.Equals(i.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase)).Select(a => a.Name.Split(':')[0]).Distinct());
        }

        /// <summary>
        /// Groups a list of results by their zone components, unbeknownst to any block multiplier.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static Dictionary<string, IEnumerable<ResultSet>> GroupByZone(this IEnumerable<ResultSet> results, IEnumerable<IdfObject> idf)
        {
            // The class name is compared ignoring case. Full zone names are then grouped longest
            // first, so nested names resolve to the most specific zone.
            var list = idf.Where(i => string.Equals(i.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase)).Select(a => a.Name);
            return results.GroupByComponent(list);
        }

        /// <summary>
        /// Groups a list of results by the group of unique components specified within componentSubstrings. 
        /// Requires some additional time to correlate the results.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="componentSubstrings"></param>
        /// <returns></returns>
        public static Dictionary<string, IEnumerable<ResultSet>> GroupByComponent(this IEnumerable<ResultSet> results, IEnumerable<string> componentSubstrings)
        {
            // Longer names are tried first, so a component that contains both "Zone1" and "Zone10"
            // is claimed by "Zone10". Each result is claimed only once. The list is materialized
            // here so the sort runs once and is not redone on every enumeration.
            componentSubstrings = componentSubstrings.OrderByDescending(e => e.Length).ToList();
            // The set records results already claimed by a longer substring, so no result is
            // placed in two groups. It is filled as a side effect during the query below.
            // Enumerating the query again would see it already full and yield nothing new.
            var claimed = new HashSet<ResultSet>();
            // The groups keep the order of componentSubstrings, longest first. A substring that
            // matches no result gets no key at all, rather than an empty group. Keys compare
            // ignoring case, so two substrings differing only by case would collide in
            // ToDictionary and throw.
            return componentSubstrings
                .SelectMany(a => results.Where(x => !claimed.Contains(x) && x.Component.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0).Select(e => { claimed.Add(e); return new { r = e, s = a }; }))
                .GroupBy(a => a.s, a => a.r).ToDictionary(a => a.Key, a => a.Select(e => e), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Groups an enumerated list of results by component.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> to group by ByComponent(). Note: Duplicate ResultSet keys exist in the case of anything but RunPeriod.
        /// </param>
        /// <returns>Dictionary<string, ResultSet> containing the Dictionary of ResultSets.</returns>
        public static Dictionary<string, ResultSet> ByComponent(this IEnumerable<ResultSet> results)
        {
            // This throws on a repeated component name, ignoring case. That happens whenever the
            // input holds the same component at more than one frequency, so filter to one
            // frequency first.
            return results.ToDictionary(x => x.Component, x => x, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Groups an enumerated list of results by component.
        /// </summary>
        /// <param name="results">IEnumerable List<of T> to group by ByComponent(). Note: Duplicate ResultSet keys exist in the case of anything but RunPeriod.
        /// </param>
        /// <returns>Dictionary<string, double> containing the Dictionary of ResultSet's single- representation.</returns>
        public static Dictionary<string, double> ByComponentSingle(this IEnumerable<ResultSet> results)
        {
            // This has the same duplicate-key rule as ByComponent. Each value is the set's Single
            // property, not the set itself.
            return results.ToDictionary(x => x.Component, x => x.Single, StringComparer.OrdinalIgnoreCase);
        }
    }
}
