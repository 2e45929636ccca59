/*
 * Holds the program's shared state in one instance that every caller reaches through
 * Global.Instance: building identification, climate and locality data, the settings dictionary
 * AppProperties, and the file logger. Every project output path comes from ProjectIdfFile, so that
 * property must be set before any of the output path properties are read. EnergyPlus working paths
 * come from the local application data folder, and templates and tools come from the application
 * base directory. Per-province tables give monthly ACS temperatures adjusted for altitude and a
 * solar coverage percentage. Residential or tertiary defaults follow from TipoEdificio, and Log
 * and Mensaje send errors to the logger and dialog requests to the messenger.
 */
using Calrovia;
using CommunityToolkit.Mvvm.Messaging;
using WelvaRo.Core.Helpers;
using WelvaRo.Core.Properties;
using EpNet;
using Informes;
using Informes.Xml;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Informes.DataBase;
using static Informes.IdentificacionEdificio;

namespace OBRAVAN
{
    public class Global
    {
        #region Public members
        /// <summary>
        /// AppContext.BaseDirectory is the folder the application was loaded from, so templates,
        /// cteepbd.exe and climate files are looked up next to the executables and not in the
        /// project folder.
        /// </summary>
        private static readonly string basePath = AppContext.BaseDirectory;
        /// <summary>
        /// Being public const, this value is copied into any assembly that compiles against it, so
        /// changing it requires rebuilding those assemblies too.
        /// </summary>
        public const double DemandaMinimaParaContabilizarACSInsatisfecho = 10.0;
        public static readonly string TemplatePath = Path.Combine(basePath, "Templates");
        public static readonly string HtmlTemplate = Path.Combine(basePath, "Templates", "report.html");
        public static readonly string XmlTemplate = Path.Combine(basePath, "Templates", "report.xml");
        public static readonly string HtmlFooter = Path.Combine(basePath, "Templates", "footer.html");
        public static readonly string DefaultEplusFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyraTix", "EnergyPlus") + Path.DirectorySeparatorChar;
        public List<ComunidadAutonoma> Localidades { get; set; }
        public List<TipoLocalidad> InfoLocalidades { get; set; }
        public IDictionary AppProperties { get; set; }
        public FileLogger Logger { get; set; }
        public string DecryptKey = "";
        public double RenHora { get; set; } = 0.63;
        public DatosGeneralesyGeometria DatosGeneralesyGeometria { get; set; } = new DatosGeneralesyGeometria();
        public IdentificacionEdificio IdentificacionEdificio { get; set; } = new IdentificacionEdificio();
        public DatosDelCertificador DatosDelCertificador { get; set; } = new DatosDelCertificador();
        public PruebasComprobacionesInspecciones PruebasComprobacionesInspecciones { get; set; } = new PruebasComprobacionesInspecciones();

        /// <summary>
        /// Keys are compared with OrdinalIgnoreCase, so names differing only in case share a single
        /// entry, and a second insert with such a name replaces or collides with the first.
        /// </summary>
        public Dictionary<string, double> FshVentanas { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, double> GglVentanas { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public static Global Instance => _global;
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor is private, so the only instance is the one built by the static
        /// initializer at the bottom. It parses the locality lists from embedded resources, and an
        /// exception here surfaces as a type initialization failure the first time any member of
        /// Global is touched.
        /// </summary>
        private Global()
        {
            Localidades = new LocalidadesZonas().Get(Resources.Localidades_Zonas);
            InfoLocalidades = new TiposLocalidad().Get(Resources.Localidades);
            ListaMedidas = new ObservableCollection<Medida>();
            Logger = new FileLogger();
        }
        #endregion

        #region Propiedades SyraTix
        public string ProjectIdfFile { get; set; }
        public IdfReader ProjectIdf { get; set; }
        #endregion

        #region Carpetas base
        public string EplusFolder(string tipo)
        {
            // The trailing separator is kept so callers receive a folder path ending in a
            // directory separator.
            return Path.Combine(DefaultEplusFolder, tipo) + Path.DirectorySeparatorChar;
        }

        private const string
            FolderResultados = "Resultados",
            FolderDocumentacion = "Documentación",
            FolderImagenes = "Imágenes";

        public string ResultadosFolder => OutputFolder(FolderResultados);
        public string DocumentacionFolder => OutputFolder(FolderDocumentacion);
        public string ImagenesFolder => OutputFolder(FolderImagenes);
        #endregion

        #region Propiedades de generales y geometría
        #region Identificación del Edificio
        /// <summary>
        /// Any enum name containing "Nuevo" in any casing counts as new construction. Every other
        /// TipoDeAplicacion value counts as existing.
        /// </summary>
        public bool EsExistente => TipoDeAplicacion.ToString().IndexOf("Nuevo", StringComparison.OrdinalIgnoreCase) < 0;
        public string TipoEdificio { get; set; }

        public TipoDeAplicacion TipoDeAplicacion { get; set; }
        /// <summary>
        /// TipoEdificio must be set before this is read, because Contains on a null string throws.
        /// Every property that branches on EsResidencial or EsTerciario inherits that requirement.
        /// </summary>
        public bool EsResidencial => TipoEdificio.Contains("vivienda", StringComparison.OrdinalIgnoreCase);
        public bool EsTerciario => !EsResidencial;
        #endregion



        #region Datos climáticos y otros
        public string Provincia { get; set; }
        public string Localidad { get; set; }
        public double Altitud { get; set; }
        public string ZonaClimatica { get; set; }
        /// <summary>
        /// ZonaClimatica must hold at least one character. All but the last character form the
        /// winter zone and the last character is the summer zone, so "D3" gives "D" and "3". An
        /// empty value makes Substring throw.
        /// </summary>
        public string ZonaClimaticaInvierno => ZonaClimatica.Substring(0, ZonaClimatica.Length - 1);
        public string ZonaClimaticaVerano => ZonaClimatica[^1].ToString();
        public double DemandaACSa60C_ldia { get; set; }
        public double Area { get; set; }
        #endregion
        #endregion

        #region Propiedades salida
        /// <summary>
        /// If ProjectIdfFile is null, GetDirectoryName returns null and every path built on it via
        /// Path.Combine throws.
        /// </summary>
        public string ProjectPath => Path.GetDirectoryName(ProjectIdfFile);
        public string HtmlOutputFile => OutputFile(".html", FolderResultados);
        public string HtmlOutputFooterFile => OutputFile("footer.html", FolderResultados);
        public string XmlOutputFile => OutputFile("_v21.xml", FolderDocumentacion);
        public string PdfOutputFile => OutputFile("_Certificación" + TimeStamp + ".pdf", FolderDocumentacion);
        public string HEPdfOutputFile => OutputFile("_Verificación" + TimeStamp + ".pdf", FolderDocumentacion);
        public string HE1PdfOutputFile => OutputFile("_HE1" + TimeStamp + ".pdf", FolderDocumentacion);
        public string TimeStamp { get; set; }
        public string EsoTipoFile(string tipo) => OutputFile(tipo + ".eso", FolderResultados);
        public string CsvTipoFile(string tipo) => OutputFile(tipo + ".csv", FolderResultados);
        /// <summary>
        /// The choice tests ProjectIdf, but the project-side path is built from ProjectIdfFile, so
        /// the two must be set together. While no project is loaded the log goes to the per-user
        /// file in local application data.
        /// </summary>
        public string LogFile => ProjectIdf != null ? OutputFile("Log.txt", "") : _localLogFile;
        public string EpdbTipoFile => OutputFile("Epdb.csv", FolderResultados);
        public string EpdbXmlTipoFile => OutputFile("Epdb.xml", FolderResultados);
        public string EpdbJsonTipoFile => OutputFile("Epdb.json", FolderResultados);
        public string MedidaTipoFile => OutputFile("Medida.mdm", FolderDocumentacion);
        public string ImagenFileWithoutExt => OutputFile("Imagen", FolderImagenes);
        public string PlanoFileWithoutExt => OutputFile("Plano", FolderImagenes);

        #region PropertiesFlags
        /// <summary>
        /// The value is unboxed directly, so AppProperties must hold a boxed bool under this key. A
        /// missing entry or a value of another type makes the cast throw.
        /// </summary>
        public bool DebugMode => (bool)AppProperties["DebugMode"];
        public bool AgregarSuplementarios => (bool)AppProperties["AgregarSuplementarios"];
        /// <summary>
        /// The three values are joined with commas, and each number is formatted in invariant
        /// culture.
        /// </summary>
        public string RED1 => ((double)AppProperties["EPTotalRED1"]).ToText() + "," + ((double)AppProperties["EPNoRenovableRED1"]).ToText() + "," + ((double)AppProperties["EmisionesCO2RED1"]).ToText();
        /// <summary>
        /// This follows the same pattern as RED1 with the RED2 keys, and every entry must be a
        /// boxed double.
        /// </summary>
        public string RED2 => ((double)AppProperties["EPTotalRED2"]).ToText() + "," + ((double)AppProperties["EPNoRenovableRED2"]).ToText() + "," + ((double)AppProperties["EmisionesCO2RED2"]).ToText();
        /// <summary>
        /// The three figures are read from the Electricidad keys.
        /// </summary>
        public string COGEN => ((double)AppProperties["EPTotalElectricidad"]).ToText() + "," + ((double)AppProperties["EPNoRenovableElectricidad"]).ToText() + "," + ((double)AppProperties["EmisionesCO2Electricidad"]).ToText();
        #endregion

        /// <summary>
        /// The file argument is appended straight to the IDF name with no separator, and an empty
        /// subFolder is skipped by Path.Combine. For example, with "C:\p\casa.idf",
        /// OutputFile(".html", "Resultados") gives "C:\p\Resultados\casa.html", and
        /// OutputFile("Log.txt", "") gives "C:\p\casaLog.txt".
        /// </summary>
        public string OutputFile(string file, string subFolder) => Path.Combine(Path.GetDirectoryName(ProjectIdfFile), subFolder, Path.GetFileNameWithoutExtension(ProjectIdfFile) + file);
        /// <summary>
        /// This gives the subfolder path only. Nothing here creates the folder on disk.
        /// </summary>
        private string OutputFolder(string subFolder) => Path.Combine(Path.GetDirectoryName(ProjectIdfFile), subFolder);
        private readonly string _localLogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelvaRo",
            "Log.txt");

        #endregion

        #region Helpers para ejecutar procesos externos
        public string CteEpbdPath => Path.Combine(basePath, "Cteepbd", "cteepbd.exe");
        public string ClimaPath => Path.Combine(basePath, "Climas", "CLIMAS");

        /// <summary>
        /// Because EplusFolder ends in a separator, Combine simply appends the fixed EnergyPlus
        /// file names. With tipo "X" this gives
        /// "&lt;LocalAppData&gt;\SyraTix\EnergyPlus\X\eplusout.eso".
        /// </summary>
        public string EsoResultFile(string tipo) => Path.Combine(EplusFolder(tipo), "eplusout.eso");
        public string CsvResultFile(string tipo) => Path.Combine(EplusFolder(tipo), "eplustbl.csv");
        public string EioDefaultFile(string tipo) => Path.Combine(EplusFolder(tipo), "eplusout.eio");
        #endregion

        /// <summary>
        /// This group of supplementary-system values depends only on EsResidencial, so TipoEdificio
        /// must be set before any of them is read.
        /// </summary>
        public double RtoNominalSuplementarioCalor => EsResidencial ? 0.92 : 0.70;
        public double RtoEstacionalSuplementarioCalor => EsResidencial ? 0.955 : 0.70;
        public Vector VectorSuplementarioCalor => EsResidencial ? Vector.GASNATURAL : Vector.GASOLEO;

        public double RtoNominalSuplementarioFrio => EsResidencial ? 2.6 : 1.7;
        public double RtoEstacionalSuplementarioFrio => EsResidencial ? 2.52 : 1.7;
        public double QSol { get; set; }
        /// <summary>
        /// Each value is a zone number from 1 to 5, which GetCoberturaSolar uses as a 1-based index
        /// into its five-entry arrays. Keys use the default case-sensitive comparer and must match
        /// Provincia exactly.
        /// </summary>
        private static readonly Dictionary<string, int> _coberturaSolar = new()
        {
            { "Coruña, A", 1 },
            { "Albacete", 5 },
            { "Alicante/Alacant", 5 },
            { "Almería", 5 },
            { "Ávila", 4 },
            { "Badajoz", 5 },
            { "Barcelona", 2 },
            { "Bizkaia", 1 },
            { "Burgos", 2 },
            { "Cáceres", 5 },
            { "Cádiz", 4 },
            { "Castellón/Castelló", 4 },
            { "Ceuta", 5 },
            { "Ciudad Real", 4 },
            { "Córdoba", 4 },
            { "Cuenca", 3 },
            { "Girona", 3 },
            { "Granada", 4 },
            { "Guadalajara", 5 },
            { "Huelva", 5 },
            { "Huesca", 3 },
            { "Jaén", 4 },
            { "Palmas, Las", 5 },
            { "León", 3 },
            { "Lleida", 3 },
            { "Rioja, La", 2 },
            { "Lugo", 2 },
            { "Madrid", 4 },
            { "Málaga", 4 },
            { "Melilla", 5 },
            { "Murcia", 4 },
            { "Ourense", 2 },
            { "Asturias", 1 },
            { "Palencia", 2 },
            { "Balears, Illes", 4 },
            { "Navarra", 2 },
            { "Pontevedra", 1 },
            { "Salamanca", 3 },
            { "Gipuzkoa", 1 },
            { "Santa Cruz de Tenerife", 5},
            { "Cantabria", 1 },
            { "Segovia", 3 },
            { "Sevilla", 5 },
            { "Soria", 3 },
            { "Tarragona", 3 },
            { "Teruel", 3 },
            { "Toledo", 4 },
            { "Valencia/València",4},
            { "Valladolid", 2 },
            { "Araba/Álava", 1 },
            { "Zamora", 3 },
            { "Zaragoza", 4 }
        };

        /// <summary>
        /// Each row holds thirteen numbers: element 0 is the reference altitude read by
        /// GetTemperaturasACS, and elements 1 to 12 are the monthly values. The default comparer is
        /// case-sensitive, unlike the province checks in EsBaleares and similar properties.
        /// </summary>
        private static readonly Dictionary<string, double[]> _temperaturasACS = new()
        {
            {"Coruña, A",new double[]{26,10,10,11,12,13,14,16,16,15,14,12,11}},
            {"Albacete",new double[]{686,7,8,9,11,14,17,19,19,17,13,9,7}},
            {"Alicante/Alacant",new double[]{8,11,12,13,14,16,18,20,20,19,16,13,12}},
            {"Almería",new double[]{16,12,12,13,14,16,18,20,21,19,17,14,12}},
            {"Ávila",new double[]{1131,6,6,7,9,11,14,17,16,14,11,8,6}},
            {"Badajoz",new double[]{186,9,10,11,13,15,18,20,20,18,15,12,9}},
            {"Barcelona",new double[]{12,9,10,11,12,14,17,19,19,17,15,12,10}},
            {"Bizkaia",new double[]{6,9,10,10,11,13,15,17,17,16,14,11,10}},
            {"Burgos",new double[]{929,5,6,7,9,11,13,16,16,14,11,7,6}},
            {"Cáceres",new double[]{459,9,10,11,12,14,18,21,20,19,15,11,9}},
            {"Cádiz",new double[]{14,12,12,13,14,16,18,19,20,19,17,14,12}},
            {"Castellón/Castelló",new double[]{27,10,11,12,13,15,18,19,20,18,16,12,11}},
            {"Ceuta",new double[]{40,11,11,12,13,14,16,18,18,17,15,13,12}},
            {"Ciudad Real",new double[]{628,7,8,10,11,14,17,20,20,17,13,10,7}},
            {"Córdoba",new double[]{106,10,11,12,14,16,19,21,21,19,16,12,10}},
            {"Cuenca",new double[]{999,6,7,8,10,13,16,18,18,16,12,9,7}},
            {"Girona",new double[]{70,8,9,10,11,14,16,19,18,17,14,10,9}},
            {"Granada",new double[]{683,8,9,10,12,14,17,20,19,17,14,11,8}},
            {"Guadalajara",new double[]{685,7,8,9,11,14,17,19,19,16,13,9,7}},
            {"Huelva",new double[]{30,12,12,13,14,16,18,20,20,19,17,14,12}},
            {"Huesca",new double[]{488,7,8,10,11,14,16,19,18,17,13,9,7}},
            {"Jaén",new double[]{568,9,10,11,13,16,19,21,21,19,15,12,9}},
            {"Palmas, Las",new double[]{13,15,15,16,16,17,18,19,19,19,18,17,16}},
            {"León",new double[]{838,6,6,8,9,12,14,16,16,15,11,8,6}},
            {"Lleida",new double[]{182,7,9,10,12,15,17,20,19,17,14,10,7}},
            {"Rioja, La",new double[]{385,7,8,10,11,13,16,18,18,16,13,10,8}},
            {"Lugo",new double[]{454,7,8,9,10,11,13,15,15,14,12,9,8}},
            {"Madrid",new double[]{655,8,8,10,12,14,17,20,19,17,13,10,8}},
            {"Málaga",new double[]{11,12,12,13,14,16,18,20,20,19,16,14,12}},
            {"Melilla",new double[]{15,12,13,13,14,16,18,20,20,19,17,14,13}},
            {"Murcia",new double[]{39,11,11,12,13,15,17,19,20,18,16,13,11}},
            {"Ourense",new double[]{139,8,10,11,12,14,16,18,18,17,13,11,9}},
            {"Asturias",new double[]{232,9,9,10,10,12,14,15,16,15,13,10,9}},
            {"Palencia",new double[]{734,6,7,8,10,12,15,17,17,15,12,9,6}},
            {"Balears, Illes",new double[]{15,11,11,12,13,15,18,20,20,19,17,14,12}},
            {"Navarra",new double[]{490,7,8,9,10,12,15,17,17,16,13,9,7}},
            {"Pontevedra",new double[]{27,10,11,11,13,14,16,17,17,16,14,12,10}},
            {"Salamanca",new double[]{800,6,7,8,10,12,15,17,17,15,12,8,6}},
            {"Gipuzkoa",new double[]{12,9,9,10,11,12,14,16,16,15,14,11,9}},
            {"Santa Cruz de Tenerife",new double[]{5,15,15,16,16,17,18,20,20,20,18,17,16}},
            {"Cantabria",new double[]{11,10,10,11,11,13,15,16,16,16,14,12,10}},
            {"Segovia",new double[]{1002,6,7,8,10,12,15,18,18,15,12,8,6}},
            {"Sevilla",new double[]{11,11,11,13,14,16,19,21,21,20,16,13,11}},
            {"Soria",new double[]{1063,5,6,7,9,11,14,17,16,14,11,8,6}},
            {"Tarragona",new double[]{69,10,11,12,14,16,18,20,20,19,16,12,11}},
            {"Teruel",new double[]{912,6,7,8,10,12,15,18,17,15,12,8,6}},
            {"Toledo",new double[]{629,8,9,11,12,15,18,21,20,18,14,11,8}},
            {"Valencia/València",new double[]{13,10,11,12,13,15,17,19,20,18,16,13,11}},
            {"Valladolid",new double[]{698,6,8,9,10,12,15,18,18,16,12,9,7}},
            {"Araba/Álava",new double[]{540,7,7,8,10,12,14,16,16,14,12,8,7}},
            {"Zamora",new double[]{649,6,8,9,10,13,16,18,18,16,12,9,7}},
            {"Zaragoza",new double[]{199,8,9,10,12,15,17,20,19,17,14,10,8}},
        };

        /// <summary>
        /// Returns twelve monthly values. Entry 0 of the provincial row is compared with Altitud,
        /// and entries 1 to 12 are the months. The adjustment is 0.0066 per unit for months 1–3 and
        /// 10–12 and 0.0033 for the rest. Example for Madrid with Altitud 855: a = 855 − 655 = 200,
        /// so January is 8 − 0.0066·200 = 6.68.
        /// </summary>
        public double[] GetTemperaturasACS()
        {
            // A Provincia that is not a key, including a difference in case only, throws
            // KeyNotFoundException.
            var temps = _temperaturasACS[Provincia];
            var altitudReferencia = temps[0];
            List<double> rs = new();
            for (var i = 1; i < 13; i++)
            {
                // The same difference applies to every month. When the site lies below the
                // reference altitude, a is negative and the monthly values rise: for Madrid at
                // Altitud 555, a is −100 and January becomes 8 + 0.66 = 8.66.
                var a = Altitud - altitudReferencia;
                var b = .0033;
                // The pattern "< 4 or > 9" selects months 1–3 and 10–12, which get the larger
                // coefficient.
                if (i is < 4 or > 9) b = .0066;
                rs.Add(temps[i] - (b * a));
            }
            return rs.ToArray();
        }
        /// <summary>
        /// Demand is split into four bands: below 50 returns 0; from 50 up to just under 5001 uses
        /// Percent25; from 5001 up to just under 10000 uses Percent40; and 10000 or more uses
        /// Percent48. Each array is indexed by the province zone minus one. For Madrid (zone 4),
        /// 3000 gives Percent25[3] = 50 and 12000 gives Percent48[3] = 70.
        /// </summary>
        public double GetCoberturaSolar(double demandaACS)
        {
            // An unknown Provincia throws KeyNotFoundException before the demand thresholds are
            // checked, even for demand below 50.
            int Zona = _coberturaSolar[Provincia];
            var Percent25 = new[] { 30.0, 30.0, 40.0, 50.0, 60.0 };
            var Percent40 = new[] { 30.0, 40.0, 50.0, 60.0, 70.0 };
            var Percent48 = new[] { 30.0, 50.0, 60.0, 70.0, 70.0 };
            if (demandaACS < 50) return 0.0;
            if (demandaACS < 5001) return Percent25[Zona - 1];
            if (demandaACS < 10000) return Percent40[Zona - 1];
            return Percent48[Zona - 1];
        }

        /// <summary>
        /// These province checks ignore case, so they accept spellings that the lookup tables above
        /// would reject.
        /// </summary>
        public bool EsBaleares => string.Equals(Provincia, "Balears, Illes", StringComparison.OrdinalIgnoreCase);
        public bool EsCanarias => string.Equals(Provincia, "Santa Cruz de Tenerife", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Provincia, "Palmas, Las", StringComparison.OrdinalIgnoreCase);
        public bool EsCeutayMelilla => string.Equals(Provincia, "Ceuta", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Provincia, "Melilla", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// This is true for any Provincia that is not one of the five named in the three properties
        /// above, including null or an unknown name.
        /// </summary>
        public bool EsPeninsular => !EsBaleares && !EsCanarias && !EsCeutayMelilla;

        public ObservableCollection<Medida> ListaMedidas { get; set; }
        public Medida MedidaDeMejora { get; set; } 

        #region Métodos globales
        /// <summary>
        /// Every message is written at LogLevel.Error, whatever its nature. The formatter ignores
        /// its state and exception arguments and returns the message unchanged, while the exception
        /// is still handed to the logger.
        /// </summary>
        public void Log(string message, System.Exception? exception = null)
        {
            Logger.Log(LogLevel.Error, default(EventId), message, exception, (_, _) => message);
        }

        /// <summary>
        /// Logging happens before the dialog request is sent. The request goes through
        /// WeakReferenceMessenger.Default, so only recipients registered for ActivateDialogMessage
        /// at that moment receive it, and none registered means nothing is shown.
        /// </summary>
        public void Mensaje(string title, string message, bool log = false)
        {
            if (log)
            {
                Log(message, null);
            }
            WeakReferenceMessenger.Default.Send(new WelvaRo.Helpers.ActivateDialogMessage(title, message, false));
        }

        static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Process.Start returns as soon as notepad is launched; the call neither waits for it nor
        /// keeps the returned Process. A launch failure throws to the caller.
        /// </summary>
        public void AbreFicheroEnNotepad(string filePath)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "notepad.exe",
                Arguments = filePath
            });
        }

        #endregion

        #region Properties
        public string Version { get; set; }
        public bool FirstInstall { get; set; }
        public bool Updated { get; set; }
        #endregion

        #region Singleton
        /// <summary>
        /// Static initializers run in textual order, so this instance is built after every static
        /// path, table and field declared above it.
        /// </summary>
        private static readonly Global _global = new Global();
        #endregion
    }
}
