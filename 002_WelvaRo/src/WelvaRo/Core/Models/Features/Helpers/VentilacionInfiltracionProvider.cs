/*
 * Adjusts an IDF model's outdoor-air ventilation and infiltration objects. UpdateSchedules runs a
 * fixed sequence around two static fields. It adds missing outdoor-air specifications for
 * conditioned zones, collects per-air-loop outdoor air data from branches and controllers, maps
 * each served zone to a schedule, lets zone fan coils and packaged units override that map, and
 * then rewrites each zone's DesignSpecification:OutdoorAir. AgregarInfiltracionesTerciario later
 * reads the map through GetOutdoorScheduleFromZone, so it needs UpdateSchedules to have run first.
 */
using OBRAVAN;
using OBRAVAN.Features;
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Helpers;
using System.Globalization;
using Informes;
using Informes.Modelo;

namespace WelvaRo.Core.Models.Features.Helpers
{
    internal static class VentilacionInfiltracionProvider
    {
        /// <summary>
        /// Relative tolerance between the zones' summed outdoor air and the loop airflow. Beyond 5%
        /// the loop flow is spread over its zones by floor area.
        /// </summary>
        const double AIRFLOWDEVIATION = 0.05;
        /// <summary>
        /// Zone name to outdoor-air schedule name, with exact-match keys. GenerateListSchedules
        /// builds it, GenerateFromOutdoorMixers overrides it, and GetOutdoorScheduleFromZone reads
        /// it. It stays null until UpdateSchedules runs.
        /// </summary>
        private static Dictionary<string, string> _zoneSchedules;
        /// <summary>
        /// One entry per air loop that has an outdoor air system and a fan whose name contains the
        /// loop name; GenerateOutdoorSchedules rebuilds it on every call.
        /// </summary>
        private static List<AirloopOutdoorData> _airloopOutdoorDataList;

        internal static void UpdateSchedules(ModeloEdificio modelo)
        {
            // Runs before the loop data is gathered, so conditioned zones already have a
            // specification object that the final step can edit in place.
            CompletaDesignSpecification(modelo);
            GenerateOutdoorSchedules(modelo.Idf);
            // The zone map is built from loop data first; the units' schedules then override it.
            GenerateListSchedules();
            GenerateFromOutdoorMixers(modelo.Idf);
            // Last, because it needs both the loop list and each loop's chosen schedule.
            UpdateDesignSpecifications(modelo.Idf);
        }

        /// <summary>
        /// Returns an empty string for a zone with no mapped schedule, and throws if called before
        /// UpdateSchedules because the map is still null.
        /// </summary>
        internal static string GetOutdoorScheduleFromZone(string zoneName) => _zoneSchedules.TryGetValue(zoneName, out var value) ? value : string.Empty;


        /// <summary>
        /// Acts only when Global.Instance.EsTerciario is set. It computes one air-change rate with
        /// Infiltraciones and adds a ZoneInfiltration:DesignFlowRate to each habitable zone.
        /// </summary>
        internal static void AgregarInfiltracionesTerciario(ModeloEdificio modelo)
        {
            if (!Global.Instance.EsTerciario)
                return;

            var Idf = modelo.Idf;
            var renh = new Infiltraciones(modelo).Calcular();
            List<string> listProcesados = new List<string>();
            // A zero rate adds no infiltration objects at all.
            if (renh == 0)
                return;

            foreach (var zona in modelo.Zonas.Habitables)
            {
                // Zones with an outdoor-air schedule get infiltration on that schedule's name plus
                // _Inverted; other zones use the default Siempre.
                var schedule = GetOutdoorScheduleFromZone(zona);
                if (!string.Equals(schedule, string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    // Looks the schedule up as Schedule:Compact, then as Schedule:Year. If neither
                    // exists, the zone gets no infiltration object.
                    var item = (Idf["Schedule:Compact"].GetByName(schedule) ?? Idf["Schedule:Year"].GetByName(schedule));
                    if (item is not null)
                    {
                        // A schedule shared by several zones is inverted only once. The list may
                        // hold repeats, but only Contains reads it.
                        if (!listProcesados.Contains(schedule))
                            item.InvertSchedule();

                        listProcesados.Add(schedule);
                        LoadInfiltracionZona(Idf, zona, renh, item.Name + "_Inverted");
                    }
                }
                else
                    LoadInfiltracionZona(Idf, zona, renh);
            }
        }

        private static void CompletaDesignSpecification(ModeloEdificio modelo)
        {
            var Idf = modelo.Idf;
            // Skipped for residential models. For conditioned zones, a match is any existing
            // specification whose name passes ContainsWord with the zone name; zones without one
            // get a new AirChanges/Hour object on Siempre.
            if (Global.Instance.EsResidencial) return;


            foreach (var zone in modelo.Zonas.Where(x => x.EsAcondicionada))
            {
                var currentZspec = Idf["DesignSpecification:OutdoorAir"].FirstOrDefault(o => o.Name.ContainsWord(zone.Nombre));

                if (currentZspec is null)
                    Idf.Load($"DesignSpecification:OutdoorAir,{zone.Nombre} Design Specification Outdoor Air Object,AirChanges/Hour,,,,0,Siempre;");
            }
        }

        /// <summary>
        /// For each AirLoopHVAC, field 4 names its BranchList, and each listed branch is read as
        /// components of type and name. If the loop has an AirLoopHVAC:OutdoorAirSystem, the first
        /// fan whose name contains the loop name yields one AirloopOutdoorData. It holds the
        /// Sizing:System field 2 value, the loop's zones, the controller data and the fan's
        /// availability schedule.
        /// </summary>
        private static void GenerateOutdoorSchedules(IdfReader Idf)
        {
            var airloops = Idf["AirLoopHVAC"];
            var airloopZones = Idf.GetAirloopZones();
            _airloopOutdoorDataList = new List<AirloopOutdoorData>();
            foreach (var loop in airloops)
            {
                // First throws when no BranchList name matches field 4; Skip(1) drops the list's
                // own name field.
                var branches = Idf["BranchList"]
                                .First(x => string.Equals(x[0].Value, loop[4].Value, StringComparison.OrdinalIgnoreCase))
                                .Fields.Select(f => f.Value)
                                .Skip(1)
                                .ToList();
                List<Component> components = new List<Component>();
                foreach (var branch in Idf["Branch"].Where(x => branches.Contains(x[0].Value)))
                {
                    // Starting at field 2 in steps of 4 takes the type at i and the name at i+1
                    // (fields 2/3, 6/7, 10/11, …); the other two fields of each group are not
                    // read.
                    for (int i = 2; i < branch.Count; i += 4)
                    {
                        var component = new Component();
                        component.Type = branch[i].Value;
                        component.Name = branch[i + 1].Value;
                        components.Add(component);
                    }
                }

                foreach (var component in components)
                {
                    if (string.Equals(component.Type, "AirLoopHVAC:OutdoorAirSystem", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var c in components)
                        {
                            // A loop without such a fan adds no data, so its zones stay out of the
                            // schedule map.
                            if (c.Type.StartsWith("Fan:", StringComparison.OrdinalIgnoreCase) && c.Name.IndexOf(loop.Name, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                AirloopOutdoorData data = new AirloopOutdoorData();
                                _airloopOutdoorDataList.Add(data);
                                var sizingSystem = Idf["Sizing:System"].GetByName(loop.Name);
                                data.SizingFlow = sizingSystem[2].Value;
                                data.Zones = airloopZones[loop.Name];
                                FillOutdoorData(Idf, component.Name, data);

                                var availabilityField = Idf[c.Type].FirstOrDefault(o => string.Equals(o.Name, c.Name, StringComparison.OrdinalIgnoreCase))["Availability Schedule Name"];
                                // When the fan has no availability field, the data is kept but
                                // AirloopFlowSchedule is left unset.
                                if (availabilityField is null) break;
                                data.AirloopFlowSchedule = availabilityField;
                                break;
                            }
                        }
                        // Only the loop's first outdoor air system is considered.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows field 1 of the outdoor air system to its AirLoopHVAC:ControllerList and takes
        /// the name after the first Controller:OutdoorAir entry. It then copies that controller's
        /// minimum outdoor air flow and schedule; any missing link leaves both unset.
        /// </summary>
        private static void FillOutdoorData(IdfReader Idf, string airloopOutdoorAirSystemName, AirloopOutdoorData airloopOutdoorData)
        {
            var outdoorAirSystem = Idf["AirLoopHVAC:OutdoorAirSystem"].FirstOrDefault(o => string.Equals(o.Name, airloopOutdoorAirSystemName, StringComparison.OrdinalIgnoreCase));

            string outdoorControllerName = string.Empty;

            if (outdoorAirSystem is not null)
            {
                var controllerListName = outdoorAirSystem[1].Value;
                var controllerList = Idf["AirLoopHVAC:ControllerList"].GetByName(controllerListName);

                if (controllerList is not null)
                {
                    for (int i = 0; i < controllerList.Fields.Count; i++)
                    {
                        if (string.Equals(controllerList.Fields[i].Value, "Controller:OutdoorAir", StringComparison.OrdinalIgnoreCase))
                        {
                            outdoorControllerName = controllerList.Fields[i + 1].Value;
                            break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(outdoorControllerName))
            {
                var outdoorController = Idf["Controller:OutdoorAir"].GetByName(outdoorControllerName);
                if (outdoorController is not null)
                {
                    airloopOutdoorData.MinOutdoorFlow = outdoorController["Minimum Outdoor Air Flow Rate"].Value;
                    airloopOutdoorData.MinOutdoorSchedule = outdoorController["Minimum Outdoor Air Schedule Name"].Value;
                }
            }
        }

        /// <summary>
        /// Builds the map fresh from the loop data. Add throws if one zone appears under two
        /// recorded loops.
        /// </summary>
        private static void GenerateListSchedules()
        {
            _zoneSchedules = new Dictionary<string, string>();

            foreach (var airloopOutdoorData in _airloopOutdoorDataList)
            {
                var schedule = airloopOutdoorData.GetSchedule();
                foreach (var zone in airloopOutdoorData.Zones)
                {
                    _zoneSchedules.Add(zone, schedule);
                }
            }
        }

        /// <summary>
        /// Fan coils with an outdoor air schedule, and the three packaged or heat pump types with
        /// any positive outdoor air flow, map their zone to their supply fan's availability
        /// schedule, replacing any loop schedule. The zone is the first HVACZones entry whose
        /// equipment includes the unit, and First throws if none does.
        /// </summary>
        private static void GenerateFromOutdoorMixers(IdfReader Idf)
        {
            HVACZones hvacZone = new HVACZones(Idf);
            foreach (var fancoil in Idf["ZoneHVAC:FourPipeFanCoil"])
            {
                if (!string.IsNullOrEmpty(fancoil["Outdoor Air Schedule Name"]))
                {
                    var availabilitySchedule = Idf[fancoil["Supply Air Fan Object Type"]].First(o => string.Equals(o.Name, fancoil["Supply Air Fan Name"], StringComparison.OrdinalIgnoreCase))["Availability Schedule Name"];
                    AddOrUpdateSchedule(hvacZone.List.First(x => x.Equipment.Select(e => e.Name).Contains(fancoil.Name)).Name, availabilitySchedule);
                }
            }

            foreach (var equipment in Idf["ZoneHVAC:PackagedTerminalAirConditioner", "ZoneHVAC:PackagedTerminalHeatPump", "ZoneHVAC:WaterToAirHeatPump"])
            {
                // Sums the three outdoor air flows: 0 + 0 + 0.05 passes, while all zeros skip the
                // unit.
                if (equipment["Cooling Outdoor Air Flow Rate"].Number + equipment["Heating Outdoor Air Flow Rate"].Number + equipment["No Load Outdoor Air Flow Rate"].Number > 0.0)
                {
                    var availabilitySchedule = Idf[equipment["Supply Air Fan Object Type"]].First(o => string.Equals(o.Name, equipment["Supply Air Fan Name"], StringComparison.OrdinalIgnoreCase))["Availability Schedule Name"];
                    AddOrUpdateSchedule(hvacZone.List.First(x => x.Equipment.Select(e => e.Name).Contains(equipment.Name)).Name, availabilitySchedule);
                }
            }
        }

        /// <summary>
        /// Overwrites an existing entry, unlike the Add used when the map is first built.
        /// </summary>
        private static void AddOrUpdateSchedule(string zone, string schedule)
        {
            if (_zoneSchedules.ContainsKey(zone))
                _zoneSchedules[zone] = schedule;
            else
                _zoneSchedules.Add(zone, schedule);
        }

        private static void UpdateDesignSpecifications(IdfReader Idf)
        {
            Dictionary<string, double> zonesArea = null;
            foreach (var airloopData in _airloopOutdoorDataList)
            {
                // Precedence comes from later parses overwriting earlier ones: minimum outdoor
                // flow wins, then loop flow, then sizing flow. For example, SizingFlow "3.0" with
                // MinOutdoorFlow "1.2" gives 1.2, and unparsable text leaves the previous value.
                double airflow = 0;
                if (double.TryParse(airloopData.SizingFlow, NumberStyles.Any, CultureInfo.InvariantCulture, out var sizingFlow))
                    airflow = sizingFlow;

                if (double.TryParse(airloopData.AirloopFlow, NumberStyles.Any, CultureInfo.InvariantCulture, out var airloopFlow))
                    airflow = airloopFlow;

                if (double.TryParse(airloopData.MinOutdoorFlow, NumberStyles.Any, CultureInfo.InvariantCulture, out var minOutdoorFlow))
                    airflow = minOutdoorFlow;

                double zoneventilationFlow = 0;
                double totalSizingOa = 0;

                var zones = Idf["Zone"];
                foreach (var zone in airloopData.Zones)
                {
                    // Adds up the outdoor air each zone of the loop already requests, through
                    // GetOutdoorAirFlow.
                    totalSizingOa += zones.GetByName(zone).GetOutdoorAirFlow();
                }

                // Zones summing 1.0 against a loop airflow of 1.2 give 0.2/1.2 ≈ 0.167 > 0.05, so
                // the flow is redistributed; a sum of 1.15 gives ≈ 0.042 and is left alone. When
                // airflow is 0 this yields infinity or NaN, and the airflow != 0 test keeps that
                // from triggering.
                var deviation = Math.Abs(totalSizingOa - airflow) / airflow;
                if (airflow != 0 && deviation > AIRFLOWDEVIATION)
                {
                    // Zone floor areas are read from field 9 once, and only when some loop needs
                    // redistributing.
                    zonesArea ??= Idf["Zone"].GetData(volume: 9);

                    double zonesTotalArea = 0;
                    foreach (var zone in airloopData.Zones)
                        zonesTotalArea += zonesArea[zone];

                    // Spreads the loop flow in proportion to floor area; for example 2.0 m³/s over
                    // 400 m² gives 0.005 per unit area, written as Flow/Area.
                    zoneventilationFlow = airflow / zonesTotalArea;
                }

                // Every zone of the loop gets the loop's schedule. A new specification uses
                // Flow/Area with zoneventilationFlow, which is still 0 when no redistribution
                // happened. An existing one gets field 6 set, and its method and field 3 are
                // rewritten only when redistributing.
                foreach (var zone in airloopData.Zones)
                {
                    var item = Idf["DesignSpecification:OutdoorAir"].FirstOrDefault(o => o.Name.ContainsWord(zone));
                    if (item is null)
                        Idf.Load($"DesignSpecification:OutdoorAir,{zone} Design Specification Outdoor Air Object, Flow/Area, ,{zoneventilationFlow.ToText()},,,{airloopData.GetSchedule()},;");
                    else
                    {
                        item[6].Value = airloopData.GetSchedule();
                        if (airflow != 0 && deviation > AIRFLOWDEVIATION)
                        {
                            item[1].Value = "Flow/Area";
                            item[3].Number = zoneventilationFlow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one infiltration object named Infiltracion plus the zone name, at renh air changes
        /// per hour, on the given schedule or Siempre.
        /// </summary>
        private static void LoadInfiltracionZona(IdfReader Idf, string zona, double renh, string schedule = "Siempre")
        {
            Idf.Load($"ZoneInfiltration:DesignFlowRate,Infiltracion{zona},{zona},{schedule},AirChanges/Hour,,,,{renh.ToText()},1,0,0,0;");
        }
    }

    /// <summary>
    /// One air loop's outdoor air values kept as raw IDF text, parsed later with the invariant
    /// culture when the specifications are updated.
    /// </summary>
    public class AirloopOutdoorData
    {
        public string MinOutdoorFlow { get; set; }
        public string AirloopFlow { get; set; }
        public string MinOutdoorSchedule { get; set; }
        public string AirloopFlowSchedule { get; set; }
        public List<string> Zones { get; set; } = new List<string>();
        public string SizingFlow { get; set; }
        public double SizingMultiplier { get; set; }

        /// <summary>
        /// Prefers the controller's minimum outdoor air schedule and falls back to the fan
        /// availability schedule; the result can be null if neither was found.
        /// </summary>
        public string GetSchedule()
        {
            return (string.IsNullOrEmpty(MinOutdoorSchedule) ? AirloopFlowSchedule : MinOutdoorSchedule);
        }
    }
}
