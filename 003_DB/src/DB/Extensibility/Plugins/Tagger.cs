/*
 * A host plugin menu that edits a set of named tags on the currently selected model object, loads
 * thermal bridge lengths, and toggles a persisted certification export flag. Tags are kept on the
 * selected object as one ObjectTag string of name=value entries joined by ';'. GetTag and LoadTags
 * parse that string into the shared _tags collection, the dialog edits the collection, and
 * InsertTags writes it back. The export flag is a site attribute reached through ReadPluginVar and
 * WritePluginVar. When the flag is on, the IDF generation hook validates model options and the
 * simulation hook collects data into the input IDF and signs it; _tags and _recopilador are only
 * built in Create.
 */
using EpNet;
using DB.Api;
using DB.Api.Exceptions;
using DB.Extensibility.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;


namespace DB.Extensibility.Plugins
{
    /// <summary>
    /// Exported through MEF as IPlugin2 so the host can discover and compose the plugin.
    /// </summary>
    [Export(typeof(IPlugin2))]
    public class Tagger : PluginBase2, System.ComponentModel.INotifyPropertyChanged
    {
        public override bool HasMenu
        {
            get
            {
                return true;
            }
        }

        public override DB.Api.Environment ApiEnvironment { get; set; }

        public override DB.Api.Building ActiveBuilding { get; set; }

        /// <summary>
        /// Set by ModelLoaded and cleared by ModelUnloaded; while it is false, IsMenuItemVisible
        /// hides every menu item.
        /// </summary>
        private bool IsModelLoaded;

        public override void ModelLoaded()
        {
            IsModelLoaded = true;
        }
        public override void ModelUnloaded()
        {
            IsModelLoaded = false;
        }

        /// <summary>
        /// The two certification keys are mutually exclusive, so the menu shows exactly one of the
        /// "[ ]" and "[X]" entries and behaves as a checkbox for the persisted flag.
        /// </summary>
        public override bool IsMenuItemVisible(string key)
        {
            if (!IsModelLoaded)
                return false;

            if (key == "ActivarCertificacion")
            {
                return !IsEnabled;
            }

            if (key == "DesactivarCertificacion")
            {
                return IsEnabled;
            }

            return true;
        }

        public override bool IsMenuItemEnabled(string key)
        {
            return true;
        }

        /// <summary>
        /// Every key is routed to Config, which ignores keys it has no case for.
        /// </summary>
        public override void OnMenuItemPressed(string key)
        {
            Config(key);
        }

        private ObservableCollection<Tag> _tags { get; set; }
        private WelvaRoPlugin.TagWindow _tagWindow { get; set; }
        private Recopilador _recopilador { get; set; }

        /// <summary>
        /// One-letter code for the depth of the selected object, set as a side effect of GetTag and
        /// passed to each Tag's Reset in LoadTags.
        /// </summary>
        private string _currentLevel;
        private bool isEnabled;

        public bool IsEnabled
        {
            get
            {
                // Read from the site attribute on every access, so the flag persists with the
                // model. ReadPluginVar also stores the default "0" the first time it finds the
                // attribute missing.
                if (ReadPluginVar("ExportCTE", "0") == "1")
                {
                    return true;
                }
                return false;
            }
            set
            {
                // Compares against the persisted value, so the attribute is rewritten only when
                // the flag actually changes.
                if (IsEnabled != value)
                {
                    isEnabled = value;
                    WritePluginVar("ExportCTE", value ? "1" : "0");
                }
            }
        }

        public override string MenuLayout
        {
            get
            {
                // Each item is a label, a comma, then the key passed to OnMenuItemPressed. The
                // nohacernada key matches no case in Config, so pressing it does nothing.
                return "*>SyraTix CTE,nohacernada*>>Asignar parámetro CTE,Ecotagear*>>Cargar Longitud Puentes,CargarLongitudPuentes*>>[ ] Exportar IDF para CTE,ActivarCertificacion*>>[X] Exportar IDF para CTE,DesactivarCertificacion";
            }
        }

        /// <summary>
        /// Config only calls this with a building selected, because the title lookup indexes
        /// Buildings by BuildingIndex. The dialog grid is bound to the same Tag instances, so its
        /// edits change _tags directly.
        /// </summary>
        public void Ecotagear()
        {
            LoadTags();
            var title = ApiEnvironment.Site.Buildings[ApiEnvironment.CurrentIndices.BuildingIndex].GetAttribute("Title");
            _tagWindow = new WelvaRoPlugin.TagWindow() { Title = "Parámetros para SyraTix CTE - " + title };
            _tagWindow.dgTags.ItemsSource = _tags;
            // ShowDialog returns a nullable bool; GetValueOrDefault treats null like Cancel, so
            // tags are written only on an explicit true.
            var dialogResult = _tagWindow.ShowDialog();

            if (dialogResult.GetValueOrDefault())
            {
                InsertTags();
            }
        }

        /// <summary>
        /// Targets the deepest selected object. Indices are checked from opening up to building,
        /// and the first one that is not -1 wins. For example, oi = -1 and si = 2 writes to
        /// Surfaces[2] of the selected zone. Without a building it falls back to the site.
        /// </summary>
        private void InsertTags()
        {
            int bi = ApiEnvironment.CurrentIndices.BuildingIndex;
            int bki = ApiEnvironment.CurrentIndices.BuildingBlockIndex;
            int zi = ApiEnvironment.CurrentIndices.ZoneIndex;
            int si = ApiEnvironment.CurrentIndices.SurfaceIndex;
            int oi = ApiEnvironment.CurrentIndices.OpeningIndex;

            // LoadTags reads this back by splitting on ';' and '=', so a name or value containing
            // either character will not round-trip.
            var tagList = string.Join(";", _tags.Select(t => t.ToString()));


            if (oi != -1)
            {
                ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].Surfaces[si].Openings[oi].SetAttribute("ObjectTag", tagList);
            }
            else if (si != -1)
            {
                ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].Surfaces[si].SetAttribute("ObjectTag", tagList);
            }
            else if (zi != -1)
            {
                ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].SetAttribute("ObjectTag", tagList);
            }
            else if (bki != -1)
            {
                ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].SetAttribute("ObjectTag", tagList);
            }
            else if (bi != -1)
            {
                ApiEnvironment.Site.Buildings[bi].SetAttribute("ObjectTag", tagList);
            }
            else
            {
                ApiEnvironment.Site.SetAttribute("ObjectTag", tagList);
            }
        }

        // Devuelve el valor de ObjectTag
        private string GetTag()
        {
            // Uses the same selection order as InsertTags, so the read and the write hit the same
            // object. It must run before _currentLevel is used.
            var bi = ApiEnvironment.CurrentIndices.BuildingIndex;
            var bki = ApiEnvironment.CurrentIndices.BuildingBlockIndex;
            var zi = ApiEnvironment.CurrentIndices.ZoneIndex;
            var si = ApiEnvironment.CurrentIndices.SurfaceIndex;
            var oi = ApiEnvironment.CurrentIndices.OpeningIndex;

            if (oi != -1)
            {
                _currentLevel = "o";
                return ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].Surfaces[si].Openings[oi].GetAttribute("ObjectTag");
            }
            else if (si != -1)
            {
                _currentLevel = "s";
                return ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].Surfaces[si].GetAttribute("ObjectTag");
            }
            else if (zi != -1)
            {
                _currentLevel = "z";
                return ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].Zones[zi].GetAttribute("ObjectTag");
            }
            else if (bki != -1)
            {
                _currentLevel = "k";
                return ApiEnvironment.Site.Buildings[bi].BuildingBlocks[bki].GetAttribute("ObjectTag");
            }
            else if (bi != -1)
            {
                _currentLevel = "b";
                return ApiEnvironment.Site.Buildings[bi].GetAttribute("ObjectTag");
            }
            else
            {
                _currentLevel = "t";
                return ApiEnvironment.Site.GetAttribute("ObjectTag");
            }
        }

        /// <summary>
        /// Every tag is first reset for the current level, then stored values override the reset
        /// ones. Entries without exactly one '=' are skipped, names match case-insensitively, and
        /// unknown names are ignored. For example, "U=0.5;foo;X=1=2" sets only U. When a name
        /// repeats, the last entry wins.
        /// </summary>
        private void LoadTags()
        {
            // Called before the loop because GetTag sets the _currentLevel that Reset receives.
            var objectTag = GetTag();

            foreach (Tag t in _tags)
            {
                t.Reset(_currentLevel);
            }


            // "UNKNOWN" is what GetAttribute returns for an absent attribute: no tag stored, so
            // the reset values stay.
            if (objectTag != "UNKNOWN")
            {
                var entries = objectTag.Split(';');
                foreach (string entry in entries)
                {

                    var keyValuePair = entry.Split('=');
                    if (keyValuePair.Length == 2)
                    {
                        Tag t = _tags.FirstOrDefault(s => s.TagName.Equals(keyValuePair[0], StringComparison.OrdinalIgnoreCase));
                        if (t != null)
                        {
                            string newValue = keyValuePair[1];
                            if (t.Value != newValue)
                            {
                                t.Value = keyValuePair[1];
                            }
                        }
                    }
                }
            }
        }

        public string Name
        {
            get { return "WelvaRo Plugin"; }
        }

        /// <summary>
        /// Used as the prefix of every stored plugin variable key, so changing it would leave flags
        /// saved in existing models unread.
        /// </summary>
        public string SafeName
        {
            get { return "WelvaRoPlugin"; }
        }

        /// <summary>
        /// Builds the tag list and the collector that the menu actions and simulation hooks rely
        /// on.
        /// </summary>
        public override void Create()
        {
            _recopilador = new Recopilador();
            _tags = new ObservableCollection<Tag>(TagListReader.GetTags());
        }

        public void Config(string key)
        {
            switch (key)
            {
                case "Ecotagear":
                    // Ecotagear indexes Buildings with this value, so -1 is rejected with a
                    // message instead of being passed on.
                    if (ApiEnvironment.CurrentIndices.BuildingIndex == -1)
                    {
                        MessageBox.Show("Crea o carga un modelo para usar esta opción.", "Aviso");
                        break;
                    }
                    Ecotagear();
                    break;
                case "ActivarCertificacion":
                    ActivarCertificacion();
                    break;
                case "DesactivarCertificacion":
                    DesactivarCertificacion();
                    break;
                case "CargarLongitudPuentes":
                    // Same guard: CargarLongitudPuentes indexes Buildings as well.
                    if (ApiEnvironment.CurrentIndices.BuildingIndex == -1)
                    {
                        MessageBox.Show("Crea o carga un modelo para usar esta opción.", "Aviso");
                        break;
                    }
                    CargarLongitudPuentes();
                    break;
            }
        }

        /// <summary>
        /// The building's thermal bridging edge list is created first, then GestorPuentes is given
        /// that building to load lengths into.
        /// </summary>
        private void CargarLongitudPuentes()
        {
            GestorPuentes gestorPuentes = new GestorPuentes();
            int bi = ApiEnvironment.CurrentIndices.BuildingIndex;

            ApiEnvironment.Site.Buildings[bi].CreateThermalBridgingSurfaceEdgeList();

            gestorPuentes.CargarLongitudesEnRevestimientoMetalico(ApiEnvironment.Site.Buildings[bi]);

            MessageBox.Show("Longitudes cargadas en los valores Psi con revestimiento metálico.", "Aviso");
        }

        /// <summary>
        /// Keys are namespaced with SafeName, so "ExportCTE" is stored as "WelvaRoPluginExportCTE"
        /// on the site. A missing key is written with the default, so later reads find it.
        /// </summary>
        public string ReadPluginVar(string variable, string defaultValue)
        {
            string readValue;
            if (Read(SafeName + variable, out readValue))
            {
                return readValue;
            }
            else
            {
                Write(SafeName + variable, defaultValue);
                return defaultValue;
            }
        }

        public void WritePluginVar(string variable, string value)
        {
            Write(SafeName + variable, value);
        }

        /// <summary>
        /// GetAttribute returns "UNKNOWN" for an absent attribute; that value is treated as not
        /// found and is still placed in the out value.
        /// </summary>
        public bool Read(string variable, out string value)
        {
            value = ApiEnvironment.Site.GetAttribute(variable);
            return (value != "UNKNOWN");
        }

        public void Write(string variable, string value)
        {
            // When SetAttribute reports failure, the attribute is added instead, so the first
            // write creates it and later writes update it.
            if (!ApiEnvironment.Site.SetAttribute(variable, value))
            {
                ApiEnvironment.Site.AddAttribute(variable, value);
            }
        }

        public void ActivarCertificacion()
        {
            IsEnabled = true;
        }

        private void DesactivarCertificacion()
        {
            IsEnabled = false;
        }

        /// <summary>
        /// Runs only while export is enabled. All checks run and their messages accumulate, so one
        /// SyraTixException lists every misconfigured option at once. StartsWith matches the
        /// leading option number of values such as "1-…".
        /// </summary>
        public override void BeforeEnergyIdfGeneration()
        {
            if (!IsEnabled)
            {
                return;
            }

            var errores = new StringBuilder();
            // HVACDataLevel is compared exactly with "0", unlike the prefix checks below.
            if (ActiveBuilding.GetAttribute("HVACDataLevel") == "0")
            {
                errores.AppendLine("Por favor, configura el modelo en HVAC Detallado en Opciones del modelo para poder generar el fichero de certificación.");
            }
            if (!ApiEnvironment.Site.GetAttribute("GroundModellingMechanism").StartsWith("1"))
            {
                errores.AppendLine("Por favor, configura el modelado del terreno como 1-Estándar a nivel de Sitio para poder generar el fichero de certificación.");
            }
            if (!ApiEnvironment.Site.GetAttribute("NatVentDataLevel").StartsWith("0"))
            {
                errores.AppendLine("Por favor, configura el modelado de la ventilación natural como Programada en Opciones del Modelo para poder generar el fichero de certificación.");
            }
            if (!ActiveBuilding.GetAttribute("ZoneVolumeCalculationMethod").StartsWith("1"))
            {
                errores.AppendLine("Por favor, configura el Método de cálculo de volumen de zonas como 1-Interior para poder generar el fichero de certificación.");
            }
            if (!ActiveBuilding.GetAttribute("ZoneFloorAreaCalculationMethod").StartsWith("1"))
            {
                errores.AppendLine("Por favor, configura el Método de cálculo de área de suelos como 1-Interior para poder generar el fichero de certificación.");
            }

            if (errores.Length > 0)
                throw new SyraTixException(errores.ToString());
        }

        /// <summary>
        /// When export is enabled, the input IDF is augmented and signed before the simulation
        /// runs.
        /// </summary>
        public override void BeforeEnergySimulation()
        {
            if (!IsEnabled)
            {
                return;
            }

            Run();
        }

        private void Run()
        {
            // Works on the IDF at EnergyPlusInputIdfPath, so it depends on that file having been
            // generated first.
            IdfReader idf = new IdfReader(ApiEnvironment.EnergyPlusInputIdfPath);

            _recopilador.Recopilar(idf, ActiveBuilding, ApiEnvironment);          

            // A hash entry of "0" is written before the signature is computed, and the signature
            // is then written under the same key. The order fixes what the hash field holds while
            // signing.
            idf.WriteData("hash", "0", true);
            idf.WriteData("hash", idf.GenerateHmacSignature("SyraTix CTE", false, true), false);

            idf.Save(true);
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
