namespace WelvaRo.Contracts.ViewModels;

/// <summary>
/// A page's view model hears when its page is shown and left.
/// </summary>
public interface INavigationAware
{
    void OnNavigatedTo(object parameter);

    void OnNavigatedFrom();
}
