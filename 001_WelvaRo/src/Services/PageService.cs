/*
 * Maps each view model's full name to its page type, and the constructor registers the four pages.
 * GetPage resolves the page type from the host's service provider. With the App registrations,
 * each call therefore gives a new page around the same singleton view model.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using WelvaRo.Contracts.Services;
using WelvaRo.ViewModels;
using WelvaRo.Views;

namespace WelvaRo.Services;

/// <summary>
/// Each page is found by its view model's full name and made by the host's services.
/// </summary>
public class PageService : IPageService
{
    private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
    private readonly IServiceProvider _serviceProvider;

    public PageService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        Configure<PrincipalViewModel, PrincipalPage>();
        Configure<DatosEdificioViewModel, DatosEdificioPage>();
        Configure<DatosCertificadorViewModel, DatosCertificadorPage>();
        Configure<SettingsViewModel, SettingsPage>();
    }

    public Type GetPageType(string key)
    {
        if (!_pages.TryGetValue(key, out var pageType))
        {
            // An unregistered key throws rather than returning null, so NavigateTo fails loudly on
            // a typo.
            throw new ArgumentException($"Page not found: {key}. Did you forget to call PageService.Configure?");
        }

        return pageType;
    }

    public Page GetPage(string key)
    {
        var pageType = GetPageType(key);
        // GetService returns null for a type the container lacks, so GetPage then gives null.
        return _serviceProvider.GetService(pageType) as Page;
    }

    private void Configure<VM, V>()
        where VM : ObservableObject
        where V : Page
    {
        // Dictionary.Add throws on a repeated key, so each view model can map to only one page.
        _pages.Add(typeof(VM).FullName, typeof(V));
    }
}
