using System.Windows.Controls;

namespace WelvaRo.Contracts.Services;

public interface INavigationService
{
    /// <summary>
    /// Raised with the full name of the shown page's view model.
    /// </summary>
    event EventHandler<string> Navigated;

    bool CanGoBack { get; }

    void Initialize(Frame shellFrame);

    bool NavigateTo(string pageKey, object parameter = null);

    void GoBack();
}
