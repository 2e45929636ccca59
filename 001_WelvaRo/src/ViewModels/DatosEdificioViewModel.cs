/*
 * Backs a building-data form. It holds the project's identifying fields with attribute validation
 * and drives a cascading comunidad, provincia and localidad selection from the location tree in
 * Global.Instance, deriving altitude and climate zone from the chosen localidad. Several setters
 * write straight through to the shared Global object, while GenerarIdentificacionEdificio copies
 * the remaining fields into Global's IdentificacionEdificio and DatosGeneralesyGeometria objects.
 * Commands pick an image or plan file, open the ACS calculator dialog, and add or remove visits in
 * the collection taken from Global.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaRo.Contracts.ViewModels;
using DBCTEUI.Helpers;
using OBRAVAN;
using Microsoft.Win32;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using Informes;
using TipoEdificio = Informes.IdentificacionEdificio.TipoEdificio;
using TipoDeAplicacion = Informes.IdentificacionEdificio.TipoDeAplicacion;
using Informes.DataBase;
using Visita = Informes.PruebasComprobacionesInspecciones.Visita;
using WelvaRo.Services;

namespace WelvaRo.ViewModels;

public partial class DatosEdificioViewModel : ObservableValidator, INavigationAware
{
    private Global _global;
    private string nombre;
    private string codigoPostal;
    private string direccion;
    /// <summary>
    /// Changing the comunidad only raises change notices for Provincias and Provincia so the
    /// province list rebinds; the provincia field itself is not reset here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Provincias))]
    [NotifyPropertyChangedFor(nameof(Provincia))]
    private ComunidadAutonoma comunidad;
    private Provincia provincia;
    private Localidad localidad;
    private double altitud;
    private string zonaClimatica;
    private IEnumerable<string> zonaClimaticaList;
    private string anoConstruccion;
    private string referenciaCatastral;
    private string plantasSobreRasante;
    private int plantasBajoRasante;
    private string normativaVigente;
    private string tipoEdificioElegido;
    private string alcanceElegido;

    [ObservableProperty]
    private string imagen;
    [ObservableProperty]
    private string plano;
    public List<string> TipoEdificioList { get; } = new List<string> {
        "Vivienda Unifamiliar",
        "Bloque de viviendas completo",
        "Vivienda individual de un bloque",
        "Edificio de uso terciario",
        "Local de uso terciario"
    };
    public List<string> TipoDeAplicacionList { get; } = new List<string> {
        "Edificio Nuevo",
        "Ampliación",
        "Reforma o Cambio de Uso"
    };

    /// <summary>
    /// Order matters: Provincias reads Comunidad, Localidades reads Provincia, and the Localidad
    /// setter reads provincia.Nombre, so each level must be set before the next; any First call
    /// throws if its list is empty.
    /// </summary>
    public DatosEdificioViewModel()
    {
        _global = Global.Instance;

        Comunidades = new ObservableCollection<ComunidadAutonoma>(_global.Localidades);

        Comunidad = Comunidades.First();
        Provincia = Provincias.First();
        Localidad = Localidades.First();
        TipoEdificioElegido = TipoEdificioList.First();
        AlcanceElegido = TipoDeAplicacionList.First();

        //Inicializar visualmente
        NormativaVigente = "";
        // Because these setters pass true to SetProperty, each empty-string assignment runs the
        // Required check, so the blank fields are flagged as errors as soon as the form appears.
        CodigoPostal = "";
        AnoConstruccion = "";
        ReferenciaCatastral = "";
        PlantasSobreRasante = "";
        Nombre = "";
        Direccion = "";

        // Visitas holds the same collection reference as Global, so AddVisita and DeleteVisita
        // change the shared list directly.
        Visitas = _global.PruebasComprobacionesInspecciones.Visitas;
        CurrentVisita = new Visita();
    }

    [Required(ErrorMessage = "Por favor, introduce el nombre del proyecto")]
    public string Nombre
    {
        get => nombre;
        // Passing true makes SetProperty validate the new value against this property's attributes
        // and update the error list.
        set => SetProperty(ref nombre, value, true);
    }

    [MaxLength(5), Required(ErrorMessage = "Por favor, introduce el código postal")]
    public string CodigoPostal
    {
        get => codigoPostal;
        set => SetProperty(ref codigoPostal, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce la dirección")]
    public string Direccion
    {
        get => direccion;
        set => SetProperty(ref direccion, value, true);
    }
    public ObservableCollection<ComunidadAutonoma> Comunidades { get; set; }
    public Provincia Provincia
    {
        get => provincia;
        set
        {
            // Raises notices for Localidades and Localidad so the dependent list is rebuilt; a
            // null value throws at value.Nombre after the field is already set.
            SetProperty(ref provincia, value);
            OnPropertyChanged(nameof(Localidades));
            OnPropertyChanged(nameof(Localidad));
            _global.Provincia = value.Nombre;
        }
    }
    public Localidad Localidad
    {
        get => localidad;
        set
        {
            // Takes the altitude from the new localidad, recomputes the zone from the province
            // name and that altitude, and pushes all three to Global. It writes the backing fields
            // directly, so the Altitud and ZonaClimatica setters do not run, and notices are
            // raised by hand.
            SetProperty(ref localidad, value);
            OnPropertyChanged(nameof(ZonaClimaticaList));
            altitud = localidad.Altitud;
            zonaClimatica = ZonaClimaticaProvider.GetZona(provincia.Nombre, altitud);
            _global.ZonaClimatica = ZonaClimatica;
            _global.Altitud = altitud;
            _global.Localidad = localidad.Nombre;
            OnPropertyChanged(nameof(Altitud));
            OnPropertyChanged(nameof(ZonaClimatica));
        }
    }
    /// <summary>
    /// This setter calls SetProperty without the validate flag, so the Required and Range
    /// attributes are not checked when the value changes.
    /// </summary>
    [Required(ErrorMessage = "Por favor, introduce la altitud"), Range(0, 2000, ErrorMessage = "La altitudo debe estar entre 0 y 2000 metros.")]
    public double Altitud
    {
        get => altitud;
        set
        {
            SetProperty(ref altitud, value);
            // A manual altitude edit recomputes the zone for the current province, overriding any
            // zone typed in earlier.
            zonaClimatica = ZonaClimaticaProvider.GetZona(provincia.Nombre, altitud);
            OnPropertyChanged(nameof(ZonaClimatica));
            _global.Altitud = value;
        }
    }
    public string ZonaClimatica
    {
        get => zonaClimatica;
        set
        {
            // Setting the zone by hand leaves altitude untouched; the next Localidad or Altitud
            // change overwrites it.
            SetProperty(ref zonaClimatica, value);
            _global.ZonaClimatica = value;
        }
    }
    /// <summary>
    /// Rebuilt on every read by finding the current comunidad by case-insensitive name; First
    /// throws if no name matches.
    /// </summary>
    public ObservableCollection<Provincia> Provincias =>
        new ObservableCollection<Provincia>(Comunidades.First(x => string.Equals(x.Nombre, Comunidad.Nombre, StringComparison.OrdinalIgnoreCase)).Provincias);

    /// <summary>
    /// Rebuilt on every read, searching the current Provincias for the selected provincia's name.
    /// </summary>
    public ObservableCollection<Localidad> Localidades =>
        new ObservableCollection<Localidad>(Provincias.First(x => string.Equals(x.Nombre, Provincia.Nombre, StringComparison.OrdinalIgnoreCase)).Localidades);

    public IEnumerable<string> ZonaClimaticaList
    {
        get
        {
            // Canarias gets a 20-entry list, including the α-prefixed zones; every other comunidad
            // gets the same 12-entry list.
            if (String.Equals(Comunidad.Nombre, "Canarias", StringComparison.OrdinalIgnoreCase))
                return new string[] { "α1", "α2", "α3", "α4", "A1", "A2", "A3", "A4", "B1", "B2", "B3", "B4", "C1", "C2", "C3", "C4", "D1", "D2", "D3", "E1" };

            return new string[] { "A3", "A4", "B3", "B4", "C1", "C2", "C3", "C4", "D1", "D2", "D3", "E1" };
        }
    }

    [Required(ErrorMessage = "Por favor, introduce el año de construcción")]
    public string AnoConstruccion
    {
        get => anoConstruccion;
        set => SetProperty(ref anoConstruccion, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce la(s) referencia(s) catastral(es)")]
    public string ReferenciaCatastral
    {
        get => referenciaCatastral;
        set => SetProperty(ref referenciaCatastral, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce las plantas sobre rasante")]
    public string PlantasSobreRasante
    {
        get => plantasSobreRasante;
        set => SetProperty(ref plantasSobreRasante, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce el número de plantas bajo rasante")]
    public int PlantasBajoRasante
    {
        get => plantasBajoRasante;
        set => SetProperty(ref plantasBajoRasante, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce la normativa vigente")]
    public string NormativaVigente
    {
        get => normativaVigente;
        set => SetProperty(ref normativaVigente, value, true);
    }
    public string TipoEdificioElegido
    {
        get => tipoEdificioElegido;
        set
        {
            SetProperty(ref tipoEdificioElegido, value);
            // Global receives the label text itself, not the enum that TipoDeEdificio derives.
            _global.TipoEdificio = value;
        }
    }
    public string AlcanceElegido
    {
        get => alcanceElegido;
        set
        {
            SetProperty(ref alcanceElegido, value);
            // The label is converted to the enum by its position, so the list order must match the
            // enum's order; for example, "Ampliación" is index 1, giving enum value 1, and a label
            // not in the list gives -1.
            _global.TipoDeAplicacion = (TipoDeAplicacion)TipoDeAplicacionList.IndexOf(value);
        }
    }
    /// <summary>
    /// Uses the same positional mapping: "Edificio de uso terciario" is index 3, giving enum value
    /// 3.
    /// </summary>
    public TipoEdificio TipoDeEdificio => (TipoEdificio)TipoEdificioList.IndexOf(TipoEdificioElegido);
    public TipoDeAplicacion TipoAplicacion => (TipoDeAplicacion)TipoDeAplicacionList.IndexOf(AlcanceElegido);

    [RelayCommand]
    public void CargarImagen()
    {
        CargarImagenOPlano();
    }
    [RelayCommand]
    public void CargarPlano()
    {
        CargarImagenOPlano(false);
    }
    [RelayCommand]
    public void CalcularACS()
    {
        // ShowDialog blocks until the calculator window closes, and nothing is read back from it.
        AcsCalculator acs = new AcsCalculator();
        acs.ShowDialog();
    }
    /// <summary>
    /// One dialog serves both commands, and esImagen chooses whether the path goes to Imagen or
    /// Plano.
    /// </summary>
    private void CargarImagenOPlano(bool esImagen = true)
    {
        // Open dialog in pictures folder to only allow png/jpg files
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Image Files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";
        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        openFileDialog.Multiselect = false;
        openFileDialog.Title = "Elige una imagen";
        // The dialog result is ignored; a cancelled dialog leaves FileName empty, so the check
        // below keeps the previous path.
        openFileDialog.ShowDialog();

        if (!string.Equals(openFileDialog.FileName, "", StringComparison.OrdinalIgnoreCase))
        {
            if (esImagen)
            {
                Imagen = openFileDialog.FileName;
            }
            else
            {
                Plano = openFileDialog.FileName;
            }
        }
    }

    /// <summary>
    /// INavigationAware hook; the navigation parameter is ignored.
    /// </summary>
    public void OnNavigatedTo(object parameter)
    {
    }

    /// <summary>
    /// Must be called explicitly to publish the form; it mutates the objects already held by Global
    /// rather than creating new ones, and the localidad name goes into Municipio.
    /// </summary>
    public void GenerarIdentificacionEdificio()
    {
        var identificacionEdificio = _global.IdentificacionEdificio;
        identificacionEdificio.NombreDelEdificio = Nombre;
        identificacionEdificio.Direccion = Direccion;
        identificacionEdificio.Municipio = Localidad.Nombre;
        identificacionEdificio.CodigoPostal = CodigoPostal;
        identificacionEdificio.Provincia = Provincia.Nombre;
        identificacionEdificio.ComunidadAutonoma = Comunidad.Nombre;
        identificacionEdificio.ZonaClimatica = ZonaClimatica;
        identificacionEdificio.AnoConstruccion = AnoConstruccion;
        identificacionEdificio.NormativaVigente = NormativaVigente;
        identificacionEdificio.TipoDeEdificio = TipoDeEdificio;
        identificacionEdificio.TipoAplicacion = TipoAplicacion;
        identificacionEdificio.ReferenciaCatastral = ReferenciaCatastral;

        var datosGeneralesyGeometria = _global.DatosGeneralesyGeometria;
        datosGeneralesyGeometria.NumeroDePlantasBajoRasante = PlantasBajoRasante;
        // The above-ground floor count is copied as the raw string from the backing field, while
        // the below-ground count is an int.
        datosGeneralesyGeometria.NumeroDePlantasSobreRasante = plantasSobreRasante;
    }

    public ObservableCollection<Visita> Visitas { get; set; }
    [ObservableProperty]
    private Visita currentVisita;

    [RelayCommand]
    private void AddVisita()
    {
        // Adds the object currently bound to the form and then replaces it with a new one, so
        // later edits do not alter the visit just added.
        Visitas.Add(CurrentVisita);
        CurrentVisita = new();
    }

    [RelayCommand]
    private void DeleteVisita(Visita visita) => Visitas.Remove(visita);

    public void OnNavigatedFrom()
    {
    }
}
