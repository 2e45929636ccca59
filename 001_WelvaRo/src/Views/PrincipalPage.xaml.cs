/*
 * Code-behind for a page that builds its XAML and takes the PrincipalViewModel passed in as
 * DataContext for its bindings.
 */
using WelvaRo.ViewModels;
using OBRAVAN;
using System.Windows;
using System.Windows.Controls;

namespace WelvaRo.Views
{
    /// <summary>
    /// Interaction logic for PrincipalPage.xaml
    /// </summary>
    public partial class PrincipalPage : System.Windows.Controls.Page
    {
        public PrincipalPage(PrincipalViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
