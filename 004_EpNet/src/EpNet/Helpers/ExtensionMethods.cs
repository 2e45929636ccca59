/*
 * Extension methods over IdfReader and IdfObject that read and rewrite an EnergyPlus input model.
 * They invert and deduplicate schedule chains, export a schedule-viewing copy of the model, map
 * air loops to zones, and derive thermal resistance, areas, orientation and outdoor-air flow from
 * object fields. Nearly every value is read by a fixed field index on an IdfObject, or found by a
 * case-insensitive class or name lookup through the owning IdfReader. Surface queries such as
 * area, width, azimuth and tilt build on CreateGeometry, so they share its vertex field offsets.
 * The schedule routines change the reader they are given, while resistance lookups may first
 * consult a process-wide construction cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using EpNet;
using EpNet.GeometryHelpers;

namespace EpNet.Helpers
{
    /// <summary>
    /// The only state held here is the pair of static construction-cache fields further down, and
    /// every caller in the process shares them.
    /// </summary>
    public static class ExtensionMethods
    {
        #region Schedules

        /// <summary>
        /// Creates an inverse schedule from idfSchedule. The idfObject should be either a
        /// Schedule:Compact or Schedule:Year. The new IdfObject will be added to the
        /// original idfReader
        /// </summary>
        /// <param name="idfSchedule"></param>
        public static void InvertSchedule(this IdfObject idfSchedule, string newName = "")
        {
            //If it is Schedule:Compact
            if (string.Equals(idfSchedule.IdfClass, "Schedule:Compact", StringComparison.OrdinalIgnoreCase))
            {
                // A class other than these two fails both tests, and the method returns without
                // adding anything.
                InvertScheduleCompact(idfSchedule, newName);
            }

            //If it is Schedule:Year
            if (string.Equals(idfSchedule.IdfClass, "Schedule:Year", StringComparison.OrdinalIgnoreCase))
            {
                InvertScheduleYear(idfSchedule, newName);
            }
        }

        /// <summary>
        /// Builds the inverted copy of a Schedule:Compact in one pass over its fields, then names
        /// it and adds it to the reader the source belongs to.
        /// </summary>
        private static void InvertScheduleCompact(IdfObject schedule, string newName = "")
        {
            // Work happens on a clone, so the source schedule keeps its values and name.
            var invertSchedule = schedule.Clone();
            for (int i = 0; i < invertSchedule.Count; i++)
            {
                // A field starting with Until marks a time boundary, and the next field holds that
                // period's value. Any nonzero value becomes 0 and zero becomes 1. A fraction
                // therefore collapses to 0: "Until: 18:00, 0.7" becomes "Until: 18:00, 0", not
                // 0.3.
                if (invertSchedule[i].StartsWith("Until"))
                {
                    if (invertSchedule[i + 1].Number != 0)
                    {
                        invertSchedule[i + 1].Value = "0";
                    }
                    else
                    {
                        invertSchedule[i + 1].Value = "1";
                    }
                }
            }
            // When no new name is passed, the default applies and "_Inverted" is appended. For
            // example, "Occupancy" becomes "Occupancy_Inverted".
            if (!string.Equals(newName, "", StringComparison.OrdinalIgnoreCase))
            {
                invertSchedule[0].Value = newName;
            }
            else
            {
                invertSchedule[0].Value += "_Inverted";
            }
            // The inverted copy joins the same reader as the source, so both names must stay
            // distinct there.
            schedule.IdfReader.Add(invertSchedule);
        }

        /// <summary>
        /// Inverts a Schedule:Year down its whole reference chain. It clones the year, then every
        /// Schedule:Week:Daily that the year names, then every day schedule those weeks name. It
        /// flips the day values, suffixes each reference with "_Inverted", and adds every clone to
        /// the reader.
        /// </summary>
        private static void InvertScheduleYear(IdfObject schedule, string newName)
        {
            IdfReader idfReader = schedule.IdfReader;

            //Create inverted schedule
            var invertSchedule = schedule.Clone();
            // The week list is taken once, before any inverted weeks are added, so lookups by name
            // find only the original weeks.
            var weekDailiesList = idfReader["Schedule:Week:Daily"];
            // These two sets are local to one call. They make each week and each day be cloned
            // only once while the year is being walked, however often it is referenced.
            var invertedWeekDailies = new HashSet<string>();
            var invertedDay = new HashSet<string>();

            // Only the top-level clone takes newName. Cloned weeks and days always get the
            // "_Inverted" suffix, which is what the renamed references below point to.
            if (!string.Equals(newName, "", StringComparison.OrdinalIgnoreCase))
            {
                invertSchedule[0].Value = newName;
            }
            else
            {
                invertSchedule[0].Value += "_Inverted";
            }
            idfReader.Add(invertSchedule);

            //Go through all weekdaily schedules in the 'Schedule:Year'
            for (int i = 2; i < invertSchedule.Count; i += 5)
            {
                // Starting at index 2 and stepping by 5 visits one name field per group of five
                // fields. For example, a year with two groups reads the names at indexes 2 and 7.
                var scheduleName = invertSchedule[i].Value;
                //if it is a new weekDaily
                if (invertedWeekDailies.Add(scheduleName))
                {
                    // The reference in the cloned year is renamed to the inverted week's name,
                    // whether the week is new here or already handled.
                    invertSchedule[i].Value = invertSchedule[i].Value + "_Inverted";

                    //Create the inverted weekDaily
                    var originalWeekDaily = weekDailiesList.GetByName(scheduleName);
                    // The clone gets the same suffix that was just written into the year, so the
                    // reference resolves to it.
                    var invertedWeekDaily = originalWeekDaily.Clone();
                    invertedWeekDaily[0].Value = invertedWeekDaily[0].Value + "_Inverted";
                    idfReader.Add(invertedWeekDaily);

                    //Go through all Days in the 'Schedule:Week:Daily'
                    for (int j = 1; j < invertedWeekDaily.Count; j++)
                    {
                        // Index 0 is the week's own name, so every later field is treated as a
                        // reference to a day schedule.
                        var dayName = invertedWeekDaily[j].Value;
                        //if it is a new day
                        if (invertedDay.Add(dayName))
                        {
                            // The first time a day name appears, the reference is renamed and an
                            // inverted copy of that day is created below. Later appearances only
                            // get renamed.
                            invertedWeekDaily[j].Value = invertedWeekDaily[j].Value + "_Inverted";

                            //Create the inverted Day

                            var originalDay = idfReader["Schedule:Day:Hourly"].GetByName(dayName);
                            // A day schedule is looked up in Schedule:Day:Hourly first, then
                            // Schedule:Day:List, then Schedule:Day:Interval. The first class
                            // holding that name wins.
                            if (originalDay == null)
                            {
                                originalDay = idfReader["Schedule:Day:List"].GetByName(dayName);
                                if (originalDay == null)
                                {
                                    originalDay = idfReader["Schedule:Day:Interval"].GetByName(dayName);
                                }
                            }

                            // Cloning keeps the original day intact, because non-inverted weeks
                            // may still reference it.
                            var invertedDayIdfObject = originalDay.Clone();
                            invertedDayIdfObject[0].Value = invertedDayIdfObject[0].Value + "_Inverted";

                            //Different treatment depending on class
                            if (string.Equals(invertedDayIdfObject.IdfClass, "Schedule:Day:Hourly", StringComparison.OrdinalIgnoreCase))
                            {
                                // For Hourly days, values start after the name and type-limit
                                // fields, so every field from index 2 on is flipped: nonzero
                                // becomes 0 and zero becomes 1.
                                for (int k = 2; k < invertedDayIdfObject.Count; k++)
                                {
                                    if (invertedDayIdfObject[k].Number != 0)
                                    {
                                        invertedDayIdfObject[k].Value = "0";
                                    }
                                    else
                                    {
                                        invertedDayIdfObject[k].Value = "1";
                                    }
                                }
                            }
                            else if (string.Equals(invertedDayIdfObject.IdfClass, "Schedule:Day:List", StringComparison.OrdinalIgnoreCase))
                            {
                                // For List days, the first four fields are settings, so flipping
                                // starts at index 4 and covers every remaining value.
                                for (int k = 4; k < invertedDayIdfObject.Count; k++)
                                {
                                    if (invertedDayIdfObject[k].Number != 0)
                                    {
                                        invertedDayIdfObject[k].Value = "0";
                                    }
                                    else
                                    {
                                        invertedDayIdfObject[k].Value = "1";
                                    }
                                }
                            }
                            else if (string.Equals(invertedDayIdfObject.IdfClass, "Schedule:Day:Interval", StringComparison.OrdinalIgnoreCase))
                            {
                                // For Interval days, the fields alternate time and value from
                                // index 3 on. Stepping by 2 from index 4 flips only the value in
                                // each pair and leaves the times untouched.
                                for (int k = 4; k < invertedDayIdfObject.Count; k += 2)
                                {
                                    if (invertedDayIdfObject[k].Number != 0)
                                    {
                                        invertedDayIdfObject[k].Value = "0";
                                    }
                                    else
                                    {
                                        invertedDayIdfObject[k].Value = "1";
                                    }
                                }
                            }

                            // The inverted day is added only on a day's first appearance, so
                            // repeated references share one copy.
                            idfReader.Add(invertedDayIdfObject);
                        }
                        else
                        {
                            // The day was already inverted earlier in this call, so only the
                            // reference is renamed to point at that existing copy.
                            invertedWeekDaily[j].Value = invertedWeekDaily[j].Value + "_Inverted";
                        }
                    }
                }
                else
                {
                    // The week was already handled earlier in this call, so only this further
                    // reference in the year is renamed.
                    invertSchedule[i].Value = invertSchedule[i].Value + "_Inverted";
                }
            }
        }

        #endregion Schedules

        /// <summary>
        /// Maps each AirLoopHVAC name to the names of the zones it serves. It follows loop field 7
        /// to a matching AirLoopHVAC:ReturnPath, then to the plenum or mixer that path lists, then
        /// to that component's node names. Finally it maps each node to the zone whose
        /// ZoneHVAC:EquipmentConnections lists it. A loop without a matching return path is left
        /// out of the result.
        /// </summary>
        public static Dictionary<string, List<string>> GetAirloopZones(this IdfReader idf)
        {
            var airloops = idf["AirLoopHVAC"];
            var returnPaths = idf["AirLoopHVAC:ReturnPath"];

            var result = new Dictionary<string, List<string>>();
            foreach (var airloop in airloops)
            {
                //Find "nodes" for airloop to get zones
                var nodeName = airloop[7].Value;
                // A return path belongs to a loop when the path's field 1 equals the loop's field
                // 7, compared case-insensitively.
                var returnPath = returnPaths.FirstOrDefault(a => string.Equals(a[1].Value, nodeName, StringComparison.OrdinalIgnoreCase));
                if (returnPath != null)
                {
                    for (int i = 0; i < returnPath.Count; i++)
                    {
                        // The return path lists each component as a class name followed by the
                        // object name, so field i + 1 is the name looked up in that class.
                        if (string.Equals(returnPath[i].Value, "AirLoopHVAC:ReturnPlenum", StringComparison.OrdinalIgnoreCase))
                        {
                            var returnPlenum = idf["AirLoopHVAC:ReturnPlenum"].GetByName(returnPath[i + 1].Value);
                            // For a ReturnPlenum, every field from index 5 on is collected as a
                            // node name.
                            result.Add(airloop.Name, returnPlenum.Fields.Skip(5).Select(a => a.Value).ToList());
                        }
                        else if (returnPath[i] == "AirLoopHVAC:ZoneMixer")
                        {
                            var mixer = idf["AirLoopHVAC:ZoneMixer"].GetByName(returnPath[i + 1].Value);
                            // For a ZoneMixer, every field from index 2 on is collected as a node
                            // name.
                            result.Add(airloop.Name, mixer.Fields.Skip(2).Select(a => a.Value).ToList());
                        }
                    }
                }
            }

            // The second pass turns node names into zone names. Each node must match field 5 of
            // some equipment connection, or First throws InvalidOperationException.
            var zoneEquipmentConnections = idf["ZoneHVAC:EquipmentConnections"];
            var zoneResult = new Dictionary<string, List<string>>();
            foreach (var airLoop in result)
            {
                var zones = new List<string>();
                foreach (var returnNode in airLoop.Value)
                {
                    zones.Add(zoneEquipmentConnections.First(a => string.Equals(a[5].Value, returnNode, StringComparison.OrdinalIgnoreCase))[0].Value);
                }
                zoneResult.Add(airLoop.Key, zones);
            }

            // The result keeps the loop order of the first pass. Each zone list follows the node
            // order of its plenum or mixer.
            return zoneResult;
        }

        /// <summary>
        /// The whole loop-to-zone map is rebuilt on every call. The first loop listing the zone,
        /// compared case-insensitively, is returned, and String.Empty is returned when no loop
        /// serves it.
        /// </summary>
        public static string GetZoneAirLoop(this IdfReader idf, string zone)
        {
            var airloopZones = idf.GetAirloopZones();
            foreach (var airLoop in airloopZones)
            {
                foreach (var z in airLoop.Value)
                {
                    if (string.Equals(z, zone, StringComparison.OrdinalIgnoreCase))
                    {
                        return airLoop.Key;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Removes duplicate schedule objects class by class, rewiring references from each removed
        /// object to the copy it matched. The last two passes also erase schedule objects nothing
        /// references.
        /// </summary>
        public static void CleanSchedules(this IdfReader idf)
        {
            //Delete duplicate schedules
            CleanOfDuplicates(idf, "Schedule:Day:Hourly");
            // Day classes run before weeks, and weeks before years. A week whose day references
            // were just merged can then match another week in its own pass, and the same holds for
            // years after weeks.
            CleanOfDuplicates(idf, "Schedule:Day:Interval");
            CleanOfDuplicates(idf, "Schedule:Day:List");
            CleanOfDuplicates(idf, "Schedule:Week:Daily");
            CleanOfDuplicates(idf, "Schedule:Year");
            CleanOfDuplicates(idf, "Schedule:Compact");
        }

        /// <summary>
        /// Deduplicates one schedule class. The first loop removes later copies and records old
        /// name to kept name. The class then decides which parents get their references rewritten:
        /// weeks for day classes, years for weeks, and for Year and Compact every schedule-like
        /// field in the model, followed by deletion of unreferenced objects.
        /// </summary>
        private static void CleanOfDuplicates(IdfReader idf, string theClass)
        {
            var schedules = idf[theClass];

            var duplicatesDictionary = new Dictionary<string, string>();
            // The upper bound i is fixed at the starting last index. Each object from the end down
            // to index 1 is compared with every object before it. Removing at i - j shifts only
            // later positions, so the earlier candidates keep their indexes. For example, with A,
            // B, A' the loop finds that A' equals A, removes it, and records A' → A.
            for (int i = schedules.Count - 1, j = 0; j < i; j++)
            {
                var original = schedules[i - j];
                for (int k = 0; k < i - j; k++)
                {
                    if (original.EqualsParameters(schedules[k]))
                    {
                        // The map goes from the removed object's name to the name of the earlier
                        // copy that survives. A later rename pass rewrites references with it.
                        duplicatesDictionary.Add(original[0].Value, schedules[k][0].Value);
                        schedules.RemoveAt(i - j);
                        break;
                    }
                }
            }

            // Merged day schedules are referenced only from Schedule:Week:Daily fields, so every
            // field of every week is checked against the map.
            if (string.Equals(theClass, "Schedule:Day:Hourly", StringComparison.OrdinalIgnoreCase) || string.Equals(theClass, "Schedule:Day:Interval", StringComparison.OrdinalIgnoreCase) || string.Equals(theClass, "Schedule:Day:List", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var parent in idf["Schedule:Week:Daily"])
                {
                    foreach (var field in parent)
                    {
                        if (duplicatesDictionary.ContainsKey(field.Value))
                        {
                            field.Value = duplicatesDictionary[field.Value];
                        }
                    }
                }
            }
            else if (string.Equals(theClass, "Schedule:Week:Daily", StringComparison.OrdinalIgnoreCase))
            {
                // Merged weeks are referenced from Schedule:Year fields, so those are rewritten
                // the same way.
                foreach (var parent in idf[@"Schedule:Year"])
                {
                    foreach (var field in parent)
                    {
                        if (duplicatesDictionary.ContainsKey(field.Value))
                        {
                            field.Value = duplicatesDictionary[field.Value];
                        }
                    }
                }
            }
            else //Schedule:Compact
            {
                // This branch handles Schedule:Year and Schedule:Compact. It first scans every
                // field of every object in the model to rename references and to collect every
                // name used as a schedule reference.
                var used = new HashSet<string>();
                var weekDaysUsed = new HashSet<string>();
                var dayTypesUsed = new HashSet<string>();
                var toErase = new HashSet<IdfObject>();

                foreach (var idfObject in idf)
                {
                    for (var i = 0; i < idfObject.Count; i++)
                    {
                        var fieldValue = idfObject[i].Value;

                        // A field counts as a schedule reference when its IDD comment contains
                        // "sch" in any case. That is how references on non-schedule objects are
                        // found without a class list.
                        if (idf.Idd.GetFieldComment(idfObject.IdfClass, i).IndexOf("sch", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (duplicatesDictionary.ContainsKey(fieldValue))
                            {
                                var name = duplicatesDictionary[fieldValue];
                                idfObject[i].Value = name;
                                used.Add(name);
                            }
                            else
                            {
                                used.Add(fieldValue);
                            }
                        }
                    }
                }

                // For years, usage is traced down the chain. Unused years are erased, and the
                // weeks named by kept years, then the days named by kept weeks, are collected.
                // Weeks and days outside those sets are erased as well.
                if (string.Equals(theClass, "Schedule:Year", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var year in idf[@"Schedule:Year"])
                    {
                        if (!used.Contains(year[0].Value))
                        {
                            toErase.Add(year);
                        }
                        else
                        {
                            // Every field of a kept year is added, including its name and non-name
                            // values. Only membership by week name matters in the test that
                            // follows.
                            foreach (var weekDayRef in year.Fields.Select(a => a.Value))
                            {
                                weekDaysUsed.Add(weekDayRef);
                            }
                        }
                    }

                    foreach (var week in idf[@"Schedule:Week:Daily"])
                    {
                        if (!weekDaysUsed.Contains(week[0].Value))
                        {
                            toErase.Add(week);
                        }
                        else
                        {
                            foreach (var dayRef in week.Fields.Select(a => a.Value))
                            {
                                dayTypesUsed.Add(dayRef);
                            }
                        }
                    }

                    foreach (var day in idf[@"Schedule:Day:Hourly"])
                    {
                        if (!dayTypesUsed.Contains(day[0].Value))
                        {
                            toErase.Add(day);
                        }
                    }
                    foreach (var day in idf[@"Schedule:Day:Interval"])
                    {
                        if (!dayTypesUsed.Contains(day[0].Value))
                        {
                            toErase.Add(day);
                        }
                    }
                    foreach (var day in idf[@"Schedule:Day:List"])
                    {
                        if (!dayTypesUsed.Contains(day[0].Value))
                        {
                            toErase.Add(day);
                        }
                    }

                    // All marked objects across the year, week and day classes are removed in one
                    // pass, and the method returns before the shared removal below.
                    idf.RemoveAll(a => toErase.Contains(a));
                    return;
                }
                else if (string.Equals(theClass, "Schedule:Compact", StringComparison.OrdinalIgnoreCase))
                {
                    // For Compact, only schedules whose name was never seen in a
                    // schedule-reference field are marked for removal.
                    foreach (var schedule in idf["Schedule:Compact"])
                    {
                        if (!used.Contains(schedule[0].Value))
                        {
                            toErase.Add(schedule);
                        }
                    }
                }

                idf.RemoveAll(a => toErase.Contains(a));
            }
        }

        //If no schedule is defined, then it will paint all schedules
        public static void GenerateScheduleViews(this IdfReader idf, bool designDays = false, params string[] schedules)
        {
            // Without an explicit list, the source model is cleaned first. That removes and
            // renames schedules in the source reader itself, not only in the exported copy.
            if (schedules.Length == 0)
            {
                idf.CleanSchedules();
            }

            //New idf containing all the schedules to be shown
            var allSchedules = idf["Schedule:Compact"].Concat(idf["Schedule:Year"]);

            // The export is built in a separate reader that shares the source's IDD, so the source
            // model is not extended with the equipment objects.
            var scheduleViewIdf = new IdfReader(Messages.ScheduleProcessing, idf.Idd);
            // The version of the new reader's first Version object is copied from the source, so
            // the saved file declares the same version.
            scheduleViewIdf["Version"].First()[0].Value = idf["Version"].First()[0].Value;

            foreach (var schedule in allSchedules)
            {
                var scheduleName = schedule[0].Value;

                // A filter name must match exactly, because the array Contains is case-sensitive,
                // unlike most comparisons in this file.
                if (schedules.Length == 0 || schedules.Contains(scheduleName))
                {
                    const int powerWatts = 1;
                    // Each selected schedule gets an OtherEquipment object of 1 W, named after the
                    // schedule and also using it as the driving schedule. The schedule's values
                    // then appear as that equipment's load in the output.
                    string idfString = $"OtherEquipment,{scheduleName},Electricity,Zone,{scheduleName},EquipmentLevel,{powerWatts},,,0,0,1,0,{scheduleName};";
                    scheduleViewIdf.Load(idfString);
                    scheduleViewIdf.Add(schedule);
                }
            }

            // Day and week schedules are copied unfiltered, so any compact or yearly schedule that
            // was included finds the lower-level schedules it references.
            scheduleViewIdf.AddRange(idf["Schedule:Day:Hourly"]);
            scheduleViewIdf.AddRange(idf["Schedule:Day:Interval"]);
            scheduleViewIdf.AddRange(idf["Schedule:Day:List"]);
            scheduleViewIdf.AddRange(idf["Schedule:Week:Daily"]);

            // Design days are copied through their text form and loaded, then the first
            // SimulationControl object in the new reader has fields 0 and 3 set to Yes and field 4
            // set to No. This requires that reader to already contain a SimulationControl object.
            if (designDays)
            {
                foreach (var design in idf["SizingPeriod:DesignDay"])
                {
                    scheduleViewIdf.Load(design.ToString(false, false));
                }
                scheduleViewIdf["SimulationControl"][0][3].Value = "Yes";
                scheduleViewIdf["SimulationControl"][0][0].Value = "Yes";
                scheduleViewIdf["SimulationControl"][0][4].Value = "No";
            }

            // The file is written next to the source. For example, model.idf yields "model for
            // Schedule View.idf" in the same folder.
            scheduleViewIdf.Save(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(idf.IdfPath), System.IO.Path.GetFileNameWithoutExtension(idf.IdfPath) + " for Schedule View.idf"), false, false);
        }

        /// <summary>
        /// The flag and cache are static, so one Enable call affects resistance lookups for objects
        /// from any reader until Disable is called.
        /// </summary>
        static bool useDictionaries = false;
        static ConstructionDictionaries dictionaries;

        /// <summary>
        /// Builds the cache from this reader only. Lookups for objects from another reader still
        /// consult it while it is enabled.
        /// </summary>
        public static void EnableConstructionDictionaries(this IdfReader idf)
        {
            useDictionaries = true;
            dictionaries = new ConstructionDictionaries(idf);
        }

        /// <summary>
        /// Clears both the flag and the cache, so later calls always compute from the model fields.
        /// </summary>
        public static void DisableConstructionDictionaries(this IdfReader idf)
        {
            useDictionaries = false;
            dictionaries = null;
        }

        /// <summary>
        /// Calculates the resistance of the Construction of the object. It should be called for the Construction or either the surfaces using the construction
        /// </summary>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static double GetResistance(this IdfObject idf)
        {
            // With the cache on, a surface is looked up by its construction name in field 2, and
            // anything else by its own name. A miss falls through to the full calculation below.
            if (useDictionaries)
            {
                //All these assume construction name given is a resistance name, but for constructions with layers there is no solution for example. Something would have to be done for it
                var keyForDictionary = idf.Name;
                if (string.Equals(idf.IdfClass, "BuildingSurface:Detailed", StringComparison.OrdinalIgnoreCase))
                {
                    keyForDictionary = idf[2].Value;
                }
                if (dictionaries.ConstructionResistance.TryGetValue(keyForDictionary, out var resistance))
                {
                    return resistance;
                }
            }


            // A surface resolves its construction by name across Construction, then
            // Construction:InternalSource, then Construction:FfactorGroundFloor, and the first
            // match is resolved again through this method.
            if (string.Equals(idf.IdfClass, "BuildingSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var construction = idf.IdfReader["Construction"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase)) ??
                                   idf.IdfReader["Construction:InternalSource"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase)) ??
                                   idf.IdfReader["Construction:FfactorGroundFloor"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase));
                return GetResistance(construction);
            }
            else if (string.Equals(idf.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase) && string.Equals(idf[1].Value, "Door", StringComparison.OrdinalIgnoreCase))
            {
                // A door is resolved only against Construction, whichever construction class its
                // name actually belongs to.
                return GetResistanceForConstructionObject(idf.IdfReader["Construction"].GetByName(idf[2].Value));
            }
            else if (string.Equals(idf.IdfClass, "Construction", StringComparison.OrdinalIgnoreCase))
            {
                return GetResistanceForConstructionObject(idf);
            }
            else if (string.Equals(idf.IdfClass, "Construction:InternalSource", StringComparison.OrdinalIgnoreCase))
            {
                return GetResistanceForInternalSource(idf);
            }
            else if (string.Equals(idf.IdfClass, "Construction:FfactorGroundFloor", StringComparison.OrdinalIgnoreCase))
            {
                return GetResistanceForFfactorGroundFloor(idf);
            }

            // Any other class, or a fenestration surface that is not a Door, yields 0.
            return 0;
        }

        /// <summary>
        /// Gives the ground floor resistance as area / (F-factor × exposed perimeter), using fields
        /// 2, 3 and 1. For example, area 100, perimeter 40 and F 0.5 give 100 / (0.5 × 40) = 5.
        /// </summary>
        private static double GetResistanceForFfactorGroundFloor(IdfObject construction)
        {
            var area = construction[2].Number; //ft2

            var perimeter = construction[3].Number; //ft
            var fFactor = construction[1].Number; //ufactor
            // A zero perimeter would divide by zero, so the fixed value 177 is returned instead.
            if (perimeter == 0)
            {
                return 177;
            }

            return area / (fFactor * perimeter);
        }

        /// <summary>
        /// Sums the resistance of each layer named after the construction's name field. A Material
        /// layer contributes thickness over conductivity (fields 2 and 3), and a Material:NoMass
        /// layer contributes its field 2 directly. For example, 0.1 / 0.04 = 2.5 plus a NoMass 0.5
        /// gives 3.0.
        /// </summary>
        private static double GetResistanceForConstructionObject(IdfObject construction)
        {
            //Assume it is homogeneous
            var idfReader = construction.IdfReader;
            var materials = idfReader["Material"];

            var resistance = 0d;
            for (int i = 1; i < construction.Count; i++)
            {
                var mat = materials.FirstOrDefault(a => string.Equals(a[0].Value, construction[i].Value, StringComparison.OrdinalIgnoreCase));
                if (mat == null) //No mass material
                {
                    // A layer name found in neither Material nor Material:NoMass makes First throw
                    // InvalidOperationException.
                    mat = idfReader["Material:NoMass"].First(a => string.Equals(a[0].Value, construction[i].Value, StringComparison.OrdinalIgnoreCase));
                    resistance += mat[2].Number;
                }
                else
                {
                    resistance += mat[2].Number / mat[3].Number;
                }
            }
            return resistance;
        }

        private static double GetResistanceForInternalSource(IdfObject construction)
        {
            // A clone is trimmed so its remaining fields read as a plain layer list, and the
            // source object keeps all of its fields.
            var tempConstruction = construction.Clone();
            tempConstruction.RemoveFields(1, 5);
            return GetResistanceForConstructionObject(tempConstruction);
        }

        /// <summary>
        /// Calculates the resistance of the insulation of the Construction of the object. It should be called for the Construction or either the surfaces using the construction
        /// </summary>
        /// <returns></returns>
        public static double GetInsulationResistance(this IdfObject idf)
        {
            // The same caching rule applies as for GetResistance, but it reads the separate
            // insulation dictionary.
            if (useDictionaries)
            {
                //All these assume construction name given is a resistance name, but for constructions with layers there is no solution for example. Something would have to be done for it
                var keyForDictionary = idf.Name;
                if (string.Equals(idf.IdfClass, "BuildingSurface:Detailed", StringComparison.OrdinalIgnoreCase))
                {
                    keyForDictionary = idf[2].Value;
                }
                if (dictionaries.ConstructionInsulationResistance.TryGetValue(keyForDictionary, out var resistance))
                {
                    return resistance;
                }
            }

            if (string.Equals(idf.IdfClass, "BuildingSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var construction = idf.IdfReader["Construction"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase)) ??
                                   idf.IdfReader["Construction:InternalSource"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase)) ??
                                   idf.IdfReader["Construction:FfactorGroundFloor"].FirstOrDefault(a => string.Equals(a[0].Value, idf[2].Value, StringComparison.OrdinalIgnoreCase));

                // A surface resolves its construction through the same three-class search as
                // GetResistance and recurses. Door fenestration is not handled here and yields 0.
                return GetInsulationResistance(construction);
            }
            else if (string.Equals(idf.IdfClass, "Construction", StringComparison.OrdinalIgnoreCase))
            {
                return GetInsulationResistanceForConstructionObject(idf);
            }
            else if (string.Equals(idf.IdfClass, "Construction:InternalSource", StringComparison.OrdinalIgnoreCase))
            {
                return GetInsulationResistanceForInternalSource(idf);
            }
            else if (string.Equals(idf.IdfClass, "Construction:FfactorGroundFloor", StringComparison.OrdinalIgnoreCase))
            {
                //r-value equivalent is R 7.22675 to the r-value of the construction
                return GetInsulationResistanceForFfactorGroundFloor(idf);
            }


            return 0;
        }

        /// <summary>
        /// Subtracts 7.22675 from the full floor resistance. A resistance below that goes negative,
        /// so the resistance 5 from above gives -2.22675. A zero perimeter gives 177 - 7.22675 =
        /// 169.77325.
        /// </summary>
        private static double GetInsulationResistanceForFfactorGroundFloor(IdfObject construction)
        {
            return GetResistanceForFfactorGroundFloor(construction) - 7.22675;
        }

        private static double GetInsulationResistanceForInternalSource(IdfObject construction)
        {
            var tempConstruction = construction.Clone();
            tempConstruction.RemoveFields(1, 5);
            return GetInsulationResistanceForConstructionObject(tempConstruction);
        }

        /// <summary>
        /// Uses the same layer lookup and per-layer formulas as the full resistance, but keeps only
        /// the largest single layer instead of the sum. Layers of 2.5 and 0.5 give 2.5.
        /// </summary>
        private static double GetInsulationResistanceForConstructionObject(IdfObject construction)
        {
            //Assume it is homogeneous
            var idfReader = construction.IdfReader;
            var materials = idfReader["Material"];

            var resistance = 0d;
            for (int i = 1; i < construction.Count; i++)
            {
                var mat = materials.FirstOrDefault(a => string.Equals(a[0].Value, construction[i].Value, StringComparison.OrdinalIgnoreCase));
                if (mat == null)
                {
                    mat = idfReader["Material:NoMass"].First(a => string.Equals(a[0].Value, construction[i].Value, StringComparison.OrdinalIgnoreCase));
                    var value = mat[2].Number;
                    // The running maximum starts at 0, so a construction without layers returns 0.
                    if (value > resistance)
                    {
                        resistance = value;
                    }
                }
                else
                {
                    var value = mat[2].Number / mat[3].Number;
                    if (value > resistance)
                    {
                        resistance = value;
                    }
                }
            }
            return resistance;
        }

        /// <summary>
        /// 1. Replace any invalid characters with _
        /// 2. If the string begins with a digits, insert _ before that largest set of digits. i.e 123 will become _123. But not fail_123
        /// 3. Return result
        /// </summary>
        public static string SanitizeEms(this string input)
        {
            // Null, empty or whitespace-only input throws ArgumentException before any work, which
            // also guarantees result[0] exists below.
            if (string.IsNullOrWhiteSpace(input)) throw new ArgumentException("Input cannot be null or whitespace.", nameof(input));

            // Step 1: Replace invalid characters
            StringBuilder sb = new StringBuilder();
            // Letters, digits and underscores are kept, with Unicode letters counting as letters.
            // Every other character, whitespace included, becomes one underscore, so the length
            // never changes. For example, "Zone 1-A" becomes "Zone_1_A".
            foreach (char c in input)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    sb.Append(c);
                }
                else if (char.IsWhiteSpace(c))
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append('_');
                }
            }
            string result = sb.ToString();

            // Step 2: Insert underscore before leading digits
            if (char.IsDigit(result[0]))
            {
                // Only a leading digit triggers one added underscore, so "123abc" becomes
                // "_123abc" while "fail_123" is unchanged.
                result = "_" + result;
            }

            return result;
        }

        #region Area Calculations

        //These should only used for particular idf objects, there is no control for them, for example a window could be given and a wall

        /// <summary>
        /// Creates geometry for particular types of idfObject.
        /// These idf objects include
        /// - BuildingSurface:Detailed
        /// - Wall:Detailed
        /// - RoofCeiling:Detailed
        /// - Floor:Detailed
        /// - FenestrationSurface:Detailed
        /// - Shading:Site:Detailed
        /// - Shading:Building:Detailed
        /// - Shading:Zone:Detailed
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        [EqualityMember]
        public static Geometry CreateGeometry(this IdfObject idfObject)
        {
            // Both arrays are matched by position with each other.
            string[] idfClasses = {"BuildingSurface:Detailed", "Wall:Detailed", "RoofCeiling:Detailed", "Floor:Detailed", "FenestrationSurface:Detailed", "Shading:Site:Detailed", "Shading:Building:Detailed", "Shading:Zone:Detailed" };

            // Each count is where the vertex coordinates begin for the class at the same position.
            // For example, a BuildingSurface:Detailed with 10 leading fields and 12 more fields
            // yields 4 points.
            int[] fieldsToSkip = {10, 9, 9, 9, 9, 3, 3, 4 };
            var fieldsToSkipCount = 0;
            var found = false;
            for (int i = 0; i < idfClasses.Length; i++)
            {
                if (string.Equals(idfObject.IdfClass, idfClasses[i], StringComparison.OrdinalIgnoreCase))
                {
                    fieldsToSkipCount = fieldsToSkip[i];
                    found = true;
                    break;
                }
            }
            // An unsupported class returns null rather than throwing. Callers that use the result
            // directly therefore work only for the listed classes.
            if (!found)
            {
                return null;
            }

            var totalPointsCount = idfObject.Fields.Count - fieldsToSkipCount;
            var points = new List<Point3D>();
            // The remaining fields are read three at a time as X, Y and Z with invariant culture,
            // so a decimal point parses the same under any system locale.
            for (int i = 0; i < totalPointsCount; i += 3)
            {
                points.Add(new Point3D(Convert.ToDouble(idfObject.Fields[fieldsToSkipCount + i],CultureInfo.InvariantCulture), Convert.ToDouble(idfObject.Fields[fieldsToSkipCount + i + 1],CultureInfo.InvariantCulture), Convert.ToDouble(idfObject.Fields[fieldsToSkipCount + i + 2],CultureInfo.InvariantCulture)));
            }
            return new Geometry(points);
        }

    /// <summary>
    /// Returns the opening area of the surface, that is the sum of the areas of the fenestration surfaces attached to it.
    /// </summary>
    /// <param name="idfObject"></param>
    /// <returns></returns>
    public static double GetOpeningArea(this IdfObject idfObject)
        {
            // A window belongs to this surface when its field 3, the host surface name, equals
            // this object's name case-insensitively. Each window's GetArea includes its multiplier
            // and frame band.
            var attachedWindows = idfObject.IdfReader["FenestrationSurface:Detailed"].Where(a => string.Equals(a[3].Value, idfObject[0].Value, StringComparison.OrdinalIgnoreCase));
            if (attachedWindows.Any())
            {
                return attachedWindows.Sum(a => a.GetArea());
            }
            return 0;
        }

        /// <summary>
        /// Returns the Net Area of the surface. Window Areas are part of this calculation.
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetNetArea(this IdfObject idfObject)
        {
            // Gross area minus openings. For example, a 20 m² wall with windows totalling 3.5
            // gives 16.5.
            return idfObject.GetArea() - idfObject.GetOpeningArea();
        }

        /// <summary>
        /// Returns the Width of the surface.
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetWidth(this IdfObject idfObject)
        {
            // Works only for classes CreateGeometry supports, since its result is used without a
            // null check.
            var geom = idfObject.CreateGeometry();
            return geom.Width();
        }

        /// <summary>
        /// Returns the Height of the surface.
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetHeight(this IdfObject idfObject)
        {
            // Like GetWidth, this relies on CreateGeometry returning a geometry for the class.
            var geom = idfObject.CreateGeometry();
            return geom.Height();
        }

        /// <summary>
        /// Returns the area of the surface.
        /// </summary>
        /// <param name="includeMultiplier"></param>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetArea(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // A Zone uses its stored floor area in field 9, scaled by the multiplier in field 6
            // unless includeMultiplier is false. No geometry is involved.
            if (string.Equals(idfObject.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase))
            {
                var multiplier = includeMultiplier ? idfObject[6].Number : 1; //"Multipliers" field
                return idfObject[9].Number * multiplier; //"Floor Area" field
            }
            else
            {
                var geom = idfObject.CreateGeometry();

                // For fenestration, the result is the multiplier from field 7 times the geometry
                // area plus any frame band, rounded to 2 decimals.
                if (string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
                {
                    var multiplier = includeMultiplier ? idfObject[7].Number : 1; //"Multipliers" field
                    //Get area of the hole
                    var frameArea = 0d;
                    // A frame is added only when field 6 names a frame object and field 8 holds 4.
                    // A missing FrameAndDivider object leaves the frame area at 0.
                    if (!string.Equals(idfObject[6].Value, "", StringComparison.OrdinalIgnoreCase) && idfObject[8].Number == 4) //supposing it is a window, then go find a "WindowProperty:FrameAndDivider"
                    {
                        var frameAndDiv = idfObject.IdfReader["WindowProperty:FrameAndDivider"].FirstOrDefault(a => string.Equals(a.Name, idfObject[6].Value, StringComparison.OrdinalIgnoreCase));
                        if (frameAndDiv != null)
                        {
                            var frameWidth = frameAndDiv[1].Number;
                            // This is the band of width f around a W × H rectangle: (W+2f)(H+2f) −
                            // WH. For example, W 1.2, H 1.0 and f 0.05 give 0.22 + 0.01 = 0.23, so
                            // with glass 1.2 the result is 1.43.
                            frameArea = 2 * (geom.Width() + geom.Height()) * frameWidth + 4 * frameWidth * frameWidth;
                        }
                    }
                    return Math.Round(multiplier * (geom.Area() + frameArea), 2);
                }
                else
                {
                    // For other surface classes the plain geometry area is used, without any
                    // multiplier. Classes with no geometry throw.
                    if (geom != null)
                    {
                        return Math.Round(geom.Area(), 2);
                    }
                    else
                    {
                        throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetArea function");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the volume of the zone.
        /// </summary>
        /// <param name="includeMultiplier"></param>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetVolume(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // The multiplier is read from field 6 before the class check, so includeMultiplier
            // applies only to the Zone volume in field 8.
            var multiplier = includeMultiplier ? idfObject[6].Number : 1; //"Multipliers" field
            if (string.Equals(idfObject.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase))
            {
                return idfObject[8].Number * multiplier; //"Volume" field
            }
            else
            {
                throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetArea function");
            }
        }

        /// <summary>
        /// Returns the frame area of the surface.
        /// </summary>
        /// <param name="includeMultiplier"></param>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetFrameArea(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // Uses the same frame band formula and conditions as GetArea but returns only the
            // band. It is not rounded, and non-fenestration classes give 0.
            var geom = idfObject.CreateGeometry();

            if (string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var multiplier = includeMultiplier ? idfObject[7].Number : 1; //"Multipliers" field
                //Get area of the hole
                var frameArea = 0d;
                if (!string.Equals(idfObject[6].Value, "", StringComparison.OrdinalIgnoreCase) && idfObject[8].Number == 4) //supposing it is a window, then go find a "WindowProperty:FrameAndDivider"
                {
                    var frameAndDiv = idfObject.IdfReader["WindowProperty:FrameAndDivider"].FirstOrDefault(a => string.Equals(a.Name, idfObject[6].Value, StringComparison.OrdinalIgnoreCase));
                    if (frameAndDiv != null)
                    {
                        var frameWidth = frameAndDiv[1].Number;
                        frameArea = 2 * (geom.Width() + geom.Height()) * frameWidth + 4 * frameWidth * frameWidth;
                    }
                }
                return multiplier * frameArea;
            }
            return 0;
        }

        /// <summary>
        /// Returns the Divider area of the surface.
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetDividerArea(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // Divider area is (field 11 × width + field 12 × height) × field 10 of the
            // FrameAndDivider object. For example, 0.02, 0.02, W 1.2, H 1.0 and 2 give (0.024 +
            // 0.02) × 2 = 0.088, which rounds to 0.09.
            var geom = idfObject.CreateGeometry();

            if (string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var multiplier = includeMultiplier ? idfObject[7].Number : 1; //"Multipliers" field
                //Get area of the hole
                var dividerArea = 0d;
                if (!string.Equals(idfObject[6].Value, "", StringComparison.OrdinalIgnoreCase) && idfObject[8].Number == 4) //supposing it is a window, then go find a "WindowProperty:FrameAndDivider"
                {
                    var frameAndDiv = idfObject.IdfReader["WindowProperty:FrameAndDivider"].FirstOrDefault(a => string.Equals(a.Name, idfObject[6].Value, StringComparison.OrdinalIgnoreCase));
                    if (frameAndDiv != null)
                    {
                        var dividerWidth = frameAndDiv[11].Number;
                        var dividerHeight = frameAndDiv[12].Number;
                        var numberOfDivider = frameAndDiv[10].Number;
                        dividerArea = (dividerWidth * geom.Width() + dividerHeight * geom.Height()) * numberOfDivider;
                    }
                }
                return Math.Round(multiplier * dividerArea, 2);
            }
            return 0;
        }

        /// <summary>
        /// Returns the glass area of a window.
        /// </summary>
        /// <param name="includeMultiplier"></param>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetGlassArea(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // Glass area is the multiplier times the geometry area alone, without frame or
            // divider, rounded to 2 decimals. Non-fenestration classes throw.
            var geom = idfObject.CreateGeometry();

            //alternatively in EnergyPlus (from the Output Details and Examples document) there is a variable called ZoneWindowTotalHeatGain = FenestrationSurface:Detailed WindowArea including the multiplier
            //so Glass area = WindowArea / multiplier
            if (string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var multiplier = includeMultiplier ? idfObject[7].Number : 1; //"Multipliers" field
                return Math.Round((multiplier * geom.Area()), 2);
            }

            throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetGlassArea function");
        }

        /// <summary>
        /// Returns the glass area of a window.
        /// </summary>
        /// <param name="includeMultiplier"></param>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetNetGlassArea(this IdfObject idfObject, bool includeMultiplier = true)
        {
            // Net glass subtracts the same divider area as GetDividerArea before applying the
            // multiplier. With glass 1.2 and the divider example above, that gives 1.2 − 0.088 =
            // 1.112, which rounds to 1.11.
            var geom = idfObject.CreateGeometry();

            if (string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                var multiplier = includeMultiplier ? idfObject[7].Number : 1; //"Multipliers" field
                var dividerArea = 0d;
                if (!string.Equals(idfObject[6].Value, "", StringComparison.OrdinalIgnoreCase) && idfObject[8].Number == 4) //supposing it is a window, then go find a "WindowProperty:FrameAndDivider"
                {
                    var divider = idfObject.IdfReader["WindowProperty:FrameAndDivider"].FirstOrDefault(a => string.Equals(a.Name, idfObject[6].Value, StringComparison.OrdinalIgnoreCase));
                    if (divider != null)
                    {
                        var dividerWidth = divider[11].Number;
                        var dividerHeight = divider[12].Number;
                        var numberOfDivider = divider[10].Number;
                        dividerArea = (dividerWidth * geom.Width() + dividerHeight * geom.Height()) * numberOfDivider;
                    }
                }
                return Math.Round(multiplier * (geom.Area() - dividerArea), 2);
            }
            throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetGlassArea function");

        }

        #endregion Area Calculations

        #region Azimuth and Tilth

        /// <summary>
        /// Returns the azimuth of the idfObject. This is the azimuth measured from north in a clockwise way.
        /// If the azimuth was calculated being coincident with North axis, then it returns 0 or 360.
        /// If it was measured at 90 degrees from North axis, then it returns 90.
        /// If it was measured at 180 degrees from North axis, then it returns 180.
        /// And so on.
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns>It returns the azimuth of the given idf surface</returns>
        public static double GetAzimuth(this IdfObject idfObject)
        {
            var geom = idfObject.CreateGeometry();
            if (geom != null)
            {
                // The building's field 1 is added to the surface azimuth. The Building object is
                // found by class through the reader.
                var north = Convert.ToDouble(idfObject.IdfReader.Find(a => a.IdfClass.Equals("Building", StringComparison.OrdinalIgnoreCase)).Fields[1], CultureInfo.InvariantCulture);

                var az = geom.Azimuth + north;
                // A single subtraction wraps sums above 360. For example, 300 + 90 = 390 gives 30,
                // while exactly 360 stays 360.
                if (az > 360)
                {
                    az -= 360;
                }

                return Math.Round(az, 2);
            }
            else
            {
                throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetAzimuth function");
            }
        }

        /// <summary>
        /// Returns the tilt of the surface
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetTilt(this IdfObject idfObject)
        {
            //https://en.wikipedia.org/wiki/Spherical_coordinate_system Physics convention
            //http://bigladdersoftware.com/epx/docs/8-4/input-output-reference/group-thermal-zone-description-geometry.html#vertices Tilt and Azimuth are in this order in energy plus definitions

            //https://www.euclideanspace.com/maths/geometry/space/coordinates/spherical/exampleNorth/index.htm Maths convention
            var geom = idfObject.CreateGeometry();
            if (geom != null)
            {
                // Tilt comes straight from the geometry, rounded to 2 decimals.
                return Math.Round(geom.Tilt, 2);
            }
            else
            {
                throw new Exception("Idf Class " + idfObject.IdfClass + " cannot use the GetTilt function");
            }
        }

        /// <summary>
        /// Returns the orientation of the surface
        /// </summary>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static Orientation GetOrientation(this IdfObject idf)
        {
            var azimuth = idf.GetAzimuth();
            // The bins are [45,135) E, [135,225) S and [225,315) W. Everything else, including 315
            // to 360 and 0 to 45, is N. For example, 200 gives S.
            if (azimuth < 135 && azimuth >= 45)
            {
                return Orientation.E;
            }
            else if (azimuth < 225 && azimuth >= 135)
            {
                return Orientation.S;
            }
            else if (azimuth < 315 && azimuth >= 225)
            {
                return Orientation.W;
            }
            else
            {
                return Orientation.N;
            }
        }

        /// <summary>
        /// Returns the orientation of the surface according to the regulation ISO-EN 52016-1:2017
        /// </summary>
        /// <param name="idf"></param>
        /// <returns></returns>
        public static OrientacionCTE GetOrientationCTE(this IdfObject idf)
        {
            var azimuth = idf.GetAzimuth();
            // Eight bins of uneven width. N covers 337.5 and above as well as everything below
            // 22.5. For example, 100 gives E and 170 gives S.
            if (azimuth < 60 && azimuth >= 22.5)
            {
                return OrientacionCTE.NE;
            }
            else if (azimuth < 111 && azimuth >= 60)
            {
                return OrientacionCTE.E;
            }
            else if (azimuth < 162 && azimuth >= 111)
            {
                return OrientacionCTE.SE;
            }
            else if (azimuth < 198 && azimuth >= 162)
            {
                return OrientacionCTE.S;
            }
            else if (azimuth < 249 && azimuth >= 198)
            {
                return OrientacionCTE.SO;
            }
            else if (azimuth < 300 && azimuth >= 249)
            {
                return OrientacionCTE.O;
            }
            else if (azimuth < 337.5 && azimuth >= 300)
            {
                return OrientacionCTE.NO;
            }
            else
            {
                return OrientacionCTE.N;
            }
        }
        #endregion Azimuth and Tilth

        public static double GetMaxZ(this IdfObject idfObject)
        {
            var geom = idfObject.CreateGeometry();
            // The sentinel −1e10 is replaced by the first vertex, and the highest Z is rounded to
            // 3 decimals.
            var maxZ = -1e10;
            foreach (var p in geom.PointList3D)
            {
                if (p.Z > maxZ)
                {
                    maxZ = p.Z;
                }
            }
            return Math.Round(maxZ, 3);
        }

        public static double GetMinZ(this IdfObject idfObject)
        {
            var geom = idfObject.CreateGeometry();
            // This mirrors GetMaxZ, starting from +1e10 and keeping the lowest Z.
            var minZ = 1e10;
            foreach (var p in geom.PointList3D)
            {
                if (p.Z < minZ)
                {
                    minZ = p.Z;
                }
            }
            return Math.Round(minZ, 3);
        }

        public static double GetPerimeterAt(this IdfObject idfObject, double height)
        {
            var geom = idfObject.CreateGeometry();
            // Vertices match the height after both are rounded to 3 decimals, so small coordinate
            // noise still counts. With two or more matches, only the first two are used.
            var twoPoints = geom.PointList3D.Where(a => Math.Round(a.Z, 3) == Math.Round(height, 3)).ToArray();
            if (twoPoints.Length > 1)
            {
                // This is the horizontal distance between those two vertices, with Z ignored. For
                // example, (0,0,3) and (4,3,3) give 5. Fewer than two matches gives 0.
                return Math.Sqrt(Math.Pow(twoPoints[0].X - twoPoints[1].X, 2) + Math.Pow(twoPoints[0].Y - twoPoints[1].Y, 2));
            }
            return 0;
        }

        public static double GetPerimeter(this IdfObject idfObject)
        {
            // The perimeter comes entirely from the Geometry, so unsupported classes are not
            // handled here.
            return idfObject.CreateGeometry().Perimeter();
        }

        /// <summary>
        /// Sclaes the window object (passed in) up by the factor of scale.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="scale"></param>
        public static void ScaleWindow(this IdfObject window, double scale)
        {
            if (!string.Equals(window.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var geom = window.CreateGeometry();

            // The centre is the plain average of the vertices, accumulated in place and then
            // divided by the vertex count.
            var windowCenter = new Point3D(0, 0, 0);
            for (int i = 0; i < geom.PointList3D.Count; i++)
            {
                windowCenter.X += geom.PointList3D[i].X;
                windowCenter.Y += geom.PointList3D[i].Y;
                windowCenter.Z += geom.PointList3D[i].Z;
            }

            var count = geom.PointList3D.Count;
            windowCenter.X /= count;
            windowCenter.Y /= count;
            windowCenter.Z /= count;
            // Index 9 is where fenestration vertices begin, the same offset CreateGeometry skips,
            // so point i writes back to fields 9 + 3i through 11 + 3i.
            const int initialFieldNumber = 9;
            for (int i = 0; i < geom.PointList3D.Count; i++)
            {
                var index = initialFieldNumber + 3 * i;
                // Each vertex moves away from the centre by √scale, so the area scales by scale
                // itself. For example, scale 4 doubles every distance and multiplies the area by
                // 4.
                var vecFromCenterToPoint = new Vector3D(windowCenter, geom.PointList3D[i]) * Math.Sqrt(scale);
                var vecFromOrigin = new Vector3D(windowCenter) + vecFromCenterToPoint;
                window[index].Number = vecFromOrigin.X;
                window[index + 1].Number = vecFromOrigin.Y;
                window[index + 2].Number = vecFromOrigin.Z;
            }
        }

        /// <summary>
        /// Returns the distance from the window Idf Object to the geometry of the surface that window lies in
        /// </summary>
        /// <param name="idfObject"></param>
        /// <returns></returns>
        public static double GetSetback(this IdfObject idfObject)
        {
            if (!string.Equals(idfObject.IdfClass, "FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            // The host surface is found by the name in window field 3, searched across the whole
            // reader rather than by class.
            var surfObj = idfObject.IdfReader.GetByName(idfObject[3].Value);

            // The plane through the window's first three vertices (fields 9–17) is compared with
            // the plane through the host's first three vertices (fields 10–18, the
            // BuildingSurface:Detailed offset). The distance is rounded to 3 decimals.
            return Math.Round(Geometry.DistanceBetweenPlanes(new Point3D(idfObject[9].Number, idfObject[10].Number, idfObject[11].Number), new Point3D(idfObject[12].Number, idfObject[13].Number, idfObject[14].Number), new Point3D(idfObject[15].Number, idfObject[16].Number, idfObject[17].Number), new Point3D(surfObj[10].Number, surfObj[11].Number, surfObj[12].Number), new Point3D(surfObj[13].Number, surfObj[14].Number, surfObj[15].Number), new Point3D(surfObj[16].Number, surfObj[17].Number, surfObj[18].Number)), 3);
        }

        public static double GetOutdoorAirFlow(this IdfObject idfZoneObject)
        {
            var zoneName = idfZoneObject[0].Value;

            //It may have multiple designspecifications for Outdoor Air. Therefore, one has to be chosen
            var idfReader = idfZoneObject.IdfReader;
            // The first DesignSpecification:OutdoorAir whose name contains the zone name as a word
            // is used. When none matches, the flow is 0.
            var zoneOAObject = idfZoneObject.IdfReader["DesignSpecification:OutdoorAir"].FirstOrDefault(a => a.Name.ContainsWord(zoneName)); //whose name is related to the name of the zone object sent
                                                                                                                                               //if not found, return 0 note that people may exist in this zone but it will not be found because this command is for DOAS
            if (zoneOAObject == null)
            {
                return 0;
            }

            var zoneAirDistribution = idfZoneObject.IdfReader["DesignSpecification:ZoneAirDistribution"].FirstOrDefault(a => a.Name.ContainsWord(zoneName));

            double zoneDistributionEff;
            if (zoneAirDistribution != null)
            {
                // Effectiveness is the reciprocal of the smaller of fields 1 and 2, so 1.0 and 0.8
                // give 1.25. It defaults to 1 and is applied only in the Maximum branch.
                zoneDistributionEff = 1 / Math.Min(zoneAirDistribution[1].Number, zoneAirDistribution[2].Number);
            }
            else
            {
                zoneDistributionEff = 1;
            }

            var measureMethod = zoneOAObject[1].Value;

            // Flow/Person uses the first People object whose zone field 1 matches, and no People
            // object gives 0. Zone areas here exclude the multiplier.
            if (string.Equals(measureMethod, "Flow/Person", StringComparison.OrdinalIgnoreCase))
            {
                var flowPerPerson = zoneOAObject[2].Number;

                var peopleObject = idfReader["People"].FirstOrDefault(a => string.Equals(a[1].Value, zoneName, StringComparison.OrdinalIgnoreCase));
                if (peopleObject == null)
                {
                    return 0;
                }

                var method = peopleObject[3].Value;

                // people/area multiplies the density in field 5 by area and flow per person.
                // area/person divides area by field 6. Anything else takes the count in field 4
                // directly.
                if (string.Equals(method, "people/area", StringComparison.OrdinalIgnoreCase))
                {
                    var zoneArea = idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetArea(false);
                    return peopleObject[5].Number * zoneArea * flowPerPerson;
                }
                else if (string.Equals(method, "area/person", StringComparison.OrdinalIgnoreCase))
                {
                    return idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetArea(false) * flowPerPerson / peopleObject[6].Number;
                }
                else
                {
                    // For example, 10 people at 0.01 each give 0.1.
                    return peopleObject[4].Number * flowPerPerson;
                }
            }
            else if (string.Equals(measureMethod, "Flow/Area", StringComparison.OrdinalIgnoreCase))
            {
                // Flow/Area is field 3 times the zone floor area.
                var zoneArea = idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetArea(false);
                return zoneOAObject[3].Number * zoneArea;
            }
            else if (string.Equals(measureMethod, "AirChanges/Hour", StringComparison.OrdinalIgnoreCase))
            {
                // AirChanges/Hour turns volume × air changes into a per-second value. For example,
                // 300 × 2 / 3600 ≈ 0.1667.
                return idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetVolume(false) * zoneOAObject[5].Number / 3600.0;
            }
            else if (string.Equals(measureMethod, "Sum", StringComparison.OrdinalIgnoreCase))
            {
                // Sum adds the people flow, which is 0 without a People object, to the area flow.
                // For example, 0.1 + 0.0003 × 50 = 0.115.
                var flowPerPerson = zoneOAObject[2].Number;

                var zoneArea = idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetArea(false);
                var peopleObject = idfReader["People"].FirstOrDefault(a => string.Equals(a[1].Value, zoneName, StringComparison.OrdinalIgnoreCase));
                double peopleFlow;
                if (peopleObject == null)
                {
                    peopleFlow = 0;
                }
                else
                {
                    var method = peopleObject[3].Value.ToLower();
                    if (string.Equals(method, "people/area", StringComparison.OrdinalIgnoreCase))
                    {
                        peopleFlow = peopleObject[5].Number * zoneArea * flowPerPerson;
                    }
                    else if (string.Equals(method, "area/person", StringComparison.OrdinalIgnoreCase))
                    {
                        peopleFlow = zoneArea * flowPerPerson / peopleObject[6].Number;
                    }
                    else
                    {
                        peopleFlow = peopleObject[4].Number * flowPerPerson;
                    }
                }

                return peopleFlow + zoneOAObject[3].Number * zoneArea;
            }
            else if (string.Equals(measureMethod, "Maximum", StringComparison.OrdinalIgnoreCase))
            {
                var flowPerPerson = zoneOAObject[2].Number;

                // Maximum uses First, so a zone without a People object throws
                // InvalidOperationException here instead of returning 0.
                var peopleObject = idfReader["People"].First(a => string.Equals(a[1].Value, zoneName, StringComparison.OrdinalIgnoreCase));

                var method = peopleObject[3].Value.ToLower();

                var zoneArea = idfReader["Zone"].First(a => string.Equals(a.Name, zoneName, StringComparison.OrdinalIgnoreCase)).GetArea(false);
                double outdoorPerson;
                if (string.Equals(method, "people/area", StringComparison.OrdinalIgnoreCase))
                {
                    outdoorPerson = peopleObject[5].Number * zoneArea * flowPerPerson;
                }
                else if (string.Equals(method, "area/person", StringComparison.OrdinalIgnoreCase))
                {
                    outdoorPerson = zoneArea * flowPerPerson / peopleObject[6].Number;
                }
                else
                {
                    outdoorPerson = peopleObject[4].Number * flowPerPerson;
                }

                // The larger of the people and area flows is scaled by the effectiveness. For
                // example, 1.25 × max(0.1, 0.015) = 0.125.
                return zoneDistributionEff * Math.Max(outdoorPerson, zoneOAObject[3].Number * zoneArea);
            }

            // Any other method name takes field 4 of the outdoor-air object as the flow.
            return zoneOAObject[4].Number;
        }
    }
}
