/*
 * Collects a certifier's personal and entity details and a location, validates them, and copies
 * them into the DatosDelCertificador record on the shared Global instance. Each text property
 * stores its value through SetProperty with validation on, so the data-annotation rules above it
 * run on every assignment. The location is a cascade: Comunidades comes from Global, Provincias is
 * derived from the selected Comunidad, and Localidades is derived from the selected Provincia.
 * GenerarDatosDelCertificador has to be called for the entered values to reach the shared record.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using OBRAVAN;
using WelvaRo.Contracts.ViewModels;
using Informes.DataBase;
using Informes.Xml;
using static MahApps.Metro.Controls.Dialogs.BaseMetroDialog;

namespace WelvaRo.ViewModels;
public partial class DatosCertificadorViewModel : ObservableValidator, INavigationAware
{
    private string nombreYApellidos;
    private string codigoPostal;
    private string razonSocial;
    private string nIFEntidad;
    private string nIF;
    private string domicilio;
    private string email;
    private string telefono;
    private string titulacion;
    private Global _global;


    [Required(ErrorMessage = "Por favor, introduce el nombre y apellidos del certificador")]
    public string NombreYApellidos
    {
        get => nombreYApellidos;
        // Passing true validates the new value against this property's attributes right after
        // storing it.
        set => SetProperty(ref nombreYApellidos, value, true);
    }

    [MaxLength(5)]
    [Required(ErrorMessage = "Por favor, introduce el Código Postal")]
    [RegularExpression("^[0-9]{5}$", ErrorMessage = "El código postal debe ser un número de 5 cifras")]
    public string CodigoPostal
    {
        get => codigoPostal;
        set => SetProperty(ref codigoPostal, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce la razon social de la entidad certificadora")]
    public string RazonSocial
    {
        get => razonSocial;
        set => SetProperty(ref razonSocial, value, true);
    }


    [Required(ErrorMessage = "Por favor, introduce el NIF de la entidad certificadora")]
    [RegularExpression("^([A-HJ-NP-SUVW][0-9]{7}[0-9A-J])|([0-9]{8}[A-Z])$", ErrorMessage = "Por favor, introduzca un NIF válido.")]
    public string NIFEntidad
    {
        get => nIFEntidad;
        set => SetProperty(ref nIFEntidad, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce el NIF del certificador")]
    [RegularExpression("^[0-9]{8}[A-Z]$", ErrorMessage = "El NIF debe ser un número de 8 cifras y una letra mayúscula")]
    public string NIF
    {
        get => nIF;
        set => SetProperty(ref nIF, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce el domicilio del certificador")]
    public string Domicilio
    {
        get => domicilio;
        set => SetProperty(ref domicilio, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce el email del certificador")]
    [EmailAddress(ErrorMessage = "El email introducido no es válido")]
    public string Email
    {
        get => email;
        set => SetProperty(ref email, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce el teléfono del certificador")]
    [RegularExpression("^[0-9]{9}$", ErrorMessage = "El teléfono debe ser un número de 9 cifras")]
    public string Telefono
    {
        get => telefono;
        set => SetProperty(ref telefono, value, true);
    }

    [Required(ErrorMessage = "Por favor, introduce la titulación del certificador")]
    public string Titulacion
    {
        get => titulacion;
        set => SetProperty(ref titulacion, value, true);
    }

    [ObservableProperty]
    private DateTime date;

    /// <summary>
    /// Date is formatted as day/month/year, and the slashes become the current culture's date
    /// separator. No change notification is raised for this property.
    /// </summary>
    public string Fecha
    {
        get
        {
            return Date.ToString("dd/MM/yyyy");
        }
    }

    /// <summary>
    /// A change here also notifies Provincias and Provincia, so bound lists refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Provincias))]
    [NotifyPropertyChangedFor(nameof(Provincia))]
    private ComunidadAutonoma comunidad;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Localidades))]
    [NotifyPropertyChangedFor(nameof(Localidad))]
    private Provincia provincia;
    [ObservableProperty]
    private Localidad localidad;

    public ObservableCollection<ComunidadAutonoma> Comunidades
    {
        get;
        set;
    }

    /// <summary>
    /// A new collection is built on every read from the first community whose name matches
    /// Comunidad.Nombre, ignoring case. First throws if none matches.
    /// </summary>
    public ObservableCollection<Provincia> Provincias
    {
        get
        {
            return new ObservableCollection<Provincia>(Comunidades.First(x => string.Equals(x.Nombre, Comunidad.Nombre, StringComparison.OrdinalIgnoreCase)).Provincias);
        }
    }

    public ObservableCollection<Localidad> Localidades
    {
        get
        {
            // Going through Provincias means each read rebuilds the province list too.
            return new ObservableCollection<Localidad>(Provincias.First(x => string.Equals(x.Nombre, Provincia.Nombre, StringComparison.OrdinalIgnoreCase)).Localidades);
        }
    }

    public DatosCertificadorViewModel()
    {
        _global = Global.Instance;

        // Comunidad, then Provincia, then Localidad must be set in this order, because Provincias
        // reads Comunidad and Localidades reads Provincia. An empty Global.Localidades makes First
        // throw.
        Comunidades = new ObservableCollection<ComunidadAutonoma>(_global.Localidades);
        Comunidad = Comunidades.First();
        Provincia = Provincias.First();
        Localidad = Localidades.First();

        // Each "" goes through validation, so the Required errors are recorded from the start.
        NombreYApellidos = "";
        NIF = "";
        RazonSocial = "";
        NIFEntidad = "";
        Domicilio = "";
        CodigoPostal = "";
        Email = "";
        Telefono = "";
        Titulacion = "";

        // Writing the field directly skips the generated Date setter, so no change notification is
        // raised.
        date = DateTime.Now;
    }

    public void OnNavigatedTo(object parameter)
    {
    }

    public void GenerarDatosDelCertificador()
    {
        // Validation errors are not checked here, so whatever is currently entered gets copied
        // into the shared object held by Global.
        var datosDelCertificador = _global.DatosDelCertificador;
        datosDelCertificador.NIF = NIF;
        datosDelCertificador.Telefono = Telefono;
        datosDelCertificador.Provincia = Provincia.Nombre;
        datosDelCertificador.RazonSocial = RazonSocial;
        datosDelCertificador.Titulacion = Titulacion;
        datosDelCertificador.CodigoPostal = CodigoPostal;
        datosDelCertificador.ComunidadAutonoma = Comunidad.Nombre;
        datosDelCertificador.Domicilio = Domicilio;
        datosDelCertificador.Email = Email;
        // Fecha is the formatted text, not the DateTime.
        datosDelCertificador.Fecha = Fecha;
        datosDelCertificador.NombreYApellidos = NombreYApellidos;
        datosDelCertificador.NIFEntidad = NIFEntidad;
        datosDelCertificador.Municipio = Localidad.Nombre;
    }


    void INavigationAware.OnNavigatedFrom()
    {
    }

}
