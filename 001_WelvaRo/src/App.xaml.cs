using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OBRAVAN;
using WelvaRo.Contracts.Services;
using WelvaRo.Contracts.Views;
using WelvaRo.Core.Contracts.Services;
using WelvaRo.Core.Services;
using WelvaRo.Models;
using WelvaRo.Services;
using WelvaRo.ViewModels;
using WelvaRo.Views;

namespace WelvaRo;

/// <summary>
/// Builds the Generic Host with the program's services, view models and pages, and starts it;
/// ApplicationHostService then opens the shell window.
/// </summary>
public partial class App : Application
{
    private IHost _host;

    public App()
    {
    }

    private async void OnStartup(object sender, StartupEventArgs e)
    {
        // The core reads the settings through Global.AppProperties: the same store as
        // Application.Current.Properties.
        Global.Instance.AppProperties = Current.Properties;
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
            Global.Instance.Log("Excepción no controlada.", args.ExceptionObject as Exception);

        // appsettings.json is read beside the program, whatever the working folder.
        _host = Host.CreateDefaultBuilder(e.Args)
                .ConfigureAppConfiguration(c => c.SetBasePath(AppContext.BaseDirectory))
                .ConfigureServices(ConfigureServices)
                .Build();

        await _host.StartAsync();
    }

    private void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        // App Host
        services.AddHostedService<ApplicationHostService>();

        // Core Services
        services.AddSingleton<IFileService, FileService>();

        // Services
        services.AddSingleton<IApplicationInfoService, ApplicationInfoService>();
        services.AddSingleton<ISystemService, SystemService>();
        services.AddSingleton<IPersistAndRestoreService, PersistAndRestoreService>();
        services.AddSingleton<IThemeSelectorService, ThemeSelectorService>();
        services.AddSingleton<IPropertiesInitializerService, PropertiesInitializerService>();
        services.AddSingleton<IPageService, PageService>();
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IDialogCoordinator>(DialogCoordinator.Instance);
        // Writes into the same view models that the data pages show.
        services.AddSingleton<IDatosProyectoFillService, DatosProyectoFillService>();

        // Views and ViewModels: one view model each, kept while the program runs.
        services.AddTransient<IShellWindow, ShellWindow>();
        services.AddSingleton<ShellViewModel>();

        services.AddSingleton<PrincipalViewModel>();
        services.AddTransient<PrincipalPage>();

        services.AddSingleton<DatosEdificioViewModel>();
        services.AddTransient<DatosEdificioPage>();

        services.AddSingleton<DatosCertificadorViewModel>();
        services.AddTransient<DatosCertificadorPage>();

        services.AddSingleton<SettingsViewModel>();
        services.AddTransient<SettingsPage>();

        // Configuration
        services.Configure<AppConfig>(context.Configuration.GetSection(nameof(AppConfig)));
    }

    private async void OnExit(object sender, ExitEventArgs e)
    {
        await _host.StopAsync();
        _host.Dispose();
        _host = null;
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Global.Instance.Log("Excepción no controlada.", e.Exception);

        // With the shell window up, the error is shown and the program goes on, so the open project
        // is not lost; before that, the program ends as usual.
        if (MainWindow is IShellWindow && MainWindow.IsVisible)
        {
            Global.Instance.Mensaje("Error", "Ha ocurrido un error inesperado: " + e.Exception.Message);
            e.Handled = true;
        }
    }
}
