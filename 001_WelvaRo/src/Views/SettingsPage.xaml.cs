/*
 * Settings page bound to the injected SettingsViewModel, a singleton, so its state outlives each
 * page instance.
 */
using WelvaRo.ViewModels;

namespace WelvaRo.Views
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : System.Windows.Controls.Page
    {
        public SettingsPage(SettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
