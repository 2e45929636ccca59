using System.Windows;

namespace WelvaRoPlugin
{
    /// <summary>
    /// The CTE parameters of the selected object: Tagger.Ecotagear fills dgTags and writes the
    /// tags back when ShowDialog returns true.
    /// </summary>
    public partial class TagWindow : Window
    {
        public TagWindow()
        {
            InitializeComponent();
        }

        private void Aceptar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
