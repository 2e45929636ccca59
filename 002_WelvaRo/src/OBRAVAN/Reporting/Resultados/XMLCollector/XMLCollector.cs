/*
 * Turns the results of a building energy simulation into the data model of an energy certificate
 * report: demands, consumption, emissions, rating scales, renewables, envelope, installations and
 * occupancy. Generar is the only entry point. It checks the share of occupied time outside
 * setpoint, gathers system data, builds a JSON result that a processor splits into per-m2
 * consumption and emissions, and then fills each report section through private Generar* methods.
 * These methods share state through this object's properties and the Global singleton, whose Area,
 * set in the constructor, divides every per-m2 figure. The calls must run in the order Generar
 * uses, since later steps read sections earlier ones filled; GenerarRenovables, for example,
 * rewrites values that the saved improvement measure then reads.
 */
using Informes;
using Informes.Modelo;
using Informes.Xml;
using WelvaRo.Core.Reporting.Resultados.Helpers;
using WelvaRo.Core.Reporting.Resultados.XMLCollector.Helpers;
using WelvaRo.Core.Reporting.Resultados2;
using Calrovia;
using EpNet;
using EpNet.Results;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelvaRo.Helpers;


namespace OBRAVAN.Reporting.Resultados.XMLCollector
{
    /// <summary>
    /// Holds one building's report sections; an instance is meant to run Generar once, after which
    /// the public properties are read by the report generators it hands itself to.
    /// </summary>
    public class XMLCollector
    {
        /// <summary>
        /// The building model given to the constructor; the source of zones, envelope, openings and
        /// constructions.
        /// </summary>
        internal ModeloEdificio Modelo;
        /// <summary>
        /// Process-wide settings singleton; this class both reads it (file paths, climate zone,
        /// building type) and writes Area to it.
        /// </summary>
        private Global _global;
        private IdfReader Idf;
        /// <summary>
        /// Created in Generar; GenerarDemandas later reads its domestic hot water demand from it,
        /// so it must exist before any Generar* step runs.
        /// </summary>
        internal GeneradorSalidaEPDB _generadorSalidaEPDB;
        /// <summary>
        /// Set in Generar and then called to collect; the installation, lighting and renewable
        /// sections are taken straight from it.
        /// </summary>
        internal RecopiladorDatosSistemas DatosSistemas { get; set; }

        /// <summary>
        /// Either "Residencial" or "Terciario"; passed to the Global path helpers to pick which
        /// simulation output files Generar reads.
        /// </summary>
        private string Tipo;

        /// <summary>
        /// Stores the model and, as a side effect on the shared singleton, sets Global.Area to the
        /// habitable area of the zones, which every later per-m2 division in this class uses.
        /// </summary>
        public XMLCollector(ModeloEdificio edificio)
        {
            Modelo = edificio;
            _global = Global.Instance;
            // Must happen before Generar, since demand, scale and renewable figures all divide by
            // this value; a zero area would turn those doubles into infinity or NaN.
            _global.Area = Modelo.Zonas.AreaHabitable;
            Idf = edificio.Idf;
            // Fixed here from the residential flag, so changing that flag after construction does
            // not change which files are read.
            Tipo = _global.EsResidencial ? "Residencial" : "Terciario";
        }

        /// <summary>
        /// Rebuilt by DatosGeneralesyGeometriaCollector on every read rather than cached, so each
        /// access reflects the current model.
        /// </summary>
        public DatosGeneralesyGeometria DatosGeneralesyGeometria
        {
            get
            {
                return DatosGeneralesyGeometriaCollector.Get(Modelo);
            }
        }

        /// <summary>
        /// Passes through to the singleton; GenerarDemandaResidencial and GenerarEscalaResidencial
        /// read EsUnifamiliar from it.
        /// </summary>
        public IdentificacionEdificio IdentificacionEdificio
        {
            get => _global.IdentificacionEdificio;

        }

        public DatosDelCertificador DatosDelCertificador
        {
            get => _global.DatosDelCertificador;
        }

        public PruebasComprobacionesInspecciones PruebasComprobacionesInspecciones
        {
            get => _global.PruebasComprobacionesInspecciones;
        }

        public InstalacionesTermicas InstalacionesTermicas { get; set; }
        public InstalacionesIluminacion InstalacionesIluminacion { get; set; }

        public CondicionesFuncionamientoyOcupacion CondicionesFuncionamientoyOcupacion { get; set; }

        public DatosEnvolventeTermica DatosEnvolventeTermica { get; set; }

        public Consumo Consumo { get; set; }
        public Demanda Demanda { get; set; }

        public EmisionesCO2 EmisionesCO2 { get; set; }

        public Calificacion Calificacion { get; set; }
        public EnergiasRenovables EnergiasRenovables { get; set; }

        //for mejorarmedida.cs
        public Dictionary<string, double> EFinalPorServicio { get; set; }
        /// <summary>
        /// These three are copied from the JSON processor in Generar; Autoconsumida is the total
        /// that GenerarRenovables later spreads across the electric systems.
        /// </summary>
        internal List<JsonProcessor.Energia> FactoresConversion { get; set; }
        /// <summary>
        /// Taken from the processor as is; no shown code in this class reads it again.
        /// </summary>
        internal double PorcentajeRenovableACS { get; set; }
        /// <summary>
        /// Total self-consumed renewable electricity; the target to which each electric system's
        /// share is rescaled.
        /// </summary>
        internal double Autoconsumida { get; set; }

        /// <summary>
        /// Returns false without filling any section when the setpoint check fails, after the user
        /// has dismissed the error dialog; otherwise returns the result of report generation. The
        /// guardarMejora flag only decides whether the improvement measure file is also written.
        /// </summary>
        public async Task<bool> Generar(bool guardarMejora)
        {
            // The simulation output is converted to kWh here so every later sum and per-m2 figure
            // shares that unit.
            var eso = new EsoReader(_global.EsoTipoFile(Tipo)).ConvertToKwh();
            var table = new TableReader(_global.CsvTipoFile(Tipo));
            // Returns a percentage of occupied time steps; for example 200 unmet against 4000
            // occupied gives 5, which trips the limit below.
            var hfs = CompruebaFueraConsigna(eso, table);
            // The limit is strict, so exactly 4 percent still proceeds. If no occupied steps were
            // counted the percentage is infinity or NaN, and NaN never compares greater, so that
            // case proceeds too.
            if (hfs > 4)
            {
                var errorTitle = "Error";
                var errorMessage = $"Las horas fuera de consignas superaron el 4% ({hfs.ToString("0.00")}%). Debes activar los equipos suplementarios y volver a simular";

                // The message goes out through the weak-reference messenger, so whichever view is
                // registered for this message type shows it; awaiting the completion source then
                // blocks this method until that receiver completes it.
                var dialogMessage = new ActivateDialogMessage(errorTitle, errorMessage, false);
                WeakReferenceMessenger.Default.Send(dialogMessage);
                await dialogMessage.CompletionSource.Task;

                return false;
            }
            // Collects generators, hot water, ventilation, lighting and renewables from the
            // model's input data together with the converted outputs and summary table.
            DatosSistemas = new RecopiladorDatosSistemas(Modelo.Idf, eso, table);
            DatosSistemas.Recopilar();
            this._generadorSalidaEPDB = new GeneradorSalidaEPDB(DatosSistemas);
            // The EPDB generator must run before the processor, since the JSON it returns is the
            // processor's only input and its own Consumo object supplies the vectors below.
            this.ResultadosJson = _generadorSalidaEPDB.Generar();
            var procesador = new JsonProcessor();
            procesador.Procesar(ResultadosJson);
            EmisionesCO2 = procesador.EmisionesCO2m2;
            Consumo = procesador.Consumom2;
            // The processor's consumption lacks the per-carrier vectors and conversion factors, so
            // they are grafted on from the generator's result; GenerarRenovables and
            // GenerarMedidaMejora both read these vectors.
            var consumoEpdb = _generadorSalidaEPDB.Consumo;
            Consumo.Vectores = consumoEpdb.Vectores;
            Consumo.FactoresdePaso = consumoEpdb.FactoresdePaso;
            EFinalPorServicio = procesador.EFinalPorServicio;
            FactoresConversion = procesador.FactoresConversion;
            PorcentajeRenovableACS = procesador.PorcentajeRenovableACS;
            Autoconsumida = procesador.Autoconsumida;
            // Order matters from here on: demands must precede the rating (which reads them, and
            // whose tertiary scale needs the hot water demand) and renewables (which divide by
            // that demand), and renewables must run before the measure is saved.
            GenerarInstalacionesTermicas();
            GenerarInstalacionesIluminacion();
            GenerarCondicionesFuncionamientoyOcupacion();
            GenerarDatosEnvolventeTermica();
            GenerarDemandas();
            GenerarCalificacion();
            GenerarRenovables();
            GenerarInformesHE();
            return GenerarInformes(guardarMejora);
        }

        /// <summary>
        /// Copies six groups of thermal equipment from the collected system data into a fresh
        /// section; the lists themselves are shared with DatosSistemas, not rebuilt.
        /// </summary>
        private void GenerarInstalacionesTermicas()
        {
            InstalacionesTermicas = new InstalacionesTermicas();
            InstalacionesTermicas.GeneradoresDeCalefaccion = DatosSistemas.GeneradoresDeCalefaccion;
            InstalacionesTermicas.GeneradoresDeRefrigeracion = DatosSistemas.GeneradoresDeRefrigeracion;
            InstalacionesTermicas.InstalacionesACS = DatosSistemas.InstalacionesACS;
            InstalacionesTermicas.SistemasSecundariosCalefaccionRefrigeracion = DatosSistemas.SistemasSecundarios;
            InstalacionesTermicas.TorresyRefrigeracion = DatosSistemas.TorresyRefrigeracion;
            InstalacionesTermicas.VentilacionyBombeo = DatosSistemas.VentilacionyBombeo;
        }

        /// <summary>
        /// The lighting section is the collector's object itself, so later changes to either side
        /// are seen by both.
        /// </summary>
        private void GenerarInstalacionesIluminacion()
        {
            InstalacionesIluminacion = DatosSistemas.InstalacionesIluminacion;
        }

        /// <summary>
        /// Builds one occupancy entry per zone. Zones whose use profile is one of the recognised
        /// names keep it; every other zone gets a profile derived from which fifth of the spread of
        /// internal load values its own value falls in.
        /// </summary>
        private void GenerarCondicionesFuncionamientoyOcupacion()
        {
            CondicionesFuncionamientoyOcupacion = new CondicionesFuncionamientoyOcupacion()
            {
                Espacios = new List<CondicionesFuncionamientoyOcupacion.Espacio>()
            };
            // Profiles listed here are kept as read from the zone; a zone with any other profile,
            // including an empty one, is reassigned.
            var perfilesturismo = new List<string>() { "residencial-24h-baja", "noresidencial-8h-baja", "noresidencial-8h-media", "noresidencial-8h-alta", "noresidencial-12h-baja", "noresidencial-12h-media", "noresidencial-12h-alta", "noresidencial-16h-baja", "noresidencial-16h-media", "noresidencial-16h-alta", "noresidencial-24h-baja", "noresidencial-24h-media", "noresidencial-24h-alta" };
            // Zone names become keys, so they must be unique: ToDictionary throws on a duplicate
            // key.
            Dictionary<string, double> zonasCFI = Modelo.Zonas.ToDictionary(
                k => k.Nombre,
                v => EpNet.ExtensionMethods.ReadData(v.Idf, "CFI").ToNumber()
            );

            // Each zone's value is ranked against all zones' values into one of five groups, so
            // the group boundaries depend on the whole building, not on fixed thresholds.
            var grupos = zonasCFI
                .GroupBy(kv => ClasificarValor(kv.Value, zonasCFI.Values.ToArray(), 5))
                .ToList();

            // Maps zone name to its derived profile name, used below only for zones whose own
            // profile is not in the list.
            var zonas = new Dictionary<string, string>();
            foreach (IGrouping<int, KeyValuePair<string, double>> grupo in grupos)
            {
                foreach (string nombre in grupo.Select(kv => kv.Key))
                {
                    // Groups 1 to 4 give "perfildeusuario1" to "perfildeusuario4"; for group 5,
                    // removing the digit leaves "perfildeusuario" with no suffix.
                    zonas[nombre] = $"perfildeusuario{grupo.Key}".Replace("5", "");
                }
            }
            foreach (var zona in Modelo.Zonas)
            {
                string perfildeUso = zona.Idf.ReadData("PerfilDeUso");
                // A zone whose profile is not recognised always has an entry here, since the map
                // was built from the same zone list.
                if (!perfilesturismo.Contains(perfildeUso))
                {
                    perfildeUso = zonas[zona.Nombre];
                }
                // For residential buildings every conditioned zone is reported with a fixed
                // internal load of 4.8, replacing the zone's own value; the level label falls back
                // from conditioned to habitable to not habitable.
                CondicionesFuncionamientoyOcupacion.Espacios.Add(new CondicionesFuncionamientoyOcupacion.Espacio
                {
                    Nombre = zona.Nombre,
                    Superficie = zona.Area,
                    Volumen = zona.Volumen,
                    CFI = _global.EsResidencial && zona.EsAcondicionada ? 4.8 : zona.CFI,
                    NivelDeAcondicionamiento = zona.EsAcondicionada ? "Acondicionado" : (zona.EsHabitable) ? "NoAcondicionado" : "NoHabitable",
                    PerfilDeUso = perfildeUso
                });
            }
        }
        /// <summary>
        /// Returns a group number from 1 to numGrupos by comparing the value with cut points taken
        /// at evenly spaced ranks of the sorted values. Example with values 1 to 10 and 5 groups:
        /// cut indices 2, 4, 6, 8 give cut values 3, 5, 7, 9, so 3 maps to group 1, 6 to group 3
        /// and 10 to group 5.
        /// </summary>
        private int ClasificarValor(double valor, double[] valores, int numGrupos)
        {
            // Sorting happens on every call and the caller passes a new array each time, so cost
            // grows with the square of the zone count.
            var valoresOrdenados = valores.OrderBy(v => v).ToArray();
            var puntosDeCorte = new double[numGrupos - 1];
            for (int i = 1; i < numGrupos; i++)
            {
                // Integer division picks the rank; with 3 values and 5 groups the indices are 0,
                // 1, 1, 2, so repeated cut values can leave some groups empty.
                puntosDeCorte[i - 1] = valoresOrdenados[valoresOrdenados.Length * i / numGrupos];
            }

            for (int i = 0; i < puntosDeCorte.Length; i++)
            {
                // Comparison is inclusive, so a value equal to a cut point lands in the lower
                // group; equal values always share a group.
                if (valor <= puntosDeCorte[i])
                {
                    return i + 1;
                }
            }
            // Values above every cut point fall into the top group.
            return numGrupos;
        }
        /// <summary>
        /// Returns the index of the n-th occurrence of t counted from the end of s. Example: in
        /// "Muro_Norte_P1_Z2_3" the underscores sit at 16, 13 and 10 from the right, so n = 3
        /// returns 10 and the caller keeps "Muro_Norte".
        /// </summary>
        private int GetNthLastIndex(string s, char t, int n)
        {
            var count = 0;
            var length = s.Length-1;
            for (var i = 0; i < s.Length; i++)
            {
                // Walks the string from its last character towards the first, skipping anything
                // that is not the target character.
                if (s[length - i] != t) continue;
                count++;
                if (count == n)
                {
                    return length - i;
                }
            }

            // Fewer than n occurrences returns 0, so a caller taking Substring(0, result) gets a
            // zero-length prefix.
            return 0;
        }

        /// <summary>
        /// Fills the opaque elements, openings and thermal bridges of the envelope section. Opaque
        /// elements are merged by base name and transmittance, adding their areas; openings are
        /// listed one by one, with doors left out.
        /// </summary>
        private void GenerarDatosEnvolventeTermica()
        {
            DatosEnvolventeTermica = new DatosEnvolventeTermica();
            DatosEnvolventeTermica.CerramientosOpacos = new List<DatosEnvolventeTermica.Elemento>();
            DatosEnvolventeTermica.HuecosyLucernarios = new List<DatosEnvolventeTermica.Hueco>();
            DatosEnvolventeTermica.PuentesTermicos = new List<DatosEnvolventeTermica.Puente>();
            var cerramientos = new Dictionary<string, DatosEnvolventeTermica.Elemento>();
            // Each opaque element's name is trimmed of its last three underscore-separated parts,
            // so elements that differ only in those parts and share a U value become one row.
            foreach (var c in Modelo.EnvolventeOpaca)
            {
                var u = c.Transmitancia;
                var index = GetNthLastIndex(c.Nombre,'_',3);
                var nombre = c.Nombre.Substring(0, index);
                // The transmittance text is part of the key, so two elements with the same base
                // name but different U values stay separate rows with the same displayed name.
                var grupo = nombre + u.ToText("");
                // Only the area accumulates for a repeated key; type, layers and name stay those
                // of the first element seen.
                if (cerramientos.ContainsKey(grupo))
                {
                    cerramientos[grupo].Superficie += c.Superficie;

                }
                else
                {
                    // Layers are looked up by the element's full, untrimmed name, so the
                    // constructions map must hold an entry for that name or the indexer fails.
                    cerramientos.Add(grupo, new DatosEnvolventeTermica.Elemento
                    {
                        Nombre = nombre,
                        Transmitancia = u,
                        Tipo = TipoCerramientoXML.Get(c.Tipo),
                        Superficie = c.Superficie,
                        ModoDeObtencion = "Usuario",
                        Capas = Modelo.Construcciones[c.Nombre].Capas
                    });
                }
            }

            // The merged rows are copied into the section list in the dictionary's enumeration
            // order.
            foreach(var c in cerramientos) {
                DatosEnvolventeTermica.CerramientosOpacos.Add(c.Value);
            }

            // Doors are excluded here; each remaining opening is labelled a skylight or a window
            // from its own flag and reported with its own area, U value and solar factor.
            foreach (var hueco in Modelo.Huecos.Where(h => !h.EsPuerta))
            {
                DatosEnvolventeTermica.HuecosyLucernarios.Add(new DatosEnvolventeTermica.Hueco
                {
                    Nombre = hueco.Nombre,
                    Tipo = hueco.EsLucernario ? "Lucernario" : "Hueco",
                    Superficie = hueco.Area,
                    Transmitancia = hueco.Transmitancia,
                    FactorSolar = hueco.g,
                    ModoDeObtencionTransmitancia = "Usuario",
                    ModoDeObtencionFactorSolar = "Usuario"
                });
            }

            // Replaces the empty list created above with the bridges collected from the model.
            DatosEnvolventeTermica.PuentesTermicos = RecopiladorPuentes.Recopilar(Modelo);
        }

        /// <summary>
        /// Fills the per-m2 heating and cooling demand of the building itself from the demand
        /// simulation and of the reference building from either tabulated values or the reference
        /// simulation, then adds the hot water demand and totals.
        /// </summary>
        private void GenerarDemandas()
        {
            Demanda = new Demanda();
            Demanda.EdificioObjeto = new Demanda.Demandas();
            Demanda.EdificioDeReferencia = new Demanda.Demandas();

            // Demand comes from a separate simulation output than the one Generar checked,
            // selected by the "Demanda" key.
            var eso = new EsoReader(_global.EsoTipoFile("Demanda")).ConvertToKwh();

            // Sums the run-period series of the ideal loads sensible energy, takes its first value
            // and divides by the habitable area set in the constructor.
            Demanda.EdificioObjeto.Refrigeracion = (eso["Zone Ideal Loads Supply Air Sensible Cooling Energy"].GetRunPeriod().Sum().First()) / _global.Area;
            Demanda.EdificioObjeto.Calefaccion = (eso["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Sum().First()) / _global.Area;

            // Residential reference demands come from tabulated limits by climate zone; tertiary
            // ones come from simulating the reference building.
            if (_global.EsResidencial)
            {
                GenerarDemandaResidencial();
            }
            else
            {
                eso = new EsoReader(_global.EsoTipoFile("Referencia")).ConvertToKwh();

                Demanda.EdificioDeReferencia.Refrigeracion = (eso["Zone Ideal Loads Supply Air Sensible Cooling Energy"].GetRunPeriod().Sum().First()) / _global.Area;
                Demanda.EdificioDeReferencia.Calefaccion = (eso["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Sum().First()) / _global.Area;
            }

            // The same hot water value goes to both buildings and is not divided by area here,
            // unlike heating and cooling.
            var demandaACS = _generadorSalidaEPDB.DemandaACSkWh;
            Demanda.EdificioObjeto.ACS = demandaACS;
            Demanda.EdificioDeReferencia.ACS = demandaACS;

            // Totals are simple sums of the three services, so both totals include the same hot
            // water term.
            Demanda.EdificioObjeto.Global = Demanda.EdificioObjeto.Calefaccion + Demanda.EdificioObjeto.Refrigeracion + Demanda.EdificioObjeto.ACS;
            Demanda.EdificioDeReferencia.Global = Demanda.EdificioDeReferencia.Calefaccion + Demanda.EdificioDeReferencia.Refrigeracion + Demanda.EdificioDeReferencia.ACS;
        }

        /// <summary>
        /// Looks up reference heating and cooling demand by climate zone, island or mainland,
        /// single-family or block, and new or existing, all matched without regard to case.
        /// </summary>
        private void GenerarDemandaResidencial()
        {
            var tipoLocalidades = _global.InfoLocalidades;
            var esExistente = _global.EsExistente;
            // Builds the lookup key, for example climate zone "C2" on the mainland gives
            // "C2_peninsular".
            var tipoLocalidad = _global.ZonaClimatica + (_global.EsCanarias ? "_extrapeninsular" : "_peninsular");
            // First throws when no entry matches, so every climate zone and building kind in use
            // needs an entry in the locality data.
            var referencias = tipoLocalidades.First(e => string.Equals(e.Nombre, tipoLocalidad, System.StringComparison.OrdinalIgnoreCase)).Tipo.First(t => string.Equals(t.Nombre, IdentificacionEdificio.EsUnifamiliar ? "Unifamiliar" : "Bloque", System.StringComparison.OrdinalIgnoreCase)).Referencia;
            var tipo = esExistente ? "Existente" : "Nuevo";

            // "Existente" or "Nuevo" picks the final row of limits.
            var referencia = referencias.First(d => string.Equals(d.Nombre, tipo, System.StringComparison.OrdinalIgnoreCase));

            Demanda.EdificioDeReferencia.Refrigeracion = referencia.DemandaRefrigeracion;
            Demanda.EdificioDeReferencia.Calefaccion = referencia.DemandaCalefaccion;
        }

        /// <summary>
        /// Chooses the residential tabulated scales or the tertiary scales derived from the
        /// reference building, then copies in the building's own demand, emissions and
        /// non-renewable primary energy so the section holds both scale and value.
        /// </summary>
        private void GenerarCalificacion()
        {
            Calificacion = new Calificacion();
            if (_global.EsResidencial)
            {
                GenerarEscalaResidencial();
            }
            else
            {
                GenerarCalificacionTerciario();
            }

            // These copies depend on GenerarDemandas and on the processor results set in Generar
            // having run first.
            Calificacion.Demanda.Calefaccion = Demanda.EdificioObjeto.Calefaccion;
            Calificacion.Demanda.Refrigeracion = Demanda.EdificioObjeto.Refrigeracion;

            Calificacion.EmisionesCO2.Global = EmisionesCO2.Global;
            Calificacion.EmisionesCO2.Calefaccion = EmisionesCO2.Calefaccion;
            Calificacion.EmisionesCO2.Refrigeracion = EmisionesCO2.Refrigeracion;
            Calificacion.EmisionesCO2.ACS = EmisionesCO2.ACS;
            Calificacion.EmisionesCO2.Iluminacion = EmisionesCO2.Iluminacion;

            Calificacion.EnergiaPrimariaNoRenovable.Global = Consumo.EnergiaPrimariaNoRenovable.Global;
            Calificacion.EnergiaPrimariaNoRenovable.Calefaccion = Consumo.EnergiaPrimariaNoRenovable.Calefaccion;
            Calificacion.EnergiaPrimariaNoRenovable.Refrigeracion = Consumo.EnergiaPrimariaNoRenovable.Refrigeracion;
            Calificacion.EnergiaPrimariaNoRenovable.ACS = Consumo.EnergiaPrimariaNoRenovable.ACS;
            Calificacion.EnergiaPrimariaNoRenovable.Iluminacion = Consumo.EnergiaPrimariaNoRenovable.Iluminacion;
        }

        /// <summary>
        /// Reads six class boundaries for each of heating demand, cooling demand, total emissions
        /// and total non-renewable primary energy from the locality data, using the same zone and
        /// dwelling-type lookup as the reference demand.
        /// </summary>
        private void GenerarEscalaResidencial()
        {
            var tipoLocalidades = _global.InfoLocalidades;
            var tipoLocalidad = _global.ZonaClimatica + (_global.EsCanarias ? "_extrapeninsular" : "_peninsular");
            // Throws on a missing locality or dwelling type, as in GenerarDemandaResidencial; each
            // of the four limit names must also be present.
            var datostipo = tipoLocalidades.First(e => string.Equals(e.Nombre, tipoLocalidad, System.StringComparison.OrdinalIgnoreCase)).Tipo.First(t => string.Equals(t.Nombre, IdentificacionEdificio.EsUnifamiliar ? "Unifamiliar" : "Bloque", System.StringComparison.OrdinalIgnoreCase));
            var limitesgcalefaccion = datostipo.Limites.First(l => string.Equals(l.Nombre, "DemandaCalefaccion", System.StringComparison.OrdinalIgnoreCase));
            // The boundary between two letters becomes the upper limit of the better letter: AB is
            // the top of A, FG the top of F.
            Calificacion.Demanda.EscalaCalefaccion.A = limitesgcalefaccion.AB;
            Calificacion.Demanda.EscalaCalefaccion.B = limitesgcalefaccion.BC;
            Calificacion.Demanda.EscalaCalefaccion.C = limitesgcalefaccion.CD;
            Calificacion.Demanda.EscalaCalefaccion.D = limitesgcalefaccion.DE;
            Calificacion.Demanda.EscalaCalefaccion.E = limitesgcalefaccion.EF;
            Calificacion.Demanda.EscalaCalefaccion.F = limitesgcalefaccion.FG;

            var limitesgrefrigeracion = datostipo.Limites.First(l => string.Equals(l.Nombre, "DemandaRefrigeracion", System.StringComparison.OrdinalIgnoreCase));
            Calificacion.Demanda.EscalaRefrigeracion.A = limitesgrefrigeracion.AB;
            Calificacion.Demanda.EscalaRefrigeracion.B = limitesgrefrigeracion.BC;
            Calificacion.Demanda.EscalaRefrigeracion.C = limitesgrefrigeracion.CD;
            Calificacion.Demanda.EscalaRefrigeracion.D = limitesgrefrigeracion.DE;
            Calificacion.Demanda.EscalaRefrigeracion.E = limitesgrefrigeracion.EF;
            Calificacion.Demanda.EscalaRefrigeracion.F = limitesgrefrigeracion.FG;

            var limitesemisionesglobal = datostipo.Limites.First(l => string.Equals(l.Nombre, "EmisionesTotales", System.StringComparison.OrdinalIgnoreCase));
            Calificacion.EmisionesCO2.EscalaGlobal.A = limitesemisionesglobal.AB;
            Calificacion.EmisionesCO2.EscalaGlobal.B = limitesemisionesglobal.BC;
            Calificacion.EmisionesCO2.EscalaGlobal.C = limitesemisionesglobal.CD;
            Calificacion.EmisionesCO2.EscalaGlobal.D = limitesemisionesglobal.DE;
            Calificacion.EmisionesCO2.EscalaGlobal.E = limitesemisionesglobal.EF;
            Calificacion.EmisionesCO2.EscalaGlobal.F = limitesemisionesglobal.FG;

            var limitesepglobal = datostipo.Limites.First(l => string.Equals(l.Nombre, "CEPtotal", System.StringComparison.OrdinalIgnoreCase));
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.A = limitesepglobal.AB;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.B = limitesepglobal.BC;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.C = limitesepglobal.CD;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.D = limitesepglobal.DE;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.E = limitesepglobal.EF;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.F = limitesepglobal.FG;

            // Repeats the copy that GenerarCalificacion makes after this method returns, so the
            // values are the same either way.
            Calificacion.EnergiaPrimariaNoRenovable.Global = Consumo.EnergiaPrimariaNoRenovable.Global;
            Calificacion.EnergiaPrimariaNoRenovable.Calefaccion = Consumo.EnergiaPrimariaNoRenovable.Calefaccion;
            Calificacion.EnergiaPrimariaNoRenovable.Refrigeracion = Consumo.EnergiaPrimariaNoRenovable.Refrigeracion;
            Calificacion.EnergiaPrimariaNoRenovable.ACS = Consumo.EnergiaPrimariaNoRenovable.ACS;
            Calificacion.EnergiaPrimariaNoRenovable.Iluminacion = Consumo.EnergiaPrimariaNoRenovable.Iluminacion;
        }

        /// <summary>
        /// Derives every tertiary scale from the reference building by multiplying a reference
        /// value by six fixed factors; for a reference heating demand of 50 kWh/m2 the limits A to
        /// F are 20, 32.5, 50, 65, 80 and 100.
        /// </summary>
        private void GenerarCalificacionTerciario()
        {
            //para la demanda la referencia es calefacción max objeto y refrigeración max objeto 0.4, 0.65, 1, 1.3, 1.6, 2
            var eso = new EsoReader(_global.EsoTipoFile("Referencia")).ConvertToKwh();
            // The habitable area from the constructor divides every reference total into a per-m2
            // value.
            var area = _global.Area;
            // District heating and cooling meters give the energy the reference systems delivered;
            // these become heating and cooling emissions and primary energy below.
            double global_refrigeracion = eso.Get("Cooling:DistrictCooling", Frequencies.Monthly).Sum().Total() / area;
            double global_calefaccion = eso.Get("Heating:DistrictHeating", Frequencies.Monthly).Sum().Total() / area;

            // Ideal loads energy of the reference building sets the demand scales, separately from
            // the district meters used for emissions.
            var refrigeracion = (eso["Zone Ideal Loads Supply Air Sensible Cooling Energy"].GetRunPeriod().Sum().First()) / area;
            var calefaccion = (eso["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Sum().First()) / area;

            var iluminacion = (eso.Get("InteriorLights:Electricity", Frequencies.Monthly).Sum().Total() / area);
            // Needs GenerarDemandas to have run first, since that is where the building's hot
            // water demand is set.
            var acs = Demanda.EdificioObjeto.ACS / area;

            Calificacion.Demanda.EscalaCalefaccion.A = calefaccion * 0.4;
            Calificacion.Demanda.EscalaCalefaccion.B = calefaccion * 0.65;
            Calificacion.Demanda.EscalaCalefaccion.C = calefaccion * 1.0;
            Calificacion.Demanda.EscalaCalefaccion.D = calefaccion * 1.3;
            Calificacion.Demanda.EscalaCalefaccion.E = calefaccion * 1.6;
            Calificacion.Demanda.EscalaCalefaccion.F = calefaccion * 2.0;

            Calificacion.Demanda.EscalaRefrigeracion.A = refrigeracion * 0.4;
            Calificacion.Demanda.EscalaRefrigeracion.B = refrigeracion * 0.65;
            Calificacion.Demanda.EscalaRefrigeracion.C = refrigeracion * 1.0;
            Calificacion.Demanda.EscalaRefrigeracion.D = refrigeracion * 1.3;
            Calificacion.Demanda.EscalaRefrigeracion.E = refrigeracion * 1.6;
            Calificacion.Demanda.EscalaRefrigeracion.F = refrigeracion * 2.0;

            // The solar coverage is returned as a percentage, so dividing by 100 gives a fraction;
            // a coverage of 60 leaves 0.4 of the hot water term.
            var coberturasolaracs = _global.GetCoberturaSolar(_global.DemandaACSa60C_ldia)/100;
            // Reference heating energy is divided by the supplementary heating seasonal efficiency
            // and weighted with the diesel CO2 factor; cooling, hot water and lighting use the
            // electricity factor.
            var emisioncalefaccionm2 = (global_calefaccion / _global.RtoEstacionalSuplementarioCalor) * MeterProvider.FactorDePaso(Vector.GASOLEO, TipoFactorDePaso.CO2);
            var emisionrefrigeracionm2 = (global_refrigeracion / _global.RtoEstacionalSuplementarioFrio) * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.CO2);
            // Hot water uses the electricity factor and is reduced by the solar fraction; no
            // seasonal efficiency is applied to it.
            var emisionACSm2 = (acs * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.CO2))*(1-coberturasolaracs);
            var emisioniluminacionm2 = (iluminacion * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.CO2));
            // The global reference is the sum of the four service terms, and its scale uses the
            // same six factors as each service.
            var emisionglobalm2 = emisioncalefaccionm2 + emisionrefrigeracionm2 + emisionACSm2 + emisioniluminacionm2;
            Calificacion.EmisionesCO2.EscalaGlobal.A = emisionglobalm2 * 0.4;
            Calificacion.EmisionesCO2.EscalaGlobal.B = emisionglobalm2 * 0.65;
            Calificacion.EmisionesCO2.EscalaGlobal.C = emisionglobalm2 * 1.0;
            Calificacion.EmisionesCO2.EscalaGlobal.D = emisionglobalm2 * 1.3;
            Calificacion.EmisionesCO2.EscalaGlobal.E = emisionglobalm2 * 1.6;
            Calificacion.EmisionesCO2.EscalaGlobal.F = emisionglobalm2 * 2.0;

            Calificacion.EmisionesCO2.EscalaCalefaccion.A = emisioncalefaccionm2 * 0.4;
            Calificacion.EmisionesCO2.EscalaCalefaccion.B = emisioncalefaccionm2 * 0.65;
            Calificacion.EmisionesCO2.EscalaCalefaccion.C = emisioncalefaccionm2 * 1.0;
            Calificacion.EmisionesCO2.EscalaCalefaccion.D = emisioncalefaccionm2 * 1.3;
            Calificacion.EmisionesCO2.EscalaCalefaccion.E = emisioncalefaccionm2 * 1.6;
            Calificacion.EmisionesCO2.EscalaCalefaccion.F = emisioncalefaccionm2 * 2.0;


            Calificacion.EmisionesCO2.EscalaRefrigeracion.A = emisionrefrigeracionm2 * 0.4;
            Calificacion.EmisionesCO2.EscalaRefrigeracion.B = emisionrefrigeracionm2 * 0.65;
            Calificacion.EmisionesCO2.EscalaRefrigeracion.C = emisionrefrigeracionm2 * 1.0;
            Calificacion.EmisionesCO2.EscalaRefrigeracion.D = emisionrefrigeracionm2 * 1.3;
            Calificacion.EmisionesCO2.EscalaRefrigeracion.E = emisionrefrigeracionm2 * 1.6;
            Calificacion.EmisionesCO2.EscalaRefrigeracion.F = emisionrefrigeracionm2 * 2.0;

            Calificacion.EmisionesCO2.EscalaACS.A = emisionACSm2 * 0.4;
            Calificacion.EmisionesCO2.EscalaACS.B = emisionACSm2 * 0.65;
            Calificacion.EmisionesCO2.EscalaACS.C = emisionACSm2 * 1.0;
            Calificacion.EmisionesCO2.EscalaACS.D = emisionACSm2 * 1.3;
            Calificacion.EmisionesCO2.EscalaACS.E = emisionACSm2 * 1.6;
            Calificacion.EmisionesCO2.EscalaACS.F = emisionACSm2 * 2.0;

            Calificacion.EmisionesCO2.EscalaIluminacion.A = emisioniluminacionm2 * 0.4;
            Calificacion.EmisionesCO2.EscalaIluminacion.B = emisioniluminacionm2 * 0.65;
            Calificacion.EmisionesCO2.EscalaIluminacion.C = emisioniluminacionm2 * 1.0;
            Calificacion.EmisionesCO2.EscalaIluminacion.D = emisioniluminacionm2 * 1.3;
            Calificacion.EmisionesCO2.EscalaIluminacion.E = emisioniluminacionm2 * 1.6;
            Calificacion.EmisionesCO2.EscalaIluminacion.F = emisioniluminacionm2 * 2.0;



            // Same arithmetic as the emissions above, with the non-renewable primary energy
            // factors in place of the CO2 factors.
            var energiacalefaccionm2 = (global_calefaccion / _global.RtoEstacionalSuplementarioCalor) * MeterProvider.FactorDePaso(Vector.GASOLEO, TipoFactorDePaso.Epnren);
            var energiarefrigeracionm2 = (global_refrigeracion / _global.RtoEstacionalSuplementarioFrio) * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.Epnren);
            var energiaACSm2 = (acs * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.Epnren)) * (1 - coberturasolaracs);
            var energiailuminacionm2 = (iluminacion * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.Epnren));
            var energiaglobalm2 = energiacalefaccionm2 + energiarefrigeracionm2 + energiaACSm2 + energiailuminacionm2;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.A = energiaglobalm2 * 0.4;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.B = energiaglobalm2 * 0.65;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.C = energiaglobalm2 * 1.0;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.D = energiaglobalm2 * 1.3;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.E = energiaglobalm2 * 1.6;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.F = energiaglobalm2 * 2.0;


            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.A = energiacalefaccionm2 * 0.4;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.B = energiacalefaccionm2 * 0.65;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.C = energiacalefaccionm2 * 1.0;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.D = energiacalefaccionm2 * 1.3;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.E = energiacalefaccionm2 * 1.6;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaCalefaccion.F = energiacalefaccionm2 * 2.0;


            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.A = energiarefrigeracionm2 * 0.4;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.B = energiarefrigeracionm2 * 0.65;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.C = energiarefrigeracionm2 * 1.0;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.D = energiarefrigeracionm2 * 1.3;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.E = energiarefrigeracionm2 * 1.6;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaRefrigeracion.F = energiarefrigeracionm2 * 2.0;

            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.A = energiaACSm2 * 0.4;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.B = energiaACSm2 * 0.65;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.C = energiaACSm2 * 1.0;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.D = energiaACSm2 * 1.3;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.E = energiaACSm2 * 1.6;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaACS.F = energiaACSm2 * 2.0;

            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.A = energiailuminacionm2 * 0.4;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.B = energiailuminacionm2 * 0.65;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.C = energiailuminacionm2 * 1.0;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.D = energiailuminacionm2 * 1.3;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.E = energiailuminacionm2 * 1.6;
            Calificacion.EnergiaPrimariaNoRenovable.EscalaIluminacion.F = energiailuminacionm2 * 2.0;
        }



        /// <summary>
        /// Hands this whole object to the HE report builder, so it sees every section filled before
        /// it in Generar.
        /// </summary>
        private void GenerarInformesHE()
        {
            new InformesHE(Modelo).GenerarInformesHE(this);
        }

        /// <summary>
        /// Totals the emissions and non-renewable primary energy that the building's renewables
        /// avoid, then rewrites each system's figures for the report: thermal consumption becomes a
        /// percentage of the carrier's consumption, and electric self-consumption is rescaled to
        /// the overall self-consumed total.
        /// </summary>
        private void GenerarRenovables()
        {
            var emisionesrenovables = 0d;

            var reduccionenergianorenovable = 0d;

            EnergiasRenovables = DatosSistemas.EnergiasRenovables;

            // Each thermal system's production is the sum of its heating, cooling and hot water
            // final energy, taken before these fields are overwritten below.
            foreach (Informes.Xml.EnergiasRenovables.SistemaTermica sistema in EnergiasRenovables.Termica)
            {
                // Kept in Produccion so the kWh value survives the conversion to percentages that
                // follows.
                var produccion = sistema.ConsumoFinalCalefaccionKWh + sistema.ConsumoFinalRefrigeracion + sistema.ConsumoFinalACSKWh;
                emisionesrenovables += (produccion * MeterProvider.FactorDePaso(sistema.Vector, TipoFactorDePaso.CO2));
                reduccionenergianorenovable += (produccion * MeterProvider.FactorDePaso(sistema.Vector, TipoFactorDePaso.Epnren));
                sistema.Produccion = produccion;

                // First throws when no consumption vector is named like the system's carrier.
                var vector = Consumo.Vectores.First(v => v.Nombre == sistema.Vector);
                // Vector values are per m2, so multiplying by area restores kWh; for example 1200
                // kWh of hot water against a vector of 10 kWh/m2 over 200 m2 gives 100 * 1200 /
                // 2000 = 60 percent. A zero vector gives 0 instead of dividing.
                sistema.ConsumoFinalCalefaccionKWh = vector.Calefaccion == 0 ? 0 : (100 * sistema.ConsumoFinalCalefaccionKWh / (vector.Calefaccion * _global.Area));
                sistema.ConsumoFinalACSKWh = vector.ACS == 0 ? 0 : (100 * sistema.ConsumoFinalACSKWh / (vector.ACS * _global.Area));
                sistema.ConsumoFinalRefrigeracion = vector.Refrigeracion == 0 ? 0 : (100 * sistema.ConsumoFinalRefrigeracion / (vector.Refrigeracion * _global.Area));
                sistema.DemandaACSKWh = Demanda.EdificioObjeto.ACS == 0 ? 0 : (100 * sistema.DemandaACSKWh / (Demanda.EdificioObjeto.ACS * _global.Area));
            }

            // Sum of the raw self-consumed energy over all electric systems, the denominator of
            // the rescaling below.
            var suma = EnergiasRenovables.Electrica.Sum(x => x.EnergiaGeneradaAutoconsumida);
            var autoconsumida = Autoconsumida;
            // Emission and primary energy credits use each system's raw value; only afterwards is
            // the value scaled to its share of the processor's self-consumed total.
            foreach (Informes.Xml.EnergiasRenovables.SistemaElectrica sistema in EnergiasRenovables.Electrica)
            {
                // Produccion keeps the raw value before rescaling.
                sistema.Produccion = sistema.EnergiaGeneradaAutoconsumida;
                emisionesrenovables += (sistema.EnergiaGeneradaAutoconsumida * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.CO2));
                reduccionenergianorenovable += (sistema.EnergiaGeneradaAutoconsumida * MeterProvider.FactorDePaso(Vector.ELECTRICIDAD, TipoFactorDePaso.Epnren));
                // Example: two systems reporting 300 and 100 kWh with a self-consumed total of 200
                // end at 150 and 50, keeping their ratio. If every system reports zero the double
                // division leaves each value NaN.
                sistema.EnergiaGeneradaAutoconsumida *= autoconsumida / suma;
            }

            // Both totals are in kWh, not per m2, since the productions were not divided by area.
            EnergiasRenovables.ReduccionGlobalEmisionesCO2 = emisionesrenovables;
            EnergiasRenovables.ReduccionGlobalEnergiaPrimariaNoRenovable = reduccionenergianorenovable;

        }

        /// <summary>
        /// Report generation runs first; the improvement measure is saved afterwards whether or not
        /// generation succeeded, and only the generator's result is returned.
        /// </summary>
        private bool GenerarInformes(bool guardarMedida)
        {
            var generadorInformes = new GeneradorInformes();
            var res = generadorInformes.Generar(this, false);
            if (guardarMedida)
            {
                GenerarMedidaMejora();
            }
            return res;
        }
        /// <summary>
        /// Fills the shared improvement measure on the Global singleton with this run's demands,
        /// final and primary energy, emissions, letters, scale limits and positions, then writes it
        /// to disk.
        /// </summary>
        private void GenerarMedidaMejora()
        {
            // The measure object belongs to the singleton, so these values stay visible to other
            // code after this run.
            var medida = _global.MedidaDeMejora;
            medida.DemandaGlobal = Demanda.EdificioObjeto.Global;
            medida.DemandaCalefaccion = Demanda.EdificioObjeto.Calefaccion;
            medida.DemandaRefrigeracion = Demanda.EdificioObjeto.Refrigeracion;

            medida.LetraDemandaCalefaccion = Calificacion.Demanda.LetraCalefaccion;
            medida.LetraDemandaRefrigeracion = Calificacion.Demanda.LetraRefrigeracion;

            // Reads the renewable fields as GenerarRenovables left them, after rescaling, and the
            // thermal production it kept in kWh before the ratio conversion, so that method must
            // run first. Both are taken per m2, as the vectors are.
            medida.EnergiaFinalGlobal = (Consumo.Vectores.Select(c => c.Global).Sum())
                                            - (EnergiasRenovables.Electrica.Sum(e => e.EnergiaGeneradaAutoconsumida)
                                            + EnergiasRenovables.Termica.Sum(t => t.Produccion)) / _global.Area;
            // Final energy per service is the sum over all carrier vectors, per m2, without the
            // renewable deduction applied to the global figure.
            medida.EnergiaFinalCalefaccion = Consumo.Vectores.Select(c => c.Calefaccion).Sum();
            medida.EnergiaFinalRefrigeracion = Consumo.Vectores.Select(c => c.Refrigeracion).Sum();
            medida.EnergiaFinalACS = Consumo.Vectores.Select(c => c.ACS).Sum();
            medida.EnergiaFinalIluminacion = Consumo.Vectores.Select(c => c.Iluminacion).Sum();

            medida.EnergiaPrimariaNRGlobal = Consumo.EnergiaPrimariaNoRenovable.Global;
            medida.EnergiaPrimariaNRCalefaccion = Consumo.EnergiaPrimariaNoRenovable.Calefaccion;
            medida.EnergiaPrimariaNRRefrigeracion = Consumo.EnergiaPrimariaNoRenovable.Refrigeracion;
            medida.EnergiaPrimariaNRACS = Consumo.EnergiaPrimariaNoRenovable.ACS;
            medida.EnergiaPrimariaNRIluminacion = Consumo.EnergiaPrimariaNoRenovable.Iluminacion;

            // Letters and positions are read from the rating section as it stands after
            // GenerarCalificacion.
            medida.LetraEnergiaPrimariaNRGlobal = Calificacion.EnergiaPrimariaNoRenovable.Letra;
            medida.LetraEnergiaPrimariaNRCalefaccion = Calificacion.EnergiaPrimariaNoRenovable.LetraCalefaccion;
            medida.LetraEnergiaPrimariaNRRefrigeracion = Calificacion.EnergiaPrimariaNoRenovable.LetraRefrigeracion;
            medida.LetraEnergiaPrimariaNRACS = Calificacion.EnergiaPrimariaNoRenovable.LetraACS;
            medida.LetraEnergiaPrimariaNRIluminacion = Calificacion.EnergiaPrimariaNoRenovable.LetraIluminacion;

            medida.EmisionesGlobal = EmisionesCO2.Global;
            medida.EmisionesCalefaccion = EmisionesCO2.Calefaccion;
            medida.EmisionesRefrigeracion = EmisionesCO2.Refrigeracion;
            medida.EmisionesACS = EmisionesCO2.ACS;
            medida.EmisionesIluminacion = EmisionesCO2.Iluminacion;

            medida.LetraEmisionesGlobal = Calificacion.EmisionesCO2.Letra;
            medida.LetraEmisionesCalefaccion = Calificacion.EmisionesCO2.LetraCalefaccion;
            medida.LetraEmisionesRefrigeracion = Calificacion.EmisionesCO2.LetraRefrigeracion;
            medida.LetraEmisionesACS = Calificacion.EmisionesCO2.LetraACS;
            medida.LetraEmisionesIluminacion = Calificacion.EmisionesCO2.LetraIluminacion;

            // Only the global scales are stored for primary energy and emissions, while demand
            // stores both heating and cooling scales.
            medida.EnergiaPrimariaNoRenovableEscalaGlobalA = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.A;
            medida.EnergiaPrimariaNoRenovableEscalaGlobalB = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.B;
            medida.EnergiaPrimariaNoRenovableEscalaGlobalC = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.C;
            medida.EnergiaPrimariaNoRenovableEscalaGlobalD = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.D;
            medida.EnergiaPrimariaNoRenovableEscalaGlobalE = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.E;
            medida.EnergiaPrimariaNoRenovableEscalaGlobalF = Calificacion.EnergiaPrimariaNoRenovable.EscalaGlobal.F;
            medida.EnergiaPrimariaNoRenovablePosicion = Calificacion.EnergiaPrimariaNoRenovable.Posicion;

            medida.EmisionesCO2EscalaGlobalA = Calificacion.EmisionesCO2.EscalaGlobal.A;
            medida.EmisionesCO2EscalaGlobalB = Calificacion.EmisionesCO2.EscalaGlobal.B;
            medida.EmisionesCO2EscalaGlobalC = Calificacion.EmisionesCO2.EscalaGlobal.C;
            medida.EmisionesCO2EscalaGlobalD = Calificacion.EmisionesCO2.EscalaGlobal.D;
            medida.EmisionesCO2EscalaGlobalE = Calificacion.EmisionesCO2.EscalaGlobal.E;
            medida.EmisionesCO2EscalaGlobalF = Calificacion.EmisionesCO2.EscalaGlobal.F;
            medida.EmisionesCO2Posicion = Calificacion.EmisionesCO2.Posicion;

            medida.DemandaEscalaCalefaccionA = Calificacion.Demanda.EscalaCalefaccion.A;
            medida.DemandaEscalaCalefaccionB = Calificacion.Demanda.EscalaCalefaccion.B;
            medida.DemandaEscalaCalefaccionC = Calificacion.Demanda.EscalaCalefaccion.C;
            medida.DemandaEscalaCalefaccionD = Calificacion.Demanda.EscalaCalefaccion.D;
            medida.DemandaEscalaCalefaccionE = Calificacion.Demanda.EscalaCalefaccion.E;
            medida.DemandaEscalaCalefaccionF = Calificacion.Demanda.EscalaCalefaccion.F;
            medida.DemandaPosicionCalefaccion = Calificacion.Demanda.PosicionCalefaccion;

            medida.DemandaEscalaRefrigeracionA = Calificacion.Demanda.EscalaRefrigeracion.A;
            medida.DemandaEscalaRefrigeracionB = Calificacion.Demanda.EscalaRefrigeracion.B;
            medida.DemandaEscalaRefrigeracionC = Calificacion.Demanda.EscalaRefrigeracion.C;
            medida.DemandaEscalaRefrigeracionD = Calificacion.Demanda.EscalaRefrigeracion.D;
            medida.DemandaEscalaRefrigeracionE = Calificacion.Demanda.EscalaRefrigeracion.E;
            medida.DemandaEscalaRefrigeracionF = Calificacion.Demanda.EscalaRefrigeracion.F;
            medida.DemandaPosicionRefrigeracion = Calificacion.Demanda.PosicionRefrigeracion;

            // The file is written after every field is set, so it reflects this run's values.
            GuardarFicheroMedida(medida);
        }

        /// <summary>
        /// Writes the serialized measure to the path given by the singleton; File.WriteAllText
        /// creates or overwrites the file and throws if its folder does not exist.
        /// </summary>
        private void GuardarFicheroMedida(Medida medida)
        {
            File.WriteAllText(_global.MedidaTipoFile, medida.Serialize());
        }

        #region Horasdefueraconsigna
        /// <summary>
        /// JSON produced by the EPDB generator in Generar; kept so later code can read the raw
        /// result after processing.
        /// </summary>
        internal JObject ResultadosJson { get; set; }
        /// <summary>
        /// Both counts are set by CompruebaFueraConsigna and stay public after Generar returns,
        /// including when it stops early.
        /// </summary>
        public double HorasFueraConsigna { get; set; }
        public double HorasOcupadas { get; set; }
        /// <summary>
        /// Returns unmet-setpoint time as a percentage of occupied time steps, using the simulation
        /// output for occupancy and the summary table for unmet time.
        /// </summary>
        private double CompruebaFueraConsigna(EsoReader eso, TableReader table)
        {
            // Sums the schedule value series and counts the time steps where the sum is positive;
            // this count of steps is the denominator.
            HorasOcupadas = eso.Get("Schedule Value").Sum().Count(x => x > 0);
            // Uses only the last row of the unmet setpoint table; Last throws if the table has no
            // rows.
            var rowData = table.GetTable("Time Setpoint Not Met", "").Rows.Last(); //30/06/2024 añade el tiempo para el verano
            // Adds the numbers in the fourth and fifth columns of that row.
            HorasFueraConsigna = rowData[3].ToNumber() + rowData[4].ToNumber();

            // Both operands are doubles here, so a zero occupied count gives infinity or NaN
            // rather than an exception.
            return HorasFueraConsigna * 100 / HorasOcupadas;
        }
        #endregion

    }
}
