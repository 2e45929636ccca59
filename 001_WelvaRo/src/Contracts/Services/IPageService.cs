using System.Windows.Controls;

namespace WelvaRo.Contracts.Services;

/// <summary>
/// Pages by key: the full name of the page's view model.
/// </summary>
public interface IPageService
{
    Type GetPageType(string key);

    Page GetPage(string key);
}
