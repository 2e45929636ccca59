/*
 * Runs application startup and shutdown as a hosted service. StartAsync restores persisted data,
 * applies the theme and initializes properties. It then lets the first activation handler that
 * accepts run and, if no shell window is open yet, creates one and navigates to the main page.
 * StopAsync persists the data again. The _isInitialized flag is set only after a full start, so a
 * repeated StartAsync does not restore and initialize a second time.
 */
using System.Linq;
using WelvaRo.Contracts.Activation;
using WelvaRo.Contracts.Services;
using WelvaRo.Contracts.Views;
using WelvaRo.ViewModels;
using Microsoft.Extensions.Hosting;

namespace WelvaRo.Services;

public class ApplicationHostService : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly INavigationService _navigationService;
    private readonly IPersistAndRestoreService _persistAndRestoreService;
    private readonly IThemeSelectorService _themeSelectorService;
    private readonly IPropertiesInitializerService _propertiesInitializerService;
    private readonly IEnumerable<IActivationHandler> _activationHandlers;
    private IShellWindow _shellWindow;
    private bool _isInitialized;

    public ApplicationHostService(IServiceProvider serviceProvider, IEnumerable<IActivationHandler> activationHandlers,
        INavigationService navigationService, IThemeSelectorService themeSelectorService,
        IPersistAndRestoreService persistAndRestoreService, IPropertiesInitializerService propertiesInitializerService)
    {
        _serviceProvider = serviceProvider;
        _activationHandlers = activationHandlers;
        _navigationService = navigationService;
        _themeSelectorService = themeSelectorService;
        _persistAndRestoreService = persistAndRestoreService;
        _propertiesInitializerService = propertiesInitializerService;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The order matters: activation handlers and the first page run only after data, theme and
        // properties are in place.
        await InitializeAsync();
        await HandleActivationAsync();
        await StartupAsync();
        _isInitialized = true;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _persistAndRestoreService.PersistData();
        await Task.CompletedTask;
    }

    private async Task InitializeAsync()
    {
        if (!_isInitialized)
        {
            _persistAndRestoreService.RestoreData();
            _themeSelectorService.InitializeTheme();
            _propertiesInitializerService.InitializeProperties();

            await Task.CompletedTask;
        }
    }

    private async Task StartupAsync()
    {
        if (!_isInitialized)
        {
            await Task.CompletedTask;
        }
    }

    private async Task HandleActivationAsync()
    {
        // Only the first handler whose CanHandle returns true runs; with none, control falls
        // through to the default window below.
        var activationHandler = _activationHandlers.FirstOrDefault(h => h.CanHandle());

        if (activationHandler != null)
        {
            await activationHandler.HandleAsync();
        }

        await Task.CompletedTask;

        // The default window is created whenever no open window implements IShellWindow, even
        // after a handler ran; a handler that opened its own shell window prevents it.
        if (App.Current.Windows.OfType<IShellWindow>().Count() == 0)
        {
            // Default activation that navigates to the apps default page
            _shellWindow = _serviceProvider.GetService(typeof(IShellWindow)) as IShellWindow;
            _navigationService.Initialize(_shellWindow.GetNavigationFrame());
            _shellWindow.ShowWindow();
            // Pages are looked up by the full type name of their view model.
            _navigationService.NavigateTo(typeof(PrincipalViewModel).FullName!);

            await Task.CompletedTask;
        }
    }
}
