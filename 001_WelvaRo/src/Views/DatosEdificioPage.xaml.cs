/*
 * Code-behind for a page that builds its XAML and takes the DatosEdificioViewModel passed in as
 * DataContext, so the page's bindings resolve against it.
 */
using WelvaRo.ViewModels;
using OBRAVAN;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelvaRo.Views
{
    /// <summary>
    /// Interaction logic for DatosEdificioPage.xaml
    /// </summary>
    public partial class DatosEdificioPage : System.Windows.Controls.Page
    {
        public DatosEdificioPage(DatosEdificioViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
