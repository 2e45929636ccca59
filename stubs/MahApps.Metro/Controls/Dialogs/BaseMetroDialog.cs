// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Only named by the program (`using static MahApps.Metro.Controls.Dialogs.BaseMetroDialog;`
    /// in DatosCertificadorViewModel); nothing is used from it.
    /// </summary>
    public class BaseMetroDialog : ContentControl
    {
    }
}
