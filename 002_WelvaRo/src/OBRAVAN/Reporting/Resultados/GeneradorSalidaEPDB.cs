/*
 * Turns monthly simulation results into two things: an energy balance for an external calculation
 * program, and per-area consumption and CO2 summaries. Generar is the entry point. It reads the
 * shared Global settings and the results held by the systems collector, then fills a Calrovia
 * writer with metadata and one component record per classified series. It writes that text to a
 * file, runs the console program on it and returns the program's JSON output. While classifying
 * series, GenerarDefinicionEpdb also builds Consumo (per-area final energy by carrier and service,
 * plus non-renewable primary energy), and GenerarEmisiones derives EmisionesCO2 from it. The
 * fields _global, Resultados and Epdb are only set in Generar, so the private steps depend on it
 * having run first.
 */
using EpNet;
using EpNet.Results;
using Newtonsoft.Json.Linq;
using Helpers = WelvaRo.Core.Reporting.Resultados.Helpers;

namespace OBRAVAN.Reporting.Resultados
{
    /// <summary>
    /// State is kept between the private steps, so Consumo, EmisionesCO2 and ResultadosEPDB
    /// describe the last call to Generar. ResultadosEPDB is only created in the constructor, so a
    /// second Generar on the same instance adds its records after those of the first.
    /// </summary>
    public class GeneradorSalidaEPDB
    {
        /// <summary>
        /// Supplies the results reader (Eso) and the biomass shares of hot-water demand that
        /// AddMeta writes into the metadata.
        /// </summary>
        private RecopiladorDatosSistemas _sistemas;
        /// <summary>
        /// Shared settings instance, read again on each Generar. The area, location flags, cooling
        /// efficiency, RED1/RED2/COGEN values and every file path come from it.
        /// </summary>
        private Global _global;
        /// <summary>
        /// Per-area on-site electricity production. Its emissions, at the electricity CO2 factor,
        /// are subtracted from the CO2 global in GenerarEmisiones.
        /// </summary>
        private double _produccionRenovable;
        /// <summary>
        /// Constructor de la Clase GeneradorSalidaEPDB.
        /// </summary>
        /// <param name="sistemas">Información general de los sistemas</param>
        public GeneradorSalidaEPDB(RecopiladorDatosSistemas sistemas)
        {
            _sistemas = sistemas;
            ResultadosEPDB = [];
        }

        /// <summary>
        /// Simulation results taken from _sistemas.Eso at the start of Generar. Every series lookup
        /// in this class goes through it.
        /// </summary>
        private EsoReader Resultados { get; set; }

        /// <summary>
        /// Writer for the input file of the console program. AddMeta and EscribirEPDB both build on
        /// its Text, and Generar saves its ToString() output.
        /// </summary>
        private Calrovia.Writer Epdb { get; set; }

        /// <summary>
        /// Per-area final consumption by carrier, assigned in GenerarDefinicionEpdb. It is null
        /// until Generar has run.
        /// </summary>
        public Informes.Xml.Consumo Consumo { get; set; }

        /// <summary>
        /// CO2 figures computed from Consumo by GenerarEmisiones. It is null until Generar has run.
        /// </summary>
        public Informes.Xml.EmisionesCO2 EmisionesCO2 { get; set; }

        /// <summary>
        /// Genera la salida de los ficheros de resultados del EPDB
        /// </summary>
        internal JObject Generar()
        {
            _global=Global.Instance;
            Resultados = _sistemas.Eso;
            Epdb = new Calrovia.Writer();
            // Must come before AddMeta, which writes DemandaACSkWh into the metadata. The writer
            // created just above must exist before both AddMeta and GenerarDefinicionEpdb add to
            // it.
            CalcularACS();
            AddMeta(_global.Area);
            // Location passed to the program with -l. The flags are tested in order, so if several
            // are set the first one wins (Canarias, then Baleares, then Ceuta y Melilla). With
            // none set the value stays PENINSULA.
            var _lugarEjecucion = "PENINSULA";
            if (_global.EsCanarias) { _lugarEjecucion = "CANARIAS"; }
            else if (_global.EsBaleares) { _lugarEjecucion = "BALEARES"; }
            else if (_global.EsCeutayMelilla) { _lugarEjecucion = "CEUTAMELILLA"; }

            GenerarDefinicionEpdb();
            // The definition file has to be complete on disk before the process starts, because
            // its path is handed to the program with -c.
            File.WriteAllText(_global.EpdbTipoFile, Epdb.ToString());
            OBRAVAN.Models.Simulator s = new OBRAVAN.Models.Simulator();
            // The program is given the definition file plus output paths for XML and JSON results.
            // Only the JSON file is read back here.
            s.RunConsoleProcess(_global.CteEpbdPath, true,
                $"-c \"{_global.EpdbTipoFile}\" -l {_lugarEjecucion} --xml \"{_global.EpdbXmlTipoFile}\" --json \"{_global.EpdbJsonTipoFile}\"");
            return GetEpdbJson();
        }

        private JObject GetEpdbJson()
        {
            // Reads whatever file is at EpdbJsonTipoFile after the process call. File.ReadAllText
            // throws if the file does not exist, and JObject.Parse throws if the text is not a
            // JSON object.
            return JObject.Parse(File.ReadAllText(_global.EpdbJsonTipoFile));
        }

        private void AddMeta(double areaRef)
        {
            // Metadata goes into the same writer text that EscribirEPDB later adds components to.
            // CTE_KEXP receives a fixed 0, whatever the settings hold.
            var _meta = new Calrovia.Meta(Epdb.Text);
            _meta.CTE_AREAREF(areaRef);
            _meta.CTE_KEXP(0);
            _meta.CTE_RED1(_global.RED1);
            _meta.CTE_RED2(_global.RED2);
            _meta.CTE_COGEN(_global.COGEN);
            // Relies on CalcularACS having run. Otherwise the default 0, or a value left by an
            // earlier run, is written.
            _meta.CTE_ACS_DEMANDA_ANUAL(this.DemandaACSkWh);
            _meta.CTE_DEMANDA_ACS_PCT_BIOMASA(_sistemas.CTE_DEMANDA_ACS_PCT_BIOMASA);
            _meta.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA(_sistemas.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA);
        }

        /// <summary>
        /// Relación de resultados teóricos para epdb
        /// </summary>
        internal List<Calrovia.ResultadoEPDB> ResultadosEPDB { get; set; }

        /// <summary>
        /// Demanda anual en kWh
        /// </summary>
        public double DemandaACSkWh { get; set; }

        /// <summary>
        /// Adds every monthly series of the hot-water plant report over all months into one annual
        /// figure. It runs in Generar and again at the start of GenerarDefinicionEpdb against the
        /// same reader, so both calls give the same value.
        /// </summary>
        private void CalcularACS()
        {
            var escerciario = _global.EsTerciario;
           
            var acsumes = Resultados.Get("Water Use Connections Plant Hot Water Energy", Frequencies.Monthly);
            // With no matching series DemandaACSkWh is left as it was, either 0 or the value from
            // a previous call.
            if (acsumes.Count() > 0)
            {
                DemandaACSkWh = acsumes.Sum().Total();
            }
        }

        /// <summary>
        /// Calcula todo lo renovable
        /// </summary>
        private void CalcularACSRenovable()
        {
            double acssolar = (double)Resultados.Results.Where(r => r.Component.StartsWith("SolarWater:", StringComparison.OrdinalIgnoreCase)).Sum().Total();
            double acsbmass = (double)Resultados.Results.Where(r => r.Component.StartsWith("ACS", StringComparison.OrdinalIgnoreCase) && r.ReportType.EqualsIgnoreCase("BIOMASA")).Sum().Total();
            double acsbmassD = (double)Resultados.Results.Where(r => r.Component.StartsWith("ACS", StringComparison.OrdinalIgnoreCase) && r.ReportType.EqualsIgnoreCase("BIOMASADENSIFICADA.")).Sum().Total();
            double acsmedioambiente = (double)Resultados.Results.Where(r => r.Component.EqualsIgnoreCase("ACSMedioambiente")).Sum().Total();
            double acs = (double)Resultados.Results.Where(r => r.Component.StartsWith("ACS", StringComparison.OrdinalIgnoreCase)).Sum().Total();
        }

        /// <summary>
        /// Classifies the monthly results into EPDB records and Consumo totals, then converts those
        /// totals to primary energy, writes the records into the writer and computes emissions. The
        /// steps run in that order because the conversion loop, EscribirEPDB and GenerarEmisiones
        /// all read what the classification built.
        /// </summary>
        private void GenerarDefinicionEpdb()
        {
            CalcularACS();

            // Starts a fresh Consumo with its conversion-factor tables and an empty vector list,
            // so every vector below is added from scratch.
            Consumo = AsignarConsumoconFactoresPaso();
            // Ideal-loads and district heating reach the balance in the ConsumoCalefaccion series
            // (DistribuidorConsumosACSCalefaccion), read in the loop below.
            var refrigeracionIdeal = Resultados.Results.Where(c => string.Equals(c.ReportType, "Zone Ideal Loads Supply Air Total Cooling Energy", StringComparison.OrdinalIgnoreCase) && c.Frequency == Frequencies.Monthly);
            if (refrigeracionIdeal.Any())
            {
                // Ideal-load cooling delivered becomes electricity consumed through the cooling
                // seasonal efficiency. For example, 6000 kWh / 3.0 gives 2000 kWh of electricity.
                var _out = refrigeracionIdeal.Sum() / _global.RtoEstacionalSuplementarioFrio;
                // The EPDB record carries the full monthly series. The Consumo summary further
                // down stores only the annual total divided by the area.
                ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                {
                    Vector = Calrovia.Vector.ELECTRICIDAD,
                    Tipo = Calrovia.Tipo.CONSUMO,
                    SubTipo = Calrovia.Subtipo.EPB,
                    Servicio = Calrovia.Servicio.REF,
                    Valores = _out,
                    Comentario = "Sistemas Suplementarios"
                });
                // Added as a new electricity vector without searching for an existing one. The
                // list is still empty here, so there is nothing to merge with.
                var _chillerSupl = _out.Total() / _global.Area;
                Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Refrigeracion = _chillerSupl, Global = _chillerSupl, Nombre = Calrovia.Vector.ELECTRICIDAD });
            }

            var refrigeracionDistrito = Resultados.Results.Where(c => string.Equals(c.ReportType, "District Cooling Chilled Water Energy", StringComparison.OrdinalIgnoreCase) && c.Frequency == Frequencies.Monthly);
            if (refrigeracionDistrito.Count() > 0)
            {
                // District cooling energy is passed on unchanged as a RED2 consumption, with no
                // efficiency applied.
                var _out = refrigeracionDistrito.Sum();
                ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                {
                    Vector = Calrovia.Vector.RED2,
                    Tipo = Calrovia.Tipo.CONSUMO,
                    SubTipo = Calrovia.Subtipo.EPB,
                    Servicio = Calrovia.Servicio.REF,
                    Valores = _out,
                    Comentario = "District Cooling"
                });
                var value = _out.Total() / _global.Area;
                // Added directly, because the only vector that can already exist at this point is
                // the electricity one from the ideal-load block.
                Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Refrigeracion = value, Global = value, Nombre = Calrovia.Vector.RED2 });
            }


            // Each monthly series goes to the first branch whose test it matches, so branch order
            // matters. Some branches test Component and others test ReportType.
            var periodos = Resultados.Results.Where(r => r.Frequency == Frequencies.Monthly);
            foreach (var item in periodos)
            {
                // Heating series are picked by ReportType. The carrier comes from mapping the
                // Component name through MeterToVector.
                if (item.ReportType.EqualsIgnoreCase("ConsumoCalefaccion"))
                {
                    var _vec = Helpers.MeterProvider.MeterToVector(item.Component);
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    // A zero total adds neither an EPDB record nor a Consumo entry.
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = _vec,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.CAL,
                            Valores = item,
                            Comentario = "Calefacción"
                        });
                        // Merges into the vector with the same carrier if there is one, adding to
                        // both the service column and Global, and otherwise starts a new vector.
                        // Every branch follows this pattern, so Consumo.Vectores keeps one entry
                        // per carrier.
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == _vec);
                        if (existente != null)
                        {
                            existente.Calefaccion += value;
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Calefaccion = value, Global = value, Nombre = _vec });
                        }
                    }
                }
                else if (item.Component.StartsWith("Cooling:", StringComparison.OrdinalIgnoreCase) && item.Component.IndexOf(":District", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    var _vec = Helpers.MeterProvider.MeterToVector(item.ReportType.Replace("Cooling:", ""));
                    // This record is added before the zero check, so a cooling series reaches the
                    // EPDB even with a zero total. Only the Consumo summary skips it.
                    ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                    {
                        Vector = _vec,
                        Tipo = Calrovia.Tipo.CONSUMO,
                        SubTipo = Calrovia.Subtipo.EPB,
                        Servicio = Calrovia.Servicio.REF,
                        Valores = item,
                        Comentario = "Refrigeración"
                    });
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == _vec);
                        if (existente != null)
                        {
                            existente.Refrigeracion += value;
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Refrigeracion = value, Global = value, Nombre = _vec });
                        }
                    }
                }
                else if (item.ReportType.EqualsIgnoreCase("ConsumoACS"))
                {
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        var _vec = Helpers.MeterProvider.MeterToVector(item.Component);
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = _vec,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.ACS,
                            Valores = item,
                            Comentario = "Agua caliente sanitaria"
                        });
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == _vec);
                        if (existente != null)
                        {
                            existente.ACS += value;
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { ACS = value, Global = value, Nombre = _vec });
                        }
                    }
                }
                else if (item.Component.StartsWith("InteriorLights:", StringComparison.OrdinalIgnoreCase) && _global.EsTerciario)
                {
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.ILU,
                            Valores = item,
                            Comentario = "Iluminación interior"
                        });
                        // Lighting is always electricity, so it merges into the ELECTRICIDAD
                        // vector instead of a mapped carrier.
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == Calrovia.Vector.ELECTRICIDAD);
                        if (existente != null)
                        {
                            existente.Iluminacion += value;
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Iluminacion = value, Global = value, Nombre = Calrovia.Vector.ELECTRICIDAD });
                        }
                    }
                }
                else if (item.Component.StartsWith("Fans:", StringComparison.OrdinalIgnoreCase))
                {
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.VEN,
                            Valores = item,
                            Comentario = "Ventiladores"
                        });
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == Calrovia.Vector.ELECTRICIDAD);
                        if (existente != null)
                        {
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Global = value, Nombre = Calrovia.Vector.ELECTRICIDAD });
                        }
                    }
                }
                else if (item.Component.StartsWith("ElectricityProduced:", StringComparison.OrdinalIgnoreCase))
                {
                    var _out = item.Total();
                    // This is an assignment, not a sum, and it happens even when the total is
                    // zero. If several series match, the last one processed is the one the
                    // emissions deduction uses.
                    _produccionRenovable = _out / _global.Area;
                    if (_out != 0)
                    {
                        // Only a non-zero production is recorded, but the per-area value above is
                        // updated either way.
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.PRODUCCION,
                            SubTipo = Calrovia.Subtipo.INSITU,
                            Servicio = Calrovia.Servicio.NDEF,
                            Valores = item,
                            Comentario = "Producción renovable"
                        });
                    }
                }
                else if (item.Component.StartsWith("Humidifier:", StringComparison.OrdinalIgnoreCase))
                {
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.HU,
                            Valores = item,
                            Comentario = "Humidificación"
                        });

                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == Calrovia.Vector.ELECTRICIDAD);
                        if (existente != null)
                        {
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Global = value, Nombre = Calrovia.Vector.ELECTRICIDAD });
                        }
                    }
                }
                else if (item.Component.StartsWith("Pumps:", StringComparison.OrdinalIgnoreCase))
                {
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.NDEF,
                            Valores = item,
                            Comentario = "Bombas"
                        });
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == Calrovia.Vector.ELECTRICIDAD);
                        if (existente != null)
                        {
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Global = value, Nombre = Calrovia.Vector.ELECTRICIDAD });
                        }
                    }
                }
                else if (item.Component.StartsWith("HeatRejection:", StringComparison.OrdinalIgnoreCase))
                {
                    // Sumamos un nuevo consumo
                    var value = item.Total() / _global.Area;
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.ELECTRICIDAD,
                            Tipo = Calrovia.Tipo.CONSUMO,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.REF,
                            Valores = item,
                            Comentario = "Torres de refrigeración"
                        });
                        var existente = Consumo.Vectores.FirstOrDefault(v => v.Nombre == Calrovia.Vector.ELECTRICIDAD);
                        if (existente != null)
                        {
                            existente.Global += value;
                        }
                        else
                        {
                            Consumo.Vectores.Add(new Informes.Xml.Consumo.Vector { Global = value, Nombre = Calrovia.Vector.ELECTRICIDAD });
                        }
                    }
                }
                else if (item.Component.EqualsIgnoreCase("CalefaccionMedioambiente"))
                {
                    var value = item.Total();
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.MEDIOAMBIENTE,
                            Tipo = Calrovia.Tipo.PRODUCCION,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.CAL,
                            Valores = item,
                            Comentario = "Aerotermia calefacción"
                        });
                    }
                }
                else if (item.ReportType.EqualsIgnoreCase("CalefaccionSolar"))
                {
                    var value = item.Total();
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.MEDIOAMBIENTE,
                            Tipo = Calrovia.Tipo.PRODUCCION,
                            SubTipo = Calrovia.Subtipo.INSITU,
                            Servicio = Calrovia.Servicio.CAL,
                            Valores = item,
                            Comentario = "Solar térmica para Calefacción"
                        });
                    }
                }
                else if (item.ReportType.EqualsIgnoreCase("ACSSolar"))
                {
                    var value = item.Total();
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.MEDIOAMBIENTE,
                            Tipo = Calrovia.Tipo.PRODUCCION,
                            SubTipo = Calrovia.Subtipo.INSITU,
                            Servicio = Calrovia.Servicio.ACS,
                            Valores = item,
                            Comentario = "Solar térmica para ACS"
                        });
                    }
                }
                else if (item.Component.EqualsIgnoreCase("ACSMedioambiente"))
                {
                    var value = item.Total();
                    if (value != 0)
                    {
                        ResultadosEPDB.Add(new Calrovia.ResultadoEPDB
                        {
                            Vector = Calrovia.Vector.MEDIOAMBIENTE,
                            Tipo = Calrovia.Tipo.PRODUCCION,
                            SubTipo = Calrovia.Subtipo.EPB,
                            Servicio = Calrovia.Servicio.ACS,
                            Valores = item,
                            Comentario = "Aerotermia ACS"
                        });
                    }
                }
            }

            // Calculamos las cifras totales de consumo en unidades físicas y en ep no renovable
            foreach (var item in Consumo.Vectores)
            {
                // Multiplies each carrier's per-area final energy by its Epnren factor and sums
                // over carriers, service by service. For example, 40 in Calefaccion with a factor
                // of 1.5 adds 60 to the heating total. The loop adds onto the existing figures, so
                // it must run only once per Consumo.
                Consumo.EnergiaPrimariaNoRenovable.Calefaccion += item.Calefaccion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.Epnren);
                Consumo.EnergiaPrimariaNoRenovable.Refrigeracion += item.Refrigeracion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.Epnren);
                Consumo.EnergiaPrimariaNoRenovable.ACS += item.ACS * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.Epnren);
                Consumo.EnergiaPrimariaNoRenovable.Iluminacion += item.Iluminacion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.Epnren);
                Consumo.EnergiaPrimariaNoRenovable.Global += item.Global * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.Epnren);
            }
            // Both calls come last because they read the records and vectors collected above.
            EscribirEPDB();
            GenerarEmisiones();
        }

        private void EscribirEPDB()
        {
            // Builds a component writer over the writer's text and adds each record in the order
            // it was collected. No record is marked as excluded.
            var _cmp = new Calrovia.Componente(Epdb.Text);
            foreach (var item in ResultadosEPDB)
            {
                _cmp.Add(item.Vector, item.Tipo, item.SubTipo, item.Servicio, item.Valores, item.Comentario, Calrovia.Excluye.NONE);
            }
        }

        /// <summary>
        /// Genera los datos de las emisiones
        /// </summary>
        private void GenerarEmisiones()
        {
            // A new object on each call, so the sums below start from zero.
            this.EmisionesCO2 = new Informes.Xml.EmisionesCO2();
            foreach (var item in Consumo.Vectores)
            {
                // Same per-carrier, per-service weighting as the primary-energy loop, using CO2
                // factors instead.
                EmisionesCO2.Calefaccion += item.Calefaccion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.CO2);
                EmisionesCO2.Refrigeracion += item.Refrigeracion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.CO2);
                EmisionesCO2.ACS += item.ACS * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.CO2);
                EmisionesCO2.Iluminacion += item.Iluminacion * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.CO2);
                EmisionesCO2.Global += item.Global * Helpers.MeterProvider.FactorDePaso(item.Nombre, Helpers.TipoFactorDePaso.CO2);
            }
            // Electricity share of emissions, taken from the electricity Global and its CO2
            // factor. With no electricity vector the Sum gives 0.
            this.EmisionesCO2.ConsumoElectrico = Consumo.Vectores.Where(x => x.Nombre == Calrovia.Vector.ELECTRICIDAD).Sum(x => x.Global) * Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            // Computed before the production deduction below, so it uses the unreduced Global. For
            // example, a Global of 20 with 12 from electricity gives 8.
            this.EmisionesCO2.ConsumoOtros = this.EmisionesCO2.Global - this.EmisionesCO2.ConsumoElectrico;
            // Per-area figures scaled back to building totals. For example, 12 over an area of 100
            // gives 1200.
            this.EmisionesCO2.TotalConsumoElectrico = this.EmisionesCO2.ConsumoElectrico * _global.Area;
            this.EmisionesCO2.TotalConsumoOtros = this.EmisionesCO2.ConsumoOtros * _global.Area;
            // Takes the emissions of the per-area production off the global figure and clamps the
            // result at zero. For example, 20 - 30 × 0.331 gives 10.07, and 5 - 30 × 0.331 gives 0.
            this.EmisionesCO2.Global = this.EmisionesCO2.Global - _produccionRenovable * Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            this.EmisionesCO2.Global = this.EmisionesCO2.Global < 0 ? 0 : this.EmisionesCO2.Global;
        }

        /// <summary>
        /// Asigna los factores de paso a la clase consumo
        /// </summary>
        /// <returns></returns>
        private Informes.Xml.Consumo AsignarConsumoconFactoresPaso()
        {
            // Fills both factor tables, final energy to CO2 and final energy to non-renewable
            // primary energy, with one MeterProvider lookup per carrier.
            var retConsumo = new Informes.Xml.Consumo();
            retConsumo.FactoresdePaso = new Informes.Xml.Consumo.FactoresdePasoBase();
            retConsumo.FactoresdePaso.FinalAEmisiones.GasNatural = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GASNATURAL, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.GasoleoC = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GASOLEO, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.GLP = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GLP, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.Carbon = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.CARBON, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.BiomasaPellet = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOMASADENSIFICADA, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.BiomasaOtros = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOMASA, Helpers.TipoFactorDePaso.CO2);
            // All four regional electricity fields come from the same ELECTRICIDAD lookup, so they
            // hold equal values here.
            retConsumo.FactoresdePaso.FinalAEmisiones.ElectricidadPeninsular = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.ElectricidadBaleares = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.ElectricidadCanarias = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.ElectricidadCeutayMelilla = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAEmisiones.Biocarburante = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOCARBURANTE, Helpers.TipoFactorDePaso.CO2);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.GasNatural = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GASNATURAL, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.GasoleoC = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GASOLEO, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.GLP = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.GLP, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.Carbon = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.CARBON, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.BiomasaPellet = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOMASADENSIFICADA, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.BiomasaOtros = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOMASA, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.ElectricidadPeninsular = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.ElectricidadBaleares = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.ElectricidadCanarias = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.ElectricidadCeutayMelilla = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.ELECTRICIDAD, Helpers.TipoFactorDePaso.Epnren);
            retConsumo.FactoresdePaso.FinalAPrimariaNoRenovable.Biocarburante = Helpers.MeterProvider.FactorDePaso(Calrovia.Vector.BIOCARBURANTE, Helpers.TipoFactorDePaso.Epnren);
            // An empty list, so GenerarDefinicionEpdb always starts with no vectors.
            retConsumo.Vectores = [];
            return retConsumo;
        }
    }
}
