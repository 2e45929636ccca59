/*
 * Settings page view model whose options live in Application.Current.Properties under fixed string
 * keys. Each property getter reads that store directly, while the setter updates a private field
 * through SetProperty, which raises change notification, and then writes the store, so the field
 * is never the source of a read. Numeric factors are kept as boxed doubles and exposed as text in
 * the current culture. The view model also reports the version and theme on navigation, switches
 * the theme, opens the privacy statement, copies plugin files and opens the template folder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaRo.Contracts.Services;
using WelvaRo.Contracts.ViewModels;
using WelvaRo.Helpers;
using WelvaRo.Models;
using WelvaRo.Properties;
using WelvaRo.Services;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace WelvaRo.ViewModels;

public partial class SettingsViewModel : ObservableObject, INavigationAware
{
    private readonly AppConfig _appConfig;
    private readonly ILicenseService _licenseCheck;
    private readonly IThemeSelectorService _themeSelectorService;
    private readonly ISystemService _systemService;
    private readonly IApplicationInfoService _applicationInfoService;

    private AppTheme _theme;
    private string _versionDescription;
    private ICommand _setThemeCommand;
    private ICommand _privacyStatementCommand;
    private string licencia;
    private string expiracion;
    private bool debugMode = false;
    private string mesCFI;
    private string mesInicioSombreado;
    private string mesFinSombreado;
    private string ePTotalRED1;
    private string ePTotalRED2;
    private string ePNoRenovableRED1;
    private string ePNoRenovableRED2;
    private string emisionesCO2RED1;
    private string emisionesCO2RED2;
    private string ePTotalElectricidad;
    private string ePNoRenovableElectricidad;
    private string emisionesCO2Electricidad;
    private bool agregarSuplementarios = false;

    /// <summary>
    /// Setting the licence trims the text, stores it, runs the licence check and then re-reads
    /// Expiracion from the store and assigns it, so whatever the check left under that key is
    /// raised to the view. A null value throws at Trim before anything is stored.
    /// </summary>
    public string Licencia
    {
        get { return GetTextProperty("Licencia"); }
        set
        {
            SetProperty(ref licencia, value.Trim());
            SetTextProperty("Licencia", value.Trim());
            _licenseCheck.CheckLicense();
            this.Expiracion = GetTextProperty("Expiracion");
        }
    }

    public string Expiracion
    {
        get { return GetTextProperty("Expiracion"); }
        set
        {
            SetProperty(ref expiracion, value);
            SetTextProperty("Expiracion", value);
        }
    }

    public bool DebugMode
    {
        get { return GetBoolProperty("DebugMode"); }
        set
        {
            SetProperty(ref debugMode, value);
            SetBoolProperty("DebugMode", value);
        }
    }

    /// <summary>
    /// The month settings are kept as plain text rather than as indexes, so whatever string the
    /// view binds is stored unchanged.
    /// </summary>
    public string MesCFI
    {
        get { return GetTextProperty("MesCalculoCFI"); }
        set
        {
            SetProperty(ref mesCFI, value);
            SetTextProperty("MesCalculoCFI", value);
        }
    }

    public string MesInicioSombreado
    {
        get { return GetTextProperty("MesInicioSombreado"); }
        set
        {
            SetProperty(ref mesInicioSombreado, value);
            SetTextProperty("MesInicioSombreado", value);
        }
    }

    public string MesFinSombreado
    {
        get { return GetTextProperty("MesFinSombreado"); }
        set
        {
            SetProperty(ref mesFinSombreado, value);
            SetTextProperty("MesFinSombreado", value);
        }
    }

    /// <summary>
    /// Text that does not parse as a double under the current culture is replaced by the text "1"
    /// before storing. The same pattern repeats for every factor below.
    /// </summary>
    public string EPTotalRED1
    {
        get { return GetDoubleProperty("EPTotalRED1"); }
        set
        {
            // double.TryParse without a culture uses the current culture, the same one
            // double.Parse uses in SetDoubleProperty, so text accepted here also parses there;
            // null or empty text fails and becomes "1".
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePTotalRED1, value);
            // Example: "abc" is stored as 1.0, and the getter then returns "1".
            SetDoubleProperty("EPTotalRED1", value);
        }
    }

    public string EPTotalRED2
    {
        get { return GetDoubleProperty("EPTotalRED2"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePTotalRED2, value);
            SetDoubleProperty("EPTotalRED2", value);
        }
    }

    public string EPNoRenovableRED1
    {
        get { return GetDoubleProperty("EPNoRenovableRED1"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePNoRenovableRED1, value);
            SetDoubleProperty("EPNoRenovableRED1", value);
        }
    }

    public string EPNoRenovableRED2
    {
        get { return GetDoubleProperty("EPNoRenovableRED2"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePNoRenovableRED2, value);
            SetDoubleProperty("EPNoRenovableRED2", value);
        }
    }
    public string EmisionesCO2RED1
    {
        get { return GetDoubleProperty("EmisionesCO2RED1"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref emisionesCO2RED1, value);
            SetDoubleProperty("EmisionesCO2RED1", value);
        }
    }

    public string EmisionesCO2RED2
    {
        get { return GetDoubleProperty("EmisionesCO2RED2"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref emisionesCO2RED2, value);
            SetDoubleProperty("EmisionesCO2RED2", value);
        }
    }
    // -------- Electricidad ---------
    public string EPTotalElectricidad
    {
        get { return GetDoubleProperty("EPTotalElectricidad"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePTotalElectricidad, value);
            SetDoubleProperty("EPTotalElectricidad", value);
        }
    }

    public string EPNoRenovableElectricidad
    {
        get { return GetDoubleProperty("EPNoRenovableElectricidad"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref ePNoRenovableElectricidad, value);
            SetDoubleProperty("EPNoRenovableElectricidad", value);
        }
    }
    public string EmisionesCO2Electricidad
    {
        get { return GetDoubleProperty("EmisionesCO2Electricidad"); }
        set
        {
            if (!double.TryParse(value, out _))
            {
                value = "1";
            }
            SetProperty(ref emisionesCO2Electricidad, value);
            SetDoubleProperty("EmisionesCO2Electricidad", value);
        }
    }
    // ---------
    public bool AgregarSuplementarios
    {
        get { return GetBoolProperty("AgregarSuplementarios"); }
        set
        {
            SetProperty(ref agregarSuplementarios, value);
            SetBoolProperty("AgregarSuplementarios", value);
        }
    }
    /// <summary>
    /// Fixed list of the twelve month names in Spanish, created once per view model instance.
    /// </summary>
    public List<string> Meses { get; } = new()
{
    "Enero","Febrero","Marzo","Abril","Mayo","Junio",
    "Julio","Agosto","Septiembre","Octubre","Noviembre","Diciembre"
};

    /// <summary>
    /// Theme and VersionDescription use ordinary backing fields and are not written to the
    /// application store; they are refilled each time the page is navigated to.
    /// </summary>
    public AppTheme Theme
    {
        get { return _theme; }
        set { SetProperty(ref _theme, value); }
    }

    public string VersionDescription
    {
        get { return _versionDescription; }
        set { SetProperty(ref _versionDescription, value); }
    }

    /// <summary>
    /// The command is created on first access and then reused; the view passes the theme name as
    /// its parameter.
    /// </summary>
    public ICommand SetThemeCommand => _setThemeCommand ?? (_setThemeCommand = new RelayCommand<string>(OnSetTheme));

    public ICommand PrivacyStatementCommand => _privacyStatementCommand ?? (_privacyStatementCommand = new RelayCommand(OnPrivacyStatement));

    public SettingsViewModel(
        IOptions<AppConfig> appConfig,
        IThemeSelectorService themeSelectorService,
        ISystemService systemService,
        IApplicationInfoService applicationInfoService,
        ILicenseService licensedata)
    {
        _appConfig = appConfig.Value;
        _themeSelectorService = themeSelectorService;
        _systemService = systemService;
        _applicationInfoService = applicationInfoService;
        _licenseCheck = licensedata;
    }

    /// <summary>
    /// Rebuilds the version text from the display name and the version service, and reads the
    /// current theme, each time the page is shown.
    /// </summary>
    public void OnNavigatedTo(object parameter)
    {
        VersionDescription = $"{Resources.AppDisplayName} - {_applicationInfoService.GetVersion()}";
        Theme = _themeSelectorService.GetCurrentTheme();
    }
    /// <summary>
    /// The RelayCommand attribute makes the toolkit generate InstalarPluginCommand for binding. A
    /// notice is sent through the messenger, which ShellViewModel shows as a dialog, only when
    /// CopyFiles returns true; false shows nothing here.
    /// </summary>
    [RelayCommand]
    public void InstalarPlugin()
    {
        if (Services.InstaladorPlugin.CopyFiles())
        {
            WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Aviso", "Archivos copiados correctamente.", false));
        }
    }
    [RelayCommand]
    public void CarpetaPlantilla()
    {
        string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // The folder is looked up under the application's base directory; when it does not exist,
        // the command does nothing.
        string pluginDirectory = Path.Combine(baseDirectory, "Plugin y Plantilla");

        if (Directory.Exists(pluginDirectory))
        {
            // Explorer is started with the folder path as its argument, which opens a window on
            // that folder.
            Process.Start("explorer.exe", pluginDirectory);
        }


    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not an
    /// AppTheme member, so the command parameter must match a member name exactly.
    /// </summary>
    private void OnSetTheme(string themeName)
    {
        var theme = (AppTheme)Enum.Parse(typeof(AppTheme), themeName);
        _themeSelectorService.SetTheme(theme);
    }

    private void SetTextProperty(string propiedad, string value)
    {
        Application.Current.Properties[propiedad] = value;
    }
    /// <summary>
    /// double.Parse uses the current culture; the setters call this only after TryParse has
    /// succeeded or the value has been replaced by "1", so it receives parseable text.
    /// </summary>
    private void SetDoubleProperty(string propiedad, string value)
    {
        Application.Current.Properties[propiedad] = double.Parse(value);
    }
    private void SetBoolProperty(string propiedad, bool value)
    {
        Application.Current.Properties[propiedad] = value;
    }
    /// <summary>
    /// The key must already hold a value: a missing key yields null and ToString then throws, so
    /// the store has to be filled before the page binds.
    /// </summary>
    private string GetTextProperty(string propiedad)
    {
        return Application.Current.Properties[propiedad].ToString();
    }
    /// <summary>
    /// Unboxes the stored object as a double, so the key must hold a boxed double of the kind
    /// SetDoubleProperty stores, and formats it with the current culture; for example, 0.5 shows as
    /// "0,5" under a Spanish culture.
    /// </summary>
    private string GetDoubleProperty(string propiedad)
    {
        return ((double)Application.Current.Properties[propiedad]).ToString();
    }
    /// <summary>
    /// The cast needs a boxed bool under the key; null or any other type throws.
    /// </summary>
    private bool GetBoolProperty(string propiedad)
    {
        return (bool)Application.Current.Properties[propiedad];
    }

    /// <summary>
    /// Opens the privacy-statement address from the app configuration in the default browser
    /// through the system service.
    /// </summary>
    private void OnPrivacyStatement()
        => _systemService.OpenInWebBrowser(_appConfig.PrivacyStatement);
}
