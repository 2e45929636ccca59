/*
 * Shell view model that drives the hamburger menu, navigation and app-wide dialogs. The
 * constructor registers with WeakReferenceMessenger for dialog, title and update messages, so any
 * view model can show a message box, change the window title or start the update check by sending
 * a message. Menu invocation passes the selected item's page type name to the navigation service,
 * and the Navigated event, subscribed while the view is loaded, moves the selection back to the
 * matching item so that the menu also follows back navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaRo.Contracts.Services;
using WelvaRo.Helpers;
using WelvaRo.Models;
using WelvaRo.Properties;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WelvaRo.ViewModels;

public partial class ShellViewModel : ObservableObject
{
    private readonly INavigationService _navigationService;
    private HamburgerMenuItem _selectedMenuItem;
    private HamburgerMenuItem _selectedOptionsMenuItem;
    private RelayCommand _goBackCommand;
    private ICommand _menuItemInvokedCommand;
    private ICommand _optionsMenuItemInvokedCommand;
    private ICommand _loadedCommand;
    private ICommand _unloadedCommand;
    private IDialogCoordinator _dialogCoordinator;

    public HamburgerMenuItem SelectedMenuItem
    {
        get { return _selectedMenuItem; }
        set { SetProperty(ref _selectedMenuItem, value); }
    }

    public HamburgerMenuItem SelectedOptionsMenuItem
    {
        get { return _selectedOptionsMenuItem; }
        set { SetProperty(ref _selectedOptionsMenuItem, value); }
    }

    /// <summary>
    /// Each item maps to a page through TargetPageType; its full type name is both the navigation
    /// key and what OnNavigated compares against.
    /// </summary>
    public ObservableCollection<HamburgerMenuItem> MenuItems { get; } = new ObservableCollection<HamburgerMenuItem>()
    {
        new HamburgerMenuGlyphItem() { Label = Resources.ShellDatosEdificioPage, Glyph = "\uEC07", TargetPageType = typeof(DatosEdificioViewModel) },
        new HamburgerMenuGlyphItem() { Label = Resources.ShellDatosCertificadorPage, Glyph = "\uE716", TargetPageType = typeof(DatosCertificadorViewModel) },
        new HamburgerMenuGlyphItem() { Label = Resources.ShellPrincipalPage, Glyph = "\uE8EF", TargetPageType = typeof(PrincipalViewModel)},
    };

    public ObservableCollection<HamburgerMenuItem> OptionMenuItems { get; } = new ObservableCollection<HamburgerMenuItem>()
    {
        new HamburgerMenuGlyphItem() { Label = Resources.ShellSettingsPage, Glyph = "\uE713", TargetPageType = typeof(SettingsViewModel) }
    };

    public RelayCommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new RelayCommand(OnGoBack, CanGoBack));

    public ICommand MenuItemInvokedCommand => _menuItemInvokedCommand ?? (_menuItemInvokedCommand = new RelayCommand(OnMenuItemInvoked));

    public ICommand OptionsMenuItemInvokedCommand => _optionsMenuItemInvokedCommand ?? (_optionsMenuItemInvokedCommand = new RelayCommand(OnOptionsMenuItemInvoked));

    public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new RelayCommand(OnLoaded));

    public ICommand UnloadedCommand => _unloadedCommand ?? (_unloadedCommand = new RelayCommand(OnUnloaded));

    [ObservableProperty]
    private string title;

    public ShellViewModel(INavigationService navigationService, IDialogCoordinator dialogCoordinator,
        IApplicationInfoService applicationInfoService)
    {
        // Writing the generated property's field directly sets the initial title without raising a
        // change notification.
        title = "SyraTix CTE";
        _navigationService = navigationService;
        _dialogCoordinator = dialogCoordinator;
        WeakReferenceMessenger.Default.Register<ActivateDialogMessage>(this, OnActivateDialogMessageReceived);
        WeakReferenceMessenger.Default.Register<TitleUpdateMessage>(this, OnTitleUpdateMessageReceived);
        WeakReferenceMessenger.Default.Register<UpdateDialogMessage>(this, Update);

        // Publishes the display name and version on the OBRAVAN.Global singleton.
        OBRAVAN.Global.Instance.Version = $"{Resources.AppDisplayName} - {applicationInfoService.GetVersion()}";

    }
    /// <summary>
    /// Runs on each UpdateDialogMessage: checks the update feed, returns quietly when there is no
    /// newer release, and otherwise asks the user; only the affirmative answer downloads the
    /// package and restarts into it. AllowVersionDowngrade lets a release older than the installed
    /// one be applied.
    /// </summary>
    private async void Update(object recipient, UpdateDialogMessage message)
    {

        var mgr = new Velopack.UpdateManager("https://updates.example/WelvaRo/release", new Velopack.UpdateOptions { AllowVersionDowngrade = true });



        try
        {
            var newVersion = await mgr.CheckForUpdatesAsync();

            if (newVersion == null)
                return; // no hay actualizaciones

            // Mostrar diálogo de confirmación
            var result = await this.UpdateMessageShow(newVersion);

            if (result == MessageDialogResult.Affirmative)
            {
                await mgr.DownloadUpdatesAsync(newVersion);
                mgr.ApplyUpdatesAndRestart(newVersion);

            }
        }
        catch (Exception ex)
        {
            // Being async void, the method cannot hand failures back to the sender, so every
            // exception becomes an error dialog, sent through the messenger to this same view
            // model, and is then logged.
            WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Error de actualización", "Contacte con el desarrollador si el problema persiste al iniciar el programa.", false));
            OBRAVAN.Global.Instance.Log(ex.Message, ex);
        }



    }
    private void OnTitleUpdateMessageReceived(object recipient, TitleUpdateMessage message)
    {
        Title = message.Title;
    }

    /// <summary>
    /// Completes the message's CompletionSource only after the dialog has closed, so a sender
    /// awaiting it resumes once the user has dismissed the message.
    /// </summary>
    private async void OnActivateDialogMessageReceived(object recipient, ActivateDialogMessage message)
    {
        await this.ShowMessage(message.Title, message.Message, sync: message.IsSync);
        message.CompletionSource.TrySetResult(true);
    }

    private async Task<MessageDialogResult> UpdateMessageShow(Velopack.UpdateInfo version)
    {
        // The version shown is that of the target full release.
        string mensaje = $"Nueva versión {version.TargetFullRelease.Version} disponible." +
            $"Por favor, actualiza para estar al día con las últimas funciones y correccion de errores.";


        var settings = new MetroDialogSettings
        {
            NegativeButtonText = "Cancelar Actualización",
            AffirmativeButtonText = "Actualizar"
        };
        return await ShowMessage("Nueva Versión", mensaje, MessageDialogStyle.AffirmativeAndNegative, settings);
    }

    /// <summary>
    /// With sync set, the dialog is shown through ShowModalMessageExternal, which blocks the caller
    /// until it is closed; otherwise the dialog coordinator shows it asynchronously on the window
    /// registered for this view model.
    /// </summary>
    public async Task<MessageDialogResult> ShowMessage(string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null, bool sync = false)
    {
        if (sync)
        {
            return ShowMessageSync(title, message, style, settings);
        }
        return await _dialogCoordinator.ShowMessageAsync(this, title, message, style, settings);

    }

    public MessageDialogResult ShowMessageSync(string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null, bool sync = false)
    {
        return _dialogCoordinator.ShowModalMessageExternal(this, title, message, style, settings);

    }
    /// <summary>
    /// Loaded and Unloaded must come in pairs: each Loaded adds another Navigated handler, and each
    /// Unloaded removes one.
    /// </summary>
    private void OnLoaded() => _navigationService.Navigated += OnNavigated;

    private void OnUnloaded() => _navigationService.Navigated -= OnNavigated;

    private bool CanGoBack() => _navigationService.CanGoBack;

    private void OnGoBack() => _navigationService.GoBack();

    /// <summary>
    /// SelectedMenuItem is dereferenced, so the command relies on an item being selected when it
    /// fires; a null TargetPageType is then ignored by NavigateTo.
    /// </summary>
    private void OnMenuItemInvoked() => NavigateTo(SelectedMenuItem.TargetPageType);

    private void OnOptionsMenuItemInvoked() => NavigateTo(SelectedOptionsMenuItem.TargetPageType);

    private void NavigateTo(Type targetViewModel)
    {
        if (targetViewModel != null)
        {
            _navigationService.NavigateTo(targetViewModel.FullName);
        }
    }

    /// <summary>
    /// Looks in the main menu first and, only if nothing matches there, in the options menu,
    /// comparing full type names case-insensitively. Example: SettingsViewModel's name matches no
    /// main item, so the options item is selected and SelectedMenuItem keeps its old value; a name
    /// found in neither list sets SelectedOptionsMenuItem to null.
    /// </summary>
    private void OnNavigated(object sender, string viewModelName)
    {
        var item = MenuItems
                    .OfType<HamburgerMenuItem>()
                    .FirstOrDefault(i => string.Equals(viewModelName, i.TargetPageType?.FullName, StringComparison.OrdinalIgnoreCase));
        if (item != null)
        {
            SelectedMenuItem = item;
        }
        else
        {
            SelectedOptionsMenuItem = OptionMenuItems
                    .OfType<HamburgerMenuItem>()
                    .FirstOrDefault(i => string.Equals(viewModelName, i.TargetPageType?.FullName, StringComparison.OrdinalIgnoreCase));
        }

        // Refreshed after every navigation because CanGoBack depends on the navigation service's
        // history, which the command cannot observe by itself.
        GoBackCommand.NotifyCanExecuteChanged();
    }
}
