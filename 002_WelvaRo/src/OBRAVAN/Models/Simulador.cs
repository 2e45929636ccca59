/*
 * Prepares an EnergyPlus run folder for one simulation type and runs it through Simulator,
 * relaying its events. All setup happens in the constructor: runtime files are copied from the
 * default EnergyPlus folder, weather and design days are taken from the climate archive when
 * needed, and the IDF is saved as in.idf. Simular only launches RunEPDLL.exe. When the run ends
 * without error, for a named type, and results are still wanted, its eso and csv outputs are
 * copied to type-specific paths before OnSimulationFinished is raised. A cancel message clears
 * RecogerResultados and kills the process, so that copy is skipped.
 */
using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using WelvaRo.Helpers;
using EpNet;
using System.IO.Compression;
using SharpCompress.Common.SevenZip;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;
using SharpCompress.Common;
using Utils = WelvaRo.Helpers.FileManipulation;
#nullable disable
namespace OBRAVAN.Models
{
    public class Simulador
    {
        #region Eventos

        public event FinishedHandlerEnergyPlus OnSimulationFinished;
        public event OutputHandlerEnergyPlus OnEnergyPlusMessage;

        public delegate void FinishedHandlerEnergyPlus(SimulatorErrorResponse error);
        public delegate void OutputHandlerEnergyPlus(string message);

        #endregion

        private Simulator _simulador;
        
        /// <summary>
        /// Static, so one lock is shared by every instance; output and error lines arrive on
        /// separate threads and are forwarded one at a time.
        /// </summary>
        private static readonly object _lock = new object();
        private string _runEpdll;

        private string _tipo;

        private IdfReader Idf;
        /// <summary>
        /// False before Simular has started a process.
        /// </summary>
        public bool EstaSimulando
        {
            get { return _simulador.IsProcessRunning; }
        }
        public void TerminaSimulacion()
        {
            _simulador.StopProcess();
        }

        public bool WaitForExit { get; set; }
        private Global _global = Global.Instance;
        public bool RecogerResultados { get; set; } = true;
        /// <summary>
        /// Constructor de Simulador 
        /// </summary>
        /// <param name="addClima">Indica si se debe añadir el clima de la zona climática, poniendo a False, si el IDF ya lo tuviera</param>
        public Simulador(IdfReader idf) : this(idf, idf.ReadData("Tipo"), true) { }
        public Simulador(IdfReader idf, string tipo = "", bool addClima = false)
        {
            // WeakReferenceMessenger holds the recipient weakly, so this registration does not
            // keep the instance alive.
            WeakReferenceMessenger.Default.Register(this, (object r, ExitMessage m) => OnExitMessageReceived(r, m));
            _simulador = new Simulator();
            _tipo = tipo;
            var pathEnergyPlus = _global.EplusFolder(tipo);

            _runEpdll = Path.Combine(pathEnergyPlus, "RunEPDLL.exe");
            Utils.CopyFiles(Global.DefaultEplusFolder, Path.Combine(pathEnergyPlus), "RunEPDLL.exe", "Energy+.idd", "ExpandObjects.exe", "energyplusapi.lib", "energyplusapi.dll", "PythonLicense.txt", "python38.dll", "msvcp140.dll", "vcruntime140.dll", "vcruntime140_1.dll", "python37.dll");
            Idf = idf;
            WaitForExit = false;
            _simulador.OnEnergyPlusMessage += _simulador_OnEnergyPlusMessage;
            _simulador.OnSimulationFinished += _simulador_OnSimulationFinished;

            // Weather is added when requested or when the folder has no in.epw yet.
            if(addClima || !File.Exists(Path.Combine(pathEnergyPlus, "in.epw")))
            {
                AddClima(tipo);
            }

            // Saved after AddClima so that design days loaded from the archive are part of in.idf.
            Idf.Save(Path.Combine(pathEnergyPlus, "in.idf"), suppressZoneDiagram: true);
        }

        private void OnExitMessageReceived(object recipient, ExitMessage message)
        {
            //En caso de presionar el botón de Cancelar en la ventana de resultados
            RecogerResultados = false;
            TerminaSimulacion();
        }

        /// <summary>
        /// Existing location and design day objects are removed first so the ones from the .ddy
        /// entry replace them instead of adding duplicates.
        /// </summary>
        private void AddClima(string tipo)
        {
            //Buscamos la zona correspondiente en el archivo de clima
            //y extraemos el archivo epw al pathEnergyPlus
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "Site:Location", System.StringComparison.OrdinalIgnoreCase) ||
                               string.Equals(o.IdfClass, "SizingPeriod:DesignDay", System.StringComparison.OrdinalIgnoreCase));

            var climaPath = _global.ClimaPath;


            // Built from the climatic zone and region, e.g. zone "α3" outside Canarias gives
            // "alpha3_peninsula.epw" and "alpha3_peninsula.ddy".
            var filename = $"{_global.ZonaClimatica.Replace("α", "alpha")}_{(_global.EsCanarias ? "canarias" : "peninsula")}";
            var filenameMatchDDY = filename + ".ddy";
            var filenameMatch = filename + ".epw";
            using (var archive = SevenZipArchive.Open(climaPath))
            {
                var reader = archive.ExtractAllEntries();
                while(reader.MoveToNextEntry())
                {
                    
                    // Entry names are compared ignoring case; the weather entry overwrites in.epw.
                    if (string.Equals(reader.Entry.Key, filenameMatch, System.StringComparison.OrdinalIgnoreCase))
                    {
                        reader.WriteEntryToFile(Path.Combine(_global.EplusFolder(tipo),"in.epw"), new ExtractionOptions() { Overwrite = true });
                    }
                    else if (string.Equals(reader.Entry.Key, filenameMatchDDY, System.StringComparison.OrdinalIgnoreCase))
                    {
                        TextReader tr = new StreamReader(reader.OpenEntryStream());
                        Idf.Load(tr.ReadToEnd());
                    }

                }


            }
        }
        
        /// <summary>
        /// Simula mediante el runEpdll de EnergyPlus
        /// </summary>
        public void Simular()
        {
            // With WaitForExit true the call blocks until the process ends and the finish event
            // has been raised.
            _simulador.RunConsoleProcess(_runEpdll, WaitForExit);
        }

        private void _simulador_OnSimulationFinished(SimulatorErrorResponse error)
        {
            // An empty type has no result paths, and a cancelled run leaves RecogerResultados
            // false.
            if(!error.Error && !string.Equals(_tipo, "", System.StringComparison.OrdinalIgnoreCase) && RecogerResultados)
            {

                var pathEsoResultados = _global.EsoTipoFile(_tipo);
                var pathCsvResultados = _global.CsvTipoFile(_tipo);

                var pathEplusEso = _global.EsoResultFile(_tipo);
                var pathEplusCsv = _global.CsvResultFile(_tipo);
                if (File.Exists(pathEplusEso))
                {
                    File.Copy(pathEplusEso, pathEsoResultados, true);
                }
                if (File.Exists(pathEplusCsv))
                {
                    File.Copy(pathEplusCsv, pathCsvResultados, true);
                }
                
            }

            // Raised in every case, including errors and cancellation.
            OnSimulationFinished?.Invoke(error);
        }

        private void _simulador_OnEnergyPlusMessage(string message)
        {
            lock (_lock)
            {
                OnEnergyPlusMessage?.Invoke(message);
            }
        }

    }
}
