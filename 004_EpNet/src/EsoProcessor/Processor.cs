/*
 * Applies transformation lines to result sets read by an EsoReader, using zone data from an
 * IdfReader, and hands the derived sets back to the reader. ProcessLines parses each line into a
 * Transform and sends it, by calculation type, to whole-set aggregation, per-zone or per-block
 * aggregation, or per-set rewriting. Each path calls FilterRawResults once per frequency to select
 * sources from both the reader's raw sets and the sets derived by earlier lines, so a line can
 * build on the lines before it. Report types with a numeric prefix become scaled copies named with
 * "!" in the shared Results list; these stay internal and are held back when the list is passed to
 * the reader. A line with a target Frequency also gets coarser-frequency copies through
 * AddHarmonized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using EpNet.Results;

using EpNet;


namespace EsoProcessor
{ 
    public class Processor
    {
        // Data
        public IdfReader Idf;
        /// <summary>
        /// Derived sets from every processed line, including the "!"-named scaled copies. It is
        /// never cleared, so it grows across ProcessLines calls and is read back as input by later
        /// lines.
        /// </summary>
        List<EpNet.Results.ResultSet> Results;
        /// <summary>
        /// Source of the raw sets, read through its Results, and the destination that receives the
        /// derived sets at the end of ProcessLines.
        /// </summary>
        EsoReader Reader;

        public void ProcessLines(IEnumerable<string> lines)
        {
            // Lines run in order, and the order matters: a line can select sets that earlier lines
            // derived.
            foreach (var line in lines)
            {
                // Lines starting with "!" after trimming are comments, and lines that
                // Transform.TryParse rejects are skipped without notice.
                if (line.Trim().StartsWith("!", StringComparison.OrdinalIgnoreCase)) { continue; }
                Transform transformation;
                if (Transform.TryParse(line, out transformation))
                {
                    Process(transformation);
                }
            }

            // Derived sets reach the reader only after every line has run. The "!" sets are scaled
            // intermediates from InsertFilteredResultSets and are left out.
            Reader.Add(from r in Results where !r.ReportType.StartsWith("!", StringComparison.OrdinalIgnoreCase) select r);
        }

        private void Process(Transform transformation)
        {
            string calculation_type = transformation.CalculationType.ToLower();
            // Any type other than "all", "by block" or "by zone", including "filtered", falls
            // through to ProcessOtherTransformation.
            if (string.Equals(calculation_type, "all", StringComparison.OrdinalIgnoreCase))
            {
                ProcessAllTransformation(transformation);
            }
            else if(string.Equals(calculation_type, "by block", StringComparison.OrdinalIgnoreCase) || string.Equals(calculation_type, "by zone", StringComparison.OrdinalIgnoreCase))
            {
                ProcessBlockTransformation(transformation);
            }
            else
            {
                ProcessOtherTransformation(transformation);
            }
        }

        public Processor(EsoReader eso_reader, IdfReader idf_reader) 
        {
            Results = new List<ResultSet>();            
            Reader = eso_reader;
            Idf = idf_reader;
        }
        #region Filtering

        /// <summary>
        /// For each report type with a numeric prefix, stores scaled copies of the matching sets in
        /// Results under "!" plus the full prefixed name, and returns true if any entry was scaled.
        /// Example: "2.5Heating" gives group 1 "2.5" and proper name "Heating", so each "Heating"
        /// set is multiplied by 2.5 and stored as "!2.5Heating"; "-Cooling" gives -1. A plain
        /// "Heating" has an empty group 1 that fails to parse and becomes 0, so it is not scaled,
        /// and neither is a prefix of 0.
        /// </summary>
        bool InsertFilteredResultSets(IEnumerable<ResultSet> results, Transform transformation)
        {
            string pattern = @"(-?\d*(\.\d+)?)?(.*)";
            bool processed = false;

            List<string> report_types = transformation.ReportTypes.ToList();

            for (int i = 0; i < report_types.Count; i++)
            {
                string report_type = report_types[i];
                Match m = Regex.Match(report_type, pattern);
                if (m.Success)
                {
                    string report_type_proper = m.Groups[3].Value;
                    double value = m.Groups[1].Value.EqualsIgnoreCase("-") ? -1 :
                        double.TryParse(m.Groups[1].Value, CultureInfo.InvariantCulture, out double v) ? v : 0;

                    if (value != 0)
                    {
                        // Copies left by an earlier line are dropped, so they are not counted again.
                        Results.RemoveAll(r => r.ReportType.EqualsIgnoreCase("!" + report_type));
                        foreach (var result in (from r in results
                                               where r.ReportType.EqualsIgnoreCase(report_type_proper)
                                               select r).ToList())
                        {
                            Results.Add((result * value).SetReportType("!" + report_type));
                        }
                        processed = true;
                        report_types[i] = "!" + report_type;
                    }
                }
            }

            return processed;
        }        

        #endregion

        ////////////////////////////////////////////
        ///Code specific to build run processing //
        //////////////////////////////////////////        

        IEnumerable<ResultSet> FilterRawResults(Transform transformation, Frequencies frequency)
        {
            // This is a lazy query, re-evaluated on each enumeration, so it also sees the "!"
            // copies that the next call inserts into Results. Every later filter step is rebuilt
            // each time a caller enumerates the result.
            var results = from r in Results.Concat(Reader.Results) where r.Frequency == frequency select r;
            
            // Results can be -1 if it is a negative report type, so the filtering take it into account         
            bool scaled = InsertFilteredResultSets(results, transformation);

            // Filter on the report type to only contain one kind of report type at a time
            // (a scaled one under the "!" name of its copies)
            if(transformation.ReportTypes.Count() == 1)
            {
                // Example: a lone "2.5Heating" that was scaled matches only "!2.5Heating" exactly;
                // a lone unscaled "Heating" matches raw "Heating" sets exactly.
                string report_type = (scaled ? "!" : "") + transformation.ReportTypes.First();
                results = from r in results
                          where r.ReportType.EqualsIgnoreCase(report_type)
                          select r;
            }
            else
            {
                // Several report types use a case-insensitive substring match against any entry. A
                // prefixed entry such as "2.5Heating" is found only inside its "!2.5Heating"
                // copies, because the raw names lack the prefix.
                results = from r in results
                          where transformation.ReportTypes.Any(_ => r.ReportType.ContainsIgnoreCase(_))
                          select r;
            }
            // Contains and NotContains test the component name as case-insensitive substrings, and
            // an empty value disables the test.
            if (!string.IsNullOrEmpty(transformation.Contains))
            {
                results = from r in results
                          where r.Component.ContainsIgnoreCase(transformation.Contains)
                          select r;
            }

            if (!string.IsNullOrEmpty(transformation.NotContains))
            {
                results = from r in results
                          where !r.Component.ContainsIgnoreCase(transformation.NotContains)
                          select r;
            }

            if (transformation.HasRange)
            {
                // For "filtered" the multiplier is passed into FilterData, and
                // ProcessOtherTransformation then skips its own scaling to avoid applying it
                // twice.
                if(transformation.CalculationType.EqualsIgnoreCase("filtered"))
                {
                    // The range predicate is inclusive at both ends: GreaterOrEqual <= value <=
                    // LowerOrEqual.
                    results = from r in results 
                              select r.FilterData(_ => _ >= transformation.GreaterOrEqual && _ <= transformation.LowerOrEqual, transformation.Multiplier, 0);
                }
                else
                {
                    results = from r in results select r.FilterData(_ => _ >= transformation.GreaterOrEqual && _ <= transformation.LowerOrEqual, 0);
                }
            }

            return results;            
        }

        #region Block processing

        /// <summary>
        /// Sums the selected sets per zone or per block for each frequency and names each sum from
        /// NewAreaName. Each sum can then be divided by the zones' area or volume, or by the number
        /// of members.
        /// </summary>
        private void ProcessBlockTransformation(Transform transformation)
        {            
            // "by zone" keys are zone names. "by block" keys are the text of a zone's first field
            // before ':', e.g. "A:Office" gives block "A".
            IEnumerable<string> blocks = transformation.CalculationType.EqualsIgnoreCase("by zone") ? 
                from b in Idf["Zone"] select b.Name :
                from b in Idf["Zone"] select b[0].Value.Split(':')[0];

            // Maps each zone name to the product of fields 6 and 9 when NormalizeBy mentions area,
            // and to fields 6 and 8 otherwise. ToDictionary throws ArgumentException on a
            // duplicate zone name.
            Dictionary<string, double> areas = transformation.NormalizeBy.ContainsIgnoreCase("area") ? 
                Idf["Zone"].ToDictionary(key => key.Name, value => value[6].Number * value[9].Number) :
                Idf["Zone"].ToDictionary(key => key.Name, value => value[6].Number * value[8].Number); // use volume
            
            List<ResultSet> new_results = new List<ResultSet>();

            // " *".Trim() is just "*", so "Total" becomes "Total*" and then "TotalA" for block
            // "A"; "Block *" gives "Block A". This change is written back into the Transform.
            if(!transformation.NewAreaName.Contains("*"))
            {
                transformation.NewAreaName += " *".Trim();
            }

            bool normalize = transformation.NormalizeBy.ContainsIgnoreCase("area") || transformation.NormalizeBy.ContainsIgnoreCase("volume");

            // Distinct drops enum members that share a value, and Reverse visits them opposite to
            // the ascending value order that GetValues returns.
            foreach (Frequencies frequency in ((IEnumerable<Frequencies>)Enum.GetValues(typeof(Frequencies))).Distinct().Reverse())
            {
                // Runs once per frequency; every call replaces the scaled "!" series in Results.
                var results = FilterRawResults(transformation, frequency);
                if (!results.Any()) continue;

                foreach (var element in FilterByZoneOrBlock(results, blocks))
                {                                        
                    // Each group is non-empty and keyed by the zone or block name that claimed its
                    // sets.
                    var result = element.Sum().SetComponent(transformation.NewAreaName.Replace("*", element.Key)).SetReportType(transformation.NewReportType);

                    if (normalize)
                    {
                        if (transformation.CalculationType.EqualsIgnoreCase("by zone"))
                        {
                            // The key comes from the same Zone list as the dictionary, so the
                            // lookup finds it.
                            result /= areas[element.Key];
                        } 
                        else
                        {
                            // A block divides by the summed values of all zones whose name starts
                            // with that block, e.g. zones "A:1" (10) and "A:2" (20) give a divisor
                            // of 30 for block "A".
                            result /= areas.Where(a => string.Equals(a.Key.Split(':')[0], element.Key, StringComparison.OrdinalIgnoreCase)).Sum(_ => _.Value);
                        }
                    }
                    else if (transformation.NormalizeBy.EqualsIgnoreCase("count"))
                    {
                        result /= element.Count();
                    }

                    // An empty Units keeps whatever units the summed set carries.
                    if (!string.Equals(transformation.Units, "", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Units = transformation.Units;
                    }
                    // The multiplier is applied before the harmonised copy below is built from the result.
                    result = transformation.Multiplier != 1 ? result * transformation.Multiplier : result;
                    new_results.Add(result);

                    if (!string.Equals(transformation.Frequency, "", StringComparison.OrdinalIgnoreCase))
                    {
                        AddHarmonized(new_results, result, transformation.Frequency, frequency);
                    }
                }                
            }            
            // New sets join Results only after all frequencies are done, so this line's own output
            // is never selected by its later frequency passes.
            Results.AddRange(new_results);
        }

        #endregion

        #region All processing

        /// <summary>
        /// Collapses all selected sets of each frequency into one set, either a plain sum or one
        /// weighted by zone area or volume. The set can then be normalised by the total area or
        /// volume, or by the number of sets.
        /// </summary>
        private void ProcessAllTransformation(Transform transformation)
        {
            Dictionary<string, double> areas = transformation.NormalizeBy.ContainsIgnoreCase("area") ?
                Idf["Zone"].ToDictionary(key => key.Name, value => value[6].Number * value[9].Number) :
                Idf["Zone"].ToDictionary(key => key.Name, value => value[6].Number * value[8].Number); // use volume

            List<ResultSet> new_results = new List<ResultSet>();

            bool weighted = transformation.NormalizeBy.ContainsIgnoreCase("weighted");
            bool normalize = transformation.NormalizeBy.ContainsIgnoreCase("area") || transformation.NormalizeBy.ContainsIgnoreCase("volume");

            foreach (Frequencies frequency in ((IEnumerable<Frequencies>)Enum.GetValues(typeof(Frequencies))).Distinct().Reverse())
            {                
                var results = FilterRawResults(transformation, frequency);
                if (!results.Any()) continue;

                ResultSet result;
                if (weighted)
                {
                    // Each set is multiplied by the value of the longest zone name found in its
                    // component, or by 1 if none is found.
                    result = (from r in results select r * GetMultiplier(r.Component, areas, 1)).Sum();
                }
                else
                {
                    result = results.Sum();
                }                    
                 
                result.SetComponent(transformation.NewAreaName).SetReportType(transformation.NewReportType);

                if (normalize)
                {
                    // Example: sets for zones worth 10 and 30, weighted, give 10*r1 + 30*r2 and
                    // are then divided by 40, an area-weighted mean. A set matching no zone adds 0
                    // to the divisor, and a divisor of 0 becomes 1, which leaves the sum
                    // unchanged.
                    double area_sum = (from r in results select GetMultiplier(r.Component, areas, 0)).Sum();
                    result /= area_sum == 0 ? 1 : area_sum;                    
                }                    
                else if (transformation.NormalizeBy.EqualsIgnoreCase("count"))
                {
                    // results is re-enumerated here, so the count reflects the same filters as the
                    // sum.
                    result /= results.Count();
                }                   

                if (!string.Equals(transformation.Units, "", StringComparison.OrdinalIgnoreCase))
                {
                    result.Units = transformation.Units;
                }
                result = transformation.Multiplier != 1 ? result * transformation.Multiplier : result;
                new_results.Add(result);

                if (!string.Equals(transformation.Frequency, "", StringComparison.OrdinalIgnoreCase))
                {
                    AddHarmonized(new_results, result, transformation.Frequency, frequency);
                }
            }            
 
            Results.AddRange(new_results);
        }


        #endregion

        #region Other, single component/report_type processing

        /// <summary>
        /// Rewrites each selected set on its own for every frequency: it scales the set, renames it
        /// and optionally sets its units and adds a harmonised copy.
        /// </summary>
        private void ProcessOtherTransformation(Transform transformation)
        {
            List<ResultSet> new_results = new List<ResultSet>();
            foreach (Frequencies frequency in ((Frequencies[])Enum.GetValues(typeof(Frequencies))).Distinct().Reverse())
            {
                var results = FilterRawResults(transformation, frequency);
                if (!results.Any()) continue;
                
                foreach(ResultSet result in results)
                {                
                    // For "filtered" with a range the multiplier was already applied in FilterRawResults.
                    ResultSet new_result = transformation.CalculationType.EqualsIgnoreCase("filtered") && transformation.HasRange ? result : result * transformation.Multiplier ;
                    // A "*" in NewAreaName is replaced by the source component, e.g. "* Net" with
                    // "Zone1" gives "Zone1 Net". Without a "*", every set gets the same name.
                    new_result.SetComponent(transformation.NewAreaName.Replace("*", result.Component)).SetReportType(transformation.NewReportType);
                
                    if(!string.Equals(transformation.Units, "", StringComparison.OrdinalIgnoreCase))
                    {
                        new_result.Units = transformation.Units;
                    }
                    new_results.Add(new_result);

                    if (!string.Equals(transformation.Frequency, "", StringComparison.OrdinalIgnoreCase))
                    {
                        AddHarmonized(new_results, new_result, transformation.Frequency, frequency);
                    }
                }                
            }                        
            Results.AddRange(new_results);
        }

        /// <summary>
        /// Groups each set under the first key whose name it contains, case-insensitively, and
        /// leaves out sets that match no key. The keys are tried longest first, so with "Zone1" and
        /// "Zone10" the component "Zone10 Lights" goes to "Zone10". found_sets is shared state
        /// filled while the query runs, and ProcessBlockTransformation enumerates the returned
        /// query exactly once.
        /// </summary>
        static IEnumerable<IGrouping<string, ResultSet>> FilterByZoneOrBlock(IEnumerable<ResultSet> results, IEnumerable<string> blocks)
        {                                        
            // ToList fixes the length ordering once, rather than re-sorting on each pass of the
            // query.
            blocks = blocks.OrderByDescending(_ => _.Length).ToList();

            HashSet<ResultSet> found_sets = new HashSet<ResultSet>();

            return from zone in blocks
                   from result in (from r in results where !found_sets.Contains(r) && r.Component.IndexOf(zone, StringComparison.OrdinalIgnoreCase) >= 0 select r)
                   let added = found_sets.Add(result)
                   group result by zone;
        }

        /// <summary>
        /// Looks up the value of the longest dictionary key contained in name, or returns
        /// defaultMultiplier when no key is contained. Example: name "ZONE10 LIGHTS" with keys
        /// "ZONE1" and "ZONE10" returns the value for "ZONE10".
        /// </summary>
        static double GetMultiplier(string name, Dictionary<string, double> dict, double defaultMultiplier = 0)
        {
            string key = FindLargestKeyContained(name, dict.Keys);
            return key != null && dict.TryGetValue(key, out double value) ? value : defaultMultiplier;
        }

        /// <summary>
        /// Returns the longest value found inside name, case-insensitively, or null if none is
        /// found. Among equal lengths the first one found is kept, because only a strictly longer
        /// value replaces it.
        /// </summary>
        static string FindLargestKeyContained(string name, IEnumerable<string> values)
        {
            string largestKey = null;

            foreach(var value in values)
            {
                if(name.ContainsIgnoreCase(value))
                {
                    // Containment plus equal length means the two are equal ignoring case, and no
                    // longer value could be contained, so the search stops here.
                    if(name.Length == value.Length)
                    {
                        return value;
                    } 
                    else
                    {
                        // only store a new key if its length its's larger than the already stored.
                        if (largestKey == null || value.Length > largestKey.Length)
                        {
                            largestKey = value;
                        }
                    }                    
                }
            }
                        
            return largestKey;
        }

        /// <summary>
        /// Adds a copy of result converted from the frequency it was computed at to the coarser
        /// target named by frequency, compared case-insensitively, e.g. Hourly with "monthly"
        /// converts Hourly to Monthly. A target that is the same or finer, an unknown target name,
        /// or any other source frequency adds nothing.
        /// </summary>
        static void AddHarmonized(List<ResultSet> results, ResultSet result, string frequency, Frequencies old_frequency)
        {
            if (string.Equals(frequency, "", StringComparison.OrdinalIgnoreCase)) return;

            // RunPeriod has no coarser target, so nothing is added.
            if (old_frequency == Frequencies.RunPeriod)
            {
                return;
            }
            else if (old_frequency == Frequencies.Monthly &&  frequency.EqualsIgnoreCase("runperiod"))
            {
                Harmonized(results, result, Frequencies.Monthly, Frequencies.RunPeriod);
            }
            else if (old_frequency == Frequencies.Daily)
            {
                if(frequency.EqualsIgnoreCase("monthly"))
                {
                    Harmonized(results, result, Frequencies.Daily, Frequencies.Monthly);
                } 
                else if(frequency.EqualsIgnoreCase("runperiod"))
                {
                    Harmonized(results, result, Frequencies.Daily, Frequencies.RunPeriod);
                }
            }
            else if (old_frequency == Frequencies.Hourly)
            {
                if(frequency.EqualsIgnoreCase("daily"))
                {
                    Harmonized(results, result, Frequencies.Hourly, Frequencies.Daily);
                }
                else if(frequency.EqualsIgnoreCase("monthly"))
                {
                    Harmonized(results, result, Frequencies.Hourly, Frequencies.Monthly);
                }
                else if (frequency.EqualsIgnoreCase("runperiod"))
                {
                    Harmonized(results, result, Frequencies.Hourly, Frequencies.RunPeriod);
                }
            }
            else if(old_frequency == Frequencies.Timestep)
            {
                if(frequency.EqualsIgnoreCase("hourly"))
                {
                    Harmonized(results, result, Frequencies.Timestep, Frequencies.Hourly);
                }
                else if(frequency.EqualsIgnoreCase("daily"))
                {
                    Harmonized(results, result, Frequencies.Timestep, Frequencies.Daily);
                }
                else if(frequency.EqualsIgnoreCase("monthly"))
                {
                    Harmonized(results, result, Frequencies.Timestep, Frequencies.Monthly);
                }

                // This is a separate if, but the target string can equal only one name, so at most
                // one conversion happens.
                if (frequency.EqualsIgnoreCase("runperiod"))
                {
                    Harmonized(results, result, Frequencies.Timestep, Frequencies.RunPeriod);
                }                
            }
        }

        /// <summary>
        /// Appends result converted to new_freq. If the list already holds a set that
        /// EqualsComponentReport matches against result, the copy gets " (from " plus the old
        /// frequency and ")" appended to its component, e.g. "Zone1 (from Hourly)"; otherwise it is
        /// added as converted.
        /// </summary>
        static void Harmonized(List<ResultSet> results, ResultSet result, Frequencies old_freq, Frequencies new_freq)
        {
            if(!results.Any(_ => _.EqualsComponentReport(result)))
            {
                results.Add(result.ToFrequencyAuto(new_freq));
            }
            else
            {
                results.Add(result.ToFrequencyAuto(new_freq).SetComponent(result.Component + " (from " + old_freq.ToString() + ")"));
            }
        }       

        #endregion
    }
}
