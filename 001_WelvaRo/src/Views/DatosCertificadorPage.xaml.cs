/*
 * Code-behind for a page that builds its XAML and takes the DatosCertificadorViewModel passed in
 * as DataContext, so the page's bindings resolve against it.
 */
using WelvaRo.ViewModels;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace WelvaRo.Views
{
    /// <summary>
    /// Interaction logic for DatosCertificadorPage.xaml
    /// </summary>
    public partial class DatosCertificadorPage : System.Windows.Controls.Page
    {
        public DatosCertificadorPage(DatosCertificadorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
