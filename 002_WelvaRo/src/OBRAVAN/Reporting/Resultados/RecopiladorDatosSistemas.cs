/*
 * Gathers the HVAC, lighting and renewable-energy data of one simulated building into report-ready
 * collections. It reads the input model through Idf, result series through Eso and sizing and
 * lighting tables through Csv. Recopilar is the entry point and runs a fixed sequence. It builds
 * the air-loop, plant-loop and zone models and resets the per-component dictionaries. It fills
 * capacities from the tables and hands this instance to the helper classes. Only then do the
 * builders run, turning components into SistemasSecundarios, Fans, pumps, towers, lighting spaces
 * and supplementary generators. Most lookups are by component name, so a missing name surfaces as
 * KeyNotFoundException from a dictionary or InvalidOperationException from First.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Calrovia;
using OBRAVAN.Reporting.Resultados.Components;
using OBRAVAN.Reporting.Sistemas;
using WelvaRo.Core.Reporting.Resultados.Helpers;
using WelvaRo.Core.Reporting.Resultados.Helpers.ACS;
using WelvaRo.Core.Reporting.Resultados.Helpers.HVAC;
using EpNet;
using EpNet.Results;
using Informes.Xml;
using static Informes.Xml.EnergiasRenovables;
using static Informes.Xml.InstalacionesIluminacion;
using static Informes.Xml.InstalacionesTermicas;
using Helpers = WelvaRo.Core.Reporting.Resultados.Helpers;
using TipoTanque = WelvaRo.Core.Reporting.Resultados.Helpers.TipoTanque;
namespace OBRAVAN.Reporting.Resultados
{
    /// <summary>
    /// Inputs and collected outputs live on the same instance. The helpers called from
    /// RecopilarRendimientos receive that instance, so they can read and write any of its public or
    /// internal members.
    /// </summary>
    public class RecopiladorDatosSistemas
    {
        /// <summary>
        /// KW to Count Supplemental Heating
        /// </summary>
        private const int KWHtoCountSUPLEMENTAL = 1;
        /// <summary>
        /// Input model: every class lookup such as Idf["Zone"] and the loop and zone models built
        /// in Recopilar read from it.
        /// </summary>
        internal IdfReader Idf { get; set; }
        /// <summary>
        /// Result series store. Besides being queried, it receives the derived series that
        /// AddMedioambiente and the ACS method add, so later queries in the same run also see
        /// those.
        /// </summary>
        public EsoReader Eso { get; set; }
        /// <summary>
        /// Tabular report that supplies equipment capacities, zone sensible heating and cooling
        /// loads, and interior lighting power.
        /// </summary>
        internal TableReader Csv { get; set; }
        /// <summary>
        /// Efficiency and capacity dictionaries are all keyed by component name. Builders read them
        /// with the indexer, so an absent name throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, double> RendimientosEstacionales { get; set; }
        public Dictionary<string, double> RendimientosNominales { get; set; }
        public Dictionary<string, double> Potencias { get; set; }
        /// <summary>
        /// Per-component records of consumption, demand, fuel and efficiency. This class only looks
        /// them up by name with First.
        /// </summary>
        public List<Components.Consumption> ConsumosCalor { get; set; }
        /// <summary>
        /// Filled by RecopilarMeters with hourly meter series; any series in J is converted to kWh
        /// there.
        /// </summary>
        public List<EpNet.Results.ResultSet> Meters { get; set; } = [];
        public Dictionary<string, double> Demandas { get; set; }
        internal List<TipoTanque> TiposDeTanque { get; set; }
        internal double CTE_DEMANDA_ACS_PCT_BIOMASA { get; set; }
        internal double CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA { get; set; }
        internal Vector MeterToVector(string meter)
        {
            return MeterProvider.MeterToVector(meter);
        }
        /// <summary>
        /// Each builder appends one entry per fan, carrying the capacities of the system that fan
        /// serves. VentiladoresTorresyBombas later finds a fan here by name to build its service
        /// label.
        /// </summary>
        public List<Fan> Fans { get; set; } = [];
        /// <summary>
        /// Names of ACS plant loops whose demand side holds nothing but WaterUse:Connections,
        /// recorded by the ACS method.
        /// </summary>
        List<string> _equiposQueSoloDanACS = [];
        public List<SistemaSecundario> SistemasSecundarios { get; set; }
        /// <summary>
        /// Generator lists filled by the ACS method and by SistemasSuplementarios.
        /// </summary>
        public List<Informes.Xml.InstalacionesTermicas.Generador> GeneradoresDeCalefaccion { get; set; } = [];
        public List<Informes.Xml.InstalacionesTermicas.Generador> GeneradoresDeRefrigeracion { get; set; } = [];
        public List<Informes.Xml.InstalacionesTermicas.Generador> InstalacionesACS { get; set; } = [];
        public List<Sistema> VentilacionyBombeo { get; set; } = [];
        public List<Sistema> TorresyRefrigeracion { get; set; } = [];
        public Informes.Xml.InstalacionesIluminacion InstalacionesIluminacion { get; set; } = new();
        public Informes.Xml.EnergiasRenovables EnergiasRenovables { get; set; } = new();

        /// <summary>
        /// Cooling capacities of low-temperature radiant units. The same unit name already keys its
        /// heating capacity in Potencias, so cooling needs a separate map. This dictionary uses the
        /// default, case-sensitive comparer.
        /// </summary>
        private Dictionary<string, double> PotenciasRadiantesFrio = [];

        /// <summary>
        /// Loop and zone models, rebuilt from Idf at the start of each Recopilar. Every zone and
        /// loop lookup below calls First on their lists, so they must be built before any builder
        /// runs.
        /// </summary>
        private AirLoops Airloops;
        private PlantLoops PlantLoops;
        private HVACZones HVACZones;
        /// <summary>
        /// Shared project-wide settings: the residential flag, the supplementary efficiencies and
        /// vector, and the accumulated ACS demand at 60.
        /// </summary>
        private Global _global;

        /// <summary>
        /// Only stores the readers; nothing is read or computed until Recopilar is called.
        /// </summary>
        public RecopiladorDatosSistemas(IdfReader idf, EsoReader eso, TableReader csvTable)
        {
            Idf = idf;
            Eso = eso;
            Csv = csvTable;
            _global = Global.Instance;
        }
        /// <summary>
        /// Same as the other constructor, except that it parses the table file itself using ',' as
        /// the column separator.
        /// </summary>
        public RecopiladorDatosSistemas(IdfReader idf, EsoReader eso, string CsvPath)
        {
            Idf = idf;
            Eso = eso;
            Csv = new TableReader(CsvPath, ',');
            _global = Global.Instance;
        }
        /// <summary>
        /// Ordering rules: Clear must precede RecopilarPotencias, because that method and the
        /// radiant builders use Add and need fresh dictionaries. Capacities are collected before
        /// the helpers run and before any builder reads Potencias. Fans must be complete before
        /// VentiladoresTorresyBombas labels fan services, or a fan would get no ServicioAsociado.
        /// </summary>
        public void Recopilar()
        {
            Airloops = new AirLoops(Idf);
            PlantLoops = new PlantLoops(Idf);
            HVACZones = new HVACZones(Idf);
            Clear();
            RecopilarPotencias();
            RecopilarRendimientos();
            GenerarSistemasSecundarios();
            GenerarEquiposZonales();
            GenerarVentiladoresExtraccion();
            VentiladoresTorresyBombas();
            Iluminacion();
            SistemasSuplementarios();
        }
        /// <summary>
        /// Splits each ACS plant loop's heat between domestic hot water and heating. It weights the
        /// tank and supplier consumption by an hourly demand fraction, registers the generators and
        /// publishes per-fuel ACS, TotalHeating and SolarACS series into Eso. It reads
        /// ConsumosCalor and the three efficiency and capacity dictionaries, so it needs them
        /// filled first.
        /// </summary>
        private void CalcularSolarACSDeprecated()
        {
            Dictionary<string, ResultSet> consumosTotales = [];
            ResultSet total = null;
            foreach (var constPlantLoop in PlantLoops.ACSPlantLoops)
            {
                ResultSet solarTotal = null;
                // Solar collectors are any equipment whose type contains "SolarCollector:", on
                // either the supply or the demand side. Their hourly heat series are summed into
                // solarTotal for this loop.
                foreach (var solarPanel in constPlantLoop.SupplyEquipment.Where(equipment => equipment.Type.IndexOf("SolarCollector:", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    if (Eso.TryGet(solarPanel.Name, "Solar Collector Heat Transfer Energy", Frequencies.Hourly, out ResultSet consumo))
                    {
                        solarTotal += consumo;
                    }
                }
                foreach (var solarPanel in constPlantLoop.DemandEquipment.Where(equipment => equipment.Type.IndexOf("SolarCollector:", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    if (Eso.TryGet(solarPanel.Name, "Solar Collector Heat Transfer Energy", Frequencies.Hourly, out ResultSet consumo))
                    {
                        solarTotal += consumo;
                    }
                }
                // The loop must contain a tank flagged EsTanqueAcsOCalefaccion, otherwise First
                // throws. A solar tank is optional.
                var tanque = constPlantLoop.SupplyEquipment.First(equipment => equipment.EsTanqueAcsOCalefaccion);
                var tanqueSolar = constPlantLoop.SupplyEquipment.FirstOrDefault(t => t.EsTanqueSolar);
                bool esSoloACS = false;
                var equiposNoACS = constPlantLoop.DemandEquipment.Where(equipment => string.Equals(equipment.Type, "WaterUse:Connections", StringComparison.OrdinalIgnoreCase));
                // The loop is treated as ACS-only when every demand component is a
                // WaterUse:Connections. For example, 3 demand components of which 3 are
                // connections sets esSoloACS, while 3 of 4 does not.
                if (equiposNoACS.Count() == constPlantLoop.DemandEquipment.Count())
                {
                    esSoloACS = true;
                    _equiposQueSoloDanACS.Add(constPlantLoop.Name);
                }
                ResultSet acsTotalDemanda = null;
                ResultSet acsTotalConsumo = null;
                _ = ConsumosCalor.First(c => string.Equals(c.Name, tanque.Name, StringComparison.OrdinalIgnoreCase)).Rendimiento;
                foreach (var consumer in equiposNoACS)
                {
                    // Each water-use connection adds its hourly hot-water energy to the ACS
                    // demand. When its supply temperature, return temperature and volume series
                    // all exist, it also feeds the global ACS demand.
                    if (Eso.TryGet(consumer.Name, "Water Use Connections Plant Hot Water Energy", Frequencies.Hourly, out ResultSet consumo))
                    {
                        acsTotalDemanda += consumo;
                        if (Eso.TryGet(consumer.Name, "Water Use Connections Hot Water Temperature", Frequencies.Hourly, out ResultSet tifs)
                            && Eso.TryGet(consumer.Name, "Water Use Connections Return Water Temperature", Frequencies.Hourly, out ResultSet treturn)
                            && Eso.TryGet(consumer.Name, "Water Use Connections Hot Water Volume", Frequencies.Hourly, out ResultSet v))
                        {
                            for (int m = 0; m < consumo.Count; m++)
                            {
                                // Each hour's volume is scaled by (60 − return) / (supply −
                                // return). For a volume of 100, a return of 10 and a supply of 45,
                                // this adds 100 × 50 / 35 ≈ 142.9.
                                _global.DemandaACSa60C_ldia += v[m] * (60 - treturn[m]) / (tifs[m] - treturn[m]);
                            }
                        }
                    }
                }
                _global.DemandaACSa60C_ldia = (_global.DemandaACSa60C_ldia) / 0.365;   //Meses Día

                if (Eso.TryGet(tanque.Name, "Water Heater Use Side Heat Transfer Energy", Frequencies.Hourly, out ResultSet consumo1))//Hot Water
                {
                    acsTotalConsumo -= consumo1;
                }
                ResultSet consumo2 = null;
                if (tanqueSolar != null && Eso.TryGet(tanqueSolar.Name, "Water Heater Use Side Heat Transfer Energy", Frequencies.Hourly, out consumo2))
                {
                    acsTotalConsumo -= consumo2;
                }
                ResultSet fraccion = null;
                // fraccion is the hourly ratio of water-use demand to acsTotalConsumo. It is
                // computed only when both series were found.
                if (acsTotalConsumo.IsNotNull() && acsTotalDemanda.IsNotNull())
                {
                    fraccion = acsTotalDemanda / acsTotalConsumo;
                }
                if (esSoloACS)
                {
                    //Si la instalación es exclusivamente de ACS, no existen pérdidas de distribución y almacenamiento,
                    //por tanto, la demanda corresponde directamente con el consumo.
                    for (int k = 0; k < fraccion.Count; k++)
                    {
                        fraccion[k] = 1;
                    }
                }
                // Solar heat is weighted hour by hour with fraccion, so only the share attributed
                // to ACS enters the SolarACS total.
                if (solarTotal.IsNotNull())
                {
                    total += solarTotal * fraccion;
                }
                // The tank's own input object is fetched to read its fuel name. That field is
                // index 10 for WaterHeater:Mixed and index 16 for other tank classes.
                var equipment = Idf[tanque.Type].First(o => string.Equals(o.Name, tanque.Name, StringComparison.OrdinalIgnoreCase));
                int fuelf = 16;
                if (string.Equals(tanque.Type, "WaterHeater:Mixed", StringComparison.OrdinalIgnoreCase))
                {
                    fuelf = 10;
                }
                string fuel = equipment[fuelf].Value;

                var consumoACS = ConsumosCalor.First(o => string.Equals(o.Name, tanque.Name, StringComparison.OrdinalIgnoreCase)).Consumo;
                var total2 = consumoACS.Total();
                var demanda = ConsumosCalor.First(o => string.Equals(o.Name, tanque.Name, StringComparison.OrdinalIgnoreCase)).Demanda;
                // If the tank's demand reaches 98% of acsTotalConsumo's total, the tank itself is
                // taken as the ACS generator. Otherwise the loop's other suppliers are credited.
                // For example, 9900 against 10000 passes, since 9900 ≥ 9800.
                if (demanda.Total() >= .98 * acsTotalConsumo.Total())
                {
                    // The tank consumption scaled by fraccion is published directly as an ACS
                    // series, tagged with the fuel name as its report type.
                    ResultSet consumoPorEquipo = fraccion * consumoACS;
                    consumoPorEquipo.Component = "ACS";
                    consumoPorEquipo.ReportType = fuel;
                    Eso.Add(consumoPorEquipo);

                    var generador = new Informes.Xml.InstalacionesTermicas.Generador();
                    generador.RendimientoEstacional = RendimientosEstacionales[tanque.Name];
                    generador.RendimientoNominal = RendimientosNominales[tanque.Name];
                    generador.PotenciaNominal = Potencias[tanque.Name];
                    generador.VectorEnergetico = MeterToVector(fuel);
                    generador.Nombre = tanque.Name;
                    generador.Tipo = IdfClassTranslator.Translate(equipment);
                    generador.PotenciaNominal = Potencias[tanque.Name];
                    generador.RendimientoNominal = RendimientosNominales[tanque.Name];
                    generador.RendimientoEstacional = RendimientosEstacionales[tanque.Name];
                    generador.VectorEnergetico = MeterToVector(fuel);
                    generador.ModoDeObtencion = "Usuario";
                    // If in any hour part of the tank's heat goes to non-ACS use, the tank is also
                    // listed as a heating generator.
                    if (fraccion.Any(f => f < 1))
                    {
                        GeneradoresDeCalefaccion.Add(generador);
                    }
                    InstalacionesACS.Add(generador);
                }
                else
                {
                    if (consumoACS.Total() > 0)
                    {
                        ResultSet consumoPorEquipo = consumoACS * fraccion;
                        // ACS consumption is accumulated per fuel across all loops in
                        // consumosTotales. Those totals are published after the loop.
                        if (!consumosTotales.ContainsKey(fuel))
                        {
                            consumosTotales.Add(fuel, consumoPorEquipo);
                        }
                        else
                        {
                            consumosTotales[fuel] += consumoPorEquipo;
                        }
                        acsTotalDemanda -= demanda * fraccion;

                        var generador = new Informes.Xml.InstalacionesTermicas.Generador();
                        generador.RendimientoEstacional = RendimientosEstacionales[tanque.Name];
                        generador.RendimientoNominal = RendimientosNominales[tanque.Name];
                        generador.PotenciaNominal = Potencias[tanque.Name];
                        generador.VectorEnergetico = MeterToVector(fuel);
                        generador.Nombre = tanque.Name;
                        generador.Tipo = IdfClassTranslator.Translate(equipment);
                        generador.PotenciaNominal = Potencias[tanque.Name];
                        generador.RendimientoNominal = RendimientosNominales[tanque.Name];
                        generador.RendimientoEstacional = RendimientosEstacionales[tanque.Name];
                        generador.VectorEnergetico = MeterToVector(fuel);
                        generador.ModoDeObtencion = "Usuario";
                        if (fraccion.Any(f => f < 1))
                        {
                            GeneradoresDeCalefaccion.Add(generador);
                        }
                        InstalacionesACS.Add(generador);
                    }
                    ResultSet totalAcsElectricoGas = null;
                    var totalNumberNotSolar = 0;
                    // First pass: sums the demand of the supply equipment that is neither the main
                    // tank nor a collector, and counts how many of those are not solar tanks.
                    foreach (var equipment2 in constPlantLoop.SupplyEquipment)
                    {
                        if (!equipment2.EsTanqueAcsOCalefaccion && equipment2.Type.IndexOf("SolarCollector:", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (equipment2.EsTanqueSolar)
                            {
                                totalAcsElectricoGas -= consumo2;//NOTE: Siempre y cuando el tanque solar solo tenga contribución a la instalación de ACS
                            }
                            else
                            {
                                var consumo2Equipamiento = ConsumosCalor.First(e => string.Equals(e.Name, equipment2.Name, StringComparison.OrdinalIgnoreCase));
                                totalAcsElectricoGas += consumo2Equipamiento.Demanda;
                                totalNumberNotSolar++;
                            }
                        }
                    }
                    var f = acsTotalDemanda / totalAcsElectricoGas;
                    foreach (var equipment2 in constPlantLoop.SupplyEquipment)
                    {
                        if (!equipment2.EsTanqueAcsOCalefaccion && equipment2.Type.IndexOf("SolarCollector:", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (equipment2.EsTanqueSolar)
                            {
                                totalAcsElectricoGas -= consumo2;//NOTE: Siempre y cuando el tanque solar solo tenga contribución a la instalación de ACS
                            }
                            else
                            {
                                var eq = ConsumosCalor.First(e => string.Equals(e.Name, equipment2.Name, StringComparison.OrdinalIgnoreCase));
                                var consumo2Equipamiento = eq.Consumo;
                                var consumo2Equipamiento2 = eq.Demanda;
                                // Each supplier's share is its own demand over the summed demand.
                                // With a single supplier the share becomes 1 and that supplier is
                                // removed from the heating generators.
                                var consumo3 = consumo2Equipamiento2 / totalAcsElectricoGas;
                                if (totalNumberNotSolar == 1)
                                {
                                    consumo3 = consumo2Equipamiento2 / consumo2Equipamiento2;///se convierte en 1 si solo no es tanque solar..
                                    GeneradoresDeCalefaccion.RemoveAll(g => string.Equals(g.Nombre, equipment2.Name, StringComparison.OrdinalIgnoreCase));
                                }
                                // Both the ambient-energy record and the per-fuel ACS total
                                // receive the supplier's consumption scaled by its share.
                                AddMedioambiente(equipment2.Name, consumo2Equipamiento * consumo3, consumo2Equipamiento2 * consumo3, true);
                                if (!consumosTotales.ContainsKey(eq.Fuel))
                                {
                                    consumosTotales.Add(eq.Fuel, default);
                                }
                                consumosTotales[eq.Fuel] += consumo3 * consumo2Equipamiento;


                                var generador = new Informes.Xml.InstalacionesTermicas.Generador();
                                generador.RendimientoEstacional = RendimientosEstacionales[equipment2.Name];
                                generador.RendimientoNominal = RendimientosNominales[equipment2.Name];
                                generador.PotenciaNominal = Potencias[equipment2.Name];
                                generador.VectorEnergetico = MeterToVector(eq.Fuel);
                                generador.Nombre = equipment2.Name;
                                generador.Tipo = IdfClassTranslator.Translate(equipment2.Type);
                                generador.PotenciaNominal = Potencias[equipment2.Name];
                                generador.RendimientoNominal = RendimientosNominales[equipment2.Name];
                                generador.RendimientoEstacional = RendimientosEstacionales[equipment2.Name];
                                generador.VectorEnergetico = MeterToVector(fuel);
                                generador.ModoDeObtencion = "Usuario";
                                InstalacionesACS.Add(generador);
                            }
                        }
                    }
                }
            }
            // Each fuel's ACS total is published. TotalHeating for that fuel is then the Heating
            // plus WaterSystems series minus the ACS part; for example, 500 heating plus 200 water
            // systems minus 300 ACS leaves 400.
            foreach (var consumoGenerador in consumosTotales)
            {
                consumoGenerador.Value.Component = "ACS";
                consumoGenerador.Value.ReportType = consumoGenerador.Key;
                consumoGenerador.Value.Units = "kWh";

                Eso.Add(consumoGenerador.Value);
                //Calefaccion
                ResultSet consumosCalefaccion = null;
                if (Eso.TryGet("Heating", consumoGenerador.Key, out ResultSet consumoCalefaccion1))
                {
                    consumosCalefaccion += consumoCalefaccion1;
                }
                if (Eso.TryGet("WaterSystems", consumoGenerador.Key, out ResultSet water))
                {
                    consumosCalefaccion += water;
                }
                consumosCalefaccion -= consumoGenerador.Value;
                consumosCalefaccion.Component = "TotalHeating";
                consumosCalefaccion.ReportType = consumoGenerador.Key;
                Eso.Add(consumosCalefaccion);
            }
            // The solar contribution summed over all loops is published under the SolarACS
            // component.
            if (total.IsNotNull())
            {
                total.Component = "SolarACS";
                Eso.Add(total);
                ResultSet electricity = Eso.Get("SolarWater:Facility", Frequencies.Hourly).First() - total;
            }
        }
        /// <summary>
        /// Looks up every meter named by MeterProvider as an hourly series and adds the ones found
        /// to Meters.
        /// </summary>
        private void RecopilarMeters()
        {
            foreach (string meter in MeterProvider.GetMeters())
            {
                // Each name is split on ':' and its first two parts become the component and the
                // report type. A name without ':' throws IndexOutOfRangeException.
                var splitted = meter.Split(':');
                if (Eso.TryGet(splitted[0], splitted[1], Frequencies.Hourly, out ResultSet set))
                {
                    Meters.Add(set);
                }
            }
            foreach (ResultSet set in Meters)
            {
                // Series in joules are converted in place; dividing by 3,600,000 turns 7,200,000 J
                // into 2 kWh.
                if (string.Equals(set.Units, "J", StringComparison.OrdinalIgnoreCase))
                {
                    set.Units = "kWh";
                    for (int i = 0; i < set.Count; i++)
                    {
                        set[i] /= 3600000;
                    }
                }
            }
        }
        /// <summary>
        /// Recreates the three dictionaries with StringComparer.OrdinalIgnoreCase, so lookups
        /// ignore case and Add throws on a name repeated in any casing. Also empties ConsumosCalor
        /// and SistemasSecundarios.
        /// </summary>
        private void Clear()
        {
            RendimientosEstacionales = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            RendimientosNominales = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            Potencias = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            ConsumosCalor = new List<Consumption>();
            SistemasSecundarios = new List<SistemaSecundario>();
        }
        /// <summary>
        /// Runs each helper in a fixed order, passing this instance. Potencias is already filled
        /// when they run. PV and Eolica then append to EnergiasRenovables.Electrica.
        /// </summary>
        private void RecopilarRendimientos()
        {
            new BoilerHelper().Boiler(this);
            ChillerHelper.Chiller(this);
            ChillerHelper.AbsorptionChiller(this);
            DistrictHelper.Cooling(this);
            DistrictHelper.Heating(this);
            VRFHelper.VRF(this);
            HeatPumpHelper.HeatPump(this);
            WaterCoilHelper.CoolingCoil(this);
            WaterCoilHelper.HeatingCoil(this);
            FuelCoilHelper.FuelCoil(this);
            ElectricCoilHelper.ElectricCoil(this);
            new Helpers.ACS.Manager.DWHManager().Procesar(this);
            CogeneracionHelper.Cogeneracion(this);
            PV();
            Eolica();
        }

        /// <summary>
        /// Returns early when the model has no photovoltaic generators. Otherwise each generator's
        /// self-consumed energy is the total of its monthly DC production series; First throws if a
        /// generator has no such series.
        /// </summary>
        private void PV()
        {
            var generadores = Idf[["Generator:Photovoltaic", "Generator:PVWatts"]];
            if (!generadores.Any())
            {
                return;
            }
            var generated = from r in Eso.Results where string.Equals(r.ReportType, "Generator Produced DC Electricity Energy", StringComparison.OrdinalIgnoreCase) && r.Frequency == Frequencies.Monthly select r;
            foreach (var generador in generadores) 
            {
                EnergiasRenovables.Electrica.Add(new SistemaElectrica { Nombre = generador.Name, EnergiaGeneradaAutoconsumida = generated.First(o => string.Equals(o.Component, generador.Name, StringComparison.OrdinalIgnoreCase)).Total() });
            }
        }

        /// <summary>
        /// Same as PV, but for wind turbines and the monthly AC production series.
        /// </summary>
        private void Eolica()
        {
            var generadores = Idf["Generator:WindTurbine"];
            if (!generadores.Any())
            {
                return;
            }
            var generated = from r in Eso.Results where string.Equals(r.ReportType, "Generator Produced AC Electricity Energy", StringComparison.OrdinalIgnoreCase) && r.Frequency == Frequencies.Monthly select r;
            foreach (var generador in generadores)
            {
                EnergiasRenovables.Electrica.Add(new SistemaElectrica { Nombre = generador.Name, EnergiaGeneradaAutoconsumida = generated.First(o => string.Equals(o.Component, generador.Name, StringComparison.OrdinalIgnoreCase)).Total() });
            }
        }

        /// <summary>
        /// Every caller shares one accumulating series per service, ACSMedioambiente or
        /// CalefaccionMedioambiente, created on first use and later added to. Each qualifying call
        /// also records a SistemaTermica. For heat 300 and consumption 100 the ratio is 3, so 200
        /// is added.
        /// </summary>
        internal void AddMedioambiente(string nombre, ResultSet consumo, ResultSet calor, bool ACS = false)
        {
            // Ambient energy is counted only when delivered heat is at least 2.5 times the
            // consumption. With zero consumption the ratio is infinite, or NaN if the heat is also
            // zero, and NaN fails the test.
            if (calor.Total() / consumo.Total() >= 2.5)
            {
                ResultSet medio;
                ResultSet medioAmbiente = calor - consumo;
                if (ACS)
                {
                    if (Eso.TryGet(o => string.Equals(o.Component, "ACSMedioambiente", StringComparison.OrdinalIgnoreCase), out medio))
                    {
                        // Added into the series already stored in Eso.
                        medio.AddInPlace(medioAmbiente);
                    }
                    else
                    {
                        medioAmbiente.Component = "ACSMedioambiente";
                        medioAmbiente.ReportType = "Medioambiente";
                        Eso.Add(medioAmbiente);
                    }
                    // Only the ACS record carries the delivered heat as DemandaACSKWh; the heating
                    // record below leaves demand at zero.
                    EnergiasRenovables.Termica.Add(new SistemaTermica { Generador = new Informes.Xml.InstalacionesTermicas.Generador { Nombre = nombre, VectorEnergetico = Vector.ELECTRICIDAD }, ConsumoFinalACSKWh = consumo.Total(), ConsumoFinalCalefaccionKWh = 0d, DemandaACSKWh = calor.Total(), ConsumoFinalRefrigeracion = 0d });
                }
                else
                {
                    if (Eso.TryGet(o => string.Equals(o.Component, "CalefaccionMedioambiente", StringComparison.OrdinalIgnoreCase), out medio))
                    {
                        medio.AddInPlace(medioAmbiente);
                    }
                    else
                    {
                        medioAmbiente.Component = "CalefaccionMedioambiente";
                        medioAmbiente.ReportType = "Medioambiente";
                        Eso.Add(medioAmbiente);
                    }
                    EnergiasRenovables.Termica.Add(new SistemaTermica { Generador = new Informes.Xml.InstalacionesTermicas.Generador { Nombre = nombre, VectorEnergetico = Vector.ELECTRICIDAD }, ConsumoFinalACSKWh = 0d, DemandaACSKWh = 0d, ConsumoFinalCalefaccionKWh = consumo.Total(), ConsumoFinalRefrigeracion = 0d });
                }
            }
        }
        /// <summary>
        /// Works in two passes. Each AirLoopHVAC:Unitary* object becomes its own system. Then each
        /// air loop with no unitary component becomes one Climatizadora, so no loop is described
        /// twice.
        /// </summary>
        private void GenerarSistemasSecundarios()
        {
            foreach (IdfObject item in Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("AirLoopHVAC:Unitary")))
            {
                string name = item.Name;
                // Returns an empty name when no air loop lists this unitary. The Airloop* queries
                // below then find no loop with that name and First throws.
                string loop = GetAirloopFromComponent(name);
                // A missing coil field yields 0 capacity and 0 efficiency through the Field
                // overloads, so heat-only or cool-only units are still reported.
                double potenciaFrio = GetPotencia(item["Cooling Coil Name"]);
                double potenciaCalor = GetPotencia(item["Heating Coil Name"]);

                bool hasRecovery = AirloopHasRecovery(loop);
                bool hasEconomizer = AirloopHasEconomizer(loop);

                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = name,
                    PotenciaFrio = potenciaFrio,
                    PotenciaCalor = potenciaCalor,
                    RendimientoCalor = GetRendimientoNominalFromField(item["Heating Coil Name"]),
                    RendimientoFrio = GetRendimientoNominalFromField(item["Cooling Coil Name"]),
                    RendimientoEstacionalCalor = GetRendimientoEstacionalFromField(item["Heating Coil Name"]),
                    RendimientoEstacionalFrio = GetRendimientoEstacionalFromField(item["Cooling Coil Name"]),
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(item),
                    ZonaAsociada = GetZonesFromUnitary(name),
                    RecuperacionEnergia = hasRecovery ? "Sí" : "No",
                    EnfriamientoGratuito = hasEconomizer ? "Sí" : "No",
                    EnfriamientoEvaporativo = AirloopHasEvaporativeCooler(loop) ? "Si" : "No"
                });

                // Records the unitary's own supply fan, read from whichever field name yields a
                // non-null field, plus every fan listed on its loop. All of them carry the
                // unitary's capacities.
                Fans.Add(new() { Nombre = (item["Supply Fan Name"] ?? item["Supply Air Fan Name"]).Value, Calefaccion = potenciaCalor, Refrigeracion = potenciaFrio, Ventilacion = AirloopHasOutdoorAir(loop) });
                var fanNames = AirloopFans(loop);
                foreach (var fanName in fanNames)
                {
                    Fans.Add(new() { Nombre = fanName, Calefaccion = potenciaCalor, Refrigeracion = potenciaFrio, Ventilacion = AirloopHasOutdoorAir(loop) });
                }
            }

            foreach (var airloop in Airloops.List)
            {
                // Loops with any component whose type contains "unitary", in any case, were
                // already reported in the first pass.
                if(airloop.Components.Where(c=> c.Type.IndexOf("unitary", StringComparison.OrdinalIgnoreCase) >= 0).Count() <= 0)
                {
                double potenciaCalor = 0.0;
                double potenciaFrio = 0.0;
                double rendCalor = 0.0;
                double rendFrio = 0.0;
                double rendCalorEst = 0.0;
                double rendFrioEst = 0.0;
                    foreach (var c in airloop.Components)
                    {
                        if (c.Type.StartsWithIgnoreCase("Coil:Heating"))
                        {
                            // Coil capacities add up and efficiencies are capacity-weighted.
                            // Heating coils of 10 at 90 and 30 at 100 give a capacity of 40 and an
                            // efficiency of (900 + 3000) / 40 = 97.5.
                            double pot = Potencias[c.Name];
                            potenciaCalor += pot;
                            rendCalor += RendimientosNominales[c.Name]* pot;
                            rendCalorEst += RendimientosEstacionales[c.Name] * pot;
                        }
                        else if (c.Type.StartsWithIgnoreCase("Coil:Cooling")) 
                        {
                            double pot = Potencias[c.Name];
                            potenciaFrio += pot;
                            rendFrio += RendimientosNominales[c.Name] * pot;
                            rendFrioEst += RendimientosEstacionales[c.Name] * pot;
                        }
                    }

                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = airloop.Name,
                    PotenciaFrio = potenciaFrio,
                    PotenciaCalor = potenciaCalor,
                    RendimientoCalor = potenciaCalor == 0 ? 0.0 : rendCalor / potenciaCalor,
                    RendimientoFrio = potenciaFrio == 0 ? 0.0 : rendFrio / potenciaFrio,
                    RendimientoEstacionalCalor = potenciaCalor == 0 ? 0.0 : rendCalorEst / potenciaCalor,
                    RendimientoEstacionalFrio = potenciaFrio == 0 ? 0.0 : rendFrioEst / potenciaFrio,
                    TipoControl = "Temperatura",
                    Tipo = "Climatizadora",
                    ZonaAsociada = GetZonesFromAirloop(airloop.Name),
                    RecuperacionEnergia = AirloopHasRecovery(airloop.Name) ? "Si" : "No",
                    EnfriamientoGratuito = AirloopHasEconomizer(airloop.Name) ? "Si" : "No",
                    EnfriamientoEvaporativo = AirloopHasEvaporativeCooler(airloop.Name) ? "Si" : "No"
                });
                var fanNames = AirloopFans(airloop.Name);
                foreach (var fanName in fanNames)
                {
                    Fans.Add(new() { Nombre = fanName, Calefaccion = potenciaCalor, Refrigeracion = potenciaFrio, Ventilacion = AirloopHasOutdoorAir(airloop.Name) });
                }
                }

            }
        }
        /// <summary>
        /// A null field or name means the coil is absent and yields 0. Any other name must already
        /// exist in the dictionary.
        /// </summary>
        private double GetPotencia(Field value) => value == null ? 0.0 : Potencias[value.Value];
        private double GetPotencia(string value) => value == null ? 0.0 : Potencias[value];
        private double GetRendimientoNominalFromField(Field value) => value == null ? 0.0 : RendimientosNominales[value.Value];
        private double GetRendimientoEstacionalFromField(Field value) => value == null ? 0.0 : RendimientosEstacionales[value.Value];
        /// <summary>
        /// Fills Potencias from the summary tables, then from cooled beams and high-temperature
        /// radiants. A component name that appears in two tables makes Add throw.
        /// </summary>
        private void RecopilarPotencias()
        {
            foreach (var result in Csv.GetTable("Central Plant", "").GetData(0, 2))
            {
                // Rows keyed "none", compared ignoring case, are skipped in this table and the two
                // coil tables.
                if (!"none".EqualsIgnoreCase(result.Key))
                {
                    Potencias.Add(result.Key, result.Value);
                }
            }
            foreach (var result in Csv.GetTable("Cooling Coils", "Equipment Summary").GetData(0, 3))
            {
                if (!"none".EqualsIgnoreCase(result.Key))
                {
                    Potencias.Add(result.Key, result.Value);
                }
            }
            foreach (var result in Csv.GetTable("Heating Coils", "Equipment Summary").GetData(0, 3))
            {
                if (!"none".EqualsIgnoreCase(result.Key))
                {
                    Potencias.Add(result.Key, result.Value);
                }
            }
            foreach (var result in Csv.GetTable("Service Water Heating", "Equipment Summary").GetData(0, 3))
            {
                Potencias.Add(result.Key, result.Value);
            }
            var tablaVigasFrias = Csv.GetTable("AirTerminal:SingleDuct:ConstantVolume:CooledBeam", "");
            if (tablaVigasFrias.Rows.Count > 0)
            {
                // CW maps each cooled beam's name, ignoring case, to field 12 minus field 11 of
                // its input object.
                var CW = Idf["AirTerminal:SingleDuct:ConstantVolume:CooledBeam"].ToDictionary(k => k.Name, v => v[12].Number - v[11].Number, StringComparer.OrdinalIgnoreCase);
                foreach (var result in tablaVigasFrias.GetData(0, "Maximum Total Chilled Water Flow Rate [m3/s]"))
                {
                    // The beam's capacity is 4184000 × CW × the maximum chilled-water flow in
                    // m3/s. For a flow of 0.001 and a CW of 4, that gives 16736.
                    Potencias.Add(result.Key, 4184000 * CW[result.Key] * result.Value);
                }
            }
            var tablaRadiantes = Csv.GetTable("ZoneHVAC:HighTemperatureRadiant", "");
            if (tablaRadiantes.Rows.Count > 0)
            {
                // The value read from the radiant objects becomes both the nominal and the
                // seasonal efficiency, which GenerarRadiantesAltaTemperatura later reads.
                var RT = Idf["ZoneHVAC:HighTemperatureRadiant"].GetData(0, 8);
                foreach (var result in tablaRadiantes.GetData(0, 1))
                {
                    Potencias.Add(result.Key, result.Value);
                    RendimientosNominales.Add(result.Key, RT[result.Key]);
                    RendimientosEstacionales.Add(result.Key, RT[result.Key]);
                }
            }
        }
        /// <summary>
        /// Divides every stored capacity by 1000 in place; for example, 4500 becomes 4.5.
        /// </summary>
        private void PotenciasAkW()
        {
            foreach (var key in Potencias)
            {
                Potencias[key.Key] = key.Value / 1000;
            }
        }
        /// <summary>
        /// Builds VentilacionyBombeo from fans and pumps, and TorresyRefrigeracion from cooling
        /// towers. Each uses the single value of its annual electricity series and keeps only
        /// components with positive consumption.
        /// </summary>
        private void VentiladoresTorresyBombas()
        {
            foreach (var fan in Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Fan")))
            {
                var name = fan[0].Value;
                // Every class starting with "Fan" is considered. A fan without an annual
                // electricity series is skipped rather than failing.
                var consumo = Eso.Results.FirstOrDefault(r => "Fan Electricity Energy".EqualsIgnoreCase(r.ReportType)
                                            && r.Frequency == Frequencies.Annual
                                            && r.Component.EqualsIgnoreCase(name));
                if (consumo == default) continue;
                var energia = consumo.First();
                if (energia > 0)
                {
                    var sistema = new Sistema();
                    sistema.Nombre = name;
                    sistema.Tipo = IdfClassTranslator.Translate(fan);
                    // The label comes from the matching Fans entry. A fan with heating 5, cooling
                    // 0 and ventilation gives "Calefacción,Ventilación". A fan no builder
                    // registered has no label.
                    var asociado = Fans.FirstOrDefault(f => string.Equals(f.Nombre, name, StringComparison.OrdinalIgnoreCase));
                    if (asociado != null)
                    {
                        sistema.ServicioAsociado = asociado.ToString();
                    }
                    sistema.ConsumoDeEnergia = energia;
                    VentilacionyBombeo.Add(sistema);
                }
            }
            // Component lists of every plant and condenser loop, built once and searched for each
            // pump.
            var allPlants = PlantComponents();
            foreach (var pump in Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Pump")))
            {
                var name = pump[0].Value;
                // First throws when no loop branch lists the pump. Contains compares names
                // case-sensitively.
                var loop = allPlants.First(x => x.Select(a => a.Name).Contains(name));
                // Unlike fans, a pump without an annual electricity series makes First throw.
                var consumo = Eso.Results.First(r => "Pump Electricity Energy".EqualsIgnoreCase(r.ReportType) && r.Frequency == Frequencies.Annual && r.Component.EqualsIgnoreCase(name)).First();
                if (consumo > 0)
                {
                    var sistema = new Sistema();
                    sistema.Nombre = name;
                    sistema.Tipo = IdfClassTranslator.Translate(pump);
                    sistema.ServicioAsociado = GetPumpServices(loop);
                    sistema.ConsumoDeEnergia = consumo;
                    VentilacionyBombeo.Add(sistema);
                }
            }
            // Every cooling tower is labelled as serving cooling; the value used is its annual fan
            // electricity.
            foreach (var torre in Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("CoolingTower")))
            {
                var name = torre[0].Value;
                var consumo = Eso.Results.First(r => "Cooling Tower Fan Electricity Energy".EqualsIgnoreCase(r.ReportType) && r.Frequency == Frequencies.Annual && r.Component.EqualsIgnoreCase(name)).First();
                if (consumo > 0)
                {
                    var sistema = new Sistema();
                    sistema.Nombre = name;
                    sistema.Tipo = IdfClassTranslator.Translate(torre);
                    sistema.ServicioAsociado = "Refrigeración";
                    sistema.ConsumoDeEnergia = consumo;
                    TorresyRefrigeracion.Add(sistema);
                }
            }
        }
        /// <summary>
        /// Labels a loop by its component types, checked in priority order: cooling, then ACS, then
        /// heating, else an empty string. A loop with Boiler:HotWater and WaterUse:Connections is
        /// labelled "ACS".
        /// </summary>
        private string GetPumpServices(List<Equipment> components)
        {
            List<string> Calentamiento = new List<string>
        {
            "Boiler:HotWater",
            "Boiler:Steam",
            "HeatPump:WaterToWater:EquationFit:Heating",
            "HeatPump:WaterToWater:ParameterEstimation:Heating",
            "DistrictHeating",
            "WaterHeater:Mixed",
            "WaterHeater:Stratified",
            "WaterHeater:HeatPump:PumpedCondenser",
            "WaterHeater:HeatPump:WrappedCondenser",
            "Coil:Heating:Water"
        };
            List<string> Refrigeracion = new List<string>
        {
            "Chiller:Electric:EIR",
            "Chiller:Electric",
            "Chiller:Electric:ReformulatedEIR",
            "Chiller:Absoprtion:Indirect",
            "Chiller:Absorption",
            "Chiller:ConstantCOP",
            "HeatPump:WaterToWater:EquationFit:Cooling",
            "HeatPump:WaterToWater:ParameterEstimation:Cooling",
            "DistrictCooling",
            "Coil:Cooling:Water",
            "FluidCooler:TwoSpeed",
            "FluidCooler:SingleSpeed"
        };
            List<string> ACS = new List<string>
        {
            "WaterUse:Connections",
            "SolarCollector:FlatPlate:Water",
            "SolarCollectorPerformance:FlatPlate"
        };
            var componentsTypes = components.Select(x => x.Type).ToList();
            // Intersect uses the default case-sensitive string comparer, so type names must match
            // these lists exactly.
            if (componentsTypes.Intersect(Refrigeracion).Any())
            {
                return "Refrigeración";
            }
            else if (componentsTypes.Intersect(ACS).Any())
            {
                return "ACS";
            }
            else if (componentsTypes.Intersect(Calentamiento).Any())
            {
                return "Calefacción";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Returns one list of (type, name) pairs per PlantLoop and CondenserLoop, gathered from
        /// all branches in two branch lists of the loop.
        /// </summary>
        private List<List<Equipment>> PlantComponents()
        {
            var outp = new List<List<Equipment>>();
            foreach (var plantLoop in Idf["PlantLoop", "CondenserLoop"])
            {
                var eqs = new List<Equipment>();
                var branchList = Idf["BranchList"];
                var branches = Idf["Branch"];
                // Fields 12 and 16 of the loop name the two branch lists. Skip(1) drops each
                // list's own name, leaving the branch names.
                var sb = branchList.GetByName(plantLoop[12].Value).Fields.Skip(1).Select(x => x.Value).ToList();
                var cb = branchList.GetByName(plantLoop[16].Value).Fields.Skip(1).Select(x => x.Value).ToList();
                foreach (var branch in sb.Concat(cb))
                {
                    var fields = branches.GetByName(branch).Fields.Skip(2).ToList();
                    // After the first two branch fields, components come in groups of four with
                    // the type first and the name second. [Pump:VariableSpeed, P1, in, out] yields
                    // the type Pump:VariableSpeed and the name P1.
                    for (int i = 0; i < fields.Count; i += 4)
                    {
                        eqs.Add(new Equipment { Name = fields[i + 1].Value, Type = fields[i].Value });
                    }
                }
                outp.Add(eqs);
            }
            return outp;
        }
        private string GetZonesFromUnitary(string component)
        {
            string airloop = GetAirloopFromComponent(component);
            return GetZonesFromAirloop(airloop);
        }
        private string GetZonesFromAirloop(string airloop)
        {
            // Zone names are joined with ", ". First throws if no loop has this name, including
            // the empty name.
            return string.Join(", ", Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).Zones);
        }
        private string GetAirloopFromComponent(string component)
        {
            foreach (var airloop in Airloops.List)
            {
                foreach (var c in airloop.Components)
                {
                    if (string.Equals(c.Name, component, StringComparison.OrdinalIgnoreCase))
                    {
                        return airloop.Name;
                    }
                }
            }
            // Empty means no air loop lists the component.
            return string.Empty;
        }
        /// <summary>
        /// These queries all read one flag or list of the named loop and throw through First if no
        /// such loop exists.
        /// </summary>
        private bool AirloopHasEconomizer(string airloop)
        {
            return Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).Economizer;
        }
        private bool AirloopHasRecovery(string airloop)
        {
            return Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).Recovery;
        }
        private bool AirloopHasEvaporativeCooler(string airloop)
        {
            return Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).Evaporative;
        }
        private bool AirloopHasOutdoorAir(string airloop)
        {
            return Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).HasOutdoor;
        }
        private List<string> AirloopFans(string airloop)
        {
            return Airloops.List.First(loop => string.Equals(loop.Name, airloop, StringComparison.OrdinalIgnoreCase)).Fans;
        }
        /// <summary>
        /// Each zonal builder adds its own SistemasSecundarios. The baseboard and radiant builders
        /// also add capacities to Potencias, so those unit names must not already be there.
        /// </summary>
        private void GenerarEquiposZonales()
        {
            GenerarFancoilsyPackaged();
            GenerarBaseboardsyRadiantesElectricas();
            GenerarRadianteVariable();
            GenerarRadianteConstante();
            GenerarVRF();
            GenerarReheatVAVParallelSeries();
            GenerarInductores();
            GenerarVigasFrias();
            GenerarRadiantesAltaTemperatura();
        }
        private string GetZonaFromEquipo(string equipo)
        {
            // Returns the first zone whose equipment includes this exact name, compared
            // case-sensitively; First throws when no zone holds it.
            return HVACZones.List.First(x => x.Equipment.Select(e => e.Name).Contains(equipo)).Name;
        }
        private void GenerarVRF()
        {
            // Does nothing without VRF outdoor units, so the equipment-list scan below is skipped.
            var vrfEquipments = Idf["AirConditioner:VariableRefrigerantFlow"];
            if (vrfEquipments.Count == 0) return;

            var EquiposZonales = new Dictionary<string, string>();
            foreach (var equipmentconnection in Idf["ZoneHVAC:EquipmentConnections"])
            {
                var zona = equipmentconnection.Name;
                var equipmentList = Idf["ZoneHVAC:EquipmentList"].GetByName((string)equipmentconnection[1]);
                // Equipment list entries start at index 2 and repeat every 6 fields, with the
                // equipment name one field after each start.
                for (int i = 2; i < equipmentList.Count; i += 6)
                {
                    // Maps each zonal equipment name to its zone. Add throws if one equipment name
                    // appears in two zone lists.
                    EquiposZonales.Add((string)equipmentList[i + 1], zona);
                }
            }
            foreach (var equipment in vrfEquipments)
            {
                var name = equipment.Name;
                // Field 36 is the terminal list name; field 37, tested against "Yes" for
                // RecuperacionEnergia, the waste heat recovery.
                var terminales = Idf["ZoneTerminalUnitList"].GetByName(equipment[36].Value).Fields.Skip(1);
                var zonas = terminales.Select(f => EquiposZonales[f.Value]).ToArray();
                // Capacities and efficiencies must already exist under the unit name followed by
                // "Frío" and "Calor".
                var potenciaFrio = Potencias[name + "Frío"];
                var potenciaCalor = Potencias[name + "Calor"];
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = name,
                    PotenciaFrio = potenciaFrio,
                    PotenciaCalor = potenciaCalor,
                    RendimientoCalor = RendimientosNominales[name + "Calor"],
                    RendimientoFrio = RendimientosNominales[name + "Frío"],
                    RendimientoEstacionalCalor = RendimientosEstacionales[name + "Calor"],
                    RendimientoEstacionalFrio = RendimientosEstacionales[name + "Frío"],
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(equipment),
                    ZonaAsociada = string.Join(',', zonas),
                    RecuperacionEnergia = string.Equals(equipment[37].Value, "Yes", StringComparison.OrdinalIgnoreCase) ? "Si" : "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
                var terminalUnits = Idf["ZoneHVAC:TerminalUnit:VariableRefrigerantFlow"];
                // One Fan per terminal, named from field 14 of the matching VRF terminal unit,
                // without ventilation.
                foreach (var terminal in terminales)
                {
                    Fans.Add(new()
                    {
                        Nombre = terminalUnits.GetByName((string)terminal)[14].Value,
                        Calefaccion = potenciaCalor,
                        Refrigeracion = potenciaFrio,
                        Ventilacion = false
                    });
                }
            }
        }
        /// <summary>
        /// Adds one system per fan coil, packaged terminal unit or water-to-air heat pump, with
        /// capacities and efficiencies looked up through the unit's coil names.
        /// </summary>
        private void GenerarFancoilsyPackaged()
        {
            foreach (var fancoil in Idf["ZoneHVAC:FourPipeFanCoil", "ZoneHVAC:PackagedTerminalAirConditioner", "ZoneHVAC:PackagedTerminalHeatPump", "ZoneHVAC:WaterToAirHeatPump"])
            {
                var name = fancoil[0].Value;
                var potenciaCalor = GetPotencia(fancoil["Heating Coil Name"]);
                var potenciaFrio = GetPotencia(fancoil["Cooling Coil Name"]);
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = name,
                    PotenciaFrio = potenciaFrio,
                    PotenciaCalor = potenciaCalor,
                    RendimientoCalor = GetRendimientoNominalFromField(fancoil["Heating Coil Name"]),
                    RendimientoFrio = GetRendimientoNominalFromField(fancoil["Cooling Coil Name"]),
                    RendimientoEstacionalCalor = GetRendimientoEstacionalFromField(fancoil["Heating Coil Name"]),
                    RendimientoEstacionalFrio = GetRendimientoEstacionalFromField(fancoil["Cooling Coil Name"]),
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(fancoil),
                    ZonaAsociada = GetZonaFromEquipo(name),
                    RecuperacionEnergia = "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
                Fans.Add(new()
                {
                    Nombre = fancoil["Supply Air Fan Name"].Value,
                    Calefaccion = potenciaCalor,
                    Refrigeracion = potenciaFrio,
                    Ventilacion = !string.Equals(fancoil["Outdoor Air Mixer Name"].Value, "", StringComparison.OrdinalIgnoreCase)
                });
            }
        }
        /// <summary>
        /// Zone exhaust fans get zero capacities and Ventilacion true, so their service label is
        /// just "Ventilación".
        /// </summary>
        private void GenerarVentiladoresExtraccion()
        {
            foreach (var fan in Idf["Fan:ZoneExhaust"])
            {
                Fans.Add(new()
                {
                    Nombre = fan.Name,
                    Calefaccion = 0,
                    Refrigeracion = 0,
                    Ventilacion = true
                });
            }
        }
        /// <summary>
        /// Passing false skips fan registration for the two classes whose fans are not read from a
        /// "Fan Name" field.
        /// </summary>
        private void GenerarReheatVAVParallelSeries()
        {
            GenerarReheat("AirTerminal:SingleDuct:SeriesPIU:Reheat");
            GenerarReheat("AirTerminal:SingleDuct:ParallelPIU:Reheat");
            GenerarReheat("AirTerminal:SingleDuct:VAV:Reheat:VariableSpeedFan");
            GenerarReheat("AirTerminal:SingleDuct:VAV:Reheat", false);
            GenerarReheat("AirTerminal:SingleDuct:ConstantVolume:Reheat", false);
        }
        /// <summary>
        /// Reports all terminals of one class as a single system. Its heating capacity is the sum
        /// of their reheat coils, its zones are joined with ", ", and its efficiencies are fixed at
        /// 100.
        /// </summary>
        private void GenerarReheat(string unitType, bool withFan = true)
        {
            string nombre = "Impulsión de aire con recalentamiento";
            var all = Idf[unitType];
            if (all.Count == 0) return;
            // Terminals without a reheat coil field add 0. For example, coils of 3000 and 2000
            // give 5000.
            var potenciaCalor = all.Sum(o => GetPotencia(o["Reheat Coil Name"]));
            var zonas = string.Join(", ", all.Select(o => GetZonaFromEquipo(o.Name)).ToArray());
            var Tipo = IdfClassTranslator.Translate(unitType);
            SistemasSecundarios.Add(new SistemaSecundario
            {
                Nombre = nombre,
                PotenciaFrio = 0.0,
                PotenciaCalor = potenciaCalor,
                RendimientoCalor = 100.0,
                RendimientoFrio = 0.0,
                RendimientoEstacionalCalor = 100.0,
                RendimientoEstacionalFrio = 0.0,
                TipoControl = "Temperatura",
                Tipo = Tipo,
                ZonaAsociada = zonas,
                RecuperacionEnergia = "No",
                EnfriamientoGratuito = "No",
                EnfriamientoEvaporativo = "No"
            });
            if (!withFan) return;
            foreach (var o in all)
            {
                // A positive Calefaccion is enough for ToString to list heating; the 100 is not a
                // capacity.
                Fans.Add(new()
                {
                    Nombre = o["Fan Name"].Value,
                    Calefaccion = 100,
                    Refrigeracion = 0,
                    Ventilacion = true
                });
            }
        }
        /// <summary>
        /// Reports all four-pipe induction terminals as one system. Its heating and cooling
        /// capacities are each summed over the terminals' coils, and both efficiencies are fixed at
        /// 100.
        /// </summary>
        private void GenerarInductores()
        {
            const string idfClass = "AirTerminal:SingleDuct:ConstantVolume:FourPipeInduction";
            string nombre = "Inducción de aire con atemperamiento";
            var all = Idf[idfClass];
            if (all.Count == 0) return;
            var potenciaCalor = all.Sum(o => GetPotencia(o["Heating Coil Name"]));
            var potenciaFrio = all.Sum(o => GetPotencia(o["Cooling Coil Name"]));

            var zonas = string.Join(", ", all.Select(o => GetZonaFromEquipo(o.Name)).ToArray());
            var Tipo = IdfClassTranslator.Translate(idfClass);
            SistemasSecundarios.Add(new SistemaSecundario
            {
                Nombre = nombre,
                PotenciaFrio = potenciaFrio,
                PotenciaCalor = potenciaCalor,
                RendimientoCalor = 100.0,
                RendimientoFrio = 100.0,
                RendimientoEstacionalCalor = 100.0,
                RendimientoEstacionalFrio = 100.0,
                TipoControl = "Temperatura",
                Tipo = Tipo,
                ZonaAsociada = zonas,
                RecuperacionEnergia = "No",
                EnfriamientoGratuito = "No",
                EnfriamientoEvaporativo = "No"
            });
        }
        /// <summary>
        /// Reports all cooled beams as one cooling-only system. It reads each beam's capacity from
        /// Potencias under the beam's own name, as computed in RecopilarPotencias.
        /// </summary>
        private void GenerarVigasFrias()
        {
            const string idfClass = "AirTerminal:SingleDuct:ConstantVolume:CooledBeam";
            string nombre = "Inducción de aire con atemperamiento";
            var all = Idf[idfClass];
            if (all.Count == 0) return;
            var potenciaFrio = all.Sum(o => GetPotencia(o.Name));

            var zonas = string.Join(", ", all.Select(o => GetZonaFromEquipo(o.Name)).ToArray());
            var Tipo = IdfClassTranslator.Translate(idfClass);
            SistemasSecundarios.Add(new SistemaSecundario
            {
                Nombre = nombre,
                PotenciaFrio = potenciaFrio,
                PotenciaCalor = 0.0,
                RendimientoCalor = 0.0,
                RendimientoFrio = 100.0,
                RendimientoEstacionalCalor = 0.0,
                RendimientoEstacionalFrio = 100.0,
                TipoControl = "Temperatura",
                Tipo = Tipo,
                ZonaAsociada = zonas,
                RecuperacionEnergia = "No",
                EnfriamientoGratuito = "No",
                EnfriamientoEvaporativo = "No"
            });
        }
        /// <summary>
        /// One system per high-temperature radiant. Capacity and efficiency come from the entries
        /// RecopilarPotencias stored under its name; the nominal value also serves as the seasonal
        /// value.
        /// </summary>
        private void GenerarRadiantesAltaTemperatura()
        {
            const string idfName = "ZoneHVAC:HighTemperatureRadiant";
            foreach (var radiante in Idf[idfName])
            {
                var potenciaCalor = GetPotencia(radiante.Name);
                var rendimientoNominal = RendimientosNominales[radiante.Name];
                var zona = GetZonaFromEquipo(radiante.Name);
                var Tipo = IdfClassTranslator.Translate(idfName);
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = radiante.Name,
                    PotenciaFrio = 0.0,
                    PotenciaCalor = potenciaCalor,
                    RendimientoCalor = rendimientoNominal,
                    RendimientoFrio = 0.0,
                    RendimientoEstacionalCalor = rendimientoNominal,
                    RendimientoEstacionalFrio = 0.0,
                    TipoControl = "Temperatura",
                    Tipo = Tipo,
                    ZonaAsociada = zona,
                    RecuperacionEnergia = "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
            }
        }
        /// <summary>
        /// Computes each water or electric baseboard's heating capacity, stores it in Potencias
        /// under the unit name, then reports it as a heat-only system.
        /// </summary>
        private void GenerarBaseboardsyRadiantesElectricas()
        {
            foreach (var baseboard in Idf["ZoneHVAC:Baseboard:RadiantConvective:Water", "ZoneHVAC:Baseboard:Convective:Water", "ZoneHVAC:Baseboard:Convective:Electric", "ZoneHVAC:Baseboard:RadiantConvective:Electric", "ZoneHVAC:LowTemperatureRadiant:Electric"])
            {
                // The method is lower-cased before matching. A method outside the three cases
                // stores no capacity, and the later Potencias lookup throws.
                string method = baseboard["Heating Design Capacity Method"].Value.ToLower();
                switch (method)
                {
                    case "heatingdesigncapacity":
                        {
                            Potencias.Add(baseboard[0].Value, GetPotenciaFromHeatingDesignCapacity(baseboard));
                            break;
                        }
                    case "capacityperfloorarea":
                        {
                            Potencias.Add(baseboard[0].Value, GetPotenciaFromCapacityPerFloorArea(baseboard));
                            break;
                        }
                    case "fractionofautosizedheatingcapacity":
                        {
                            Potencias.Add(baseboard[0].Value, GetPotenciaFromFractionOfAutosizedCapacity(baseboard));
                            break;
                        }
                }
                var nombre = baseboard[0].Value;
                // Electric radiant-convective baseboards report 100 × field 6, so 0.97 becomes 97.
                // Electric low-temperature radiants report 100, and every other class reports 0.
                double rendimiento = baseboard.IdfClass.EqualsIgnoreCase("ZoneHVAC:Baseboard:RadiantConvective:Electric") ? 100 * baseboard[6].Number : 0.0;
                if (baseboard.IdfClass.EqualsIgnoreCase("ZoneHVAC:LowTemperatureRadiant:Electric"))
                {
                    rendimiento = 100;
                }
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = nombre,
                    PotenciaFrio = 0.0,
                    PotenciaCalor = Potencias[nombre],
                    RendimientoCalor = rendimiento,
                    RendimientoFrio = 0.0,
                    RendimientoEstacionalCalor = rendimiento,
                    RendimientoEstacionalFrio = 0.0,
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(baseboard),
                    ZonaAsociada = GetZonaFromEquipo(nombre),
                    RecuperacionEnergia = "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
            }
        }
        /// <summary>
        /// Variable-flow low-temperature radiants may heat, cool or both. Each service's capacity
        /// is stored only when configured, and zero is reported for a missing service.
        /// </summary>
        private void GenerarRadianteVariable()
        {
            bool hasCalor;
            bool hasFrio;
            foreach (var baseboard in Idf["ZoneHVAC:LowTemperatureRadiant:VariableFlow"])
            {
                hasFrio = false;
                hasCalor = false;
                // A non-empty field 16 marks heating and a non-empty field 25 marks cooling. An
                // unmatched capacity method leaves the entry absent, so the lookup at the system's
                // creation throws.
                if (!"".EqualsIgnoreCase(baseboard[16].Value))
                {
                    hasCalor = true;
                    string method = baseboard["Heating Design Capacity Method"].Value.ToLower();
                    switch (method)
                    {
                        case "heatingdesigncapacity":
                            {
                                Potencias.Add(baseboard[0].Value, GetPotenciaFromHeatingDesignCapacity(baseboard));
                                break;
                            }
                        case "capacityperfloorarea":
                            {
                                Potencias.Add(baseboard[0].Value, GetPotenciaFromCapacityPerFloorArea(baseboard));
                                break;
                            }
                        case "fractionofautosizedheatingcapacity":
                            {
                                Potencias.Add(baseboard[0].Value, GetPotenciaFromFractionOfAutosizedCapacity(baseboard));
                                break;
                            }
                    }
                }
                if (!"".EqualsIgnoreCase(baseboard[25].Value))
                {
                    hasFrio = true;
                    string method = baseboard["Cooling Design Capacity Method"].Value.ToLower();
                    switch (method)
                    {
                        case "coolingdesigncapacity":
                            {
                                // With cooling set, every field and table name inside the helper
                                // switches from Heating to Cooling.
                                PotenciasRadiantesFrio.Add(baseboard[0].Value, GetPotenciaFromHeatingDesignCapacity(baseboard, cooling: true));
                                break;
                            }
                        case "capacityperfloorarea":
                            {
                                PotenciasRadiantesFrio.Add(baseboard[0].Value, GetPotenciaFromCapacityPerFloorArea(baseboard, cooling: true));
                                break;
                            }
                        case "fractionofautosizedcoolingcapacity":
                            {
                                PotenciasRadiantesFrio.Add(baseboard[0].Value, GetPotenciaFromFractionOfAutosizedCapacity(baseboard, cooling: true));
                                break;
                            }
                    }
                }
                var nombre = baseboard.Name;
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = nombre,
                    PotenciaFrio = hasFrio ? PotenciasRadiantesFrio[nombre] : 0.0,
                    PotenciaCalor = hasCalor ? Potencias[nombre] : 0.0,
                    RendimientoCalor = 0.0,
                    RendimientoFrio = 0.0,
                    RendimientoEstacionalCalor = 0.0,
                    RendimientoEstacionalFrio = 0.0,
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(baseboard),
                    ZonaAsociada = GetZonaFromEquipo(nombre),
                    RecuperacionEnergia = "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
            }
        }
        /// <summary>
        /// Constant-flow low-temperature radiants always store both capacities. A non-empty field
        /// 17 marks heating and a non-empty field 12 marks cooling, and those flags decide which
        /// capacities are reported.
        /// </summary>
        private void GenerarRadianteConstante()
        {
            bool hasCalor;
            bool hasFrio;
            foreach (var baseboard in Idf["ZoneHVAC:LowTemperatureRadiant:ConstantFlow"])
            {
                hasFrio = false;
                hasCalor = false;
                if (!"".EqualsIgnoreCase(baseboard[17].Value)) hasCalor = true;
                if (!"".EqualsIgnoreCase(baseboard[12].Value)) hasFrio = true;
                var nombre = baseboard.Name;
                // Both capacities start as the zone's sensible design loads, found through the
                // zone that holds this unit.
                var potenciaCalor = Csv.GetTable("Zone Sensible Heating", "").GetData(0, 1)[GetZonaFromEquipo(baseboard[0].Value)];
                var potenciaFrio = Csv.GetTable("Zone Sensible Cooling", "").GetData(0, 1)[GetZonaFromEquipo(baseboard[0].Value)];
                // With field 11 set to autosize, the full zone loads are stored unchanged.
                if (baseboard[11].Value.EqualsIgnoreCase("autosize"))
                {
                    Potencias.Add(nombre, potenciaCalor);
                    PotenciasRadiantesFrio.Add(nombre, potenciaFrio);
                }
                else
                {
                    var area = baseboard[11].Number;
                    var fraccion = 1.0;
                    if (hasCalor)
                    {
                        // Otherwise the table value over the area in field 11 scales both loads. A
                        // value of 40 over an area of 50 gives 0.8, turning 5000 heating into 4000
                        // and 3000 cooling into 2400. Without heating the factor stays 1.
                        fraccion = Csv.GetTable("ZoneHVAC:LowTemperatureRadiant:ConstantFlow", "").GetData(0, 1)[nombre] / area;
                    }
                    Potencias.Add(nombre, potenciaCalor * fraccion);
                    PotenciasRadiantesFrio.Add(nombre, potenciaFrio * fraccion);
                }
                SistemasSecundarios.Add(new SistemaSecundario
                {
                    Nombre = nombre,
                    PotenciaFrio = hasFrio ? PotenciasRadiantesFrio[nombre] : 0.0,
                    PotenciaCalor = hasCalor ? Potencias[nombre] : 0.0,
                    RendimientoCalor = 0.0,
                    RendimientoFrio = 0.0,
                    RendimientoEstacionalCalor = 0.0,
                    RendimientoEstacionalFrio = 0.0,
                    TipoControl = "Temperatura",
                    Tipo = IdfClassTranslator.Translate(baseboard),
                    ZonaAsociada = GetZonaFromEquipo(nombre),
                    RecuperacionEnergia = "No",
                    EnfriamientoGratuito = "No",
                    EnfriamientoEvaporativo = "No"
                });
            }
        }
        /// <summary>
        /// An "autosize" capacity, in any case, takes the zone's sensible design load from the
        /// table. Any other value is read as a number.
        /// </summary>
        private double GetPotenciaFromHeatingDesignCapacity(IdfObject idf, bool cooling = false)
        {
            string servicio = "Heating";
            if (cooling)
                servicio = "Cooling";
            if (idf[servicio + " Design Capacity"].Value.EqualsIgnoreCase("autosize"))
            {
                return Csv.GetTable("Zone Sensible " + servicio, "").GetData(0, 1)[GetZonaFromEquipo(idf[0].Value)];
            }
            return idf[servicio + " Design Capacity"].Number;
        }
        /// <summary>
        /// The capacity per floor area is multiplied by field 9 of the unit's zone; 100 per unit
        /// area over 25 gives 2500.
        /// </summary>
        private double GetPotenciaFromCapacityPerFloorArea(IdfObject idf, bool cooling = false)
        {
            string servicio = "Heating";
            if (cooling)
                servicio = "Cooling";
            double potenciaArea = idf[servicio + " Design Capacity Per Floor Area"].Number;
            double area = Idf["Zone"].First(x => string.Equals(x[0].Value, GetZonaFromEquipo(idf[0].Value), StringComparison.OrdinalIgnoreCase))[9].Number;
            return potenciaArea * area;
        }
        /// <summary>
        /// Scales the zone's sensible design load: a fraction of 0.5 on a 6000 load gives 3000.
        /// </summary>
        private double GetPotenciaFromFractionOfAutosizedCapacity(IdfObject idf, bool cooling = false)
        {
            string servicio = "Heating";
            if (cooling)
                servicio = "Cooling";
            double fraccion = idf["Fraction of Autosized " + servicio + " Design Capacity"].Number;
            var autosized = Csv.GetTable("Zone Sensible " + servicio, "").GetData(0, 1);
            return fraccion * autosized[GetZonaFromEquipo(idf[0].Value)];
        }
        /// <summary>
        /// Builds one Espacio per interior-lighting row that names a zone, and sets the installed
        /// power to the area-weighted average over those zones.
        /// </summary>
        private void Iluminacion()
        {
            var IlluminationTable = Csv.GetTable("Interior Lighting", "");
            var Zones = Idf["Zone"];
            InstalacionesIluminacion.Espacios = [];
            double potenciaTotal = 0.0;
            double areaTotal = 0.0;
            foreach (var row in IlluminationTable.Rows)
            {
                // Rows with an empty zone cell are skipped and count toward neither total.
                var zona = row[1];
                if (!"".EqualsIgnoreCase(zona))
                {
                    var z = Zones.GetByName(zona);
                    double potencia = row[2].ToNumber();
                    string iluminancia = z.ReadData("Iluminancia");
                    string veei = z.ReadData("VEEI");
                    var espacio = new Espacio();
                    espacio.Nombre = z.Name;
                    espacio.PotenciaInstalada = potencia;
                    double area = z[9].Number;
                    areaTotal += area;
                    // Accumulating power × area and area gives a weighted mean: 8 over 10 and 12
                    // over 30 give (80 + 360) / 40 = 11.
                    potenciaTotal += potencia * area;
                    espacio.IluminanciaMedia = "".EqualsIgnoreCase(iluminancia) ? 0.0 : iluminancia.ToNumber();
                    // The VEEI text only gates the calculation; the value is power × 100 /
                    // illuminance, so 10 at 500 gives 2. An empty VEEI or a zero illuminance gives
                    // 0.
                    espacio.VEEI = "".EqualsIgnoreCase(veei) || espacio.IluminanciaMedia == 0 ? 0.0 : potencia * 100 / iluminancia.ToNumber();
                    espacio.ModoDeObtencion = "Usuario";
                    InstalacionesIluminacion.Espacios.Add(espacio);
                }
            }
            // With no qualifying rows both totals are 0 and the division yields NaN.
            InstalacionesIluminacion.PotenciaTotalInstalada = potenciaTotal / areaTotal;
        }
        /// <summary>
        /// Turns each monthly ideal-loads heating or cooling series that exceeds the threshold into
        /// a supplementary generator with no applicable nominal power. Heating and cooling are
        /// numbered separately from 1.
        /// </summary>
        private void SistemasSuplementarios()
        {
            int count = 1;
            var suplementalHeating = Eso.Results.Where(r => "Zone Ideal Loads Supply Air Total Heating Energy".EqualsIgnoreCase(r.ReportType)
                                        && r.Frequency == Frequencies.Monthly);
            foreach (var heatingResults in suplementalHeating)
            {
                // A supplementary generator is reported only if some month exceeds the threshold.
                if (heatingResults.Any(r => r > KWHtoCountSUPLEMENTAL))// para que haya minimo 1kwh ya que si no datos anormales
                {
                    var generador = new Informes.Xml.InstalacionesTermicas.Generador();
                    generador.Nombre = "Sistema Suplementario Calor " + count.ToText();
                    // The residential flag picks a natural-gas or a gas-oil heating generator;
                    // cooling below is always electric.
                    generador.Tipo = _global.EsResidencial ? "Generador de gas natural" : "Generador de gasoil";
                    generador.PotenciaNominal = Informes.Xml.InstalacionesTermicas.ValorNoAplicable;
                    // Global efficiencies are fractions scaled to percentages, so 0.92 becomes 92.
                    generador.RendimientoNominal = _global.RtoNominalSuplementarioCalor * 100;
                    generador.RendimientoEstacional = _global.RtoEstacionalSuplementarioCalor * 100;
                    generador.VectorEnergetico = _global.VectorSuplementarioCalor;
                    generador.ModoDeObtencion = "Usuario";
                    GeneradoresDeCalefaccion.Add(generador);
                    count++;
                }
            }

            count = 1;
            // Same rule for cooling, read from the monthly ideal-loads cooling series, with
            // results added to GeneradoresDeRefrigeracion.
            var suplementalCooling = Eso.Results.Where(r => "Zone Ideal Loads Supply Air Total Cooling Energy".EqualsIgnoreCase(r.ReportType)
                                        && r.Frequency == Frequencies.Monthly);
            foreach (var coolingResults in suplementalCooling)
            {
                if (coolingResults.Any(r => r > KWHtoCountSUPLEMENTAL))// para que haya minimo 1kwh ya que si no datos anormales
                {
                    var generador = new Informes.Xml.InstalacionesTermicas.Generador();
                    generador.Nombre = "Sistema Suplementario Frío " + count.ToText();
                    generador.Tipo = "Sistema eléctrico";
                    generador.PotenciaNominal = Informes.Xml.InstalacionesTermicas.ValorNoAplicable;
                    generador.RendimientoNominal = _global.RtoNominalSuplementarioFrio * 100;
                    generador.RendimientoEstacional = _global.RtoEstacionalSuplementarioFrio * 100;
                    generador.VectorEnergetico = Vector.ELECTRICIDAD;
                    generador.ModoDeObtencion = "Usuario";
                    GeneradoresDeRefrigeracion.Add(generador);
                    count++;
                }
            }
        }
        /// <summary>
        /// One fan with the capacities of the system it serves; only their sign and the ventilation
        /// flag reach the report, through ToString.
        /// </summary>
        public class Fan
        {
            public string Nombre { get; set; }
            public double Calefaccion { get; set; }
            public double Refrigeracion { get; set; }
            public bool Ventilacion { get; set; }
            /// <summary>
            /// Joins the services with a bare comma in a fixed order. Heating 0, cooling 2000 and
            /// ventilation give "Refrigeración,Ventilación", and an entry with none gives an empty
            /// string.
            /// </summary>
            public override string ToString()
            {
                var servicios = new List<string>();
                if (Calefaccion > 0)
                {
                    servicios.Add("Calefacción");
                }
                if (Refrigeracion > 0)
                {
                    servicios.Add("Refrigeración");
                }
                if (Ventilacion)
                {
                    servicios.Add("Ventilación");
                }
                return string.Join(',', servicios);
            }
        }
    }
}
