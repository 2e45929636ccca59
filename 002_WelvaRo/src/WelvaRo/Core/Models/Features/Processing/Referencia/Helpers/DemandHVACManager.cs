/*
 * Prepares an EnergyPlus IDF for a demand calculation by stripping every object whose class is not
 * in an allowed list and then giving each conditioned zone an ideal loads air system.
 * RemoveExistentesIntroduceIdeales runs the removal first and the insertion second.
 * IntroduceResultadosDemanda separately requests whole-run sensible heating and cooling energy for
 * those systems. Two removal variants are present: EliminaHVACExistentesOld builds its allowed
 * list from class groups read out of the Energy+.idd file in the EnergyPlus folder, while
 * EliminaHVACExistentes uses a fixed list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;
using OBRAVAN;
using System.Text.RegularExpressions;
using SharpCompress.IO;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers
{
    internal static class DemandHVACManager
    {
        /// <summary>
        /// The order matters: ZoneHVAC classes are not in the allowed list, so running the removal
        /// after the insertion would delete the ideal systems just added.
        /// </summary>
        internal static void RemoveExistentesIntroduceIdeales(ModeloEdificio modelo, IdfReader idf)
        {
            // Elimina HVAC existente
            EliminaHVACExistentes(idf);

            // Asigna sistemas HVAC ideales
            AsignaSistemasIdeales(modelo, idf);
        }

        private static void AsignaSistemasIdeales(ModeloEdificio modelo, IdfReader idf)
        {
            Global global = Global.Instance;
            ListaZonas zonas = modelo.Zonas;
            // Tertiary buildings get ideal systems only in zones flagged as conditioned; any other
            // building gets them in every habitable zone.
            IEnumerable<Zona> zonasAcondicionadas = global.EsTerciario ? zonas.Where(x => x.EsAcondicionada) : zonas.Where(x => x.EsHabitable);
            foreach (Zona zone in zonasAcondicionadas)
            {              
                // DesignSpecification:OutdoorAir is in the allowed list, so it survives the
                // removal and can still be found here; the first object whose name contains the
                // zone name through ContainsWord is used. If none matches, the outdoor-air field
                // is left empty.
                IdfObject oa = idf["DesignSpecification:OutdoorAir"].FirstOrDefault(o => o.Name.ContainsWord(zone.Nombre));
                string oaname = oa != null ? oa.Name : "";
                // The availability schedule is referenced by the name Siempre, so a schedule with
                // that name must exist in the IDF. The numbers are the maximum heating and minimum
                // cooling supply air temperatures (50 and 13) and the matching humidity ratio
                // limits. NoLimit leaves heating and cooling capacity uncapped, and
                // dehumidification, humidification, demand-controlled ventilation, economizer and
                // heat recovery are all off.
                idf.Load($"ZoneHVAC:IdealLoadsAirSystem,{zone.Nombre} Ideal Loads System, Siempre, " +
                    $"{zone.Nombre} Ideal Loads Supply Inlet" +
                    $",,, 50, 13, 0.0156, 0.0077, NoLimit,,,NoLimit,,,,,None,,None,{oaname},,None,NoEconomizer,None;");
                // The list name "<zone> Equipment" and the system name must match the names used
                // in the ideal loads object and the connections object exactly. The system takes
                // sequence 1 for both cooling and heating.
                idf.Load($"ZoneHVAC:EquipmentList,{zone.Nombre} Equipment," + 
                    $"SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,{zone.Nombre} Ideal Loads System,1,1,,;");
                // The zone inlet node here is the ideal system's supply node, which ties the
                // system to the zone's air node and return node.
                idf.Load($"ZoneHVAC:EquipmentConnections,{zone.Nombre},{zone.Nombre} Equipment,{zone.Nombre} Ideal Loads Supply Inlet,,{zone.Nombre}AirNode,{zone.Nombre}ReturnNode;");

            }
        }

        internal static void IntroduceResultadosDemanda(IdfReader idf)
        {
            // Resultados componentes demanda
            idf.Load("Output:Variable,*,Zone Ideal Loads Supply Air Sensible Cooling Energy,Runperiod;");
            idf.Load("Output:Variable,*,Zone Ideal Loads Supply Air Sensible Heating Energy,Runperiod;");
        }

        internal static void EliminaHVACExistentesOld(IdfReader idf)
        {
            // These group names must appear as \group headings in the IDD; a missing one makes the
            // dictionary indexer below throw KeyNotFoundException.
            string[] grupos =
                [
                "Simulation Parameters",
                "Location and Climate",
                "Schedules",
                "Surface Construction Elements",
                "Thermal Zones and Surfaces",
                "Internal Gains",
                "Zone HVAC Controls and Thermostats",
                "Output Reporting"
                ];
            string[] clasesAdicionales = ["ZoneInfiltration:DesignFlowRate", "ZoneVentilation:DesignFlowRate", "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients", "SurfaceProperty:OtherSideConditionsModel"];
            Dictionary<string, List<string>> clases = GetIDDClases(idf);
            List<string> idfClasses = [];
            foreach (var grupo in grupos)
            {
                idfClasses.AddRange(clases[grupo]);
                // The extra classes are appended once per group, so they repeat; that only
                // duplicates entries and leaves the filter's result unchanged.
                idfClasses.AddRange(clasesAdicionales);
            }
            // Every object whose class is outside the collected list is removed.
            idf.RemoveAll(x => !idfClasses.ContainsIgnoreCase(x.IdfClass));
        }

        private static Dictionary<string, List<string>> GetIDDClases(IdfReader idf)
        {
            // The file name is concatenated directly, so EnergyPlusPath must already end with a
            // directory separator.
            string idd = idf.EnergyPlusPath + "Energy+.idd";
            if (!File.Exists(idd))
            {
                throw new FileNotFoundException("Idd file not found. Please check the path for Energy+.idd file.", idd);
            }

            // Maps each IDD group heading to the class names declared under it, with
            // case-insensitive group keys; classes read before the first heading go under the
            // empty-string key.
            Dictionary<string, List<string>> entries = new(StringComparer.OrdinalIgnoreCase);
            using (TextReader reader = new StreamReader(idd, System.Text.Encoding.UTF8))
            {
                string clase = string.Empty;
                string grupo = string.Empty;
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine()?.Trim();
                    if (line.StartsWith(@"\group", StringComparison.OrdinalIgnoreCase))
                    {
                        // The text after "\group " (seven characters) is the group name; for
                        // "\group Schedules" this gives "Schedules".
                        grupo = line.Substring(7, line.Length - 7);
                    }
                    else if (line.StartsWith("!", StringComparison.OrdinalIgnoreCase) ||
                        line.StartsWith(@"\", StringComparison.OrdinalIgnoreCase) ||
                        line.Length < 1)
                    {
                        // Comments, field annotations starting with a backslash, and blank lines
                        // are skipped. A \group line is not skipped, but the class pattern below
                        // cannot match it because it starts with a backslash.
                        continue;
                    }
                    // A class header is a line made only of word characters, colons, hyphens and
                    // spaces followed by a final comma, so "Schedule:Compact," yields
                    // "Schedule:Compact". Field lines fail because they carry a backslash
                    // annotation.
                    var rbegin = new Regex(@"^([\w:\- ]+)([,])$");
                    var m = rbegin.Match(line);
                    if (m.Success)
                    {
                        clase = m.Groups[1].Value;
                        if (!entries.ContainsKey(grupo))
                        {
                            entries.Add(grupo, new List<string>());
                        }
                        entries[grupo].Add(clase);
                    }
                }
            }
            return entries;
        }

        internal static void EliminaHVACExistentes(IdfReader idf)
        {
            // Fixed list of classes to keep. Duplicate entries in the initializer are harmless
            // because HashSet.Add ignores repeats without throwing. Any class not listed,
            // including all ZoneHVAC objects, is removed.
            HashSet<string> idfClasses = new()
            {
                "Version",
                "SimulationControl",
                "PerformancePrecisionTradeoffs",
                "Building",
                "ShadowCalculation",
                "SurfaceConvectionAlgorithm:Inside",
                "SurfaceConvectionAlgorithm:Outside",
                "HeatBalanceAlgorithm",
                "HeatBalanceSettings:ConductionFiniteDifference",
                "ZoneAirHeatBalanceAlgorithm",
                "ZoneAirContaminantBalance",
                "ZoneAirMassFlowConservation",
                "ZoneCapacitanceMultiplier:ResearchSpecial",
                "Timestep",
                "ConvergenceLimits",
                "HVACSystemRootFindingAlgorithm",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",

                "Site:Location",
                "Site:VariableLocation",
                "SizingPeriod:DesignDay",
                "SizingPeriod:WeatherFileDays",
                "SizingPeriod:WeatherFileConditionType",
                "RunPeriod",
                "RunPeriodControl:SpecialDays",
                "RunPeriodControl:DaylightSavingTime",
                "WeatherProperty:SkyTemperature",
                "Site:WeatherStation",
                "Site:HeightVariation",
                "Site:GroundTemperature:BuildingSurface",
                "Site:GroundTemperature:FCfactorMethod",
                "Site:GroundTemperature:Shallow",
                "Site:GroundTemperature:Deep",
                "Site:GroundTemperature:Undisturbed:FiniteDifference",
                "Site:GroundTemperature:Undisturbed:KusudaAchenbach",
                "Site:GroundTemperature:Undisturbed:Xing",
                "Site:GroundDomain:Slab",
                "Site:GroundDomain:Basement",
                "Site:GroundReflectance",
                "Site:GroundReflectance:SnowModifier",
                "Site:WaterMainsTemperature",
                "Site:Precipitation",
                "RoofIrrigation",
                "Site:SolarAndVisibleSpectrum",
                "Site:SpectrumData",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "ScheduleTypeLimits",
                "Schedule:Day:Hourly",
                "Schedule:Day:Interval",
                "Schedule:Day:List",
                "Schedule:Week:Daily",
                "Schedule:Week:Compact",
                "Schedule:Year",
                "Schedule:Compact",
                "Schedule:Constant",
                "Schedule:File:Shading",
                "Schedule:File",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "Material",
                "Material:NoMass",
                "Material:InfraredTransparent",
                "Material:AirGap",
                "Material:RoofVegetation",
                "WindowMaterial:SimpleGlazingSystem",
                "WindowMaterial:Glazing",
                "WindowMaterial:GlazingGroup:Thermochromic",
                "WindowMaterial:Glazing:RefractionExtinctionMethod",
                "WindowMaterial:Gas",
                "WindowGap:SupportPillar",
                "WindowGap:DeflectionState",
                "WindowMaterial:GasMixture",
                "WindowMaterial:Gap",
                "WindowMaterial:Shade",
                "WindowMaterial:ComplexShade",
                "WindowMaterial:Blind",
                "WindowMaterial:Screen",
                "WindowMaterial:Shade:EquivalentLayer",
                "WindowMaterial:Drape:EquivalentLayer",
                "WindowMaterial:Blind:EquivalentLayer",
                "WindowMaterial:Screen:EquivalentLayer",
                "WindowMaterial:Glazing:EquivalentLayer",
                "WindowMaterial:Gap:EquivalentLayer",
                "MaterialProperty:MoisturePenetrationDepth:Settings",
                "MaterialProperty:PhaseChange",
                "MaterialProperty:PhaseChangeHysteresis",
                "MaterialProperty:VariableThermalConductivity",
                "MaterialProperty:HeatAndMoistureTransfer:Settings",
                "MaterialProperty:HeatAndMoistureTransfer:SorptionIsotherm",
                "MaterialProperty:HeatAndMoistureTransfer:Suction",
                "MaterialProperty:HeatAndMoistureTransfer:Redistribution",
                "MaterialProperty:HeatAndMoistureTransfer:Diffusion",
                "MaterialProperty:HeatAndMoistureTransfer:ThermalConductivity",
                "MaterialProperty:GlazingSpectralData",
                "Construction",
                "Construction:CfactorUndergroundWall",
                "Construction:FfactorGroundFloor",
                "Construction:InternalSource",
                "Construction:AirBoundary",
                "WindowThermalModel:Params",
                "WindowsCalculationEngine",
                "Construction:ComplexFenestrationState",
                "Construction:WindowEquivalentLayer",
                "Construction:WindowDataFile",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "GlobalGeometryRules",
                "GeometryTransform",
                "Zone",
                "ZoneList",
                "ZoneGroup",
                "BuildingSurface:Detailed",
                "Wall:Detailed",
                "RoofCeiling:Detailed",
                "Floor:Detailed",
                "Wall:Exterior",
                "Wall:Adiabatic",
                "Wall:Underground",
                "Wall:Interzone",
                "Roof",
                "Ceiling:Adiabatic",
                "Ceiling:Interzone",
                "Floor:GroundContact",
                "Floor:Adiabatic",
                "Floor:Interzone",
                "FenestrationSurface:Detailed",
                "Window",
                "Door",
                "GlazedDoor",
                "Window:Interzone",
                "Door:Interzone",
                "GlazedDoor:Interzone",
                "WindowShadingControl",
                "WindowProperty:FrameAndDivider",
                "WindowProperty:AirflowControl",
                "WindowProperty:StormWindow",
                "InternalMass",
                "Shading:Site",
                "Shading:Building",
                "Shading:Site:Detailed",
                "Shading:Building:Detailed",
                "Shading:Overhang",
                "Shading:Overhang:Projection",
                "Shading:Fin",
                "Shading:Fin:Projection",
                "Shading:Zone:Detailed",
                "ShadingProperty:Reflectance",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "People",
                "ComfortViewFactorAngles",
                "Lights",
                "ElectricEquipment",
                "GasEquipment",
                "HotWaterEquipment",
                "SteamEquipment",
                "OtherEquipment",
                "ElectricEquipment:ITE:AirCooled",
                "ZoneBaseboard:OutdoorTemperatureControlled",
                "SwimmingPool:Indoor",
                "ZoneContaminantSourceAndSink:CarbonDioxide",
                "ZoneContaminantSourceAndSink:Generic:Constant",
                "SurfaceContaminantSourceAndSink:Generic:PressureDriven",
                "ZoneContaminantSourceAndSink:Generic:CutoffModel",
                "ZoneContaminantSourceAndSink:Generic:DecaySource",
                "SurfaceContaminantSourceAndSink:Generic:BoundaryLayerDiffusion",
                "SurfaceContaminantSourceAndSink:Generic:DepositionVelocitySink",
                "ZoneContaminantSourceAndSink:Generic:DepositionRateSink",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "ZoneControl:Humidistat",
                "ZoneControl:Thermostat",
                "ZoneControl:Thermostat:OperativeTemperature",
                "ZoneControl:Thermostat:ThermalComfort",
                "ZoneControl:Thermostat:TemperatureAndHumidity",
                "ThermostatSetpoint:SingleHeating",
                "ThermostatSetpoint:SingleCooling",
                "ThermostatSetpoint:SingleHeatingOrCooling",
                "ThermostatSetpoint:DualSetpoint",
                "ThermostatSetpoint:ThermalComfort:Fanger:SingleHeating",
                "ThermostatSetpoint:ThermalComfort:Fanger:SingleCooling",
                "ThermostatSetpoint:ThermalComfort:Fanger:SingleHeatingOrCooling",
                "ThermostatSetpoint:ThermalComfort:Fanger:DualSetpoint",
                "ZoneControl:Thermostat:StagedDualSetpoint",
                "ZoneControl:ContaminantController",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
                "Output:VariableDictionary",
                "Output:Surfaces:List",
                "Output:Surfaces:Drawing",
                "Output:Schedules",
                "Output:Constructions",
                "Output:EnergyManagementSystem",
                "OutputControl:SurfaceColorScheme",
                "Output:Table:SummaryReports",
                "Output:Table:TimeBins",
                "Output:Table:Monthly",
                "Output:Table:Annual",
                "OutputControl:Table:Style",
                "OutputControl:ReportingTolerances",
                "Output:Variable",
                "Output:Meter",
                "Output:Meter:MeterFileOnly",
                "Output:Meter:Cumulative",
                "Output:Meter:Cumulative:MeterFileOnly",
                "Meter:Custom",
                "Meter:CustomDecrement",
                "OutputControl:Files",
                "Output:JSON",
                "Output:SQLite",
                "Output:EnvironmentalImpactFactors",
                "EnvironmentalImpactFactors",
                "FuelFactors",
                "Output:Diagnostics",
                "Output:DebuggingData",
                "Output:PreprocessorMessage",
                "ZoneInfiltration:DesignFlowRate",
                "ZoneVentilation:DesignFlowRate",
                "DesignSpecification:OutdoorAir",
                "SurfaceProperty:OtherSideCoefficients",
                "SurfaceProperty:OtherSideConditionsModel",
            };
            // Removes every object whose class is not in the set, with the comparison done through
            // ContainsIgnoreCase.
            idf.RemoveAll(x => !idfClasses.ContainsIgnoreCase(x.IdfClass));
        }
    }
}
