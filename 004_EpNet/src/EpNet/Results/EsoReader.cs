/*
 * Reads one or more eso result files into ResultSet objects and writes results back out in the
 * same line-record format. AddEsoFile keeps the first seven lines as a header. It turns dictionary
 * lines into descriptor templates, then reads data lines: codes 1 to 5 move the current
 * environment and timestamp, and other known codes append one value to a ResultSet. Added results
 * live in named groups; the "new" group is the one Save writes and tallies. Save regenerates the
 * dictionary and replays a minute clock per environment to emit time records and values. Queries
 * filter Results, while enumeration covers every group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;

namespace EpNet.Results
{
    public class EsoReader : IEnumerable<ResultSet>
    {
        #region Public

        private static int Id_ = 1000000;

        /// <summary>
        /// Each read increments a counter shared by every instance and returns the new value, so
        /// the first read in a process gives 1000001 and the next 1000002.
        /// </summary>
        public static int Id
        {
            get { return ++Id_; }
        }

        /// <summary>
        /// Return or sets the environments in the result file
        /// </summary>
        public List<string> Environments { get; set; } = new List<string>();

        /// <summary>
        /// Descriptors of loaded sets plus those of results passed through NewResults; AddEsoFile
        /// replaces or extends it after each file.
        /// </summary>
        private List<ResultDescriptor> AllResultDescriptors_ { get; set; } = new List<ResultDescriptor>();
        /// <summary>
        /// Descriptors for the file being read, keyed by environmentOffset plus record code; reset
        /// at the start of every AddEsoFile.
        /// </summary>
        private Dictionary<int, ResultDescriptor> ResultDescriptors_ { get; set; } =
            new Dictionary<int, ResultDescriptor>();

        /// <summary>
        /// Number put in front of an environment name that is already in Environments. It is 0
        /// while the first file is read and set to 1 after it, so a repeated "RUN 1" in a second
        /// file becomes "1RUN 1" and the counter moves to 2.
        /// </summary>
        private int EnvironmentOffset { get; set; }
        /// <summary>
        /// ResultSets of the file being read, keyed the same way as ResultDescriptors_ and reset
        /// per file.
        /// </summary>
        private Dictionary<int, ResultSet> ResultSets { get; set; } = new Dictionary<int, ResultSet>();

        /// <summary>
        /// Per environment, how many time records of each frequency were met while reading; Save
        /// uses these tallies to decide which blocks to write.
        /// </summary>
        private Dictionary<string, FrequencyTally> envStats_;
        /// <summary>
        /// Per environment, how many added results of each frequency went through NewResults.
        /// </summary>
        private Dictionary<string, FrequencyTally> newEnvironmentStats_;
        /// <summary>
        /// The first seven lines of the most recently read file, written back unchanged at the top
        /// of every saved file.
        /// </summary>
        private List<string> headerLines;
        /// <summary>
        /// Dictionary definitions by record code, kept across files so a later file can use codes
        /// defined in an earlier one.
        /// </summary>
        private Dictionary<int, ResultDescriptor> resultDefinitions_ = new Dictionary<int, ResultDescriptor>();
        /// <summary>
        /// Lines queued by AddProcessor and handed to the processor whenever Save runs with any
        /// queued.
        /// </summary>
        private List<string> EsoProcessorLines = new List<string>();
        /// <summary>
        /// 0 before any daylight-saving flag is seen, 1 once DSTStart is set, 2 once DSTEnd is set;
        /// it is never reset, so only the first start and end across all files are recorded.
        /// </summary>
        private int dstState;
        /// <summary>
        /// True once a leading space has been put before the report type of each "new" result.
        /// </summary>
        private bool newResultsPrefixed;

        /// <summary>
        /// Named groups of added results, looked up without regard to case and seeded with the
        /// "new" group that NewResults and Save use.
        /// </summary>
        private Dictionary<string, List<ResultSet>> newResultsAll = new Dictionary<string, List<ResultSet>>(StringComparer.OrdinalIgnoreCase) {{"new",new List<ResultSet>() } };

        /// <summary>
        /// Appends to the named group, creating its list on first use; the result is not copied,
        /// tallied or null-checked.
        /// </summary>
        private void AllNewResults(string resultGroup, ResultSet result)
        {
            List<ResultSet> results;
            if (!newResultsAll.TryGetValue(resultGroup, out results))
            {
                results = new List<ResultSet>();
                newResultsAll[resultGroup] = results;
            }
            results.Add(result);
        }

        /// <summary>
        /// The results that have been read from the eso file.
        /// </summary>
        public List<ResultSet> OldResults { get; set; } = new List<ResultSet>();

        /// <summary>
        /// The new results.
        /// </summary>
        private List<ResultSet> newResults
        {
            // If the "new" key were missing, the empty list returned here is not stored, so
            // anything added to it would be lost.
            get
            {
                List<ResultSet> results;
                if (!newResultsAll.TryGetValue("new",out results))
                {
                    return new List<ResultSet>();
                }
                return results;
            }
        }

        /// <summary>
        /// Returns all results in both OldResults and NewResults. Often it is better to enumerate ResultSets with foreach.
        /// Using the expression - foreach (ResultSet results in segment.EsoReader) is more efficient.
        /// </summary>
        public IEnumerable<ResultSet> Results
        {
            // Only OldResults and the "new" group; other named groups are left out, unlike
            // AllResults and the enumerator.
            get { return OldResults.Concat(newResults); }
        }

        /// <summary>
        /// OldResults followed by every group's results, the "new" group included.
        /// </summary>
        public IEnumerable<ResultSet> AllResults
        {
            get
            {
                return OldResults.Concat(newResultsAll.Values.SelectMany(cp=>cp));
            }
        }

        /// <summary>
        /// The results read from the eso file assuming a single environment. All environments are overwritten on write. Defaults to false.
        /// </summary>
        public bool SingleEnvironment { get; set; } = false;

        /// <summary>
        /// The four fields after the environment name on the first environment record read, joined
        /// with commas and written after each environment name by Save.
        /// </summary>
        private string UnitDefinitions { get; set; } = "";

        /// <summary>
        /// Save(bool) overwrites this file, relative save paths are resolved against its folder,
        /// and RunEsoProcessor looks for in.idf beside it.
        /// </summary>
        private string EsoPath { get; set; } = "";
        #endregion

        #region Constructors

        /// <summary>
        /// Create an EsoReader from the specified path.
        /// </summary>
        /// <param name="eso">The path to an eso file.</param>
        public EsoReader(string eso)
        {
            // Both tally dictionaries must exist before AddEsoFile runs, because environment
            // records add entries to envStats_.
            EsoPath = eso;
            envStats_ = new Dictionary<string, FrequencyTally>();
            newEnvironmentStats_ = new Dictionary<string, FrequencyTally>();
            AddEsoFile(eso);
            // Set after the first file is read, so renaming of repeated environment names in later
            // files starts at 1.
            EnvironmentOffset = 1;
        }

        /// <summary>
        /// Create an EsoReader from the default path 'Users\[LocalUser]\AppData\Local\SyraTix\EnergyPlus\eplusout.eso'.
        /// </summary>
        public EsoReader() : this(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SyraTix\\EnergyPlus\\eplusout.eso")
        { }

        /// <summary>
        /// Create an EsoReader from multiple eso files.
        /// </summary>
        /// <param name="eso">An array of paths to eso files.</param>
        public EsoReader(params string[] eso) : this(eso[0])
        {
            // The chained constructor has already read eso[0], so eso must hold at least one path;
            // the rest are read in array order.
            for (int i = 1; i < eso.Length; i++)
            {
                AddEsoFile(eso[i]);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a collection of ResultSets.
        /// </summary>
        /// <param name="results">The collection of ResultSets to add.</param>
        public void Add(IEnumerable<ResultSet> results)
        {
            if (results == null)
            {
                return;
            }

            // ToList takes a snapshot first, so results may be a live view of this reader, such as
            // Results, without being changed by the adds during enumeration.
            foreach (var result in results.ToList())
            {
                this.Add(result);
            }
        }

        /// <summary>
        /// Add a collection of ResultSets.
        /// </summary>
        /// <param name="results">The collection of ResultSets to add.</param>
        public void Add(IEnumerable<ResultSet> results,string resultGroup)
        {
            if (results == null)
            {
                return;
            }

            // Same snapshot as above; each result goes into the named group only, with no copy and
            // no tally.
            foreach (var result in results.ToList())
            {
                this.Add(result, resultGroup);
            }
        }

        /// <summary>
        /// Add a ResultSet.
        /// </summary>
        /// <param name="result">The ResultSet to add.</param>
        public void Add(ResultSet result)
        {
            NewResults(result);
        }

        /// <summary>
        /// A group other than "new" is written by Save only when its name is passed to Save(path,
        /// names). Passing "new", in any case, appends straight to the saved list without the
        /// tallying done by NewResults.
        /// </summary>
        public void Add(ResultSet result,string resultGroup)
        {
            AllNewResults(resultGroup, result);
        }

        /// <summary>
        /// Null is ignored. A result whose descriptor Id equals a record code read from a file is
        /// replaced by a ResultSet built with the two-argument constructor before it is stored and
        /// tallied.
        /// </summary>
        private void NewResults(ResultSet result)
        {
            if (result == null)
            {
                return;
            }
            
            if (resultDefinitions_.ContainsKey(result.ResultDescriptor.Id))
            {
                result = new ResultSet(result, 1);
            }
            newResults.Add(result);

            // The environment and counts below belong to the result that was added, the copy
            // when one was made.
            if (SingleEnvironment)
            {
                // Needs at least one environment read from a file; every added result is moved to
                // the first one.
                result.ResultDescriptor.Environment = this.Environments[0];
            }

            AllResultDescriptors_.Add(result.ResultDescriptor);
            // One tally per environment, created on first use; Save reads it to decide which
            // frequency blocks to write.
            if (!newEnvironmentStats_.ContainsKey(result.ResultDescriptor.Environment))
            {
                newEnvironmentStats_.Add(result.ResultDescriptor.Environment, new FrequencyTally());
            }
            newEnvironmentStats_[result.ResultDescriptor.Environment].CountFrequency(result.Frequency);
        }

        /// <summary>
        /// Add ResultSets.
        /// </summary>
        /// <param name="results">The ResultSets to add.</param>
        public void Add(params ResultSet[] results)
        {
            // A null array is ignored; null entries reach NewResults, which skips them.
            if (results == null)
            {
                return;
            }
            
            foreach (ResultSet result in results)
            {
                this.Add(result);
            }
        }

        /// <summary>
        /// Returns the start of DST in this result file (if any).
        /// </summary>
        public DateTime? DSTStart { get; private set; }
        /// <summary>
        /// Returns the end of DST in this result file (if any).
        /// </summary>
        public DateTime? DSTEnd { get; private set; }
        #endregion

        #region Private

        #region Constructors

        /// <summary>
        /// Reading one file can be repeated to append more files. Environments, resultDefinitions_
        /// and the DST state carry over, while the per-file dictionaries start empty. Each
        /// environment record raises environmentOffset by 1000000, so code 7 in the first
        /// environment is stored under 1000007 and in the second under 2000007.
        /// </summary>
        public void AddEsoFile(string esoFilePath)
        {
            this.ResultDescriptors_ = new Dictionary<int, ResultDescriptor>();
            ResultSets = new Dictionary<int, ResultSet>();
            bool dataSection = false;
            // Every timestamp uses the fixed year 2002; only month, day, hour and minute come from
            // the file.
            DateTime startDate = new DateTime(2002, 1, 1);
            Frequencies frequency = Frequencies.Hourly;
            double timeStep = 0;
            string environment = "";
            
            char SEPARATOR = ',';

            int environmentOffset = 0;

            int count = 0;
            headerLines = new List<string>();
            foreach (var line in File.ReadLines(esoFilePath, Encoding.UTF8))
            {
                count++;
                // The first seven lines are kept as header text and are not parsed.
                if (count <= 7)
                {
                    headerLines.Add(line);
                    continue;
                }
                
                // Reading stops at this line, compared without regard to case; lines after it are
                // ignored.
                if (string.Equals(line, "End of Data", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                int recordCode = 0;
                int index = 0;
                int fieldStart = 0;
                // Parses the record code before the first comma. A line with no comma leaves recordCode
                // at 0.
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] == SEPARATOR)
                    {
                        // Text before the first comma that is not an integer makes int.Parse
                        // throw, which ends the read with an exception.
                        recordCode = int.Parse(line.Substring(fieldStart, i - fieldStart), CultureInfo.InvariantCulture);
                        fieldStart = i + 1;
                        break;
                    }
                }

                if (dataSection)
                {
                    // Codes 1 to 5 are environment and time records. A comma-less line, with code
                    // 0, also lands here and falls through to the default case. Code 6 is skipped,
                    // because definitions are only stored for codes above 6.
                    if (recordCode < 6)
                    {
                        // envParams[i] holds the i-th field after the code. The loop stops after
                        // seven separators, so envParams[8] gets the rest of the line, commas
                        // included. Fields the line lacks stay null.
                        index = 1;
                        string[] envParams = new string[9];
                        for (int i = fieldStart; i < line.Length; i++)
                        {
                            if (line[i] == SEPARATOR)
                            {
                                envParams[index] = line.Substring(fieldStart, i - fieldStart);
                                index += 1;
                                fieldStart = i + 1;
                                if (index > 7)
                                {
                                    break;
                                }
                            }
                        }
                        // For "2,1,3,15,0,5,0.00,15.00,Monday" this yields month 3 in [2], day 15
                        // in [3], DST flag 0 in [4], hour 5 in [5], minutes 0.00 and 15.00 in [6]
                        // and [7], and "Monday" in [8].
                        envParams[index] = line.Substring(fieldStart, line.Length - fieldStart);
                        
                        switch (recordCode)
                        {
                            case 1:
                                environment = envParams[1];
                                if (this.Environments.Count == 0)
                                {
                                    UnitDefinitions = string.Join(",", envParams[2], envParams[3], envParams[4], envParams[5]);
                                }
                                // A name already in Environments gets the numeric prefix, so
                                // envStats_.Add below does not meet a duplicate key.
                                if (this.Environments.Contains(environment))
                                {
                                    environment = EnvironmentOffset.ToString() + environment;
                                    EnvironmentOffset = EnvironmentOffset + 1;
                                }
                                this.Environments.Add(environment);
                                environmentOffset += 1000000;
                                envStats_.Add(environment, new FrequencyTally());
                                break;
                            case 2:
                                // The step is end minute minus start minute, so 0.00 to 15.00
                                // gives 15 and 0.00 to 60.00 gives 60.
                                double startMinute = double.Parse(envParams[6], CultureInfo.InvariantCulture);
                                timeStep = double.Parse(envParams[7], CultureInfo.InvariantCulture) - startMinute;
                                // The file's hour runs from 1 to 24 and is shifted down by one, so
                                // hour 24 becomes 23. The start minute is turned from "15.00" into
                                // 15.
                                startDate = new DateTime(2002,
                                        int.Parse(envParams[2], CultureInfo.InvariantCulture), // Month
                                        int.Parse(envParams[3], CultureInfo.InvariantCulture), // Day
                                        int.Parse(envParams[5], CultureInfo.InvariantCulture) - 1, // Hour
                                        int.Parse(double.Parse(envParams[6], CultureInfo.InvariantCulture).ToString(), CultureInfo.InvariantCulture), // Minute
                                        0
                                        );
                                // Only a single-character flag counts: the first '1' stamps
                                // DSTStart with this record's time, and the first '0' after that
                                // stamps DSTEnd.
                                if (dstState < 2)
                                {
                                    string dst = envParams[4].Trim();
                                    if (dst.Length == 1)
                                    {
                                        char dstV = dst[0];
                                        if (dstState == 0 && dstV == '1')
                                        {
                                            DSTStart = startDate;
                                            dstState = 1;
                                        }
                                        else if (dstState == 1 && dstV == '0')
                                        {
                                            DSTEnd = startDate;
                                            dstState = 2;
                                        }
                                    }
                                }
                                // A step under 60 minutes marks timestep data, for example 15; 60
                                // or more counts as hourly.
                                if (timeStep < 60)
                                {
                                    frequency = Frequencies.Timestep;
                                    envStats_[environment].TimestepCount += 1;
                                }
                                else
                                {
                                    frequency = Frequencies.Hourly;
                                    envStats_[environment].HourlyCount += 1;
                                }
                                break;
                            // Daily data starts at midnight of the given month and day; timeStep
                            // keeps its last value.
                            case 3:
                                startDate = new DateTime(2002,
                                    int.Parse(envParams[2], CultureInfo.InvariantCulture), // Month
                                    int.Parse(envParams[3], CultureInfo.InvariantCulture) //Day
                                );
                                frequency = Frequencies.Daily;
                                envStats_[environment].DailyCount += 1;
                                break;
                            // Monthly data starts on the first day of the month.
                            case 4:
                                startDate = new DateTime(2002,
                                    int.Parse(envParams[2], CultureInfo.InvariantCulture), // Month
                                    1//Day
                                );
                                frequency = Frequencies.Monthly;
                                envStats_[environment].MonthlyCount += 1;
                                break;
                            // Code 5, and any other code below 6, is counted as run-period data
                            // dated 1 January.
                            default:
                                frequency = Frequencies.RunPeriod;
                                startDate = new DateTime(2002, 1, 1);
                                envStats_[environment].RunPeriodCount += 1;
                                break;
                        }
                    }
                    else if (resultDefinitions_.ContainsKey(recordCode))
                    {
                        ResultSet resultSet;
                        // A set is created the first time a code appears in the current
                        // environment. Its StartTime, frequency and step are those of the time
                        // record it first appears under, and later values are appended.
                        if (!ResultSets.ContainsKey(environmentOffset + recordCode))
                        {
                            ResultDescriptor resultDescriptor = resultDefinitions_[recordCode].Clone("", "", "");
                            resultDescriptor.Environment = environment;
                            resultDescriptor.Id = recordCode;
                            resultDescriptor.StartTime = startDate;
                            resultDescriptor.Frequency = frequency;
                            resultDescriptor.TimeStep = timeStep;
                            this.ResultDescriptors_.Add(environmentOffset + recordCode, resultDescriptor);
                            resultSet = new ResultSet(resultDescriptor);
                            ResultSets.Add(environmentOffset + recordCode, resultSet);
                        }
                        else
                        {
                            resultSet = ResultSets[environmentOffset + recordCode];
                        }
                        // Only the first value after the code is stored; any further fields on the
                        // line are ignored. A line without another comma stores everything after
                        // the code.
                        bool done = false;
                        for (int i = fieldStart; i < line.Length; i++)
                        {
                            if (line[i] == SEPARATOR)
                            {
                                resultSet.Add(double.Parse(line.Substring(fieldStart, i - fieldStart), CultureInfo.InvariantCulture));
                                done = true;
                                break;
                            }
                        }
                        if (!done)
                        {
                            resultSet.Add(double.Parse(line.Substring(fieldStart, line.Length - fieldStart), CultureInfo.InvariantCulture));
                        }
                    }
                }
                else if (string.Equals(line, @"End of Data Dictionary", StringComparison.OrdinalIgnoreCase))
                {
                    dataSection = true;
                }
                else if (recordCode > 6)
                {
                    string definition = line.Split('!')[0];
                    string[] parts = definition.Split(',');
                    string code = parts[0];
                    string item = parts[2];
                    int lastComma = definition.LastIndexOf(',');
                    int leftSquare = definition.IndexOf('[');
                    string reportType = definition.Substring(lastComma + 1, leftSquare - lastComma - 1).Trim();
                    string unit;
                    // With only three fields, such as "8,1,Meter X [J] !Hourly", the item becomes
                    // the report type "Meter X". If the report type has exactly two '#'
                    // characters, the item becomes the text between them.
                    if (parts.Length == 3)
                    {
                        string[] reportTypeParts = reportType.Split('#');
                        if (reportTypeParts.Length == 3)
                        {
                            item = reportTypeParts[1];
                        }
                        else
                        {
                            item = reportType;
                        }
                    }

                    unit = definition.Substring(leftSquare+1, definition.IndexOf(']')-leftSquare-1);
                    int resultId = int.Parse(code.Trim(), CultureInfo.InvariantCulture);
                    // resultDefinitions_ is never reset between files, so a second file that
                    // repeats an id replaces its definition for the data that follows.
                    resultDefinitions_[resultId] = new ResultDescriptor(reportType.Trim(), item.Trim(), unit.Trim(), this);
                }
            }

            // Add results in order
            if (this.OldResults.Count == 0)
            {
                // With nothing read yet, both lists are rebuilt from this file; otherwise this
                // file's sets and descriptors are appended after the earlier ones.
                this.OldResults = new List<ResultSet>(this.ResultSets.Values);
                AllResultDescriptors_ = new List<ResultDescriptor>(this.ResultDescriptors_.Values);
            }
            else
            {
                OldResults.AddRange(this.ResultSets.Values);
                AllResultDescriptors_.AddRange(this.ResultDescriptors_.Values);
            }
            // TrimExcess is called on every loaded set's DataSet, those from earlier files
            // included.
            OldResults.ForEach(ers => ers.DataSet.TrimExcess());
            AllResultDescriptors_.TrimExcess();
            
        }
        #endregion

        #region Save

        /// <summary>
        /// Dumps the results into an esofile.
        /// </summary>
        /// <param name="newResultsOnly">Save the new results only, used to save memory when creataing large result files</param>
        public void Save(bool newResultsOnly=false)
        {
            // Overwrites the file this reader was created from, with the leading-space prefix on
            // new report types.
            Save(EsoPath, newResultsOnly, true);
            
        }

        /// <summary>
        /// Dumps specified results into a new eos.
        /// </summary>
        /// <param name="esoFilePath">The file path to the new eso.</param>
        /// <param name="resultName">The result name.</param>
        public void Save(string esoFilePath, params string[] resultName)
        {
            // Only groups named in resultName are moved into the "new" list before saving; the
            // "new" group is already there. Calling this twice adds those results again.
            foreach(var group in newResultsAll)
            {
                if (resultName.Contains(group.Key) && !string.Equals(group.Key, "new", StringComparison.OrdinalIgnoreCase))
                {
                    foreach(var result in group.Value)
                    {
                        NewResults(result);
                    }
                }
            }
            
            // Writes only the "new" list and removes any leading spaces an earlier sorted save
            // added.
            Save(esoFilePath, true, false);
        }

        /// <summary>
        /// Dumps the results into an esofile.
        /// </summary>
        /// <param name="esoFilePath">The file path of the output eso.</param>
        /// <param name="newResultsOnly">Save the new results only, used to save memory when creataing large result files</param>
        public void Save(string esoFilePath, bool newResultsOnly=false,bool sortNew=true)
        {
            // A relative path such as "out.eso" ends up in the folder of the file this reader was
            // made from.
            if (!Path.IsPathRooted(esoFilePath))
            {
                esoFilePath = Path.Combine(Path.GetDirectoryName(EsoPath), esoFilePath);
            }

            // Queued processor lines run first, before the lists of results to save are read
            // below.
            if (EsoProcessorLines.Count > 0)
            {
                RunEsoProcessor();
            }
            // The prefix is added once per reader to whatever is in the "new" list at that moment.
            // The flag is not cleared when the spaces are trimmed, so a later sorted save does not
            // add them again.
            if(newResultsPrefixed == false && sortNew)
            {
                newResultsPrefixed = true;
                foreach(var nr in this.newResults)
                {
                    nr.ReportType = " " + nr.ReportType;
                }
            }else if(newResultsPrefixed == true && !sortNew)
            {
                foreach (var nr in this.newResults)
                {
                    nr.ReportType = nr.ReportType.TrimStart();
                }
            }
            IEnumerable<ResultSet> resultsToSave;
            if (newResultsOnly)
            {
                resultsToSave = newResults;
            }
            else
            {
                resultsToSave = this.OldResults.Concat(newResults);
            }
            
            // With nothing to write, the method returns before the file is opened, so an existing
            // file is left as it was.
            if (resultsToSave.Count() == 0)
            {
                return;
            }

            Dictionary<string, FrequencyTally> environmentStats;
            
            // Tallies from reading and from adding are merged into a local dictionary. The sum for
            // a shared environment replaces the entry in the local dictionary only, and envStats_
            // keeps its own entry.
            if (!newResultsOnly)//Merge the new and old together
            {
                environmentStats = new Dictionary<string, FrequencyTally>();
                foreach (KeyValuePair<string, FrequencyTally> k in envStats_)
                {
                    environmentStats.Add(k.Key, k.Value);
                }
                foreach (KeyValuePair<string, FrequencyTally> k in newEnvironmentStats_)
                {
                    if (environmentStats.ContainsKey(k.Key))
                    {
                        environmentStats[k.Key] = environmentStats[k.Key] + k.Value;
                    }
                    else
                    {
                        environmentStats.Add(k.Key, k.Value);
                    }
                }
            }
            else
            {
                // With new results only, only the tallies of added results decide which blocks are
                // written.
                environmentStats = newEnvironmentStats_;
            }
            int recordsWritten = 0;
            TextWriter esoFile = new StreamWriter(esoFilePath, false, Encoding.UTF8);
            var startDates = new Dictionary<string, DateTime>();
            var endDates = new Dictionary<string, DateTime>();
            var dataStart = new Dictionary<string, DateTime>();
            var timeSteps = new Dictionary<string, double>();
            
            var timeStepResults = new Dictionary<string, List<ResultSet>>();
            var hourResults = new Dictionary<string, List<ResultSet>>();
            var dayResults = new Dictionary<string, List<ResultSet>>();
            var monthResults = new Dictionary<string, List<ResultSet>>();
            var runResults = new Dictionary<string, List<ResultSet>>();

            // An environment with no result to save is skipped here and later left out of the data
            // section entirely.
            foreach (string environment in Environments)
            {
                var rs = resultsToSave.FirstOrDefault(cp => string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase));
                if (rs == null)
                {
                    continue;
                }

                DateTime start = rs.ResultDescriptor.StartTime;
                startDates.Add(environment, start);

                var environmentResults = resultsToSave.Where(cp => string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase));
                ResultSet resultSet=null;
                // The end date comes from the first result at the finest frequency present, tried
                // from timestep to run period.
                foreach (var freq in new[] { Frequencies.Timestep, Frequencies.Hourly, Frequencies.Daily, Frequencies.Monthly, Frequencies.RunPeriod })
                {
                    resultSet = environmentResults.FirstOrDefault(cp => cp.Frequency == freq);
                    if (resultSet != null)
                    {
                        break;
                    }
                }
                
                endDates.Add(environment, resultSet.GetDateTimeIndex());

                dataStart.Add(environment, start);

                // The clock steps 60 minutes unless the environment has timestep results; then it
                // uses the step of the first one, for example 15.
                var defTimeStep = 60.0;
                if (environmentStats[environment].TimestepCount > 0)
                {
                    defTimeStep = resultsToSave.First(cp => string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase) && cp.Frequency == Frequencies.Timestep).ResultDescriptor.TimeStep;
                    timeStepResults.Add(environment, resultsToSave.Where(cp => cp.ResultDescriptor.Frequency == Frequencies.Timestep && string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase)).ToList());
                }

                // A per-frequency list is built only when its tally is positive, and the writing
                // loop below reads these dictionaries under the same tally checks.
                if (environmentStats[environment].HourlyCount > 0)
                {
                    hourResults.Add(environment, resultsToSave.Where(cp => cp.ResultDescriptor.Frequency == Frequencies.Hourly && string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase)).ToList());
                }

                if (environmentStats[environment].DailyCount > 0)
                {
                    dayResults.Add(environment, resultsToSave.Where(cp => cp.ResultDescriptor.Frequency == Frequencies.Daily && string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase)).ToList());
                }

                if (environmentStats[environment].MonthlyCount > 0)
                {
                    monthResults.Add(environment, resultsToSave.Where(cp => cp.ResultDescriptor.Frequency == Frequencies.Monthly && string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase)).ToList());
                }

                if (environmentStats[environment].RunPeriodCount > 0)
                {
                    runResults.Add(environment, resultsToSave.Where(cp => cp.ResultDescriptor.Frequency == Frequencies.RunPeriod && string.Equals(cp.ResultDescriptor.Environment, environment, StringComparison.OrdinalIgnoreCase)).ToList());
                }
                

                timeSteps.Add(environment, defTimeStep);
            }

            // These are declared outside the environment loop, so both carry their last values
            // into the next environment. Starting at 60 makes every hourly tick qualify when there
            // is no timestep data.
            var runMinutes = 60.0;
            var days = 1.0;

            // The header comes from the most recently read file.
            foreach(string l in headerLines)
            {
                esoFile.WriteLine(l);
            }

            // Each Id gets one dictionary line, written from the descriptor's text form, even when
            // several environments share that Id.
            var resultIDs = new List<int>();
            // Get the unique results
            foreach (ResultSet result in resultsToSave)
            {
                if (!resultIDs.Contains(result.ResultDescriptor.Id))
                {
                    esoFile.WriteLine(result.ResultDescriptor);
                }
                resultIDs.Add(result.ResultDescriptor.Id);
            }
            esoFile.WriteLine(@"End of Data Dictionary");
            // Create the header
            foreach (string environment in this.Environments)
            {
                // Only environments that had a result in the collection step are written.
                if (startDates.ContainsKey(environment))
                {
                    var endDate = endDates[environment];
                    var currentDate = dataStart[environment];
                    var startDate = startDates[environment];
                    
                    double defTimeStep = timeSteps[environment];

                    // Each environment block starts with its name followed by the unit text from
                    // the first file read.
                    esoFile.WriteLine("1," + environment + "," + UnitDefinitions);

                    int timeStepCount = 0;
                    int hourCount = 0;
                    int dayCount = 0;
                    int monthCount = 0;

                    // The clock runs from the start time up to, but not including, the end date,
                    // in steps of the environment's timestep. Each ResultSet is read by a counter
                    // that advances once per written block of its frequency.
                    for (; currentDate < endDate; currentDate = currentDate.AddMinutes(defTimeStep))
                    {
                        // Whole days since the start plus one, so 1 January 00:00 is day 1 and 2
                        // January 05:00 is day 2.
                        days = (currentDate - startDate).Days + 1;
                        if (environmentStats[environment].TimestepCount > 0)
                        {
                            // runMinutes marks the end of the step. With 15-minute steps, minute
                            // 45 gives 60, so the hourly block follows the fourth timestep block.
                            runMinutes = currentDate.Minute + defTimeStep;
                            esoFile.WriteLine("2," + days.ToString() + "," + currentDate.Month + "," + currentDate.Day + ", 0, " + (currentDate.Hour + 1) + ", " + currentDate.Minute + "," + runMinutes + "," + currentDate.DayOfWeek);

                            foreach (ResultSet result in timeStepResults[environment])
                            {
                                esoFile.WriteLine(result.ResultDescriptor.Id + "," + result[timeStepCount].ToString(CultureInfo.InvariantCulture));
                                recordsWritten++;
                            }
                            timeStepCount++;
                        }
                        // Hourly values are written when a step ends an hour; the hour is written
                        // one higher to undo the shift made while reading.
                        if (environmentStats[environment].HourlyCount > 0 && runMinutes == 60)
                        {
                            esoFile.WriteLine("2," + days.ToString() + ", " + currentDate.Month + "," + currentDate.Day + ", 0, " + (currentDate.Hour + 1) + ", 0.00,60.00," + currentDate.DayOfWeek);
                            foreach (ResultSet result in hourResults[environment])
                            {
                                esoFile.WriteLine(result.ResultDescriptor.Id + "," + result[hourCount].ToString(CultureInfo.InvariantCulture));
                                recordsWritten++;
                            }
                            hourCount++;
                        }
                        // Daily values are written after the last hour of a day, where the stored
                        // hour is 23.
                        if (environmentStats[environment].DailyCount > 0 && (currentDate.Hour + 1) == 24 && runMinutes == 60)
                        {
                            esoFile.WriteLine("3," + days.ToString() + ", " + currentDate.Month + "," + currentDate.Day + ", 0," + currentDate.DayOfWeek);
                            foreach (ResultSet result in dayResults[environment])
                            {
                                esoFile.WriteLine(result.ResultDescriptor.Id + "," + result[dayCount].ToString(CultureInfo.InvariantCulture));
                                recordsWritten++;
                            }
                            dayCount++;
                        }
                        if (environmentStats[environment].MonthlyCount > 0 && (currentDate.Hour + 1) == 24 && runMinutes == 60)
                        {
                            // The monthly block waits for the last hour of the month's last day,
                            // unless less than one hour remains before the end date. So a run
                            // ending mid-month still gets a monthly block; continue only skips
                            // this block, which is the last one in the tick.
                            if (currentDate.Day != DateTime.DaysInMonth(currentDate.Year, currentDate.Month))
                            {
                                if ((endDate - currentDate).TotalHours >= 1)
                                {
                                    continue;
                                }
                            }
                            esoFile.WriteLine("4," + days.ToString() + "," + currentDate.Month);
                            foreach (ResultSet result in monthResults[environment])
                            {
                                esoFile.WriteLine(result.ResultDescriptor.Id + "," + result[monthCount].ToString(CultureInfo.InvariantCulture));
                                recordsWritten++;
                            }
                            monthCount++;
                        }
                    }
                    // The run-period block comes after the clock loop, uses the day count of the
                    // last tick and writes each set's first value.
                    if (environmentStats[environment].RunPeriodCount > 0)
                    {
                        esoFile.WriteLine("5," + days.ToString());
                        foreach (ResultSet result in runResults[environment])
                        {
                            esoFile.WriteLine(result.ResultDescriptor.Id + "," + result[0].ToString(CultureInfo.InvariantCulture));
                            recordsWritten++;
                        }
                    }
                }
            }
            // The closing count covers value lines only; time and environment records are not
            // counted.
            esoFile.WriteLine("End of Data");
            esoFile.Write(" Number of Records Written=         " + recordsWritten);
            esoFile.Close();
        }

        #endregion

        #endregion

        #region Results

        /// <summary>
        /// Searches Results, old results plus the "new" group, and returns the first set Match
        /// accepts; result stays null when none does.
        /// </summary>
        public bool TryGet(string component, string reportType, out ResultSet result)
        {
            result = null;
            var found = Results.FirstOrDefault(cp => cp.Match(component, reportType));
            if (found != null)
            {
                result = found;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same search as above, with the frequency also passed to Match.
        /// </summary>
        public bool TryGet(string component, string reportType, Frequencies frequency, out ResultSet result)
        {
            result = null;
            var found = Results.FirstOrDefault(cp => cp.Match(component, reportType, frequency));
            if (found != null)
            {
                result = found;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first set in Results for which conditions is true; result is null otherwise.
        /// </summary>
        public bool TryGet(Func<ResultSet, bool> conditions, out ResultSet result)
        {
            result = null;
            var found = Results.FirstOrDefault(cp => conditions(cp));
            if (found != null)
            {
                result = found;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns ResultSets that match the specified patterns. Using '|' at the start of a pattern will match any condition, using '!' at the start of a pattern will exclude the result.
        /// </summary>
        /// <param name="patterns">The search patterns.</param>
        /// <returns>ResultSets matching the specified criteria</returns>
        public IEnumerable<ResultSet> this[params string[] patterns]
        {
            get
            {
                // Special case - no patterns, or a single pattern with no operators or wildcards will return all results, or a result case-insensitively
                if (patterns == null || patterns.Length == 0)
                {
                    return Results;
                }

                // One pattern with no '*' and no leading '!' or '|' is compared only against
                // ReportType. Every other case goes through the sets below.
                if (patterns.Length == 1 && patterns[0].IndexOf("*", StringComparison.OrdinalIgnoreCase) < 0 && !patterns[0].StartsWith("!", StringComparison.OrdinalIgnoreCase) && !patterns[0].StartsWith("|", StringComparison.OrdinalIgnoreCase))
                {
                    return Results.Where(cp => cp.ReportType.Equals(patterns[0], StringComparison.OrdinalIgnoreCase));
                }
                // Match items exactly
                HashSet<string> include = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                HashSet<string> anyMatch = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                HashSet<string> exclude = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Contain a wildcard
                List<Regex> includeWildCard = new List<Regex>();
                List<Regex> excludeWildCard = new List<Regex>();
                List<Regex> anyMatchWildCard = new List<Regex>();

                // Process the patterns
                foreach (string pattern in patterns)
                {
                    // Blank patterns, and a lone "!" or "|", are skipped.
                    if (string.IsNullOrWhiteSpace(pattern))
                    {
                        continue;
                    }

                    bool isExclusion = pattern.StartsWith("!", StringComparison.OrdinalIgnoreCase);
                    bool isAny = pattern.StartsWith("|", StringComparison.OrdinalIgnoreCase);
                    if ((isExclusion || isAny) && pattern.Length == 1)
                    {
                        continue;
                    }

                    string processedPattern = pattern;

                    if (isExclusion || isAny)
                    {
                        processedPattern = pattern.Substring(1);
                    }

                    // With patterns "Zone*", "*Temperature" and "!Zone Mean Temperature", every
                    // include wildcard must match and the exact exclusion wins. So "Zone Air
                    // Temperature" is kept while "Zone Mean Temperature" is dropped.
                    if (processedPattern.IndexOf("*", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Regex match = GetPattern(processedPattern);
                        if (isExclusion)
                        {
                            excludeWildCard.Add(match);
                        }
                        else if (isAny)
                        {
                            anyMatchWildCard.Add(match);
                        }
                        else
                        {
                            includeWildCard.Add(match);
                        }
                    }
                    else
                    {
                        if (isExclusion)
                        {
                            exclude.Add(processedPattern);
                        }
                        else if (isAny)
                        {
                            anyMatch.Add(processedPattern);
                        }
                        else
                        {
                            include.Add(processedPattern);
                        }   
                    }
                }

                // The pre-calculated filter
                return Results.Where(r => MatchItem(r.ReportType, include, exclude, anyMatch, includeWildCard, excludeWildCard, anyMatchWildCard));
            }
        }

        /// <summary>
        /// Escaping turns "*" into "\*", which is then replaced by ".*", so "Zone*" becomes
        /// "^Zone.*$" and matches without regard to case.
        /// </summary>
        private static Regex GetPattern(string pattern)
        {
            return new Regex(
                "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled
            );
        }
        
        /// <summary>
        /// Exclusions are checked first; with no include or any-match filters left, every remaining
        /// report type passes.
        /// </summary>
        private static bool MatchItem(string reportType, HashSet<string> include, HashSet<string> exclude,HashSet<string> anyMatch, List<Regex> includeWc, List<Regex> excludeWc,List<Regex> anyMatchWc)
        {
            // Exclusion overrides everything
            if (exclude.Contains(reportType))
            {
                return false;
            }

            if (excludeWc.Any(cp => cp.IsMatch(reportType)))
            {
                return false;
            }

            // Short-circuit if no inclusion filters, result is valid
            bool hasIncludeFilters = include.Count > 0 || includeWc.Count > 0;
            bool hasAnyFilters = anyMatch.Count > 0 || anyMatchWc.Count > 0;

            if (!hasIncludeFilters && !hasAnyFilters)
            {
                return true;
            }

            // An exact include passes if the report type equals any listed name, but every include
            // wildcard must match, and both kinds must pass when both are given.
            bool includeResult = true;

            // Test exact match
            if (hasIncludeFilters)
            {
                if (include.Count > 0 && !include.Contains(reportType))
                {
                    includeResult = false;
                }

                // Text wildcard match
                if (includeWc.Count > 0 && !includeWc.All(r => r.IsMatch(reportType)))
                {
                    includeResult = false;
                }
            }

            // An any-match passes on one exact name or one wildcard match.
            bool anyMatchResult = false;

            if (hasAnyFilters)
            {
                // Test exact match
                if (anyMatch.Count > 0 && anyMatch.Contains(reportType))
                {
                    anyMatchResult = true;
                }

                // Text wildcard match
                if (!anyMatchResult && anyMatchWc.Count > 0 && anyMatchWc.Any(r => r.IsMatch(reportType)))
                {
                    anyMatchResult = true;
                }
            }

            // Return false if all work is done and we don't have a valid result
            if (hasIncludeFilters && !hasAnyFilters)
            {
                return includeResult;
            }

            // When both kinds of filter exist, passing either one is enough.
            if (!hasIncludeFilters & hasAnyFilters)
            {
                return anyMatchResult;
            }

            // We have both any and include so we combine them
            return includeResult || anyMatchResult;
        }

        /// <summary>
        /// Returns ResultSets that match the specified filter.
        /// </summary>
        /// <param name="filter">The filter to apply to the ResultSets.</param>
        public IEnumerable<ResultSet> this[Func<string, bool> filter]
        {
            get
            {
                // Tests the filter against Component, not ReportType.
                return Results.Where(cp => filter(cp.Component));
            }
        }

        /// <summary>
        /// Returns ResultSets that match the specified filter.
        /// </summary>
        /// <param name="filter">The filter to apply to the ResultSets.</param>
        public IEnumerable<ResultSet> this[Func<ResultSet, bool> filter]
        {
            get
            {
                return Results.Where(cp => filter(cp));
            }
        }

        /// <summary>
        /// Returns all ResultSets that match the specified component or report type.
        /// </summary>
        /// <param name="componentOrreportType">The component or report type of the desired results.</param>
        /// <returns>All ResultSets that match the specified component or report type.</returns>
        public IEnumerable<ResultSet> Get(string componentOrreportType)
        {
            // Matches on either ReportType or Component, without regard to case, within Results
            // only.
            return Results.Where(cp => string.Equals(cp.ReportType, componentOrreportType, StringComparison.OrdinalIgnoreCase) || string.Equals(cp.Component, componentOrreportType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns all ResultSets that match the specified component or report type and frequency.
        /// </summary>
        /// <param name="componentOrreportType">The component or report type of the desired results.</param>
        /// <param name="frequency">The desired frequency.</param>
        /// <returns>All ResultSets that match the specified component or report type and frequency.</returns>
        public IEnumerable<ResultSet> Get(string componentOrreportType, Frequencies frequency)
        {
            return Results.Where(cp => cp.Frequency == frequency && (string.Equals(cp.ReportType, componentOrreportType, StringComparison.OrdinalIgnoreCase) || string.Equals(cp.Component, componentOrreportType, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns all ResultSets that match the specified conditions.
        /// </summary>
        /// <param name="conditions">The conditions the ResultSets should adhere to.</param>
        /// <returns>ResultSets that matches all the specified conditions.</returns>
        public IEnumerable<ResultSet> Get(Func<ResultSet, bool> conditions)
        {
            return Results.Where(cp => conditions(cp));
        }

        /// <summary>
        /// Returns all results in the specified newResults group
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public IEnumerable<ResultSet> GetGroup(string groupName)
        {
            // Group names are compared without regard to case. The stored list itself is returned,
            // so changes to it change the group; an unknown name gives a fresh empty list.
            if (!this.newResultsAll.ContainsKey(groupName))
            {
                return new List<ResultSet>();
            }
            return this.newResultsAll[groupName];
        }
        /// <summary>
        /// Returns the result that matches the specified search criteria or null if no result is found.
        /// </summary>
        /// <param name="component">The component name.</param>
        /// <param name="reportType">The report type name.</param>
        /// <param name="frequency">The required frequency.</param>
        /// <returns>The result that matches the specified search criteria or null if no result is found.</returns>
        public ResultSet First(string component, string reportType, Frequencies frequency)
        {
            // Returns null when no set in Results matches.
            return Results.FirstOrDefault(cp => cp.Match(component, reportType, frequency));
        }
        #endregion

        #region Misc

        /// <summary>
        /// Converts in place every result in every group whose Units equal "J", in any case;
        /// results with null Units are skipped. The reader itself is returned so calls can be
        /// chained.
        /// </summary>
        public EsoReader ConvertToKwh()
        {
            if (AllResults == null)
            {
                return this;
            }

            foreach (var result in AllResults)
            {
                if (result.Units?.Equals("J", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    result.ToKWhInPlace();
                }
            }
            return this;
        }

        #endregion Misc

        #region EsoProcessor

        [EqualityMember]
        public void AddProcessor(string line)
        {
            // Queued lines are run by the next Save, before anything is written.
            EsoProcessorLines.Add(line);
        }

        [EqualityMember]
        private void RunEsoProcessor()
        {
            // Runs only when in.idf sits in the same folder as the source file; otherwise the
            // queued lines are not processed.
            string idf = Path.Combine(Path.GetDirectoryName(EsoPath), "in.idf");
            if (!File.Exists(idf))
            {
                return;
            }

            // The processor receives this reader and the parsed in.idf together with the queued
            // lines.
            IdfReader ir = new IdfReader(idf);
            EsoProcessor.Processor p = new EsoProcessor.Processor(this, ir);
            p.ProcessLines(EsoProcessorLines);
        }

        #endregion

        #region IEnumerable<ResultSet> Members

        [EqualityMember]
        public IEnumerator<ResultSet> GetEnumerator()
        {
            // Enumeration covers AllResults, so named groups appear here though Results and the
            // indexers leave them out.
            return AllResults.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return AllResults.GetEnumerator();
        }

        #endregion
    }
}
