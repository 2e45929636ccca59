/*
 * Drives the shell's Frame. Initialize must run first with the frame, because NavigateTo and
 * GoBack use it directly. Page types come from IPageService by key. Before each move, the leaving
 * page's view model is read from the frame's content. It gets OnNavigatedFrom once the move is
 * accepted, while the arriving view model is told from the frame's Navigated event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WelvaRo.Contracts.Services;
using WelvaRo.Contracts.ViewModels;

namespace WelvaRo.Services;

/// <summary>
/// Shows pages in the shell's frame. The page's view model (its DataContext) hears
/// OnNavigatedTo/OnNavigatedFrom, and Navigated carries the view model's full name.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IPageService _pageService;
    private Frame _frame;
    /// <summary>
    /// Parameter of the last accepted NavigateTo; it decides whether the same page is shown again.
    /// </summary>
    private object _lastParameterUsed;

    public event EventHandler<string> Navigated;

    public bool CanGoBack => _frame?.CanGoBack ?? false;

    public NavigationService(IPageService pageService)
    {
        _pageService = pageService;
    }

    public void Initialize(Frame shellFrame)
    {
        // Only the first frame is kept, so the Navigated handler is attached only once.
        if (_frame == null)
        {
            _frame = shellFrame;
            _frame.Navigated += OnNavigated;
        }
    }

    public void GoBack()
    {
        if (_frame.CanGoBack)
        {
            // Taken before going back, since afterwards the frame's content is already the
            // previous page.
            var vmBeforeNavigation = GetDataContext();
            _frame.GoBack();
            if (vmBeforeNavigation is INavigationAware navigationAware)
            {
                navigationAware.OnNavigatedFrom();
            }
        }
    }

    public bool NavigateTo(string pageKey, object parameter = null)
    {
        var pageType = _pageService.GetPageType(pageKey);

        // The page already shown is not shown again, unless with another parameter.
        if (_frame.Content?.GetType() != pageType || (parameter != null && !parameter.Equals(_lastParameterUsed)))
        {
            // Read before Navigate so that it is the leaving page's view model; it is told only if
            // Navigate returns true.
            var vmBeforeNavigation = GetDataContext();
            var page = _pageService.GetPage(pageKey);
            // The parameter travels as the navigation's extra data and comes back in OnNavigated
            // as e.ExtraData.
            var navigated = _frame.Navigate(page, parameter);
            if (navigated)
            {
                _lastParameterUsed = parameter;
                if (vmBeforeNavigation is INavigationAware navigationAware)
                {
                    navigationAware.OnNavigatedFrom();
                }
            }

            return navigated;
        }

        // For example, asking for the page already shown with no parameter leaves everything as it
        // is and returns false.
        return false;
    }

    private object GetDataContext() => (_frame.Content as FrameworkElement)?.DataContext;

    private void OnNavigated(object sender, NavigationEventArgs e)
    {
        var dataContext = GetDataContext();
        if (dataContext is INavigationAware navigationAware)
        {
            navigationAware.OnNavigatedTo(e.ExtraData);
        }

        if (dataContext != null)
        {
            // This is the same key form that PageService uses, so listeners can match it to
            // NavigateTo keys.
            Navigated?.Invoke(sender, dataContext.GetType().FullName);
        }
    }
}
